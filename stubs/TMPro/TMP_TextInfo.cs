// Stand-in for TextMesh Pro's text layout data (TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo, TMP_LineInfo), written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;
		public TMP_TextElementType elementType;
		public int materialReferenceIndex;
		public int vertexIndex;
		public Vector3 bottomLeft;
		public Vector3 topRight;
		public Color32 color;
		public int spriteIndex;
		public FontStyles style;
		public bool isUsingAlternateTypeface;
		public bool isVisible;
		public TMP_SpriteAsset spriteAsset;
	}

	public struct TMP_LineInfo
	{
		public float baseline;
	}

	public struct TMP_MeshInfo
	{
		/// <summary>
		/// This stays null because no Mesh is ever built in this stub, whereas in TMP each meshInfo
		/// entry carries the Mesh that the text draws with.
		/// </summary>
		public Mesh mesh;
		public Vector3[] vertices;
		public Vector2[] uvs0;
		public Color32[] colors32;

		// Reorders the quads (four vertices each) so quad i takes the data of quad order[i].
		public void SortGeometry(IList<int> sortingOrder)
		{
			int count = sortingOrder.Count;
			Vector3[] v = (Vector3[])vertices.Clone();
			Vector2[] uv = (Vector2[])uvs0.Clone();
			Color32[] c = (Color32[])colors32.Clone();
			for (int i = 0; i < count; i++)
			{
				int src = sortingOrder[i] * 4;
				int dst = i * 4;
				if (src + 3 >= v.Length || dst + 3 >= v.Length)
				{
					continue;
				}
				for (int k = 0; k < 4; k++)
				{
					vertices[dst + k] = v[src + k];
					uvs0[dst + k] = uv[src + k];
					colors32[dst + k] = c[src + k];
				}
			}
		}

		internal TMP_MeshInfo Copy()
		{
			TMP_MeshInfo copy = this;
			copy.vertices = (Vector3[])vertices.Clone();
			copy.uvs0 = (Vector2[])uvs0.Clone();
			copy.colors32 = (Color32[])colors32.Clone();
			return copy;
		}
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

		public TMP_MeshInfo[] CopyMeshInfoVertexData()
		{
			TMP_MeshInfo[] copy = new TMP_MeshInfo[meshInfo.Length];
			for (int i = 0; i < meshInfo.Length; i++)
			{
				copy[i] = meshInfo[i].Copy();
			}
			return copy;
		}

		public void ClearAllMeshInfo()
		{
			for (int i = 0; i < meshInfo.Length; i++)
			{
				System.Array.Clear(meshInfo[i].vertices, 0, meshInfo[i].vertices.Length);
				System.Array.Clear(meshInfo[i].uvs0, 0, meshInfo[i].uvs0.Length);
				System.Array.Clear(meshInfo[i].colors32, 0, meshInfo[i].colors32.Length);
			}
		}
	}
}
