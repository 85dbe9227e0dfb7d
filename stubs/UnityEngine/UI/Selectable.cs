// Stand-in for Unity's UnityEngine.UI Selectable, Button and ColorBlock (interactable state, selection through the EventSystem, click listeners), written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[System.Serializable]
	public struct ColorBlock
	{
		[SerializeField]
		private Color m_NormalColor;

		[SerializeField]
		private Color m_HighlightedColor;

		[SerializeField]
		private Color m_PressedColor;

		[SerializeField]
		private Color m_DisabledColor;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		public Color highlightedColor
		{
			get { return m_HighlightedColor; }
			set { m_HighlightedColor = value; }
		}

		public Color pressedColor
		{
			get { return m_PressedColor; }
			set { m_PressedColor = value; }
		}

		public Color disabledColor
		{
			get { return m_DisabledColor; }
			set { m_DisabledColor = value; }
		}

		// Unity's defaults for a new Selectable.
		internal static ColorBlock Default()
		{
			ColorBlock block = new ColorBlock();
			block.m_NormalColor = new Color32(255, 255, 255, 255);
			block.m_HighlightedColor = new Color32(245, 245, 245, 255);
			block.m_PressedColor = new Color32(200, 200, 200, 255);
			block.m_DisabledColor = new Color32(200, 200, 200, 128);
			return block;
		}
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField]
		private bool m_Interactable = true;

		[SerializeField]
		private ColorBlock m_Colors = ColorBlock.Default();

		public bool interactable
		{
			get { return m_Interactable; }
			// Only stores the flag; Unity also deselects the object when it turns non-interactable
			// while selected.
			set { m_Interactable = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		// Like Unity: a CanvasGroup above the selectable with interactable off blocks it too.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			Transform t = transform;
			// Walks to the root without stopping, while Unity stops at a CanvasGroup that has
			// ignoreParentGroups set.
			while (t != null)
			{
				List<CanvasGroup> groups = new List<CanvasGroup>(t.GetComponents<CanvasGroup>());
				foreach (CanvasGroup group in groups)
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
				}
				t = t.parent;
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null)
			{
				return;
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		/// <summary>
		/// Nothing here invokes onClick, while Unity's Button does so on click and submit.
		/// </summary>
		[SerializeField]
		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}

	public class InputField : Selectable
	{
	}
}
