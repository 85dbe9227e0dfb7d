using UnityEngine;

public class ParticleQuality : MonoBehaviour
{
    int startMaxParticles;
    ParticleSystem pc;

    void OnEnable()
    {
        // The prefab's own limit is captured on the first enable, so the ratio is applied to
        // that value rather than stacked.
        if (pc == null)
        {
            pc = GetComponent<ParticleSystem>();
            startMaxParticles = pc.maxParticles;
        }

        SetParticleQuality();

        UI_Settings.QualityLevelChanged += SetParticleQuality;
    }

    void OnDisable()
    {
        UI_Settings.QualityLevelChanged -= SetParticleQuality;
    }

    void SetParticleQuality()
    {
        // particleQualitySettings needs one entry per quality level, or this indexing throws.
        float maxParticleRatio = GraphicsLibrary.Get().particleQualitySettings[QualitySettings.GetQualityLevel()].maxParticleRatio;

        pc.maxParticles = (int)(startMaxParticles * maxParticleRatio);
    }
}
