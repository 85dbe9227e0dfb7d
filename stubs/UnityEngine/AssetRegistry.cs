// Stand-in for the engine's asset database (what Addressables and Resources read): data files under a root folder plus objects the host registers. Not part of Unity's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Assets by address. A data file is JSON at &lt;DataRoot&gt;/&lt;address&gt;, top-level {"m_Script": "ClassName", ...fields...};
	/// it becomes a ScriptableObject of that class (JsonUtility's field rules), one instance per address. A field whose type is a
	/// UnityEngine.Object (or an array/list of them) holds the address of another asset.
	/// </summary>
	public static class AssetRegistry
	{
		private static string s_DataRoot;
		private static readonly Dictionary<string, object> s_Registered = new Dictionary<string, object>(StringComparer.Ordinal);
		private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.Ordinal);
		private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>(StringComparer.Ordinal);
		private static readonly Dictionary<string, Action<Scene>> s_Scenes = new Dictionary<string, Action<Scene>>(StringComparer.Ordinal);
		private static readonly List<string> s_SceneOrder = new List<string>();
		private static readonly Dictionary<string, List<string>> s_Labels = new Dictionary<string, List<string>>(StringComparer.Ordinal);
		private static Dictionary<string, List<string>> s_FileLabels;
		private static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

		/// <summary>The folder that contains Assets/. Default: env GAME_DATA_ROOT, else the nearest "src" folder holding Assets/ above the working or base directory.</summary>
		public static string DataRoot
		{
			get => s_DataRoot ?? (s_DataRoot = FindDefaultRoot());
			set
			{
				s_DataRoot = value;
				s_FileLabels = null;
				s_Loaded.Clear();
			}
		}

		private static string FindDefaultRoot()
		{
			string env = Environment.GetEnvironmentVariable("GAME_DATA_ROOT");
			if (!string.IsNullOrEmpty(env)) return env;
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return d.FullName;
					string src = Path.Combine(d.FullName, "src");
					if (Directory.Exists(Path.Combine(src, "Assets"))) return src;
				}
			}
			return Directory.GetCurrentDirectory();
		}

		/// <summary>Registers an object under an address. A GameObject becomes a prefab asset: out of every scene, its scripts inert.</summary>
		public static void Register(string address, object asset)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));
			if (asset is GameObject go) MakeAsset(go);
			s_Registered[address] = asset;
		}

		/// <summary>Builds a prefab asset (no Awake/OnEnable run on it, in no scene) and registers it; Instantiate gives live copies.</summary>
		public static GameObject RegisterPrefab(string address, Action<GameObject> build)
		{
			PlayerLoop.s_AssetBuildDepth++;
			GameObject go;
			try
			{
				// A data file that named this prefab before it was registered holds the placeholder: it becomes the prefab.
				go = s_Placeholders.TryGetValue(address, out var ph) && ph is GameObject early ? early : new GameObject(Path.GetFileNameWithoutExtension(address));
				s_Placeholders.Remove(address);
				build?.Invoke(go);
			}
			finally
			{
				PlayerLoop.s_AssetBuildDepth--;
			}
			Register(address, go);
			return go;
		}

		private static void MakeAsset(GameObject go)
		{
			if (go.transform.parent != null) go.transform.SetParent(null, true);
			if (go.m_IsAsset) return;
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
			{
				PlayerLoop.DoDisable(mb);
				CoroutineRunner.StopAllOf(mb);
			}
			SceneManager.RemoveRoot(go);
			go.m_IsAsset = true;
		}

		/// <summary>Registers a scene by name; LoadScene/Addressables.LoadSceneAsync of it runs build (objects made there go into that scene, Awake after build).</summary>
		public static void RegisterScene(string name, Action<Scene> build = null)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			s_Scenes[name] = build ?? (_ => { });
			if (!s_SceneOrder.Contains(name)) s_SceneOrder.Add(name);
		}

		public static void AddLabel(string label, string address)
		{
			if (!s_Labels.TryGetValue(label, out var list)) s_Labels[label] = list = new List<string>();
			if (!list.Contains(address)) list.Add(address);
		}

		public static T Load<T>(string address) => (T)(object)Load(address, typeof(T));

		public static object Load(string address, Type t)
		{
			object o = LoadAny(address, t ?? typeof(Object));
			return Fit(o, t);
		}

		// ---------------------------------------------------------------- engine-side

		internal static void ResetAdditions()
		{
			s_Registered.Clear();
			s_Loaded.Clear();
			s_Placeholders.Clear();
			s_Scenes.Clear();
			s_SceneOrder.Clear();
			s_Labels.Clear();
			s_FileLabels = null;
		}

		internal static IEnumerable<GameObject> RegisteredGameObjects()
		{
			var list = new List<GameObject>();
			foreach (object o in s_Registered.Values)
				if (o is GameObject go && !go.m_Destroyed) list.Add(go);
			return list;
		}

		internal static Action<Scene> SceneBuilder(string name)
		{
			return name != null && s_Scenes.TryGetValue(name, out var b) ? b : null;
		}

		internal static int SceneBuildIndex(string key)
		{
			int i = s_SceneOrder.IndexOf(key);
			if (i < 0) i = s_SceneOrder.IndexOf(SceneManager.SceneNameOf(key));
			return i;
		}

		internal static string SceneAtBuildIndex(int index) => index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;

		internal static bool Exists(string address)
		{
			if (s_Registered.ContainsKey(address) || s_Loaded.ContainsKey(address)) return true;
			return FilePath(address) != null;
		}

		internal static List<string> AddressesForLabel(string label)
		{
			List<string> result = null;
			if (s_Labels.TryGetValue(label, out var added)) result = new List<string>(added);
			Dictionary<string, List<string>> file = FileLabels();
			if (file.TryGetValue(label, out var listed))
			{
				result ??= new List<string>();
				foreach (string a in listed) if (!result.Contains(a)) result.Add(a);
			}
			return result;
		}

		private static Dictionary<string, List<string>> FileLabels()
		{
			if (s_FileLabels != null) return s_FileLabels;
			s_FileLabels = new Dictionary<string, List<string>>(StringComparer.Ordinal);
			string path = Path.Combine(DataRoot, "Assets", "labels.json");
			if (File.Exists(path))
			{
				try
				{
					var parsed = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(path));
					if (parsed != null) foreach (var kv in parsed) s_FileLabels[kv.Key] = kv.Value ?? new List<string>();
				}
				catch (Exception e)
				{
					Debug.LogError("AssetRegistry: cannot read " + path + ": " + e.Message);
				}
			}
			return s_FileLabels;
		}

		/// <summary>For Addressables: the asset, or null when nothing answers to the address.</summary>
		internal static object LoadForAddressables(string address, Type t)
		{
			return Fit(LoadAny(address, t), t);
		}

		/// <summary>For a reference field in a data file: the asset; a missing engine asset (Sprite, Material...) gets a named placeholder.</summary>
		internal static Object LoadReference(string address, Type fieldType)
		{
			object o = Fit(LoadAny(address, fieldType), fieldType);
			if (o is Object found) return found;
			if (s_Placeholders.TryGetValue(address, out var ph) && Fit(ph, fieldType) is Object fitted) return fitted;
			if (fieldType == typeof(GameObject) || fieldType == typeof(Transform))
			{
				// A prefab nobody registered: an empty prefab asset of that name.
				GameObject empty = RegisterPrefab(address, null);
				s_Registered.Remove(address);
				s_Placeholders[address] = empty;
				return fieldType == typeof(Transform) ? (Object)empty.transform : empty;
			}
			if (fieldType.Assembly == SerializationRules.EngineAssembly && !fieldType.IsAbstract
				&& !typeof(Component).IsAssignableFrom(fieldType) && !typeof(GameObject).IsAssignableFrom(fieldType) && !typeof(ScriptableObject).IsAssignableFrom(fieldType)
				&& fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				var placeholder = (Object)Activator.CreateInstance(fieldType, true);
				placeholder.name = Path.GetFileNameWithoutExtension(address);
				s_Placeholders[address] = placeholder;
				return placeholder;
			}
			Debug.LogWarning("AssetRegistry: no asset at '" + address + "' for a " + fieldType.Name + " field");
			return null;
		}

		private static object Fit(object o, Type t)
		{
			if (o == null || t == null || t.IsInstanceOfType(o)) return o;
			if (o is GameObject go && (typeof(Component).IsAssignableFrom(t) || t.IsInterface))
			{
				foreach (Component c in go.m_Components) if (t.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		private static object LoadAny(string address, Type wanted)
		{
			if (string.IsNullOrEmpty(address)) return null;
			if (s_Registered.TryGetValue(address, out object reg)) return reg is Object ro && Object.IsNull(ro) ? null : reg;
			if (s_Loaded.TryGetValue(address, out Object cached) && !Object.IsNull(cached)) return cached;
			string path = FilePath(address);
			if (path == null) return null;
			try
			{
				return LoadFile(address, path, wanted);
			}
			catch (Exception e)
			{
				Debug.LogError("AssetRegistry: cannot load '" + address + "': " + e.Message);
				s_Loaded.Remove(address);
				return null;
			}
		}

		private static string FilePath(string address)
		{
			if (string.IsNullOrEmpty(address)) return null;
			string root = DataRoot;
			string p = Path.Combine(root, address.Replace('/', Path.DirectorySeparatorChar));
			if (File.Exists(p)) return p;
			if (!Path.HasExtension(p) && File.Exists(p + ".asset")) return p + ".asset";
			// A short address (e.g. "Minigames/minigameDefaultScores") names a file under Assets/.
			if (!address.StartsWith("Assets/", StringComparison.Ordinal)) return FilePath("Assets/" + address);
			return null;
		}

		private static Object LoadFile(string address, string path, Type wanted)
		{
			string text = File.ReadAllText(path);
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == ".txt" || ext == ".csv" || ext == ".bytes" || (ext == ".json" && typeof(TextAsset).IsAssignableFrom(wanted)))
			{
				var ta = new TextAsset(text) { name = Path.GetFileNameWithoutExtension(path) };
				s_Loaded[address] = ta;
				return ta;
			}
			JObject obj = JObject.Parse(text);
			string script = (string)obj["m_Script"];
			Type type = script != null ? FindType(script) : (wanted != null && typeof(ScriptableObject).IsAssignableFrom(wanted) && !wanted.IsAbstract ? wanted : null);
			if (type == null) throw new Exception("unknown m_Script '" + script + "'");
			if (!typeof(ScriptableObject).IsAssignableFrom(type)) throw new Exception("'" + script + "' is not a ScriptableObject");
			ScriptableObject so = ScriptableObject.CreateUninitialized(type);
			so.name = (string)obj["m_Name"] ?? Path.GetFileNameWithoutExtension(path);
			s_Loaded[address] = so;
			obj.Remove("m_Script");
			obj.Remove("m_Name");
			using (JsonReader reader = obj.CreateReader())
			{
				JsonSerializer.Create(UnityJson.Settings(UnityJson.Mode.AssetAddress)).Populate(reader, so);
			}
			UnityDefaults.Fill(so);
			so.RunCreated();
			return so;
		}

		internal static Type FindType(string name)
		{
			lock (s_TypeCache)
			{
				if (s_TypeCache.TryGetValue(name, out var t)) return t;
			}
			Type found = null;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
				{
					if (t == null) continue;
					if (t.FullName == name || t.Name == name || (t.FullName != null && t.FullName.Replace('+', '.') == name))
					{
						found = t;
						if (t.FullName == name) break;
					}
				}
				if (found != null && found.FullName == name) break;
			}
			if (found != null) lock (s_TypeCache) s_TypeCache[name] = found;
			return found;
		}
	}

	/// <summary>Unity never leaves a serialized string, array, list or [Serializable] class field null after loading; neither does this.</summary>
	internal static class UnityDefaults
	{
		internal static void Fill(object target) => Fill(target, 0, new HashSet<object>(ReferenceEqualityComparer.Instance));

		private static void Fill(object target, int depth, HashSet<object> seen)
		{
			if (target == null || depth > 7 || !seen.Add(target)) return;
			foreach (FieldInfo f in SerializationRules.SerializedFields(target.GetType()))
			{
				Type ft = f.FieldType;
				if (typeof(Object).IsAssignableFrom(ft)) continue;
				object v = f.GetValue(target);
				if (v == null)
				{
					v = DefaultFor(ft, depth);
					if (v != null) f.SetValue(target, v);
				}
				if (v == null) continue;
				if (ft.IsArray || SerializationRules.IsListType(ft))
				{
					Type et = SerializationRules.ElementType(ft);
					if (et.IsPrimitive || et == typeof(string) || et.IsEnum || typeof(Object).IsAssignableFrom(et)) continue;
					if (v is System.Collections.IList list)
					{
						for (int i = 0; i < list.Count; i++)
						{
							object item = list[i];
							if (item == null)
							{
								item = DefaultFor(et, depth + 1);
								if (item == null) continue;
								list[i] = item;
							}
							if (!et.IsValueType) Fill(item, depth + 1, seen);
						}
					}
				}
				else if (!ft.IsValueType && ft != typeof(string) && ft.Assembly != SerializationRules.EngineAssembly)
				{
					Fill(v, depth + 1, seen);
				}
			}
		}

		private static object DefaultFor(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (SerializationRules.IsListType(t)) return Activator.CreateInstance(t);
			if (t.IsValueType || t.IsAbstract || t.IsInterface || depth > 6) return null;
			if (t.Assembly == SerializationRules.EngineAssembly) return null;
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch
			{
				return null;
			}
		}
	}
}
