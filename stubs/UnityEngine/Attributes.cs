// Stand-in for Unity's inspector and serialization attributes (UnityEngine.SerializeField, Header, RequireComponent…), written from how src/ uses them.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Attribute types that only store their constructor arguments for code that reads them; some
	/// constructors Unity offers, such as ColorUsage with a single flag or AddComponentMenu with
	/// only a name, are absent here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;

		public SpaceAttribute() { height = 8f; }
		public SpaceAttribute(float height) { this.height = height; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TextAreaAttribute : PropertyAttribute
	{
		public readonly int minLines;
		public readonly int maxLines;

		public TextAreaAttribute() { minLines = 3; maxLines = 3; }
		public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class ColorUsageAttribute : PropertyAttribute
	{
		public readonly bool showAlpha;
		public readonly bool hdr;

		public ColorUsageAttribute(bool showAlpha, bool hdr) { this.showAlpha = showAlpha; this.hdr = hdr; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName) { menuItem = itemName; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	// The three type slots are public fields so that AddComponent can add the required components.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		/// <summary>
		/// Only one- and two-type constructors exist here, so no constructor sets m_Type2; Unity
		/// also accepts three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public readonly string componentMenu;
		public readonly int componentOrder;

		public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public readonly string oldName;

		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
	}
}
