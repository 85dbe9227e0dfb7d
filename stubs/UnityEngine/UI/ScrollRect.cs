// Stand-in for Unity's UnityEngine.UI.ScrollRect (content and viewport references, position held as state), written from how src/ calls it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		private RectTransform m_Content;

		[SerializeField]
		private RectTransform m_Viewport;

		private float m_VerticalNormalizedPosition = 1f;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		// 1 is the top, 0 the bottom.
		public float verticalNormalizedPosition
		{
			get { return m_VerticalNormalizedPosition; }
			set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
		}

		// Bounds come from layout, which is not computed here.
		protected void UpdateBounds()
		{
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (m_Content != null && m_Content.anchoredPosition != position)
			{
				m_Content.anchoredPosition = position;
			}
		}
	}
}
