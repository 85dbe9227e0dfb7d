/*
 * Describes a face animation as parallel sequences of brow indices, eye types and mouth types
 * stepped at frameRate, with eye scale and eyebrow offsets applied on top. Test plays this routine
 * on every FaceAnimator found in the loaded scenes.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu]
public class FaceRoutine : ScriptableObject
{
    [FormerlySerializedAs("frameTime")]
    public float frameRate = .1f;
    [FormerlySerializedAs("browSequence")]
    public int[] browRoutine;
    [FormerlySerializedAs("eyeSequence")]
    public FaceData.EyeType[] eyeRoutine;
    [FormerlySerializedAs("mouthSequence")]
    public FaceData.MouthType[] mouthRoutine;

    public float eyeScaleMultiplier = 1;

    public Vector3 globalEyebrowRotationOffset;
    public Vector3 globalEyebrowPositionOffset;

    [System.NonSerialized] FaceAnimator faceAnimator;
    /// <summary>
    /// FindObjectsOfType skips inactive objects, so disabled animators are not tested.
    /// </summary>
    public void Test() {
        foreach(FaceAnimator f in FindObjectsOfType<FaceAnimator>())
            f.TestThisFace(this);
    }
}
