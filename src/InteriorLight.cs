/*
 * Each frame, reports to LightingSystem the inverse of this object's distance to the player, e.g.
 * 0.25 at 4 units.
 */
using UnityEngine;

public class InteriorLight : MonoBehaviour
{
    void Update()
    {
        if (LightingSystem.instance == null || !Player.HasInstance)
            return;

        LightingSystem.instance.LightImHere(1.0f / Vector3.Distance(transform.position, Player.instance.transform.position));
    }
}
