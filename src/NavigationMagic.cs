/*
 * Keeps one shared guide that repeatedly shoots an arrow along the navmesh path from the player to
 * a target. Both Go overloads create the guide from the GraphicsLibrary prefab if none exists,
 * name it with the label, and call Begin, which restarts the pulse coroutine for a new target.
 * Every pulse seconds, Pulse computes a path, lifts its corners by offset, smooths them and spawns
 * a MoveAlong arrow to travel them. The label is only set when the guide is created, so End must
 * be given that first label; a later Go with another label retargets the guide without renaming
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
public class NavigationMagic : MonoBehaviour
{
    public static NavigationMagic instance;
    NavMeshPath path;
    public float offset = 0;
    public float pulse = 1f;
    Vector3[] corners;
    Transform target;
    public GameObject moveAlongPrefab;

    public void Begin(Transform t)
    {
        // Calling Begin again with the same target does not restart the pulse timing.
        if (target == t) return;
        target = t;
        path = new NavMeshPath();
        StopAllCoroutines();
        StartCoroutine(PulseRoutine());
    }
    public static void Go(SceneTag scene, string label)
    {
        if (instance == null)
        {
            instance = Instantiate(GraphicsLibrary.Get().navigationMagic).GetComponent<NavigationMagic>();
            instance.gameObject.name = label;
        }
        var i = SceneData.instance.GetSceneConnection(scene);
        // Scene connections with a door aim at the door's entrance point rather than at the
        // connection's own transform.
        var tr = i.door == null ? i.transform : DoorEntranceTransform(i.door);
        instance.Begin(tr);
    }

    private static Transform DoorEntranceTransform(DoorHelper door)
    {
        try
        {
            return door.EnterFromHere();
        }
        catch
        {
            // If EnterFromHere throws, the door's own transform is used instead.
            return door.transform;
        }
    }

    public static void Go(Transform target, string label)
    {
        if (instance == null)
        {
            instance = Instantiate(GraphicsLibrary.Get().navigationMagic).GetComponent<NavigationMagic>();
            instance.gameObject.name = label;
        }
        instance.Begin(target);
    }

    public static void End(string label)
    {
        if (instance == null) return;
        if (instance.gameObject.name != label) return;
        instance.StopAllCoroutines();
        Destroy(instance.gameObject);
    }

    IEnumerator PulseRoutine()
    {
        while (true)
        {
            Pulse();
            yield return new WaitForSeconds(pulse);
        }
    }
    void Pulse()
    {
        if (target == null) return;
        NavMesh.CalculatePath(Player.instance.transform.position, target.position, NavMesh.AllAreas, path);
        // Partial or invalid paths produce no arrow on that pulse; the next pulse tries again.
        if (path.status != NavMeshPathStatus.PathComplete) return;
        corners = path.corners;
        if (corners.Length == 0) return;
        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] += Vector3.up * offset;
        }
        corners = Bezier.SmoothLine(corners, 0.3f);
        // The arrow is spawned at the first smoothed point, which is also where Go places it.
        ShootArrow(corners[0]).Go(corners);
    }
    public MoveAlong ShootArrow(Vector3 pos)
    {
        return Instantiate(moveAlongPrefab, pos, Quaternion.identity).GetComponent<MoveAlong>();
    }
}
