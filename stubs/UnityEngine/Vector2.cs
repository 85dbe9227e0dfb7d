// Stand-in for Unity's UnityEngine.Vector2 / Vector2Int / Vector4 (Unity's vector rules), written from how src/ calls them.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		const float kEpsilon = 0.00001f;

		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);
		public static Vector2 up => new Vector2(0f, 1f);
		public static Vector2 down => new Vector2(0f, -1f);
		public static Vector2 left => new Vector2(-1f, 0f);
		public static Vector2 right => new Vector2(1f, 0f);

		public float magnitude => (float)Math.Sqrt(x * x + y * y);

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			float dx = a.x - b.x, dy = a.y - b.y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

		public static bool operator ==(Vector2 lhs, Vector2 rhs)
		{
			float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y;
			return dx * dx + dy * dy < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

		public bool Equals(Vector2 other) => x == other.x && y == other.y;
		public override bool Equals(object other) => other is Vector2 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

		public override string ToString()
		{
			var c = CultureInfo.InvariantCulture;
			return "(" + x.ToString("F1", c) + ", " + y.ToString("F1", c) + ")";
		}
	}

	[Serializable]
	public struct Vector2Int : IEquatable<Vector2Int>
	{
		// Public fields so that JsonUtility writes them as "x" and "y", as Unity does.
		public int x;
		public int y;

		public Vector2Int(int x, int y) { this.x = x; this.y = y; }

		public bool Equals(Vector2Int other) => x == other.x && y == other.y;
		public override bool Equals(object other) => other is Vector2Int v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
		public override string ToString() => "(" + x + ", " + y + ")";
	}

	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public bool Equals(Vector4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
		public override bool Equals(object other) => other is Vector4 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

		public override string ToString()
		{
			var c = CultureInfo.InvariantCulture;
			return "(" + x.ToString("F1", c) + ", " + y.ToString("F1", c) + ", " + z.ToString("F1", c) + ", " + w.ToString("F1", c) + ")";
		}
	}
}
