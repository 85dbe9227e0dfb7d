/*
 * Lighting schedule for one day. Tag pairs list the weather and scene combinations it serves, and
 * chunks split the day's time into spans, each with a lighting setting, an optional interior
 * artificial setting and environment particles. GetCurrent finds the chunk covering a time, and
 * that chunk's fade helpers describe the ramps at its edges. Setting blends exterior and interior
 * lighting by a lights-on amount into a per-chunk LightingSettings and ramp texture that are
 * created once and then reused.
 */
using System;
using UnityEngine;
public class DaySchedule : ScriptableObject
{
    public TagPair[] tags;
    public DayChunk[] chunks;
    public float lightingIntensityMultiplier = 1f;
    /// <summary>
    /// Both bounds are inclusive. With chunks 0-100 and 100-200, time 100 returns the first chunk,
    /// and a time no chunk covers gives -1.
    /// </summary>
    public int GetCurrent(int time)
    {
        for(int i = 0; i < this.chunks.Length; i++)
        {
            if(time >= this.chunks[i].start && time <= this.chunks[i].end)
            {
                return i;
            }
        }
        return -1;
    }


    [Serializable]
    public class TagPair
    {
        public GameManager.DayTag weather;
        public LightingSceneTag sceneTag;   
    }
    [Serializable]
    public class DayChunk
    {
        public int start;
        public int end;
        public int fadeInEnd;
        public int fadeOutBegin;
        public LightingSettings setting;
        public LightingSettings interior_artificialLighting;
        public EnviroParticles particles;
        public bool hide;

        /// <summary>
        /// Shared by every chunk and built on first use by EmptyParticles.
        /// </summary>
        [NonSerialized] private static EnviroParticles_Val[] emptyParticles;
        /// <summary>
        /// Scratch object created on first blend and overwritten by every later blend, so a caller
        /// holding the returned settings sees them change.
        /// </summary>
        private LightingSettings lerped;
        private Texture2D runtimeRamp;
        public EnviroParticles_Val[] FullParticles()
        {
            if(this.particles == null)
            {
                return EmptyParticles();
            }

            return this.particles.FullParticles();
        }
        /// <summary>
        /// Builds one zero-amount entry per EnviroParticles_Tag, indexed by the tag's integer
        /// value, then returns the same cached array on every call. Changing an entry changes it
        /// for all chunks.
        /// </summary>
        public static EnviroParticles_Val[] EmptyParticles()
        {
            if(emptyParticles != null)
            {
                return emptyParticles;
            }
            emptyParticles = new EnviroParticles_Val[Enum.GetNames(typeof(EnviroParticles_Tag)).Length];
            for(int i = 0; i < emptyParticles.Length; i++)
            {
                emptyParticles[i] = new EnviroParticles_Val();
                emptyParticles[i].tag = (EnviroParticles_Tag)i;
                emptyParticles[i].amount = 0f;
            }
            return emptyParticles;
        }

        /// <summary>
        /// fadeInEnd is an offset from start. With start 600 and fadeInEnd 30, any time below 630
        /// counts as fading in.
        /// </summary>
        public bool FadingIn(int time)
        {
            if(time < this.start + this.fadeInEnd)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// fadeOutBegin is added to end, so a negative offset starts the fade before end. With end
        /// 1800 and fadeOutBegin -30, any time above 1770 counts as fading out.
        /// </summary>
        public bool FadingOut(int time)
        {
            if (time > this.end + this.fadeOutBegin)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Rises from 0.5 at start to 1 at start+fadeInEnd. With start 600, fadeInEnd 30 and time
        /// 615: 15/30*0.5+0.5 = 0.75. A fadeInEnd of 0 gives a float division by zero, not an
        /// exception.
        /// </summary>
        public float FadeInValue(int time)
        {
            return (((time - this.start)*1f) / (this.fadeInEnd*1f))*0.5f + 0.5f;
        }
        /// <summary>
        /// Measured from end with the same shape. With end 1800, fadeOutBegin -30 and time 1785:
        /// (-15/-30)*0.5+0.5 = 0.75, which goes from 1 at 1770 down to 0.5 at 1800.
        /// </summary>
        public float FadeOutValue(int time)
        {
            return (((time - this.end) * 1f) / (this.fadeOutBegin * 1f)) * 0.5f + 0.5f;
        }
        /// <summary>
        /// Uses the exterior setting when no LightingSystem exists, when lightsOn is 0.1 or less,
        /// or when no interior setting is assigned. Above 0.9 it uses the interior setting
        /// directly. In between it blends the two, so 0.5 lands halfway, into the cached lerped
        /// object and a ramp texture copied once from the system's template.
        /// </summary>
        public LightingSettings Setting(float lightsOn)
        {
            if(LightingSystem.instance == null)
            {
                return this.setting.GetSetting();
            }
            else if(lightsOn <= 0.1f || this.interior_artificialLighting == null)
            {
                return this.setting.GetSetting();
            }
            else if(lightsOn > 0.9f)
            {
                return this.interior_artificialLighting.GetSetting();
            }
            if(this.lerped == null)
            {
                this.lerped = ScriptableObject.CreateInstance<LightingSettings>();
            }
            if (this.runtimeRamp == null)
            {
                this.runtimeRamp = UnityEngine.Object.Instantiate<Texture2D>(LightingSystem.instance.templateRamp);
            }
            return DayChunk.LerpedLighting(this.lerped, this.setting.GetSetting(), this.interior_artificialLighting.GetSetting(), lightsOn, this.runtimeRamp);
        }
        /// <summary>
        /// Blends each listed field linearly, except fogMode, which switches from A to B at 0.5.
        /// Fog distances are blended only when the chosen mode is nonzero; otherwise applyTo keeps
        /// its earlier distances. Mutates applyTo and returns it.
        /// </summary>
        public static LightingSettings LerpedLighting(LightingSettings applyTo, LightingSettings tweenA, LightingSettings tweenB, float lerpValue, Texture2D runtimeRamp)
        {
            applyTo.lightColor = Color.Lerp(tweenA.lightColor, tweenB.lightColor, lerpValue);
            applyTo.lightIntensity = Mathf.Lerp(tweenA.lightIntensity, tweenB.lightIntensity, lerpValue);

            applyTo.ambientSkyColor = Color.Lerp(tweenA.ambientSkyColor, tweenB.ambientSkyColor, lerpValue);
            applyTo.ambientEquatorColor = Color.Lerp(tweenA.ambientEquatorColor, tweenB.ambientEquatorColor, lerpValue);
            applyTo.ambientGroundColor = Color.Lerp(tweenA.ambientGroundColor, tweenB.ambientGroundColor, lerpValue);
            applyTo.correctionRamp = LightingSystem.LerpedRamp_S(tweenA.correctionRamp, tweenB.correctionRamp, lerpValue, runtimeRamp);
            applyTo.fogColor = Color.Lerp(tweenA.fogColor, tweenB.fogColor, lerpValue);

            applyTo.playerLightIntensity = Mathf.Lerp(tweenA.playerLightIntensity, tweenB.playerLightIntensity, lerpValue);
            applyTo.skyBoxTint = Color.Lerp(tweenA.skyBoxTint, tweenB.skyBoxTint, lerpValue);
            applyTo.skyBoxExposure = Mathf.Lerp(tweenA.skyBoxExposure, tweenB.skyBoxExposure, lerpValue);

            applyTo.skyboxTint_interior = Color.Lerp(tweenA.skyboxTint_interior, tweenB.skyboxTint_interior, lerpValue);
            applyTo.skyboxExposure_interior = Mathf.Lerp(tweenA.skyboxExposure_interior, tweenB.skyboxExposure_interior, lerpValue);

            applyTo.blossom = Mathf.Lerp(tweenA.blossom, tweenB.blossom, lerpValue);
            applyTo.snowyFactor = Mathf.Lerp(tweenA.snowyFactor, tweenB.snowyFactor, lerpValue);
            applyTo.emissiveVal = Mathf.Lerp(tweenA.emissiveVal, tweenB.emissiveVal, lerpValue);
            applyTo.swatchSaturation = Mathf.Lerp(tweenA.swatchSaturation, tweenB.swatchSaturation, lerpValue);
            applyTo.fogMode = (lerpValue < 0.5) ? tweenA.fogMode : tweenB.fogMode;
            applyTo.tintVal = Color.Lerp(tweenA.tintVal, tweenB.tintVal, lerpValue);
            if (applyTo.fogMode != 0)
            {
                applyTo.fogStartDistance = Mathf.Lerp(tweenA.fogStartDistance, tweenB.fogStartDistance, lerpValue);
                applyTo.fogEndDistance = Mathf.Lerp(tweenA.fogEndDistance, tweenB.fogEndDistance, lerpValue);
            }

            return applyTo;
        }
    }
}
