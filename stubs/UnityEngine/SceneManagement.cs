// Stand-in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, the DontDestroyOnLoad scene), written from how src/ calls it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	/// <summary>Engine-side record of one scene.</summary>
	internal sealed class EngineScene
	{
		private static int s_NextHandle;
		public readonly int handle;
		public string name;
		public string path;
		public int buildIndex = -1;
		public bool isLoaded;
		public readonly List<GameObject> roots = new List<GameObject>();

		public EngineScene(string name)
		{
			handle = ++s_NextHandle;
			this.name = name;
			path = name;
		}
	}

	public struct Scene : IEquatable<Scene>
	{
		private readonly int m_Handle;

		internal Scene(int handle)
		{
			m_Handle = handle;
		}

		internal EngineScene Data => SceneManager.ByHandle(m_Handle);

		public int handle => m_Handle;

		public string name => Data?.name;

		public string path => Data?.path;

		public int buildIndex => Data?.buildIndex ?? -1;

		public bool isLoaded => Data != null && Data.isLoaded;

		public int rootCount => Data?.roots.Count ?? 0;

		public bool IsValid() => Data != null;

		public GameObject[] GetRootGameObjects()
		{
			EngineScene d = Data;
			return d == null ? new GameObject[0] : d.roots.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			EngineScene d = Data;
			if (d != null) rootGameObjects.AddRange(d.roots);
		}

		public bool Equals(Scene other) => m_Handle == other.m_Handle;

		public override bool Equals(object obj) => obj is Scene s && s.m_Handle == m_Handle;

		public override int GetHashCode() => m_Handle;

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;

		public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
	}

	public static class SceneManager
	{
		private static readonly Dictionary<int, EngineScene> s_ByHandle = new Dictionary<int, EngineScene>();
		private static readonly List<EngineScene> s_Loaded = new List<EngineScene>();
		private static EngineScene s_Active;
		private static EngineScene s_DontDestroy;
		private static EngineScene s_LoadingTarget;
		private sealed class PendingLoad { public string key; public string name; public int buildIndex; public LoadSceneMode mode; public AsyncOperation op; public Action<Scene> done; }
		private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static event UnityAction<Scene> sceneUnloaded;

		public static event UnityAction<Scene, Scene> activeSceneChanged;

		static SceneManager()
		{
			CreateInitialScene();
		}

		private static void CreateInitialScene()
		{
			var first = new EngineScene("Untitled") { isLoaded = true, buildIndex = 0 };
			s_ByHandle[first.handle] = first;
			s_Loaded.Add(first);
			s_Active = first;
		}

		internal static void Reset()
		{
			s_ByHandle.Clear();
			s_Loaded.Clear();
			s_Pending.Clear();
			s_DontDestroy = null;
			s_LoadingTarget = null;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
			CreateInitialScene();
		}

		internal static EngineScene ByHandle(int handle)
		{
			return handle != 0 && s_ByHandle.TryGetValue(handle, out var d) ? d : null;
		}

		// ---------------------------------------------------------------- roots bookkeeping

		internal static void AddNewRoot(GameObject go)
		{
			AddRoot(go, s_LoadingTarget ?? s_Active);
		}

		internal static void AddRoot(GameObject go, EngineScene scene)
		{
			if (scene == null || !scene.isLoaded) scene = s_Active;
			if (scene == null)
			{
				CreateInitialScene();
				scene = s_Active;
			}
			go.m_Scene = scene;
			scene.roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			go.m_Scene?.roots.Remove(go);
			go.m_Scene = null;
		}

		internal static List<Transform> RootTransformsOf(GameObject go)
		{
			var list = new List<Transform>();
			if (go.m_Scene != null) foreach (GameObject g in go.m_Scene.roots) list.Add(g.transform);
			return list;
		}

		internal static int RootIndexOf(GameObject go) => go.m_Scene != null ? go.m_Scene.roots.IndexOf(go) : 0;

		internal static void SetRootIndex(GameObject go, int index)
		{
			List<GameObject> roots = go.m_Scene?.roots;
			if (roots == null) return;
			roots.Remove(go);
			if (index < 0) index = 0;
			if (index > roots.Count) index = roots.Count;
			roots.Insert(index, go);
		}

		/// <summary>Roots of every loaded scene, then of the DontDestroyOnLoad scene.</summary>
		internal static List<GameObject> AllLoadedRoots()
		{
			var list = new List<GameObject>();
			foreach (EngineScene s in s_Loaded) list.AddRange(s.roots);
			if (s_DontDestroy != null) list.AddRange(s_DontDestroy.roots);
			return list;
		}

		internal static List<GameObject> AllRootsIncludingAssets()
		{
			List<GameObject> list = AllLoadedRoots();
			list.AddRange(AssetRegistry.RegisteredGameObjects());
			return list;
		}

		internal static void MoveToDontDestroy(GameObject go)
		{
			if (s_DontDestroy == null)
			{
				s_DontDestroy = new EngineScene("DontDestroyOnLoad") { isLoaded = true, buildIndex = -1 };
				s_ByHandle[s_DontDestroy.handle] = s_DontDestroy;
			}
			if (go.m_Scene == s_DontDestroy || go.m_IsAsset) return;
			RemoveRoot(go);
			go.m_Scene = s_DontDestroy;
			s_DontDestroy.roots.Add(go);
		}

		// ---------------------------------------------------------------- queries

		public static int sceneCount => s_Loaded.Count;

		public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index].handle);

		public static Scene GetActiveScene() => s_Active != null ? new Scene(s_Active.handle) : default(Scene);

		public static bool SetActiveScene(Scene scene)
		{
			EngineScene d = scene.Data;
			if (d == null || !d.isLoaded || d == s_DontDestroy || !s_Loaded.Contains(d)) return false;
			if (d == s_Active) return true;
			EngineScene old = s_Active;
			s_Active = d;
			Fire(() => activeSceneChanged?.Invoke(old != null ? new Scene(old.handle) : default(Scene), new Scene(d.handle)));
			return true;
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (EngineScene s in s_Loaded)
				if (s.name == name || s.path == name) return new Scene(s.handle);
			return default(Scene);
		}

		public static Scene CreateScene(string sceneName)
		{
			foreach (EngineScene s in s_Loaded)
				if (s.name == sceneName) throw new ArgumentException("A scene named '" + sceneName + "' already exists.");
			var d = new EngineScene(sceneName) { isLoaded = true };
			s_ByHandle[d.handle] = d;
			s_Loaded.Add(d);
			return new Scene(d.handle);
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			EngineScene d = scene.Data;
			if (go == null || d == null || !d.isLoaded) return;
			if (go.transform.parent != null)
			{
				Debug.LogError("MoveGameObjectToScene: gameObject is not a root in a scene");
				return;
			}
			RemoveRoot(go);
			go.m_IsAsset = false;
			go.m_Scene = d;
			d.roots.Add(go);
		}

		// ---------------------------------------------------------------- loading

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			// Loads the scene at once, before this call returns, whereas Unity's LoadScene takes
			// effect only in the next frame.
			LoadNow(sceneName, SceneNameOf(sceneName), AssetRegistry.SceneBuildIndex(sceneName), mode);
		}

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			string key = AssetRegistry.SceneAtBuildIndex(sceneBuildIndex);
			if (key == null)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
				return;
			}
			LoadScene(key, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			s_Pending.Add(new PendingLoad { key = sceneName, name = SceneNameOf(sceneName), buildIndex = AssetRegistry.SceneBuildIndex(sceneName), mode = mode, op = op });
			return op;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			string key = AssetRegistry.SceneAtBuildIndex(sceneBuildIndex);
			if (key == null)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			return LoadSceneAsync(key, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
		{
			foreach (EngineScene s in s_Loaded)
				if (s.buildIndex == sceneBuildIndex) return UnloadSceneAsync(new Scene(s.handle));
			return null;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			EngineScene d = scene.Data;
			if (d == null || !d.isLoaded || !s_Loaded.Contains(d))
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			var op = new AsyncOperation();
			// Unloads at once and completes the operation before returning, whereas Unity unloads
			// over later frames. This stub also lets the last loaded scene be unloaded, which
			// Unity refuses with an error.
			UnloadNow(d);
			op.Complete();
			return op;
		}

		internal static string SceneNameOf(string key)
		{
			if (string.IsNullOrEmpty(key)) return key;
			string n = key.Replace('\\', '/');
			int slash = n.LastIndexOf('/');
			if (slash >= 0) n = n.Substring(slash + 1);
			if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
			return n;
		}

		/// <summary>Loads at once: Single unloads the other scenes first; the registered builder (if any) fills the new scene.</summary>
		internal static Scene LoadNow(string key, string name, int buildIndex, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (EngineScene old in s_Loaded.ToArray()) UnloadNow(old);
			}
			var d = new EngineScene(name) { isLoaded = true, buildIndex = buildIndex, path = key };
			s_ByHandle[d.handle] = d;
			s_Loaded.Add(d);
			var scene = new Scene(d.handle);
			if (mode == LoadSceneMode.Single || s_Active == null)
			{
				EngineScene old = s_Active;
				s_Active = d;
				Time.s_LevelLoadTime = Time.s_Time;
				Fire(() => activeSceneChanged?.Invoke(old != null && old.isLoaded ? new Scene(old.handle) : default(Scene), scene));
			}
			// Loads reach this point for any name, synchronous or async. When neither the key nor
			// the name has a builder, an empty scene is still created and loaded. Unity instead
			// logs an error and loads nothing for a scene missing from the build settings.
			Action<Scene> build = AssetRegistry.SceneBuilder(key) ?? AssetRegistry.SceneBuilder(name);
			if (build != null)
			{
				EngineScene savedTarget = s_LoadingTarget;
				s_LoadingTarget = d;
				PlayerLoop.BeginBatch();
				try
				{
					build(scene);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					s_LoadingTarget = savedTarget;
					PlayerLoop.EndBatch();
				}
			}
			Fire(() => sceneLoaded?.Invoke(scene, mode));
			return scene;
		}

		internal static void UnloadNow(EngineScene d)
		{
			if (!d.isLoaded) return;
			foreach (GameObject root in d.roots.ToArray())
			{
				try { PlayerLoop.DestroyNow(root); }
				catch (Exception e) { Debug.LogException(e); }
			}
			d.roots.Clear();
			d.isLoaded = false;
			s_Loaded.Remove(d);
			if (s_Active == d) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
			Fire(() => sceneUnloaded?.Invoke(new Scene(d.handle)));
			// An unloaded scene's handle is no longer valid (as in Unity).
			s_ByHandle.Remove(d.handle);
		}

		/// <summary>Async loads requested last frame are carried out at the start of this one.</summary>
		internal static void ProcessPendingLoads()
		{
			if (s_Pending.Count == 0) return;
			foreach (PendingLoad p in s_Pending.ToArray())
			{
				if (!p.op.allowSceneActivation)
				{
					// While activation is held back, progress jumps straight to 0.9, and otherwise
					// the whole load finishes in one frame. Unity advances progress gradually over
					// the load.
					p.op.m_Progress = 0.9f;
					continue;
				}
				s_Pending.Remove(p);
				Scene s = LoadNow(p.key, p.name, p.buildIndex, p.mode);
				p.done?.Invoke(s);
				p.op.Complete();
			}
		}

		private static void Fire(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}
