// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TMP_SubMeshUI (text state plus a simple monospaced layout for textInfo and sizes), written from how src/ calls them.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		// Layout rule of this stand-in: every character is half the font size wide, every line
		// 1.2 font sizes tall, no wrapping.
		private const float AdvanceFactor = 0.5f;
		private const float LineFactor = 1.2f;

		private static TMP_FontAsset defaultFont;

		[SerializeField]
		protected string m_text = string.Empty;

		[SerializeField]
		protected TMP_FontAsset m_fontAsset;

		[SerializeField]
		protected Material m_sharedMaterial;

		[SerializeField]
		protected float m_fontSize = 36f;

		[SerializeField]
		protected FontStyles m_fontStyle = FontStyles.Normal;

		[SerializeField]
		protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

		[SerializeField]
		protected bool m_enableWordWrapping = true;

		[SerializeField]
		protected Vector4 m_margin;

		[SerializeField]
		protected bool m_isRichText = true;

		protected int m_maxVisibleCharacters = 99999;

		private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
		private bool m_generated;
		private float m_renderedWidth;
		private float m_renderedHeight;

		public bool havePropertiesChanged { get; set; }

		public virtual string text
		{
			get { return m_text; }
			set
			{
				string v = value ?? string.Empty;
				if (v == m_text)
				{
					return;
				}
				m_text = v;
				havePropertiesChanged = true;
			}
		}

		public override Color color
		{
			get { return base.color; }
			set
			{
				base.color = value;
				havePropertiesChanged = true;
			}
		}

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		// Falls back to one shared default font, as TMP does from its settings.
		public TMP_FontAsset font
		{
			get
			{
				if (m_fontAsset == null)
				{
					if (defaultFont == null)
					{
						defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
						defaultFont.name = "LiberationSans SDF";
					}
					m_fontAsset = defaultFont;
				}
				return m_fontAsset;
			}
			set
			{
				m_fontAsset = value;
				havePropertiesChanged = true;
			}
		}

		public Material fontSharedMaterial
		{
			get { return m_sharedMaterial; }
			set { m_sharedMaterial = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				m_fontSize = value;
				havePropertiesChanged = true;
			}
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set
			{
				m_fontStyle = value;
				havePropertiesChanged = true;
			}
		}

		public TextAlignmentOptions alignment
		{
			get { return m_textAlignment; }
			set
			{
				m_textAlignment = value;
				havePropertiesChanged = true;
			}
		}

		public bool enableWordWrapping
		{
			get { return m_enableWordWrapping; }
			set
			{
				m_enableWordWrapping = value;
				havePropertiesChanged = true;
			}
		}

		public Vector4 margin
		{
			get { return m_margin; }
			set
			{
				m_margin = value;
				havePropertiesChanged = true;
			}
		}

		public int maxVisibleCharacters
		{
			get { return m_maxVisibleCharacters; }
			set
			{
				m_maxVisibleCharacters = value;
				havePropertiesChanged = true;
			}
		}

		// The layout of the last mesh build (built on first read if none has run yet).
		public TMP_TextInfo textInfo
		{
			get
			{
				if (!m_generated)
				{
					GenerateTextMesh();
				}
				return m_textInfo;
			}
		}

		public float renderedWidth
		{
			get
			{
				ForceMeshUpdate();
				return m_renderedWidth;
			}
		}

		public float renderedHeight
		{
			get
			{
				ForceMeshUpdate();
				return m_renderedHeight;
			}
		}

		public void ForceMeshUpdate()
		{
			GenerateTextMesh();
		}

		/// <summary>
		/// Both flags are ignored and the mesh is always rebuilt, whereas in TMP ignoreActiveState
		/// lets an inactive object update and forceTextReparsing makes the text be parsed again.
		/// </summary>
		public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
		{
			GenerateTextMesh();
		}

		public Vector2 GetPreferredValues()
		{
			List<string> lines = SplitLines(VisibleText());
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Mathf.Max(longest, line.Length);
			}
			float width = longest * m_fontSize * AdvanceFactor + m_margin.x + m_margin.z;
			float height = (lines.Count == 0 ? 0f : lines.Count * m_fontSize * LineFactor) + m_margin.y + m_margin.w;
			return new Vector2(width, height);
		}

		// Nothing is drawn, so there is no geometry to upload.
		public virtual void UpdateGeometry(Mesh mesh, int index)
		{
		}

		// The mesh is rebuilt after the frame's updates when something changed, as TMP does
		// before the canvas renders.
		private void LateUpdate()
		{
			if (havePropertiesChanged)
			{
				GenerateTextMesh();
			}
		}

		private string VisibleText()
		{
			string s = m_text ?? string.Empty;
			if (!m_isRichText || s.IndexOf('<') < 0)
			{
				return s;
			}
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				// Anything from '<' to the next '>' is dropped, whether or not it is a known tag,
				// so sprite and other tags leave no element at all; TMP keeps unrecognised tags as
				// visible text.
				if (s[i] == '<')
				{
					int close = s.IndexOf('>', i + 1);
					if (close > i)
					{
						i = close;
						continue;
					}
				}
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		private static List<string> SplitLines(string s)
		{
			List<string> lines = new List<string>();
			if (s.Length == 0)
			{
				return lines;
			}
			lines.AddRange(s.Split('\n'));
			return lines;
		}

		// Lays the characters out one quad each (vertices: bottom-left, top-left, top-right,
		// bottom-right) in a single mesh, then raises TMP's text-changed event.
		private void GenerateTextMesh()
		{
			string s = VisibleText();
			List<string> lines = SplitLines(s);
			float advance = m_fontSize * AdvanceFactor;
			float lineHeight = m_fontSize * LineFactor;

			// Line feeds are split out and not counted, so character indices skip them, whereas
			// TMP lists each line feed as a character in textInfo.
			int count = 0;
			foreach (string line in lines)
			{
				count += line.Length;
			}

			TMP_TextInfo info = m_textInfo;
			info.characterCount = count;
			info.lineCount = lines.Count;
			info.characterInfo = new TMP_CharacterInfo[count];
			info.lineInfo = new TMP_LineInfo[lines.Count];
			TMP_MeshInfo mesh = new TMP_MeshInfo();
			mesh.vertices = new Vector3[count * 4];
			mesh.uvs0 = new Vector2[count * 4];
			mesh.colors32 = new Color32[count * 4];
			info.meshInfo = new TMP_MeshInfo[] { mesh };

			Color32 c32 = color;
			int index = 0;
			float widest = 0f;
			for (int l = 0; l < lines.Count; l++)
			{
				float baseline = -(l + 1) * lineHeight + m_fontSize * 0.2f;
				info.lineInfo[l].baseline = baseline;
				widest = Mathf.Max(widest, lines[l].Length * advance);
				for (int col = 0; col < lines[l].Length; col++)
				{
					char ch = lines[l][col];
					// Quads always start at the left margin and run down from the top, whatever
					// the alignment, and each takes the whole 0 to 1 UV square; TMP places lines
					// by alignment and maps UVs to a glyph in the font atlas.
					Vector3 bl = new Vector3(m_margin.x + col * advance, baseline, 0f);
					Vector3 tr = new Vector3(bl.x + advance, baseline + m_fontSize, 0f);
					int v = index * 4;
					mesh.vertices[v] = bl;
					mesh.vertices[v + 1] = new Vector3(bl.x, tr.y, 0f);
					mesh.vertices[v + 2] = tr;
					mesh.vertices[v + 3] = new Vector3(tr.x, bl.y, 0f);
					mesh.uvs0[v] = new Vector2(0f, 0f);
					mesh.uvs0[v + 1] = new Vector2(0f, 1f);
					mesh.uvs0[v + 2] = new Vector2(1f, 1f);
					mesh.uvs0[v + 3] = new Vector2(1f, 0f);
					for (int k = 0; k < 4; k++)
					{
						mesh.colors32[v + k] = c32;
					}
					info.characterInfo[index] = new TMP_CharacterInfo
					{
						character = ch,
						elementType = TMP_TextElementType.Character,
						materialReferenceIndex = 0,
						vertexIndex = v,
						bottomLeft = bl,
						topRight = tr,
						color = c32,
						style = m_fontStyle,
						isVisible = !char.IsWhiteSpace(ch) && index < m_maxVisibleCharacters
					};
					index++;
				}
			}

			m_renderedWidth = widest;
			m_renderedHeight = lines.Count * lineHeight;
			m_generated = true;
			havePropertiesChanged = false;
			TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_SubMeshUI : MaskableGraphic
	{
	}
}
