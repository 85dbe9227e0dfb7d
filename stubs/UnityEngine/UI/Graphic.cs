// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage and Text (values held as state, nothing drawn), written from how src/ calls them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;

		[SerializeField]
		private Material m_Material;

		[SerializeField]
		private bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		[SerializeField]
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Clamped to 0..1 as in Unity.
		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Sizes the rect to the sprite's pixel size.
		public virtual void SetNativeSize()
		{
			if (m_Sprite != null && rectTransform != null)
			{
				// Uses the raw pixel size. Unity divides it by the sprite's pixels per unit over
				// the canvas's reference pixels per unit, which differs only when those two values
				// differ.
				rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		private Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
