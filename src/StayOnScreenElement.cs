/*
 * Keeps a UI rect inside the screen by turning a world position into screen space and passing it,
 * with the size, padding and offset settings, to HelperMonkey.StayOnScreen. With autoUpdate set,
 * Update repeats this every frame through the UI camera.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas), typeof(CanvasScaler))]
public class StayOnScreenElement : MonoBehaviour 
{
	public bool dontOverlapTargetPos;

	public bool autoUpdate;

	// Components to reposition.
	public RectTransform moveableRectTr;
	public RectTransform sizeRectTr;
	// Sizing And Padding.
	public Vector2 additionalSizing;
	public Vector2 padding;
	public Vector2 offset;
	// Canvas and scaler.
	public Canvas mCachedCanvas;
	public CanvasScaler mCachedScaler;

	Vector3 targetPos;

	void Awake()
	{
		mCachedCanvas = GetComponent<Canvas>();
		mCachedScaler = GetComponent<CanvasScaler>();

		// Needs moveableRectTr assigned before Awake; this start position is the point that
		// autoUpdate keeps using.
		targetPos = moveableRectTr.position;
	}

	public void UpdatePositionWorldCam(Vector3 worldPos)
	{
		UpdatePosition (worldPos, ManagerSingleton<UIManager>.instance.mainCamera);
	}

	public void UpdatePositionUICam( Vector3 worldPos )
	{
		UpdatePosition (worldPos, ManagerSingleton<UIManager>.instance.UICam ());
	}

	public void UpdatePosition( Vector3 targetPos, Camera cam, bool clamp = true )
	{
		// The parameter hides the field; with a null camera it is used as a screen point as given.
		if(cam != null)
		{
			targetPos = cam.WorldToScreenPoint (targetPos);
		}

		HelperMonkey.StayOnScreen(mCachedCanvas, mCachedScaler, moveableRectTr, sizeRectTr, targetPos, offset, padding, new Vector2(additionalSizing.x, additionalSizing.y), clamp, dontOverlapTargetPos);
	}

	void Update()
	{
		if(autoUpdate)
		{
			UpdatePositionUICam(targetPos);
		}
	}
}
