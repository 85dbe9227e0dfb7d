/*
 * Periodically places a wind blower at a random spot, reusing a pooled blower marked dead before
 * instantiating a new one. Update fires a blast whenever Time.time passes nextBlast, then
 * schedules the next one after frequency.Get(); as nextBlast starts at 0, the first blast is not
 * delayed. Positions come either from a randomly chosen radius object or from a box defined by
 * instanceRegion.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Controls wind.
/// </summary>
public class WindController : MonoBehaviour
{
    public static WindController instance;

    public NumberLibrary.MinMax frequency;

    public GameObject blowTrailPrefab;

    public float blowerLife = 10f;

    private List<WindBlower> blowTrails;

    public Transform instanceRegion;

    private float nextBlast;

    public bool useRadii;

    public GameObject[] radii;

    private void Start()
    {
        // instance is only assigned in Start, so it is null until this object's Start has run.
        instance = this;
    }

    private void Update()
    {
        if (Time.time > nextBlast) {
            Blower();
            nextBlast = Time.time + frequency.Get();
        }
        
    }

    private void Blower()
    {

        var deadBlower = GetDeadBlower();

        // Unity's bool conversion treats a missing blower as false, so a new one is spawned only
        // when no pooled blower is dead.
        if (!deadBlower) {
            InstanceNewBlower(blowerLife);
        }
        else
        {
            ReloadDeadBlower(deadBlower, blowerLife);
        }
    }

    private WindBlower GetDeadBlower()
    {
        if (blowTrails == null) {
            return null;
        }

        // Returns the first dead blower found; a list that was never created means nothing has
        // spawned yet.
        foreach (var b in blowTrails)
        {
            if (b.dead) {
                return b;
            }
        }

        return null;
    }

    private void ReloadDeadBlower(WindBlower b, float lifeTime)
    {
        b.transform.position = PositionInsideInstanceRegion();
        b.Go(lifeTime);
    }

    private Vector3 PositionInsideInstanceRegion()
    {
        if (useRadii) {
            var r = radii[Random.Range(0, radii.Length)];
            // The radius is half the object's world x scale, so an x scale of 4 gives radius 2.
            return HelperMonkey.GetRandomPositionInsideRadius(r.transform.position, r.transform.lossyScale.x * 0.5f);
        }
        Vector3 worldPos = instanceRegion.position;

        Vector3 scale = instanceRegion.localScale;

        // Picks a point in a box centred on instanceRegion's position and sized by its local
        // scale, ignoring rotation; position (10, 0, 0) with scale (4, 2, 4) gives x from 8 to 12.
        worldPos.x += Random.Range(0, scale.x);
        worldPos.y += Random.Range(0, scale.y);
        worldPos.z += Random.Range(0, scale.z);


        worldPos -= scale * 0.5f;

        return worldPos;

    }

    private void InstanceNewBlower(float lifeTime)
    {
        GameObject i = Instantiate(blowTrailPrefab, PositionInsideInstanceRegion(), Quaternion.identity);
        if (blowTrails == null) {
            blowTrails = new List<WindBlower>();
        }
        // blowTrailPrefab must carry a WindBlower, which is added to the pool and started with the
        // given life.
        WindBlower wind = i.GetComponent<WindBlower>();
        blowTrails.Add(wind);

        wind.Go(lifeTime);
    }
}
