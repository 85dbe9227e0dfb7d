/*
 * Moves an NPC toward a point a set distance from its target, on the line from the target toward
 * the NPC. When a NavMesh raycast to the target is clear, it steers directly by setting the
 * NavMeshAgent's velocity. When the ray is blocked, it falls back to pathfinding. Init must run
 * before Update, which reads the status it loads. Nothing happens while the NPC has an unfinished
 * journey.
 */
using UnityEngine;
using UnityEngine.AI;
using Prime31.ZestKit;
using Stats;

public class NPCFollowTest : MonoBehaviour {
    void Awake()
    {
        _transform = transform;
    }

    NavMeshAgent nma;

    NPCName whoisthis;
    NPCStatus dat;

    Transform targ;
    Transform _transform;
    Transform helperHook;
    NavMeshHit hit;
    bool blocked;

    public void Init(Transform target)
    {
        targ = target;

        whoisthis = GetComponent<NPCController>().whom;

        nma = GetComponent<NavMeshAgent>();

        dat = NPCStatus.Get(whoisthis);
    }

    bool follow = true;

    void Update()
    {
        if (dat.currentJourney != null && !dat.currentJourney.journeyCompleted)
            return;

        if (targ == null)
            return;
        HelperHook();
        CheckBlocked();

        if (!blocked)
        {
            // Drops any leftover path from blocked mode so it does not fight the direct velocity.
            if (nma.hasPath)
                nma.ResetPath();

            Vector3 _dif = _transform.position - helperHook.position;
            var _mag = _dif.magnitude;
            
            // Hysteresis: following stops within 1 unit of the hook and resumes beyond 3, so the
            // NPC does not jitter at the boundary.
            if (follow && _mag < 1)//close
                follow = !follow;

            if (!follow && _mag > 3)//too distant
                follow = !follow;

            // While following, speed equals the distance but never drops below 3. For example, 5
            // units away gives speed 5 and 2 units away gives 3. -_dif points from the NPC to the
            // hook.
            if (!follow)
                _mag = 0;
            else if (_mag < 3)
                _mag = 3;

            _dif = Vector3.Normalize(_dif) * _mag;
            nma.velocity = -_dif;
        }
        else//oops path blocked, ready traditional path-finding
        {
            // The destination is set only once per blocked stretch, and follow is re-armed for
            // when the way clears.
            if (!nma.hasPath)//dont repeat this proccess
            {
                nma.SetDestination(helperHook.position); //run path to hook
                follow = true;
            }
        }
    }

    #region hook point - desired location

    void HelperHook()
    {
        if (helperHook == null)
            helperHook = (new GameObject()).transform;
        // For example, with the target at the origin, the NPC at (10,0,0) and a follow distance of
        // 2, the hook sits at (2,0,0).
        helperHook.position = Vector3.Normalize(_transform.position - targ.position) * NumberLibrary.Get().npcFollow_distance + targ.position;
    }

    void CheckBlocked()
    {
        blocked = NavMesh.Raycast(_transform.position, targ.position, out hit, NavMesh.AllAreas);
        Debug.DrawLine(_transform.position, targ.position, blocked ? Color.red : Color.green);

        if (blocked)
            Debug.DrawRay(hit.position, Vector3.up, Color.red);
    }

    #endregion
}
