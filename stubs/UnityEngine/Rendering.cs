// Stand-in for Unity's rendering data holders (Material, Shader, Texture, Texture2D, RenderTexture, Sprite, Mesh, renderers, Light…): they hold the values set on them and draw nothing. Written from how src/ calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		internal static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();
		internal static readonly Dictionary<int, Color> globalColors = new Dictionary<int, Color>();

		// Shaders are known by name; every name asked for gets one shared instance.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			// Unlike Unity, which returns null for a shader it cannot find, any non-null name gets
			// a shader here, so a misspelled name never shows up as null.
			if (!found.TryGetValue(name, out var s))
			{
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			if (name == null) name = "";
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}

		public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;
		public static void SetGlobalFloat(string name, float value) => globalFloats[PropertyToID(name)] = value;
		public static void SetGlobalColor(int nameID, Color value) => globalColors[nameID] = value;
		public static void SetGlobalColor(string name, Color value) => globalColors[PropertyToID(name)] = value;
	}

	public class Material : Object
	{
		static readonly int ColorId = Shader.PropertyToID("_Color");
		static readonly int MainTexId = Shader.PropertyToID("_MainTex");

		// A shallow copy (Instantiate) shares these tables until it first writes: see Own().
		Dictionary<int, Color> colors = new Dictionary<int, Color>();
		Dictionary<int, float> floats = new Dictionary<int, float>();
		Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
		object owner;

		// A data file's missing material address gets a placeholder (AssetRegistry).
		Material() : this((Shader)null) { }

		public Material(Shader shader)
		{
			owner = this;
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			owner = this;
			if (source == null) return;
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			colors = new Dictionary<int, Color>(source.colors);
			floats = new Dictionary<int, float>(source.floats);
			textures = new Dictionary<int, Texture>(source.textures);
			vectors = new Dictionary<int, Vector4>(source.vectors);
			offsets = new Dictionary<int, Vector2>(source.offsets);
			scales = new Dictionary<int, Vector2>(source.scales);
		}

		void Own()
		{
			if (ReferenceEquals(owner, this)) return;
			owner = this;
			colors = new Dictionary<int, Color>(colors);
			floats = new Dictionary<int, float>(floats);
			textures = new Dictionary<int, Texture>(textures);
			vectors = new Dictionary<int, Vector4>(vectors);
			offsets = new Dictionary<int, Vector2>(offsets);
			scales = new Dictionary<int, Vector2>(scales);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;

		public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
		public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

		public Vector2 mainTextureOffset
		{
			get => offsets.TryGetValue(MainTexId, out var v) ? v : Vector2.zero;
			set { Own(); offsets[MainTexId] = value; }
		}

		public Vector2 mainTextureScale
		{
			get => scales.TryGetValue(MainTexId, out var v) ? v : Vector2.one;
			set { Own(); scales[MainTexId] = value; }
		}

		/// <summary>
		/// Unity asks the shader whether it declares the property; shaders here declare nothing, so
		/// _Color and _MainTex always count and any other name counts only after a value was set
		/// under it.
		/// </summary>
		public bool HasProperty(int nameID)
		{
			return nameID == ColorId || nameID == MainTexId || colors.ContainsKey(nameID) || floats.ContainsKey(nameID)
				|| textures.ContainsKey(nameID) || vectors.ContainsKey(nameID);
		}

		public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

		public void SetColor(int nameID, Color value) { Own(); colors[nameID] = value; }
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

		public Color GetColor(int nameID)
		{
			if (colors.TryGetValue(nameID, out var c)) return c;
			return nameID == ColorId ? Color.white : new Color(0f, 0f, 0f, 0f);
		}

		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

		public void SetFloat(int nameID, float value) { Own(); floats[nameID] = value; }
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

		public void SetTexture(int nameID, Texture value) { Own(); textures[nameID] = value; }
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

		public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var t) ? t : null;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

		public void SetTextureOffset(string name, Vector2 value) { Own(); offsets[Shader.PropertyToID(name)] = value; }
		public void SetTextureScale(string name, Vector2 value) { Own(); scales[Shader.PropertyToID(name)] = value; }
		public void SetVector(string name, Vector4 value) { Own(); vectors[Shader.PropertyToID(name)] = value; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();

		public void SetFloat(int nameID, float value) => floats[nameID] = value;
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		internal Color[] pixels;
		// A shallow copy (Instantiate) shares the pixel array until it first writes: see Own().
		object owner;
		static Texture2D white;

		void Own()
		{
			if (ReferenceEquals(owner, this)) return;
			owner = this;
			pixels = (Color[])pixels.Clone();
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		// The asset registry's placeholder for a texture a data file names but nobody supplies.
		private Texture2D() : this(4, 4) { }

		/// <summary>
		/// The format is kept, but mipChain is ignored: unlike Unity, no mip levels are ever made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			format = textureFormat;
			pixels = new Color[m_Width * m_Height];
			owner = this;
		}

		public TextureFormat format { get; private set; }

		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null)
				{
					white = new Texture2D(4, 4);
					for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
				}
				return white;
			}
		}

		internal void Resize(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			pixels = new Color[w * h];
			owner = this;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Own();
			pixels[y * m_Width + x] = color;
		}

		internal Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return pixels[y * m_Width + x];
		}

		/// <summary>
		/// The mip level is ignored, unlike Unity, which returns the pixels of that level; only one
		/// level exists here.
		/// </summary>
		public Color[] GetPixels(int miplevel) => (Color[])pixels.Clone();

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = GetPixel(x + i, y + j);
			return result;
		}

		public void SetPixels(Color[] colors) => SetPixels(colors, 0);

		public void SetPixels(Color[] colors, int miplevel)
		{
			if (colors == null) return;
			Own();
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		// Nothing is drawn here, so reading the screen or a render target gives clear pixels.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
		}

		/// <summary>
		/// Empty here, unlike Unity, where Apply uploads the pixels to the GPU; pixels set here are
		/// read back directly without it.
		/// </summary>
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public static RenderTexture active { get; set; }

		/// <summary>
		/// Unity hands out pooled render textures; here each call makes a new one, and
		/// ReleaseTemporary does nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);

		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		float pixelsPerUnit = 100f;

		public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		// pivot is given relative to the rect (0..1), as in Unity; it is kept in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			var s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.name = "";
			return s;
		}
	}

	public sealed class Mesh : Object
	{
		public Mesh() { name = ""; }

		// As in Unity, the arrays are copied in and out, so a copied Mesh never shares them.
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		int[] m_Triangles = new int[0];
		Color32[] m_Colors32 = new Color32[0];

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
		public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
		public Vector2[] uv { get => Copy(m_Uv); set => m_Uv = Copy(value); }
		public int[] triangles { get => Copy(m_Triangles); set => m_Triangles = Copy(value); }
		public Color32[] colors32 { get => Copy(m_Colors32); set => m_Colors32 = Copy(value); }
		/// <summary>
		/// Always true here, unlike Unity, where a mesh imported without read/write access reports
		/// false.
		/// </summary>
		public bool isReadable => true;
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			var v = m_Vertices;
			if (v.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			var b = new Bounds(v[0], Vector3.zero);
			for (int i = 1; i < v.Length; i++) b.Encapsulate(v[i]);
			bounds = b;
		}

		// Area-weighted vertex normals from the triangles.
		public void RecalculateNormals()
		{
			var v = m_Vertices;
			var n = new Vector3[v.Length];
			var t = m_Triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				int a = t[i], b = t[i + 1], c = t[i + 2];
				if (a < 0 || b < 0 || c < 0 || a >= v.Length || b >= v.Length || c >= v.Length) continue;
				Vector3 face = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Unity's mesh getter gives this filter its own copy of the shared mesh the first time it
		/// is read; here it returns and sets the shared mesh itself.
		/// </summary>
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool ownsMaterials;

		public bool enabled { get; set; } = true;
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		/// <summary>
		/// Always false here; Unity reports true for a renderer combined into a static batch.
		/// </summary>
		public bool isPartOfStaticBatch => false;

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])m_Materials.Clone();
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); ownsMaterials = false; }
		}

		// As in Unity, reading material(s) gives this renderer its own copies the first time.
		public Material material
		{
			get { OwnMaterials(); return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { OwnMaterials(); return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); ownsMaterials = true; }
		}

		void OwnMaterials()
		{
			if (ownsMaterials) return;
			ownsMaterials = true;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				var src = m_Materials[i];
				if (src == null) continue;
				var copy = new Material(src);
				copy.name = src.name + " (Instance)";
				m_Materials[i] = copy;
			}
		}

		// Centred on the object; sized by the mesh bounds and the world scale where a mesh is known.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = LocalMesh();
				// Unlike Unity's world-space box, which grows to hold the rotated mesh, rotation
				// is not applied to the size here.
				Vector3 size = mesh != null ? Vector3.Scale(mesh.bounds.size, transform.lossyScale) : Vector3.zero;
				Vector3 center = mesh != null ? transform.TransformPoint(mesh.bounds.center) : transform.position;
				return new Bounds(center, size);
			}
		}

		internal virtual Mesh LocalMesh()
		{
			var filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		/// <summary>
		/// The block is only stored here; Unity applies its values when the renderer is drawn.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties) { PropertyBlock = properties; }

		internal MaterialPropertyBlock PropertyBlock { get; private set; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }

		internal override Mesh LocalMesh() => sharedMesh;
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public int positionCount
		{
			get => positions.Length;
			set => Array.Resize(ref positions, Math.Max(0, value));
		}

		public float widthMultiplier { get; set; } = 1f;
		public Gradient colorGradient { get; set; } = new Gradient();

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length) return;
			positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public bool emitting { get; set; } = true;
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public Texture cookie { get; set; }
		public int cullingMask { get; set; } = -1;
		public LightType type { get; set; } = LightType.Point;
		public float range { get; set; } = 10f;
	}

	public sealed class Flare : Object
	{
	}

	public sealed class LensFlare : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float fadeSpeed { get; set; } = 3f;
		public Flare flare { get; set; }
	}

	public class LODGroup : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class RenderSettings : Object
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Material skybox { get; set; }
		public static Color ambientSkyColor { get; set; }
		public static Color ambientEquatorColor { get; set; }
		public static Color ambientGroundColor { get; set; }
	}

	// The project's quality levels, which Unity reads from ProjectSettings/QualitySettings.asset:
	// here that file (JSON) beside the data files' Assets folder, read once. A reset world starts
	// again on the file's current level.
	public sealed class QualitySettings : Object
	{
		[Serializable]
		internal sealed class ProjectFile
		{
			public int m_CurrentQuality;
			public Level[] m_QualitySettings;
		}

		[Serializable]
		internal sealed class Level
		{
			public string name;
		}

		static ProjectFile s_Project;
		static int level = -1;

		static ProjectFile Project() => s_Project ??= JsonUtility.FromJson<ProjectFile>(System.IO.File.ReadAllText(System.IO.Path.Combine(AssetRegistry.DataRoot, "ProjectSettings", "QualitySettings.asset")));

		internal static void Reset() => level = -1;

		public static string[] names => Array.ConvertAll(Project().m_QualitySettings, l => l.name);
		public static int GetQualityLevel() => level >= 0 ? level : level = Project().m_CurrentQuality;
		public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1);
		public static int antiAliasing { get; set; }
		public static int pixelLightCount { get; set; } = 4;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static int vSyncCount { get; set; } = 1;
	}

	public static class Graphics
	{
		/// <summary>
		/// Empty here, unlike Unity, which copies source into dest, through mat where one is given.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}
}
