/*
 * Moves a highlight circle each frame, either onto an anchor rect set by MatchThis or onto a fixed
 * matchPosition given in 1920×1080 screen units and mapped through the UI camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LookAtThis : UI_Panel, IRecordInstance
{
	public static UI_LookAtThis instance;
	
	public RectTransform circle;
	
	public RectTransform match;
	public bool matchTransform;
	public Vector3 matchPosition;

	public CanvasGroup canvasAlpha;

	public void RecordInstance()
	{
		instance = this;
	}

	public void MatchThis(RectTransform anchor)
	{
		match = anchor;
		matchTransform = true;
	}

	private void Update()
	{
		if(match != null && matchTransform)
		{
			circle.transform.position = match.position;
			// The z value is reset to 0 after copying the world position so that the circle stays
			// on the canvas plane.
			circle.anchoredPosition3D = new Vector3(circle.anchoredPosition3D.x, circle.anchoredPosition3D.y, 0);
		}
		else
		{
			var cam = ManagerSingleton<UIManager>.instance.UICam ();
			// matchPosition is scaled into viewport units: (960, 540) becomes (0.5, 0.5), the
			// screen centre, at any resolution.
			var newMatchPosition = new Vector3 (matchPosition.x / 1920f, matchPosition.y / 1080f);

			circle.transform.position = cam.ScreenToWorldPoint (cam.ViewportToScreenPoint (newMatchPosition));

			var temp = circle.anchoredPosition3D;

			temp.z = 0;
			circle.anchoredPosition3D = temp;
		}
	}

	public static void CloseIfOpen()
	{
		if(instance == null)
		{
			return;
		}

		if(instance.closing)
		{
			return;
		}

		instance.BeginClose();
	}

	public void OverrideSizeAndColour(Color color, float size, float alpha = 0.4f)
	{
		// Every child Image is tinted, the circle included.
		Image[] images = GetComponentsInChildren<Image>();

		foreach(var i in images)
		{
			i.color = color;
		}

		SinScaleAnimate anim = GetComponentInChildren<SinScaleAnimate>();
		anim.offset = size;

		canvasAlpha.alpha = alpha;
	}
}
