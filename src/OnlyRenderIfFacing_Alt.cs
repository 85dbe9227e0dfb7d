/*
 * Shows renderers only when the object, rotated by offset, faces the camera. Its forward must be
 * within maxAngle of the reversed camera forward, and its back direction must be within maxDirDist
 * of the unit vector from the camera to the object. If either test fails, renderers are disabled,
 * or in justShadows mode switched to shadows-only.
 */
using UnityEngine;

public class OnlyRenderIfFacing_Alt : MonoBehaviour
{
    public enum ToggleMode
    {
        disable,    
        justShadows
    }

    public float maxAngle = 90, maxDirDist;
    public Vector3 offset;
    public Renderer[] renderers;
    float angle;
    float camDirectionalDistance;
    bool inFront, angleMatch;
    public bool thisRenderer = true;

    Transform rotatedTransform;

    public OnlyRenderIfFacing_Alt.ToggleMode toggleMode;

    void Start()
    {
        // With no renderers listed, the Renderer on this object is toggled instead.
        thisRenderer = renderers == null || renderers.Length == 0;
    }

    void Update()
    {
        angle = Vector3.Angle(Tr().forward, -Camera.main.transform.forward);

        Vector3 directionTo = (Tr().position - Camera.main.transform.position).normalized;

        // Both vectors have unit length, so the distance runs from 0 (object faces straight toward
        // the camera) to 2. A maxDirDist of 1 allows about 60 degrees, since 2·sin(30°) = 1.
        camDirectionalDistance = Vector3.Distance(-Tr().forward, directionTo);

        inFront = camDirectionalDistance <= maxDirDist;
        angleMatch = angle <= maxAngle;

        Toggle(angleMatch && inFront);
    }

    Transform Tr() {
        if (rotatedTransform == null) {
            // The helper object is created once and then repositioned on every call.
            rotatedTransform = new GameObject().transform;
        }
        rotatedTransform.position = transform.position;
        rotatedTransform.rotation = transform.rotation * Quaternion.Euler(offset);
        return rotatedTransform;
    }

    void Toggle(bool toggle) {
        if (thisRenderer) {
            Toggle(GetComponent<Renderer>(), toggle);
            return;
        }

        foreach (Renderer renderer in renderers) {
            Toggle(renderer, toggle);
        }
    }

    void Toggle(Renderer r, bool toggle) {
        if (toggleMode == ToggleMode.justShadows) {
            // In justShadows mode the object stays enabled and still casts shadows while hidden.
            r.shadowCastingMode = toggle ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            return;
        }

        r.enabled = toggle;
    }
}
