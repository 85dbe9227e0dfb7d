// Stand-in for Unity's UnityEngine.RectTransform (anchors, pivot, size and anchored position kept coherent with the Transform), written from how src/ calls it.
namespace UnityEngine
{
	/// <summary>
	/// Keeps a UI rect's anchors, pivot, size delta and anchored position, and works out the rect,
	/// the offsets, the corners and the x/y of the local position from them and the parent
	/// RectTransform's rect each time they are read, so there is no cached layout to go stale.
	/// </summary>
	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		internal Vector2 m_AnchoredPosition = new Vector2(0f, 0f);

		internal RectTransform(GameObject owner) : base(owner)
		{
		}

		/// <summary>x/y follow the anchored position and the parent's rect, as in Unity; z is stored.</summary>
		internal override Vector3 LocalPos
		{
			get
			{
				Vector2 r = AnchorReference;
				return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
			}
			set
			{
				Vector2 r = AnchorReference;
				m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
				m_LocalPosition = new Vector3(value.x, value.y, value.z);
			}
		}

		private Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		/// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
		private Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
				float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
				return new Vector2(pr.x + ax * pr.width, pr.y + ay * pr.height);
			}
		}

		public Vector2 anchoredPosition
		{
			get => m_AnchoredPosition;
			set => m_AnchoredPosition = value;
		}

		public Vector3 anchoredPosition3D
		{
			get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
			set
			{
				m_AnchoredPosition = new Vector2(value.x, value.y);
				m_LocalPosition = new Vector3(m_LocalPosition.x, m_LocalPosition.y, value.z);
			}
		}

		public Vector2 anchorMin
		{
			get => m_AnchorMin;
			set => m_AnchorMin = value;
		}

		public Vector2 anchorMax
		{
			get => m_AnchorMax;
			set => m_AnchorMax = value;
		}

		public Vector2 pivot
		{
			get => m_Pivot;
			set => m_Pivot = value;
		}

		public Vector2 sizeDelta
		{
			get => m_SizeDelta;
			set => m_SizeDelta = value;
		}

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * pr.width;
				float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * pr.height;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
			}
			set
			{
				Vector2 cur = offsetMin;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				Vector2 a = anchoredPosition;
				m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
				anchoredPosition = new Vector2(a.x + dx * (1f - m_Pivot.x), a.y + dy * (1f - m_Pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
			}
			set
			{
				Vector2 cur = offsetMax;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				Vector2 a = anchoredPosition;
				m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
				anchoredPosition = new Vector2(a.x + dx * m_Pivot.x, a.y + dy * m_Pivot.y);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}

		/// <summary>
		/// Empty here, unlike Unity, where it recomputes the rect layout; this stub has nothing to
		/// recompute because every value is derived when read.
		/// </summary>
		public void ForceUpdateRectTransforms()
		{
		}
	}
}
