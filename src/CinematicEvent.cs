using UnityEngine;

/// <summary>
/// Sits on a prefab that plays a short scripted moment (an ooblet being harvested): the routine
/// that spawned it asks it to play its particles, and when the routine is over the prefab removes
/// itself.
/// </summary>
public class CinematicEvent : MonoBehaviour
{
    public ParticleSystem[] particleEffects;

    /// <summary>
    /// Plays the listed particle systems, or every one under the prefab when none are listed.
    /// </summary>
    public void PlayParticleEffects()
    {
        ParticleSystem[] ps = (particleEffects != null && particleEffects.Length > 0) ? particleEffects : GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < ps.Length; i++)
        {
            if (ps[i] == null)
                continue;
            ps[i].gameObject.SetActive(true);
            ps[i].Play();
        }
    }

    public void RoutineEnded()
    {
        Destroy(gameObject);
    }
}
