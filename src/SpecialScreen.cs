/*
 * Shows an object in a special close-up. Doob stores the object and, after 0.3 seconds of scaled
 * time, remembers the current camera setting, switches CameraLerp to "specialZoom" and moves the
 * object's mesh renderers to the "special" layer. Return moves them back to "Default" and restores
 * the remembered setting, so it belongs after that delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SpecialScreen : MonoBehaviour
{
    GameObject obj;
    CameraSetting oldState;

    public void Doob(GameObject o)
    {
        obj = o;
        StartCoroutine(Doob2());
    }
    public IEnumerator Doob2()
    {
        yield return new WaitForSeconds(0.3f);
        oldState = CameraLerp.instance.cameraSetting;
        CameraLerp.instance.SwitchState("specialZoom");
        MoveToLayer(obj, "special");
    }
    /// <summary>
    /// Only GameObjects that carry a MeshRenderer change layer; every other object in the hierarchy
    /// keeps its layer.
    /// </summary>
    public void MoveToLayer(GameObject obj, string layer)
    {
        MeshRenderer[] gos = obj.GetComponentsInChildren<MeshRenderer>();

        foreach (var go in gos)
        {
            go.gameObject.layer = LayerMask.NameToLayer(layer);
        }
    }

    public void Return()
    {
        MoveToLayer(obj, "Default");
        CameraLerp.instance.SwitchState(oldState);
    }
}
