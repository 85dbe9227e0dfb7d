/*
 * Switches window, streetlight and interior-light objects between day and night looks based on the
 * game's time-of-day ticks. Once a second, Tick compares the current lit state with IsNight and
 * acts only on a change. TryToIluminate then swaps materials, toggles the halo and light objects,
 * and can start a timed fade. Update then uses that fade to interpolate the light's intensity.
 */
using UnityEngine;
using System;

public class IluminateAtNight2 : MonoBehaviour {

	public enum Type {
		window, streetlight, interiorLight
	}

	public Type type;
	public GameObject haloIfApplicable;

	Renderer rendrur;
	bool iluminated;
	[NonSerialized]
	float nextTick;

	public bool useOverrideTime;
	public float nightStartOverride;
	public float nightEndOverride;
	public GameObject light;

    private Light mLight;
	private float lightDefaultValue;
    public float lightLerpTimeInSeconds = -1;
	Timer mLightIntensityFadeTimer = new Timer();
	void Awake () {
		if (light != null) {
			mLight = light.GetComponent<Light>();
			// The inspector intensity is kept so that fades can return the light to it.
			lightDefaultValue = mLight == null ? 0 : mLight.intensity;

            // iluminated is still false here, so the light always starts inactive until Start sets
            // the real state.
            light.SetActive(iluminated);
		}
	}
	// Use this for initialization
	void Start () {
		rendrur = GetComponent<Renderer>();
		TryToIluminate(IsNight(), 100);
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time > nextTick) {
			nextTick = Time.time + 1;
			Tick();
		}
		if (mLightIntensityFadeTimer.active) {
			mLightIntensityFadeTimer.OnTick();
			if (!mLightIntensityFadeTimer.IsFinished(false)) {
				// Turning on goes from 0 to the default intensity, and turning off goes the other
				// way.
				var valueFrom = iluminated ? 0 : (lightDefaultValue);
				var valueTo = iluminated ? (lightDefaultValue) : 0;

				mLight.intensity = Mathf.Lerp(valueFrom, valueTo, mLightIntensityFadeTimer.GetCompletePercent());
			}
		}
	}

	bool IsNight () {
		if (ServiceSingleton<GameManager>.instance == null) {
			return false;
		}
		
		float s = 0;
		float e = 0;
		if(useOverrideTime){
			s = nightStartOverride;
			e = nightEndOverride;
		}else{		
			if (type == Type.window || type == Type.interiorLight) {
				s = 60 * 21.4f;
				e = 120;
			}
			if (type == Type.streetlight) {
				s = 60 * 21.4f;
				e = 300;
			}
		}
		// Night wraps across midnight: it is any time after the start or before the end. With the
		// defaults, a tick value of 200 counts as night for a streetlight (below 300) but not for
		// a window (not below 120).
		if (ServiceSingleton<GameManager>.I().timeOfDayInTicks > s || ServiceSingleton<GameManager>.I().timeOfDayInTicks < e) {
			return true;
		}
		return false;
	}

	void Tick () {
		if (iluminated && IsNight()) { return; }
		if (!iluminated && !IsNight()) { return; }
		TryToIluminate(IsNight(), (type == Type.interiorLight) ? 100 : 20);
    }

	void TryToIluminate(bool toggle, float chance) {
		iluminated = toggle;

		if (type != Type.interiorLight) {
			if (iluminated) {
				// Streetlights always take the first lit material. Windows take a random one, so
				// neighbouring windows can differ.
				rendrur.sharedMaterial = GraphicsLibrary.Get().iluminatedMats[type == Type.streetlight ? 0 : UnityEngine.Random.Range(0, GraphicsLibrary.Get().iluminatedMats.Length)];
			} else {
				rendrur.sharedMaterial = GraphicsLibrary.Get().dayTimeWindowMat;
			}
		}
		if (type == Type.streetlight || type == Type.interiorLight) {
			if (haloIfApplicable != null) {
				haloIfApplicable.SetActive(iluminated);
			}
			if (light.activeSelf != iluminated) {
				// A negative lerp time, the default, switches the light instantly with no fade.
				if (lightLerpTimeInSeconds < 0) {
                    light.SetActive(iluminated);
                } else {
					if(mLight != null) {
						mLightIntensityFadeTimer.StartTimer(lightLerpTimeInSeconds, false);
                        mLight.intensity = iluminated ? 0 : (lightDefaultValue);

						light.SetActive(iluminated);
					}                    
                }
            }
		}
	}
}
