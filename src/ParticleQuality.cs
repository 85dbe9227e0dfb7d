using UnityEngine;

public class ParticleQuality : MonoBehaviour
{
    int startMaxParticles;
    ParticleSystem pc;

    void OnEnable()
    {
        pc = GetComponent<ParticleSystem>();
        // The prefab's own limit is captured on each enable, so the ratio is applied to the
        // current value rather than stacked.
        startMaxParticles = pc.maxParticles;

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
