/*
 * Caches whether a straight navmesh path between two points is blocked, and OnUpdate resets the
 * cache to Unknown every updateRate seconds so callers know to check again. Init starts the first
 * countdown at a random point so many helpers don't expire together.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavAgentHelper
{
    public enum NavmeshStatus { Unknown, Blocked, NotBlocked };
    NavmeshStatus navStatus;
    public NavmeshStatus NavStatus { get { return navStatus; } }

    Timer timer = new Timer();
    float updateRate;

    public void Init(float updateRate = 1f)
    {
        this.updateRate = updateRate;
        timer.StartTimer(Random.Range(0f, updateRate));
    }
    public void OnUpdate()
    {
        timer.OnTick();
        if (timer.IsFinished())
        {
            timer.StartTimer(updateRate);
            navStatus = NavmeshStatus.Unknown;
        }
    }

    static NavMeshHit hit;
    public void CheckBlocked(Vector3 dest, Vector3 from)
    {
        navStatus = NavMesh.Raycast(from, dest, out hit, NavMesh.AllAreas) ? NavmeshStatus.Blocked : NavmeshStatus.NotBlocked;
    }
}
