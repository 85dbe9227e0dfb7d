using UnityEngine;

[RequireComponent (typeof (Light))]
public class LightQuality : MonoBehaviour
{
    
    private Light light;
    private Texture cookie;

    /// <summary>
    /// Keeps the authored cookie, captured on the first enable, so it can be put back when
    /// quality rises again.
    /// </summary>
    private void OnEnable()
    {
        if (light == null)
        {
            light = GetComponent<Light>();
            cookie = light.cookie;
        }
        SetParticleQuality();
        UI_Settings.QualityLevelChanged += SetParticleQuality;
    }

    private void OnDisable()
    {
        UI_Settings.QualityLevelChanged -= SetParticleQuality;
    }

    void SetParticleQuality()
    {
        int level = QualitySettings.GetQualityLevel();
        
        if (cookie != null)
        {
            // The cookie is used only at quality level 5 and above.
            light.cookie = level >= 5 ? cookie : null;
        }
    }
}
