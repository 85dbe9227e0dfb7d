/*
 * Shows two indicators that track the player's left shoulder on screen: a no-water icon and a
 * watering-can level meter. Each Show method starts a routine that fades the asset in. AssetFollow
 * keeps the asset on the shoulder's screen position for one second longer than the display time.
 * The routine then fades the asset out and deactivates it. Positions come from the main camera,
 * divided by the canvas scale factor and clamped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class UI_FarmingIndicators : UI_Panel, IRecordInstance
{
	public static UI_FarmingIndicators instance;

	public Vector3 worldOffset;
	public Vector3 screenOffset;

	public RectTransform noWater;
	public RectTransform waterLevelMeter;
	
	Camera cam;
	public Canvas canvas;

	Vector3 sp = Vector3.zero;

	public UI_LinearMeter meter;

	public void RecordInstance()
    {
		instance = this;
    }

	public void ShowWaterLevelOnWateringCan(int waterLevel, float duration, int oldWaterLevel, int maxCapacity)
    {
		Transform shoulder = GetShoulder();

		StartCoroutine(ShowWaterLevelRoutine(duration, shoulder, waterLevel, oldWaterLevel, maxCapacity));
	}

    public Transform GetShoulder()
    {
		// Fixed bone path under the player; Find returns null if the path is absent.
		return Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/LeftShoulder");
	}

	public void ShowNoWater(float duration)
    {
		StartCoroutine(ShowNoWaterRoutine(duration, GetShoulder()));
    }

	IEnumerator ShowNoWaterRoutine(float duration, Transform worldObject)
    {
		RectTransform asset = noWater;
		asset.gameObject.SetActive(true);
		CanvasGroup cg = asset.GetComponent<CanvasGroup>();
		cg.alpha = 0;

		cg.ZKalphaTo(1, 0.3f).start();

		// Follows for duration + 1 so the 0.3s fade and 0.4s wait keep tracking too.
		StartCoroutine(AssetFollow(asset, duration + 1, worldObject));

		yield return new WaitForSeconds(duration);
		cg.ZKalphaTo(0, 0.3f).start();
		yield return new WaitForSeconds(0.4f);
		asset.gameObject.SetActive(false);
	}

	IEnumerator ShowWaterLevelRoutine(float duration, Transform worldObject, int level, int oldLevel, int maxCapacity)
    {
		RectTransform asset = waterLevelMeter;
		asset.gameObject.SetActive(true);
		CanvasGroup cg = asset.GetComponent<CanvasGroup>();
		cg.alpha = 0;

		cg.ZKalphaTo(1, 0.3f).start();

		StartCoroutine(AssetFollow(asset, duration + 1, worldObject));

		// Waits out the fade-in, snaps the meter to the old level, then sets the new one so the
		// change is visible. The later wait subtracts the same 0.3s.
		yield return new WaitForSeconds(0.3f);
		meter.HardSet(oldLevel, maxCapacity);
		meter.SetValues(level, maxCapacity);

		yield return new WaitForSeconds(duration - 0.3f);
		cg.ZKalphaTo(0, 0.3f).start();
		yield return new WaitForSeconds(0.4f);
		asset.gameObject.SetActive(false);
	}

	/// <summary>
	/// Position updates after each yield, timed with scaled Time.time.
	/// </summary>
	IEnumerator AssetFollow(RectTransform asset, float duration, Transform worldObject)
    {
		float startTime = Time.time;
		while (Time.time <= startTime + duration)
        {
			yield return null;
			asset.anchoredPosition = ScreenPosition(worldObject.position) + screenOffset;
		}
    }

	Vector3 ScreenPosition(Vector3 worldPosition, bool clamp = true)
    {
		if (!cam) cam = Camera.main;
		if (!cam) return new Vector3(0, 0, 0);
		// Dividing by scaleFactor turns screen pixels into canvas units; without a camera the
		// result is the origin.
		Vector3 v = cam.WorldToScreenPoint(worldPosition + worldOffset) / canvas.scaleFactor;
		if (clamp)
		{
			// Clamped to 0–1920 horizontally and 0–1080 vertically.
			v.x = Mathf.Clamp(v.x, 0, 1920);
			v.y = Mathf.Clamp(v.y, 0, 1080);
			return v;
		}
		return v;
    }
}
