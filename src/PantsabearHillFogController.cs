/*
 * Maps player height to fog density. The player's y is normalized between height.min and
 * height.max and clamped, then density is lerped between density.min and density.max. Fog is
 * switched on only when that density reaches minFog. For example, heights 0–10 and densities
 * 0.01–0.05 give 0.03 at y 5.
 */
using UnityEngine;

public class PantsabearHillFogController : MonoBehaviour
{
    public NumberLibrary.MinMax height;
    public NumberLibrary.MinMax density;

    public float fog;
    public float minFog;

    void Start()
    {
        
    }

    void Update()
    {
        if (!Player.HasInstance) {
            return;
        }

        float normalizedDensity = (Player.instance.transform.position.y - height.min) / (height.max - height.min);
        normalizedDensity = Mathf.Clamp01(normalizedDensity);
        fog = Mathf.Lerp(density.min, density.max, normalizedDensity);
        RenderSettings.fogDensity = fog;
        RenderSettings.fog = fog >= minFog;
    } 
}
