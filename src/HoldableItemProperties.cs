/*
 * Serializable settings describing how an item is held: hold type, hand, pose index, prefab or
 * mesh data, and tuning values for layer weight and scale.
 */
using UnityEngine;

[System.Serializable]
public class HoldableItemProperties
{

    public HoldType holdType;
    public enum HoldType
    {
        none,
        prefab,
        mesh
    }

    public HoldInHand holdInHand;
    public enum HoldInHand
    {
        right,
        left
    }

    public int holdPoseIndex = 0;

    //Hold Type = prefab
    public GameObject prefab;
    public AnimationClip clip;

    public string showToolRoutine;

    public Vector3 defaultPos;
    public Vector3 defaultRot;

    public string routineName;



    public GameObject particleEffect;


    public Vector3 holdPoseOffset;

    public float targetLayerWeight = 1;

    public float meshScale = 1;

    public bool canPlayerIdleWhileActiveInHotbar = true;

    public string t;

    /// <summary>
    /// Only none is rejected outright, and prefab needs a prefab assigned; mesh, and any other
    /// value, passes.
    /// </summary>
    public bool ValidConfiguration()
    {
        switch (holdType)
        {
            case HoldType.none:
                return false;
            case HoldType.prefab:
                if (prefab == null) return false;
                break;
        }

        return true;
    }
}
