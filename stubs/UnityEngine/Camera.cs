// Stand-in for Unity's UnityEngine.Camera, Screen, Resolution, FullScreenMode and Cursor: state holders with a plain pinhole projection. Written from how src/ calls them.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Camera settings kept in plain properties, with world–screen mapping done from the transform
	/// by a pinhole or orthographic projection sized by the target texture or Screen.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture { get; set; }

		static Camera s_Main;

		// The first enabled camera tagged "MainCamera" (any enabled camera if none is tagged).
		// A tagged camera found before is kept while it stays usable.
		public static Camera main
		{
			// Unity returns null when no usable camera is tagged MainCamera; this stub falls back
			// to an enabled one instead.
			get
			{
				if (IsUsable(s_Main) && s_Main.CompareTag("MainCamera")) return s_Main;
				Camera fallback = null;
				foreach (var cam in FindObjectsOfType<Camera>())
				{
					if (!IsUsable(cam)) continue;
					if (cam.CompareTag("MainCamera")) return s_Main = cam;
					if (fallback == null) fallback = cam;
				}
				s_Main = null;
				return fallback;
			}
		}

		static bool IsUsable(Camera cam) => cam != null && cam.enabled && cam.gameObject.activeInHierarchy;

		int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

		/// <summary>
		/// Draws nothing; Unity renders the view here.
		/// </summary>
		public void Render() { }

		Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
		Vector3 FromCameraSpace(Vector3 local) => transform.rotation * local + transform.position;

		// Returns pixel x/y and the distance in front of the camera as z.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = ToCameraSpace(position);
			float halfH = HalfHeightAt(local.z);
			float halfW = halfH * aspect;
			float nx = halfW != 0f ? local.x / halfW : 0f;
			float ny = halfH != 0f ? local.y / halfH : 0f;
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			float nx = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
			float ny = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
			return FromCameraSpace(new Vector3(nx * halfW, ny * halfH, position.z));
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
			Vector3 far = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

		float HalfHeightAt(float depth)
		{
			if (orthographic) return orthographicSize;
			return depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}
	}

	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3,
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class Screen
	{
		static int w = 1920, h = 1080;

		public static int width => w;
		public static int height => h;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static bool fullScreen
		{
			get => fullScreenMode != FullScreenMode.Windowed;
			set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
		}

		public static Resolution currentResolution => new Resolution { width = w, height = h };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			w = width;
			h = height;
			fullScreenMode = fullscreenMode;
		}
	}

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		internal static Texture2D texture;
		internal static Vector2 hotspot;

		/// <summary>
		/// cursorMode is ignored here; Unity uses it to pick a hardware or software cursor.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}
}
