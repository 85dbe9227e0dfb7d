/*
 * Stores one lighting preset as an asset: light, ambient, fog, skybox, interior skybox and effect
 * values. Through GetSetting it can hand back a seasonal override asset instead of itself when the
 * date calls for one. Callers should read values from GetSetting's result, not from this asset
 * directly, so that the seasonal presets take effect.
 */
using UnityEngine;
using LaundryBear;

[CreateAssetMenu(menuName = "Data/Lighting Data", fileName = "New Lighting Settings")]
public class LightingSettings : ScriptableObject {
    public enum FogMode { ignore, linear, exponential, exponentialSquared }

    public Color lightColor;
    /// <summary>
    /// ColorUsage(true, true) shows the alpha channel and allows HDR values above 1 in the
    /// inspector colour picker.
    /// </summary>
    [ColorUsage(true, true)] public Color tintVal = Color.white;
    public float lightIntensity, swatchSaturation = 1;

    [ColorUsage(true, true)] public Color ambientSkyColor, ambientEquatorColor, ambientGroundColor;

    public float fogStartDistance = 10;
    public float fogEndDistance = 200;
    public Texture2D correctionRamp;
    public Color fogColor;

    public Color skyBoxTint;
    public float skyBoxExposure;

    public Color skyboxTint_interior;
    public float skyboxExposure_interior;

    public float playerLightIntensity;
    public float blossom;
    public float stars;
    public float snowyFactor;
    public float emissiveVal;
    public FogMode fogMode;

    public LightingSettings override_halloween;
    public LightingSettings override_winter;
    public LightingSettings override_spring;

    /// <summary>
    /// Checks Halloween first, then winter, then spring, and returns the first override that is
    /// assigned. A null override moves on to the next check, and this asset is returned when none
    /// applies. An override's own overrides are never consulted. Winter and spring are skipped
    /// while LightingSystem reports an interior.
    /// </summary>
    public LightingSettings GetSetting() {
        if(GameManager.HalloweenDate(true)) {
            bool onHill = false;
            GameManager gm;
            // If no GameManager service is registered, onHill stays false and the Halloween
            // override still applies.
            if(ServiceLocator.TryGetService<GameManager>(out gm)) {
                if(ServiceSingleton<GameManager>.I().currentScene == SceneTag.pantsabearHill) {
                    onHill = true;
                }
            }

            if(!onHill) {
                if(override_halloween != null) return override_halloween;
            }
        }

        if(GameManager.FestiveDate(true) && !LightingSystem.SInterior()) if(override_winter != null) return override_winter;
        if (GameManager.SpringDate() && !LightingSystem.SInterior()) if (override_spring != null) return override_spring;

        return this;
    }
}
