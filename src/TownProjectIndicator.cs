/*
 * Floats a marker above a town project's target, turns it toward the main camera, and draws a
 * three-point line from an indicator point through the marker to the target. Init sets the target,
 * tag and height and may spawn an aura at the target. LateUpdate repositions everything each frame
 * and destroys the marker once the project's state reports done or timer done. OnDestroy then
 * removes the spawned aura with it. Find returns the first active indicator whose tag matches, or
 * null.
 */
using UnityEngine;

public class TownProjectIndicator : MonoBehaviour
{
    public Transform target;
    public TownProjects.TownProjectTag tag;
    public LineRenderer lr;
    public float dist = 0.9f;
    public Transform indic;
    public GameObject aura;
    private GameObject instancedAura;
    public bool dontLook;
    public Transform sphere;

    public static TownProjectIndicator Find(TownProjects.TownProjectTag t)
    {
        TownProjectIndicator[] tps = FindObjectsOfType<TownProjectIndicator>();
        foreach (TownProjectIndicator tpi in tps)
        {
            if (tpi.tag == t)
            {
                return tpi;
            }
        }
        return null;
    }

    public void Init(Transform targ, TownProjects.TownProjectTag t, float _dist)
    {
        dist = _dist;
        tag = t;
        target = targ;
        if (lr != null)
        {
            // LR writes positions 0 to 2, so the line renderer needs three points.
            lr.positionCount = 3;
        }
        if (aura)
        {
            instancedAura = Instantiate(aura, targ.transform.position, aura.transform.rotation);
        }
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        // With the target at y = 2 and dist 0.9, the marker sits at y = 2.9.
        transform.position = target.transform.position + Vector3.up * dist;
        LR();
        if (!dontLook)
        {
            transform.LookAt(Camera.main.transform);
        }

        TownProjectState tps = TownProjectState.Get(tag);
        if (tps.IsDoneOrTimerDone())
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (instancedAura != null)
        {
            Destroy(instancedAura);
        }
    }

    private void LR()
    {
        if (lr == null)
        {
            return;
        }

        if (!lr.enabled)
        {
            lr.enabled = true;
        }

        if (!dontLook)
        {
            lr.SetPosition(0, indic.position + Vector3.up * 0.1f);
            lr.SetPosition(1, transform.position);
            lr.SetPosition(2, target.position);
        }
        else
        {
            // With dontLook set, the middle point is the halfway point dropped by 0.25, so the
            // line sags: from y 1.1 to y 3 the middle sits at 2.05 − 0.25 = 1.8.
            Vector3 ipoppy = indic.position + Vector3.up * 0.1f;
            Vector3 top = target.position;
            lr.SetPosition(0, ipoppy);
            lr.SetPosition(1, Vector3.Lerp(ipoppy, top, 0.5f) + Vector3.down * 0.25f);
            lr.SetPosition(2, top);
        }

        // The sphere is kept at the target with no rotation on each frame, whatever way the marker
        // itself turns.
        sphere.rotation = Quaternion.identity;
        sphere.position = target.position;
    }
}
