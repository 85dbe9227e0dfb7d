// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIUtility): nothing is drawn; a button is clicked when the host presses its label for a frame (Host.PressGUIButton), fields return what they were given. Written from how src/ calls it.
using System;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly float width;

		internal GUILayoutOption(float width) { this.width = width; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public sealed class GUIStyle
	{
		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
		}

		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle button { get; set; } = new GUIStyle();
	}

	public class GUI
	{
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null) s_Skin = ScriptableObject.CreateInstance<GUISkin>();
				return s_Skin;
			}
			set => s_Skin = value;
		}

		public static Color color { get; set; } = Color.white;

		/// <summary>The label the host pressed for this frame's OnGUI pass; the first button drawn with it takes the click.</summary>
		internal static string s_Pressed;

		internal static bool Clicked(string text)
		{
			if (s_Pressed == null || s_Pressed != text) return false;
			s_Pressed = null;
			return true;
		}

		public static bool Button(Rect position, string text) => Clicked(text);
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption(width);

		public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked(text);
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(text);
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(Texture image, params GUILayoutOption[] options) { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static string TextArea(string text, params GUILayoutOption[] options) => text;
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => text;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
	}

	public class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = "";

		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
	}
}
