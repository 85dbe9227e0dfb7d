// Stand-in for TextMesh Pro's enums (FontStyles, TextAlignmentOptions, TMP_TextElementType), written from how src/ calls them.
namespace TMPro
{
	[System.Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		LowerCase = 8,
		UpperCase = 16,
		SmallCaps = 32,
		Strikethrough = 64,
		Superscript = 128,
		Subscript = 256,
		Highlight = 512
	}

	public enum TextAlignmentOptions
	{
		TopLeft = 257,
		Top = 258,
		TopRight = 260,
		Left = 513,
		Center = 514,
		Right = 516,
		BottomLeft = 1025,
		Bottom = 1026,
		BottomRight = 1028,
		MidlineLeft = 4097,
		Midline = 4098,
		MidlineRight = 4100
	}

	public enum TMP_TextElementType
	{
		Character = 0,
		Sprite = 1
	}
}
