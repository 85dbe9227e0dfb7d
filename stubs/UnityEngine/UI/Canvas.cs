// Stand-in for Unity's UnityEngine Canvas, CanvasGroup, RenderMode and RectTransformUtility (values held as state, nothing drawn), written from how src/ calls them.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }

		// The UI is not scaled to any screen here.
		public float scaleFactor { get; set; } = 1f;

		public Camera worldCamera { get; set; }

		public RenderMode renderMode { get; set; }

		public float planeDistance { get; set; } = 100f;

		public Rect pixelRect
		{
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		// Layout is not computed, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases()
		{
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
			{
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			return cam.WorldToScreenPoint(worldPoint);
		}
	}
}
