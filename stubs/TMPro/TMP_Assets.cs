// Stand-in for TextMesh Pro's assets (TMP_FontAsset, TMP_SpriteAsset, TMP_SpriteGlyph), written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
	}

	public class TMP_FontAsset : TMP_Asset
	{
		[SerializeField]
		private List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();

		public List<TMP_FontAsset> fallbackFontAssetTable
		{
			get { return m_FallbackFontAssetTable; }
			set { m_FallbackFontAssetTable = value; }
		}

		// No glyph atlas exists here: the font is taken to cover every character.
		public bool HasCharacters(string text)
		{
			return text != null;
		}
	}

	public class TMP_SpriteGlyph
	{
		public Sprite sprite;
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		[SerializeField]
		private List<TMP_SpriteGlyph> m_SpriteGlyphTable = new List<TMP_SpriteGlyph>();

		public List<TMP_SpriteGlyph> spriteGlyphTable
		{
			get { return m_SpriteGlyphTable; }
		}
	}
}
