/*
 * Enables a set of renderers only while the object's rotation, adjusted by offset, is within an
 * angle limit of the inverse camera rotation. A separate limit applies during dialogue or,
 * optionally, cutscenes. It can also hide them when a ray from the camera hits one of myColliders.
 * The result is applied to all listed renderers every frame.
 */
using UnityEngine;

public class OnlyRenderIfFacing : MonoBehaviour
{
    public float maxAngle = 90;
    public Vector3 offset;
    public Renderer[] renderers;

    [Header("Cutscene")]
    [Tooltip("Changes the max angle while in cutscene or dialog game state")]
    public bool useCutsceneOverride;
    public float maxAngleCutscene = 90;

    [Header("Raycast")]
    [Tooltip("Raycasts from the camera to the CameraLerp target and disables the renderer if any of 'myColliders' are hit")]
    public bool useRaycastToCameraTarget;
    public Collider[] myColliders;

    private void Start()
    {
        // Falls back to the first Renderer found on this object or its children.
        if (renderers == null || renderers.Length == 0) {
            renderers = new Renderer[1] { GetComponentInChildren<Renderer>() };
        }
    }

    void Update()
    {
        bool drawn = true;
        float maxAngleToUse = maxAngle;
        GameManager.GameState gameState = ServiceSingleton<GameManager>.I().currentState;
        // Dialogue always switches to maxAngleCutscene; useCutsceneOverride gates only the
        // cutscene state.
        if ((useCutsceneOverride && gameState == GameManager.GameState.cutscene) || gameState == GameManager.GameState.dialogue) {
            maxAngleToUse = maxAngleCutscene;
        }
        Transform camTr = Camera.main.transform;
        Quaternion rotation = camTr.rotation;
        Quaternion otherRotation = transform.rotation * Quaternion.Euler(offset);
        rotation = Quaternion.Inverse(rotation);
        drawn = Quaternion.Angle(otherRotation, rotation) <= maxAngleToUse;

        if (useRaycastToCameraTarget && CameraLerp.instance != null && CameraLerp.instance.cameraTarget != null) {
            Ray camConnectingToTarget = new Ray(camTr.position, camTr.forward);
            float distance = (camTr.position - CameraLerp.instance.cameraTarget.position).magnitude;
            // The ray follows the camera's forward direction, and only its length comes from the
            // distance to the camera target. Mask 1 limits hits to layer 0.
            RaycastHit[] hits = Physics.RaycastAll(camConnectingToTarget, distance, 1);
            if (hits.Length != 0) {
                for (int i = 0; i < hits.Length; i++) {
                    RaycastHit hit = hits[i];
                    // The first match hides the renderers, and both loops stop scanning.
                    for (int c = 0; c < myColliders.Length; c++) {
                        Collider myCollider = myColliders[c];
                        if (hit.collider == myCollider) {
                            drawn = false;
                            break;
                        }
                    }
                    if (!drawn) {
                        break;
                    }
                }
            }
        }

        foreach (Renderer rend in renderers) {
            rend.enabled = drawn;
        }
    }
}
