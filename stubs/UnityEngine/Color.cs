// Stand-in for Unity's UnityEngine.Color, Color32 and ColorUtility (Unity's colour rules), written from how src/ calls them.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Float and byte colours with arithmetic, HSV and hex conversions that follow Unity's rules,
	/// including == comparing within a small tolerance while Equals is exact; only the members
	/// written here exist, so Unity members such as Color.clear, Color.magenta, the channel indexer
	/// or grayscale are missing.
	/// </summary>
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color green => new Color(0f, 1f, 0f, 1f);
		public static Color blue => new Color(0f, 0f, 1f, 1f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
		public static Color cyan => new Color(0f, 1f, 1f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			Color white = Color.white;
			if (S == 0f)
			{
				white.r = V; white.g = V; white.b = V;
			}
			else if (V == 0f)
			{
				white.r = 0f; white.g = 0f; white.b = 0f;
			}
			else
			{
				float h = H * 6f;
				int sector = (int)Math.Floor(h);
				float f = h - sector;
				float p = V * (1f - S);
				float q = V * (1f - S * f);
				float t = V * (1f - S * (1f - f));
				switch (sector)
				{
					case -1: white.r = V; white.g = p; white.b = q; break;
					case 0: white.r = V; white.g = t; white.b = p; break;
					case 1: white.r = q; white.g = V; white.b = p; break;
					case 2: white.r = p; white.g = V; white.b = t; break;
					case 3: white.r = p; white.g = q; white.b = V; break;
					case 4: white.r = t; white.g = p; white.b = V; break;
					case 5: white.r = V; white.g = p; white.b = q; break;
					case 6: white.r = V; white.g = t; white.b = p; break;
				}
			}
			return white;
		}

		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);

		public static bool operator ==(Color lhs, Color rhs)
		{
			float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
			return dr * dr + dg * dg + db * db + da * da < Vector3.kEpsilon * Vector3.kEpsilon;
		}

		public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

		public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
		public override bool Equals(object other) => other is Color c && Equals(c);
		public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);

		public override string ToString()
		{
			var c = CultureInfo.InvariantCulture;
			return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
		}
	}

	[Serializable]
	public struct Color32 : IEquatable<Color32>
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

		internal static byte ToByte(float v) => (byte)Mathf.Round(Mathf.Clamp01(v) * 255f);

		public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
		public override bool Equals(object other) => other is Color32 c && Equals(c);
		public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;
		public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
	}

	public static class ColorUtility
	{
		// Accepts "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" and Unity's colour names.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			if (htmlString[0] != '#')
			{
				switch (htmlString.ToLowerInvariant())
				{
					case "red": htmlString = "#FF0000"; break;
					case "cyan": case "aqua": htmlString = "#00FFFF"; break;
					case "blue": htmlString = "#0000FF"; break;
					case "darkblue": htmlString = "#0000A0"; break;
					case "lightblue": htmlString = "#ADD8E6"; break;
					case "purple": htmlString = "#800080"; break;
					case "yellow": htmlString = "#FFFF00"; break;
					case "lime": htmlString = "#00FF00"; break;
					case "fuchsia": case "magenta": htmlString = "#FF00FF"; break;
					case "white": htmlString = "#FFFFFF"; break;
					case "silver": htmlString = "#C0C0C0"; break;
					case "grey": case "gray": htmlString = "#808080"; break;
					case "black": htmlString = "#000000"; break;
					case "orange": htmlString = "#FFA500"; break;
					case "brown": htmlString = "#A52A2A"; break;
					case "maroon": htmlString = "#800000"; break;
					case "green": htmlString = "#008000"; break;
					case "olive": htmlString = "#808000"; break;
					case "navy": htmlString = "#000080"; break;
					case "teal": htmlString = "#008080"; break;
					default: return false;
				}
			}
			string hex = htmlString.Substring(1);
			foreach (char ch in hex)
				if (!Uri.IsHexDigit(ch)) return false;
			byte r, g, b, a = 255;
			switch (hex.Length)
			{
				case 3:
				case 4:
					r = (byte)(Convert.ToByte(hex.Substring(0, 1), 16) * 17);
					g = (byte)(Convert.ToByte(hex.Substring(1, 1), 16) * 17);
					b = (byte)(Convert.ToByte(hex.Substring(2, 1), 16) * 17);
					if (hex.Length == 4) a = (byte)(Convert.ToByte(hex.Substring(3, 1), 16) * 17);
					break;
				case 6:
				case 8:
					r = Convert.ToByte(hex.Substring(0, 2), 16);
					g = Convert.ToByte(hex.Substring(2, 2), 16);
					b = Convert.ToByte(hex.Substring(4, 2), 16);
					if (hex.Length == 8) a = Convert.ToByte(hex.Substring(6, 2), 16);
					break;
				default:
					return false;
			}
			color = new Color32(r, g, b, a);
			return true;
		}

		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
		}

		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
		}
	}
}
