/*
 * Expands a sparse list of tagged particle amounts into a dense array with one slot per
 * EnviroParticles_Tag value. Tags not listed stay at 0. EnviroParticles_Props groups the prefab
 * and placement options for a particle effect.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class EnviroParticles : ScriptableObject
{
    public EnviroParticles_Val[] particles;

    [NonSerialized] EnviroParticles_Val[] fullParticles;
    /// <summary>
    /// Builds a new array on each call. The slot index is the tag's integer value, so tags must run
    /// 0 to n-1. If a tag is listed twice, the later entry's amount wins.
    /// </summary>
    public EnviroParticles_Val[] FullParticles() {
        fullParticles = null;
        if(fullParticles != null) return fullParticles;

        fullParticles = new EnviroParticles_Val[Enum.GetNames(typeof(EnviroParticles_Tag)).Length];
        for(int i = 0; i < fullParticles.Length; i++) {
            fullParticles[i] = new EnviroParticles_Val();
            fullParticles[i].tag = (EnviroParticles_Tag)i;
            fullParticles[i].amount = 0;
        }

        for(int i = 0; i < particles.Length; i++) {
            int index = (int)particles[i].tag;
            fullParticles[index].amount = particles[i].amount;
        }
        return fullParticles;
    }
}

[Serializable] public class EnviroParticles_Val {
    public EnviroParticles_Tag tag;
    public float amount;
}

[Serializable] public class EnviroParticles_Props {
    public enum Tag {
        rain, fireflies, snow, lightning, spookyFireflies,
        stormyRain, interiorRain, interiorStormyRain
    }
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name still load into this one.
    /// </summary>
    [FormerlySerializedAs("effect")] public GameObject prefabToUse;
    public bool followPlayer;
    [FormerlySerializedAs("ignoreIfInBuilding")]
    public bool ignoreIfIndoor;
    public float verticalOffset;
}
