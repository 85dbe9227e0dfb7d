/*
 * Displays a 3D object inside a UI element. The object is parented under a fresh pivot child of
 * this transform, moved to UI layer 5, resized, optionally spun, and popped in by scaling the
 * pivot up from zero. Only one object is tracked at a time, and rendering a new one starts the
 * shrink-and-destroy routine on the previous one.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// To display a Mesh on something.
/// </summary>
public class RenderUIMesh : MonoBehaviour
{
    GameObject renderedMesh;
    public float sizeMultiplier;
    public SizeAdjusterMethod sizeAdjusterMethod;
    public enum SizeAdjusterMethod
    {
        magnitude,
        height,
        width,
        none,
        heightAndWidth,
        heightAndWidthAndDepth
    }

    public bool spin = true;
    public float spinSpeed = -90;
    public static bool useNewMode;

    public void Render_New(Mesh m, Material mat = null, Texture2D texture = null)
    {
        if (m == null)
        {
            return;
        }
        // A supplied material takes precedence over the texture.
        GameObject g = mat != null ? HelperMonkey.MakeMesh_CustomMaterial(m, mat) : HelperMonkey.MakeMesh(m, texture);
        Render(g);
    }

    public void Render(Mesh m, Material mat = null, Texture2D texture = null)
    {
        Render_New(m,mat,texture);
    }

    public void Render(GameObject obj)
    {
        if (renderedMesh != null)
        {
            // The old object shrinks away over 0.2 seconds instead of being removed at once.
            End(renderedMesh, 0.2f);
        }
        obj.transform.localPosition = Vector3.zero;
        renderedMesh = obj;
        HelperMonkey.SetLayer(obj, 5);
        Transform t = renderedMesh.transform;
        GraphicsLibrary.ResizeGameObject(obj, sizeAdjusterMethod, sizeMultiplier);
        // The pivot carries the pop-in scale and the FaceForward rotation, while the object keeps
        // its own 180-degree yaw and spin, so the two transforms don't overwrite each other.
        Transform parent = new GameObject().transform;
        t.parent = parent;
        t.localEulerAngles = new Vector3(0, 180, 0);
        parent.parent = transform;
        parent.localPosition = Vector3.zero;
        parent.localRotation = Quaternion.identity;
        if (spin)
        {
            renderedMesh.AddComponent<SpinAThing>().speed = spinSpeed;
        }
        parent.localScale = Vector3.zero;
        // Grows to 200 over 0.15 seconds, independent of time scale, so it still animates while
        // the game is paused.
        parent.ZKlocalScaleTo(Vector3.one * 200, 0.15f).setIsTimeScaleIndependent().start();
    }

    public bool IsRendered()
    {
        return renderedMesh != null;
    }

    public void FaceForward()
    {
        // Rotates the pivot, not the mesh, and requires a rendered object.
        renderedMesh.transform.parent.localRotation = Quaternion.Euler(new Vector3(-90, 0.0f, 0.0f));
    }

    public GameObject GetRendereredMesh()
    {
        return renderedMesh;
    }

    public void End(float time = 0.2f)
    {
        End(renderedMesh, time);
    }

    bool ending;

    public bool EndedOrEnding()
    {
        if (ending)
        {
            return true;
        }
        if (renderedMesh == null)
        {
            return true;
        }
        return false;
    }

    public void End(GameObject r, float time = 0.2f)
    {
        if (r == null)
        {
            return;
        }
        // this == null uses Unity's destroyed-object check. A coroutine cannot start on an
        // inactive object, so in that case nothing is ended and the object stays in place.
        if (this == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(End_Routine(r, time));
    }

    IEnumerator End_Routine(GameObject r, float time)
    {
        // One flag covers every running end routine, so the first one to finish clears it.
        ending = true;
        var tween = r.transform.ZKlocalScaleTo(Vector3.zero, time).setIsTimeScaleIndependent();
        tween.start();
        while (tween.isRunning())
        {
            yield return null;
        }
        // The tween shrinks the object, while destroying the pivot parent removes the object along
        // with it.
        if (r != null && r.transform.parent != null)
        {
            Destroy(r.transform.parent.gameObject);
        }
        ending = false;
    }
}
