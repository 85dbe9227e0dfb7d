using UnityEngine;

/// <summary>
/// Keeps a UI panel inside its parent rect each frame; original mode clamps only the vertical
/// anchored position, better mode pushes the panel back from all four edges.
/// </summary>
public class ClampPositionOnScreen : MonoBehaviour 
{
	public float minPos;
	public float maxPos;
	RectTransform rt;

	public Mode mode;

	public Vector4 better_buffer;

	void Awake()
	{
		rt = transform as RectTransform;
	}

	void Update () {

		if (rt == null) return;

		if (mode == Mode.better)
		{
			BetterMode_Update();
			return;
		}

		float yPos = rt.anchoredPosition.y;

		// The lower bound is offset by the panel height, so with minPos 0 and height 100 the panel
		// can sit no lower than 100.
		if (yPos < minPos + rt.sizeDelta.y)
		{
			yPos = minPos + rt.sizeDelta.y;
		}
		// Checked after the lower bound, so if minPos plus the height exceeds maxPos the result is
		// maxPos.
		if (yPos > maxPos)
		{
			yPos = maxPos;
		}
		rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, yPos);
	}

	/// <summary>
	/// Assumes the anchored position is measured from the parent's centre, so the parent's edges
	/// sit at plus and minus half its width and height.
	/// </summary>
	void BetterMode_Update()
	{
		// moving boundaries of the screen inward. all a question of only needing to work out when the edges of the panel are over these areas. 

		// this is the panel
		float screenBoundariesY = ((RectTransform) rt.parent).rect.height;
		float screenBoundariesX = ((RectTransform) rt.parent).rect.width;

		// to make edge detection easier we take the panel to 0, 0 and consider it as the thing fixed to the boundaries of the screen. 

		// need the y min and max
		// this is the y max of the rt (note it doesnt recognise if the pivot point is far away)
		float rTY_Max = rt.rect.yMax + rt.anchoredPosition.y;
		float rTY_Min = rt.rect.yMin + rt.anchoredPosition.y;

		// need the x min and max
		float rTX_Max = rt.rect.xMax + rt.anchoredPosition.x;
		float rTX_Min = rt.rect.xMin + rt.anchoredPosition.x;

		// the boundaries we are interested in, ie when rt bumps into the screen's edge
		// y max bounds
		float yMaxBounds =     (screenBoundariesY *1) /2 *  1f - better_buffer.z;
		// better_buffer insets each edge: x is left, y is bottom, z is top and w is right. With a
		// parent height of 600 and z of 20, the top bound is 280.
		float yMinBounds = 	   (screenBoundariesY *1) /2 * -1f + better_buffer.y;

		float xMaxBounds =    (screenBoundariesX *1) /2 *  1f - better_buffer.w;
		float xMinBounds =    (screenBoundariesX *1) /2 * -1f + better_buffer.x;

		// the distance from the boundaries we are interested in, ie by how much rt has overstepped the screen's borders
		// y max bounds
		float yMaxDistanceFromBounds = 	rTY_Max - yMaxBounds;
		float yMinDistanceFromBounds = 	rTY_Min - yMinBounds;

		float xMaxDistanceFromBounds = 	rTX_Max - xMaxBounds;
		float xMinDistanceFromBounds = 	rTX_Min - xMinBounds;

		if (yMaxDistanceFromBounds > 0)
		{
			rt.anchoredPosition += Vector2.down * yMaxDistanceFromBounds;
		}
		// A negative value means the bottom edge is below its bound; subtracting it moves the
		// panel up by that amount.
		if (yMinDistanceFromBounds < 0)
		{
			rt.anchoredPosition += Vector2.down * yMinDistanceFromBounds;
		}

		// If the panel is wider than the bounds, both x corrections apply and the left edge wins
		// because it is applied last.
		if (xMaxDistanceFromBounds > 0)
		{
			rt.anchoredPosition += Vector2.left * xMaxDistanceFromBounds;
		}
		if (xMinDistanceFromBounds < 0)
		{
			rt.anchoredPosition += Vector2.left * xMinDistanceFromBounds;
		}
	}

	public enum Mode
	{
		original,
		better
	}
}
