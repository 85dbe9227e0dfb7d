// Stand-in for Unity's legacy UnityEngine.Input and KeyCode: the host sets key, mouse-button and pointer state; the game reads it. Written from how src/ calls it.
using System.Collections.Generic;

namespace UnityEngine
{
	// Unity's KeyCode values for the keys src/ names.
	public enum KeyCode
	{
		None = 0,
		P = 112,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		LeftShift = 304,
		LeftControl = 306,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
	}

	public class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		// A press counts as "down" for the whole of the first frame that asks about it.
		static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>Stand-in host entry: press (true) or release (false) a key.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				if (held.Add(key)) downFrame[key] = -1;
			}
			else
			{
				held.Remove(key);
				downFrame.Remove(key);
			}
		}

		/// <summary>Stand-in host entry: press or release mouse button 0, 1 or 2.</summary>
		public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

		/// <summary>Stand-in host entry: release every key and button.</summary>
		public static void ResetInputAxes()
		{
			held.Clear();
			downFrame.Clear();
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);

		public static bool GetKeyDown(KeyCode key)
		{
			if (!downFrame.TryGetValue(key, out int frame)) return false;
			if (frame == -1)
			{
				frame = Time.frameCount;
				downFrame[key] = frame;
			}
			return frame == Time.frameCount;
		}

		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
	}
}
