// Stand-in for Unity's UnityEngine.UI layout components (LayoutGroup, VerticalLayoutGroup, GridLayoutGroup, LayoutElement, LayoutRebuilder, Mask: settings held as state, no layout computed), written from how src/ calls them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		// Children are not placed here.
		public virtual void SetLayoutVertical()
		{
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField]
		protected Vector2 m_CellSize = new Vector2(100f, 100f);

		[SerializeField]
		protected int m_ConstraintCount = 2;

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { m_CellSize = value; }
		}

		// At least 1, as in Unity.
		public int constraintCount
		{
			get { return m_ConstraintCount; }
			set { m_ConstraintCount = Mathf.Max(1, value); }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField]
		private bool m_IgnoreLayout;

		public virtual bool ignoreLayout
		{
			get { return m_IgnoreLayout; }
			set { m_IgnoreLayout = value; }
		}
	}

	public class LayoutRebuilder
	{
		// Layout is not computed here, so a rebuild has nothing to do.
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}

	public class Mask : UIBehaviour
	{
	}
}
