/*
 * Arranges hook points behind a parent object: they trail in a line while the NavMeshAgent moves
 * and fan out in a semicircle when it stops. Start detaches this object from its parent. Update
 * then copies the parent's position and eases toward its rotation each frame. The hook count steps
 * by one per frame toward numberOfHooks.
 */
using UnityEngine;
using UnityEngine.AI;

public class TestingFollowBabyHook : MonoBehaviour
{
    public float spaceBetween = 1f;
    public Transform parent;
    public int numberOfHooks;
    public System.Collections.Generic.List<Transform> hooks;
    public NavMeshAgent nma;

    private void Start()
    {
        hooks = new System.Collections.Generic.List<Transform>();
        parent = transform.parent;
        transform.parent = null;
    }

    private void Update()
    {
        transform.position = parent.position;
        transform.rotation = Quaternion.Lerp(transform.rotation, parent.rotation, Time.deltaTime * 3f);

        if (hooks.Count != numberOfHooks)
        {
            if (hooks.Count < numberOfHooks)
            {
                AddHook();
            }
            else
            {
                RemoveHook();
            }
        }

        for (int i = 0; i < hooks.Count; i++)
        {
            // The agent counts as moving at a squared speed of 0.1 or more, about 0.32 units per
            // second.
            bool isMoving = nma.velocity.sqrMagnitude >= 0.1f;
            float angle = 0f;
            if (hooks.Count == 1 | isMoving)
            {
                angle = 0f;
            }
            else
            {
                // Idle hooks spread evenly from -90 to +90 degrees; with 3 hooks the angles are
                // -90, 0 and 90.
                angle = 180f / (hooks.Count - 1);
                angle *= i;
                angle -= 90f;
            }
            // Moving hooks line up behind at i × spaceBetween, so the first sits on the pivot.
            // Idle hooks all sit 1 unit back and rely on their rotation to spread.
            Vector3 hookPos = (isMoving) ? (Vector3.back * i * spaceBetween): Vector3.back * 1f;

            hooks[i].localRotation = Quaternion.Lerp(hooks[i].localRotation, Quaternion.Euler(new Vector3(0f, angle, 0f)), Time.deltaTime * 3);

            // Find depends on the child name set in AddHook.
            Transform hook = hooks[i].Find("trueHook");
            hook.localPosition = Vector3.Lerp(hook.localPosition, hookPos, Time.deltaTime * 3);
        }

    }

    void AddHook()
    {
        Transform t = new GameObject().transform;

        var drewObjH = HelperMonkey.DrawSphere(Vector3.back, Color.green, 0.3f);
        drewObjH.name = "trueHook";
        drewObjH.transform.SetParent(t, false);

        t.SetParent(this.transform, false);
        hooks.Add(t);
    }

    void RemoveHook()
    {
        // Removes the newest hook first.
        Transform t = hooks[hooks.Count - 1];
        hooks.Remove(t);
        Destroy(t.gameObject);
    }
}
