// Stand-in for Unity's UnityEngine.Vector3 (Unity's vector math and equality rules), written from how src/ calls it.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		internal const float kEpsilon = 0.00001f;
		const float kEpsilonNormalSqrt = 1e-15f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 left => new Vector3(-1f, 0f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 back => new Vector3(0f, 0f, -1f);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => Normalize(this);

		static float Magnitude(Vector3 v) => (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);

		public static Vector3 Normalize(Vector3 value)
		{
			float mag = Magnitude(value);
			if (mag > kEpsilon) return value / mag;
			return zero;
		}

		public void Normalize()
		{
			float mag = Magnitude(this);
			if (mag > kEpsilon) this = this / mag;
			else this = zero;
		}

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			float dx = target.x - current.x, dy = target.y - current.y, dz = target.z - current.z;
			float sqDist = dx * dx + dy * dy + dz * dz;
			if (sqDist == 0f || (maxDistanceDelta >= 0f && sqDist <= maxDistanceDelta * maxDistanceDelta)) return target;
			float dist = (float)Math.Sqrt(sqDist);
			return new Vector3(current.x + dx / dist * maxDistanceDelta, current.y + dy / dist * maxDistanceDelta, current.z + dz / dist * maxDistanceDelta);
		}

		// Spherical interpolation of the direction, linear interpolation of the length.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float lenA = a.magnitude, lenB = b.magnitude;
			if (lenA < kEpsilon || lenB < kEpsilon) return LerpUnclamped(a, b, t);
			Vector3 na = a / lenA, nb = b / lenB;
			float dot = Mathf.Clamp(Dot(na, nb), -1f, 1f);
			float theta = (float)Math.Acos(dot) * t;
			Vector3 dir;
			if (dot > 0.9999f)
				dir = LerpUnclamped(na, nb, t).normalized;
			else if (dot < -0.9999f)
			{
				Vector3 axis = Cross(na, Math.Abs(na.x) < 0.9f ? right : up).normalized;
				dir = Quaternion.AngleAxis(theta * Mathf.Rad2Deg, axis) * na;
			}
			else
			{
				Vector3 rel = (nb - na * dot).normalized;
				dir = na * (float)Math.Cos(theta) + rel * (float)Math.Sin(theta);
			}
			return dir * (lenA + (lenB - lenA) * t);
		}

		public static float Angle(Vector3 from, Vector3 to)
		{
			float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < kEpsilonNormalSqrt) return 0f;
			float dot = Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f);
			return (float)Math.Acos(dot) * Mathf.Rad2Deg;
		}

		public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
		{
			float sqrmag = vector.sqrMagnitude;
			if (sqrmag > maxLength * maxLength)
			{
				float mag = (float)Math.Sqrt(sqrmag);
				return new Vector3(vector.x / mag * maxLength, vector.y / mag * maxLength, vector.z / mag * maxLength);
			}
			return vector;
		}

		public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
		{
			float factor = -2f * Dot(inNormal, inDirection);
			return new Vector3(factor * inNormal.x + inDirection.x, factor * inNormal.y + inDirection.y, factor * inNormal.z + inDirection.z);
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

		public void Scale(Vector3 scale) { x *= scale.x; y *= scale.y; z *= scale.z; }

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public static bool operator ==(Vector3 lhs, Vector3 rhs)
		{
			float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y, dz = lhs.z - rhs.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

		public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
		public override bool Equals(object other) => other is Vector3 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

		public override string ToString() => ToString("F1");

		public string ToString(string format)
		{
			var c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ")";
		}
	}
}
