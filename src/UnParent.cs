/*
 * Detaches the object from its parent at Start and keeps following that former parent in world
 * space each frame, in Update or in LateUpdate. The default type pins the object to the target and
 * turns it toward a trailing point that springs after the target, so it swings behind movement.
 * The balloon type floats above the target, easing toward it and clamping its distance to two
 * units. Renderers are hidden while the target is inactive, and the object destroys itself once
 * the target is gone.
 */
using UnityEngine;

public class UnParent : MonoBehaviour
{
    public Transform target;
    Vector3 basePosition;
    Vector3 _velocity;
    public float acceleration = 1f;
    /// <summary>
    /// Multiplies the velocity every frame as damping; with acceleration 1 and 0.8 here, a constant
    /// 1-unit gap adds 1 to the velocity, which is then cut to 0.8 before it moves basePosition.
    /// </summary>
    public float attentuation = .8f;
    public float downDir = .6f;
    public const float balloon_speed = 1.5f;
    public const float balloon_maxDist = 2f;

    public enum UnparentType { defaultType, balloonType}
    public UnparentType type;

    bool activeToggle;

    public enum ActiveType { disableGameObject, disableRenderer}
    public ActiveType activeType;

    public bool dodebug;

    #region Default
    void Start()
    {
        // Unparenting in Start means the former parent's transform no longer carries this object
        // along; every later move comes from FrameUpdate.
        target = transform.parent;
        transform.parent = null;
        basePosition = transform.position;
    }

    float heightOffset;
    public bool lateUpdate;
    public const float balloon_heightOffset = 1.5f;
    public const float balloon_downwardForceAmount = -.5f;
    
    public bool unscaledTime;

    void Update()
    {
        // Exactly one of Update and LateUpdate runs FrameUpdate, chosen by lateUpdate, so
        // following after other movement avoids a frame of lag.
        if (!lateUpdate) FrameUpdate();
    }

    void LateUpdate()
    {
        if (lateUpdate) FrameUpdate();
    }

    void FrameUpdate()
    {
        if (target==null)
        {
            Destroy(gameObject);
            return;
        }

        bool targetEnabled = target.gameObject.activeInHierarchy;

        // Only toggles on change; this object keeps updating while hidden, and activeToggle
        // starts false.
        if (targetEnabled != activeToggle)
        {
            ToggleActiveState(targetEnabled);
        }

        if (!targetEnabled)
        {
            return;
        }

        switch (type)
        {
            case UnparentType.defaultType:
                var basis = target.position - basePosition;
                _velocity += acceleration * basis;
                _velocity *= attentuation;
                basePosition += _velocity * (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
                // Keeping the trailing point 0.6 units below this object's own height tilts the
                // LookAt downward.
                basePosition.y = transform.position.y - (downDir);
                transform.position = target.position;
                var up = transform.up;
                transform.LookAt(basePosition, up);
                break;
            case UnparentType.balloonType:
                // heightOffset is the value from the previous frame; it is recomputed below.
                Vector3 downwardPos = target.position + (Vector3.up * heightOffset);
                Vector3 ownPos = transform.position;
                Vector3 diff = ownPos - downwardPos;

                float dist = diff.magnitude;

                Vector3 vert = new Vector3(diff.x, 0, diff.z);

                float vertMag = vert.magnitude;

                // A horizontal offset of 1 gives 1.5 + 1 × -0.5 = 1.0, so the balloon sinks as it
                // drifts sideways.
                heightOffset = balloon_heightOffset + (vertMag * balloon_downwardForceAmount);

                if (dist > balloon_maxDist)
                {
                    // The factor 2 equals balloon_maxDist, so the balloon is held on the boundary
                    // of its allowed distance.
                    transform.position = downwardPos + (diff.normalized*2);
                }
                else
                {
                    Vector3 balloon_lerp = Vector3.Lerp(transform.position, downwardPos, (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * balloon_speed);
                    transform.position = balloon_lerp;
                }
                break;
        }
    }

    void ToggleActiveState(bool toggle)
    {
        switch (activeType)
        {
            case ActiveType.disableGameObject:
                // Every renderer in the children, inactive ones included, is toggled while the
                // object itself stays active, so FrameUpdate keeps watching the target.
                foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = toggle;
                activeToggle = toggle;
                break;
            case ActiveType.disableRenderer:
                // Only this object's own Renderer is toggled, so this mode requires one on the
                // same GameObject.
                GetComponent<Renderer>().enabled = toggle;
                activeToggle = toggle;
                break;
        }
    }
    #endregion
}
