using System.Collections;
using UnityEngine;

/// <summary>
/// Drops items into the world as NewPhysicsPickups, one pickup per item. Drops meant for a scene
/// the player is not in are logged in that scene's RegionLog and spawned when it next loads.
/// </summary>
public class PickupSpawner : ManagerSingleton<PickupSpawner>
{
    /// <summary>
    /// While set (the reconstitooter), pickups are spat forward along NumberLibrary.spitCurve
    /// instead of being thrown by physics.
    /// </summary>
    public static bool useSpitCurve;

    /// <summary>
    /// Headings in degrees (around Y) for the pickups of the next explosion only, one per item;
    /// cleared once used.
    /// </summary>
    [System.NonSerialized]
    public float[] degreesOverride;

    const float spitTime = 0.5f;

    /// <summary>
    /// Throws count pickups of item out from position with the given force. A scene other than
    /// the current one (and not notApplicable) only logs the drop there. Pickups become
    /// collectable after timeTilReady; autoPickup makes them head for the player at once. Only
    /// wild drops that are not auto-collected count as foraged when picked up.
    /// </summary>
    public void ItemExplosion_New(CollectableItem item, int count, Vector3 position, float force, SceneTag scene = SceneTag.notApplicable, bool wild = false, float timeTilReady = 1f, bool autoPickup = false)
    {
        float[] headings = degreesOverride;
        degreesOverride = null;

        if (item == null || count <= 0)
            return;

        if (scene != SceneTag.notApplicable && scene != ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            RegionLog log = RegionLog.Get(scene);
            if (log == null)
            {
                Debug.LogError("no region log for " + scene + ", dropped " + count + " " + item.name);
                return;
            }
            log.BackgroundExplosion(new RegionData.BackgroundPickupGroup(item, position, count));
            return;
        }

        for (int i = 0; i < count; i++)
        {
            float heading = headings != null && i < headings.Length ? headings[i] : Random.Range(0f, 360f);
            NewPhysicsPickup p = MakePickup(item, position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), 0f);
            p.dontLog = autoPickup || !wild;
            p.distanceBasedTrigger = !autoPickup;
            p.Init(timeTilReady);

            Vector3 dir = Quaternion.Euler(0f, heading, 0f) * Vector3.forward;
            if (useSpitCurve)
            {
                StartCoroutine(Spit(p, position, position + dir * (1f + force * 2f)));
            }
            else if (force > 0f)
            {
                p.noDrop = false;
                p.rb.isKinematic = false;
                p.rb.AddForce((dir + Vector3.up).normalized * force, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Moves the pickup from start to end over half a second, lifted by the spit curve.
    /// </summary>
    IEnumerator Spit(NewPhysicsPickup p, Vector3 start, Vector3 end)
    {
        AnimationCurve curve = NumberLibrary.Get() == null ? null : NumberLibrary.Get().spitCurve;
        float t = 0f;
        while (t < 1f && p != null)
        {
            t = Mathf.Min(1f, t + Time.deltaTime / spitTime);
            float lift = curve == null ? 0f : curve.Evaluate(t);
            p.transform.position = Vector3.Lerp(start, end, t) + Vector3.up * lift;
            yield return null;
        }
    }

    /// <summary>
    /// A pickup of item dropped at the given pose (it falls from there), sized like the item in
    /// the world; a scale above zero then scales it. It can be collected after a second.
    /// </summary>
    public static NewPhysicsPickup CreatePickup(CollectableItem item, Vector3 position, Quaternion rotation, float scale)
    {
        NewPhysicsPickup p = MakePickup(item, position, rotation, scale);
        p.noDrop = false;
        p.Init(1f);
        return p;
    }

    static NewPhysicsPickup MakePickup(CollectableItem item, Vector3 position, Quaternion rotation, float scale)
    {
        GameObject go = new GameObject("PhysicsPickup_" + (item == null ? "null" : item.name));
        go.transform.position = position;
        go.transform.rotation = rotation;

        if (item != null)
        {
            GameObject m = item.RenderInWorld();
            m.transform.SetParent(go.transform, false);
            MeshRenderer mr;
            if (m.TryGetComponent(out mr) && mr.bounds.size.magnitude > 0f)
                item.SetWorldSize(mr);
        }
        if (scale > 0f)
            go.transform.localScale = Vector3.one * scale;

        go.AddComponent<BoxCollider>();
        Rigidbody rb = go.AddComponent<Rigidbody>();
        NewPhysicsPickup p = go.AddComponent<NewPhysicsPickup>();
        p.item = item;
        p.rb = rb;
        return p;
    }

    /// <summary>
    /// Re-creates a logged pickup where it was saved when its scene loads. With alreadyLogged it
    /// keeps its log entry instead of logging itself again.
    /// </summary>
    public static NewPhysicsPickup CreatePickup(RegionLog.PhysicsPickupData data, bool alreadyLogged)
    {
        NewPhysicsPickup p = MakePickup(data.item, data.position, Quaternion.Euler(data.rotation), 0f);
        p.itemVariation = data.itemVariationIfApplicable;
        if (alreadyLogged)
            p.LoadedFrom(data);
        p.Init(1f);
        return p;
    }
}
