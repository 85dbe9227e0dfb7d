// Stand-in for Unity's UnityEngine.Rect, Bounds, Ray and Matrix4x4 (Unity's geometry rules), written from how src/ calls them.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField] float m_XMin;
		[SerializeField] float m_YMin;
		[SerializeField] float m_Width;
		[SerializeField] float m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public float x { get => m_XMin; set => m_XMin = value; }
		public float y { get => m_YMin; set => m_YMin = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }

		public Vector2 size
		{
			get => new Vector2(m_Width, m_Height);
			set { m_Width = value.x; m_Height = value.y; }
		}

		public Vector2 center
		{
			get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
			set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
		}

		public float xMin
		{
			// Like the other three edge getters here, this one orders the two edges, so xMin is
			// never above xMax even when width is negative. Unity's Rect returns the stored x as
			// xMin and x plus width as xMax. For x 10 and width -4, Unity gives xMin 10 and xMax
			// 6, while this stub gives 6 and 10.
			get => Math.Min(m_XMin, m_XMin + m_Width);
			set { float oldxmax = xMax; m_XMin = value; m_Width = oldxmax - m_XMin; }
		}

		public float yMin
		{
			get => Math.Min(m_YMin, m_YMin + m_Height);
			set { float oldymax = yMax; m_YMin = value; m_Height = oldymax - m_YMin; }
		}

		public float xMax
		{
			get => Math.Max(m_XMin, m_XMin + m_Width);
			set => m_Width = value - m_XMin;
		}

		public float yMax
		{
			get => Math.Max(m_YMin, m_YMin + m_Height);
			set => m_Height = value - m_YMin;
		}

		public bool Contains(Vector2 point)
		{
			// Because the edges above are ordered, a point inside a rect with negative width or
			// height counts as contained here. Unity's Rect.Contains(Vector2) returns false for
			// every point of such a rect.
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Equals(Rect other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);

		public override string ToString()
		{
			var c = CultureInfo.InvariantCulture;
			return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
		}
	}

	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Extent;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extent = size * 0.5f; }

		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Extent * 2f; set => m_Extent = value * 0.5f; }
		public Vector3 extents { get => m_Extent; set => m_Extent = value; }
		public Vector3 min => m_Center - m_Extent;
		public Vector3 max => m_Center + m_Extent;

		void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extent = (max - min) * 0.5f;
			m_Center = min + m_Extent;
		}

		public void Encapsulate(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			SetMinMax(new Vector3(Math.Min(mn.x, point.x), Math.Min(mn.y, point.y), Math.Min(mn.z, point.z)),
				new Vector3(Math.Max(mx.x, point.x), Math.Max(mx.y, point.y), Math.Max(mx.z, point.z)));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			return point.x >= mn.x && point.x <= mx.x && point.y >= mn.y && point.y <= mx.y && point.z >= mn.z && point.z <= mx.z;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			return new Vector3(Mathf.Clamp(point.x, mn.x, mx.x), Mathf.Clamp(point.y, mn.y, mx.y), Mathf.Clamp(point.z, mn.z, mx.z));
		}

		public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extent.Equals(other.m_Extent);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extent.GetHashCode() << 2);
		public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extent;
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
	}

	// Column-vector convention as Unity: mRC = row R, column C; points transform as M * v.
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public static Matrix4x4 identity
		{
			get
			{
				var m = new Matrix4x4();
				m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
				return m;
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 c0 = q * new Vector3(s.x, 0f, 0f);
			Vector3 c1 = q * new Vector3(0f, s.y, 0f);
			Vector3 c2 = q * new Vector3(0f, 0f, s.z);
			var m = new Matrix4x4();
			m.m00 = c0.x; m.m10 = c0.y; m.m20 = c0.z;
			m.m01 = c1.x; m.m11 = c1.y; m.m21 = c1.z;
			m.m02 = c2.x; m.m12 = c2.y; m.m22 = c2.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		public bool Equals(Matrix4x4 o)
		{
			return m00 == o.m00 && m10 == o.m10 && m20 == o.m20 && m30 == o.m30 && m01 == o.m01 && m11 == o.m11 && m21 == o.m21 && m31 == o.m31
				&& m02 == o.m02 && m12 == o.m12 && m22 == o.m22 && m32 == o.m32 && m03 == o.m03 && m13 == o.m13 && m23 == o.m23 && m33 == o.m33;
		}

		public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
		public override int GetHashCode() => m00.GetHashCode() ^ m11.GetHashCode() ^ m22.GetHashCode() ^ m03.GetHashCode() ^ m13.GetHashCode() ^ m23.GetHashCode();
	}
}
