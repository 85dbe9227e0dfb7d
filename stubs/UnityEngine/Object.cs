// Stand-in for Unity's UnityEngine.Object (identity, fake-null, Destroy, Instantiate, scene queries), written from how src/ calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		private static int s_NextInstanceID;
		private static readonly Dictionary<int, WeakReference<Object>> s_Live = new Dictionary<int, WeakReference<Object>>();
		private static int s_LiveAddsSincePrune;

		internal int m_InstanceID;
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;
		private string m_Name = "";

		public Object()
		{
			m_InstanceID = ++s_NextInstanceID;
			lock (s_Live)
			{
				s_Live[m_InstanceID] = new WeakReference<Object>(this);
				if (++s_LiveAddsSincePrune > 20000)
				{
					s_LiveAddsSincePrune = 0;
					PruneLive();
				}
			}
		}

		/// <summary>A field-for-field copy with its own identity (Instantiate of engine assets such as Material or Mesh).</summary>
		internal Object ShallowCopy()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_InstanceID = ++s_NextInstanceID;
			copy.m_Destroyed = false;
			copy.m_DestroyQueued = false;
			lock (s_Live) s_Live[copy.m_InstanceID] = new WeakReference<Object>(copy);
			return copy;
		}

		private static void PruneLive()
		{
			var dead = new List<int>();
			foreach (var kv in s_Live)
			{
				if (!kv.Value.TryGetTarget(out var o) || o.m_Destroyed) dead.Add(kv.Key);
			}
			foreach (int id in dead) s_Live.Remove(id);
		}

		/// <summary>Every live (not destroyed, still referenced) object; used by the scene queries and JsonUtility.</summary>
		internal static List<Object> LiveObjects()
		{
			var list = new List<Object>();
			lock (s_Live)
			{
				foreach (var kv in s_Live)
				{
					if (kv.Value.TryGetTarget(out var o) && !o.m_Destroyed) list.Add(o);
				}
			}
			list.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
			return list;
		}

		internal static Object FindByInstanceID(int id)
		{
			lock (s_Live)
			{
				if (s_Live.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && !o.m_Destroyed) return o;
			}
			return null;
		}

		internal static void ForgetAll()
		{
			lock (s_Live) s_Live.Clear();
		}

		public string name
		{
			// The base GetNameInternal does not check m_Destroyed, so a destroyed object still
			// gives back its stored name here, whereas Unity throws a MissingReferenceException
			// when the name of a destroyed object is read.
			get { return GetNameInternal(); }
			set { SetNameInternal(value); }
		}

		internal virtual string GetNameInternal() => m_Name;
		internal virtual void SetNameInternal(string value) { m_Name = value ?? ""; }

		/// <summary>
		/// This stub only stores the flags, while in Unity they decide whether an object shows in
		/// the Hierarchy and Inspector and whether it is saved or unloaded.
		/// </summary>
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_InstanceID;

		public override int GetHashCode() => m_InstanceID;

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			if (other == null) return IsNull(this);
			return false;
		}

		public override string ToString()
		{
			return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
		}

		internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		// ---------------------------------------------------------------- destroy

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			PlayerLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			PlayerLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (go == null) return;
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			SceneManagement.SceneManager.MoveToDontDestroy(go);
		}

		// ---------------------------------------------------------------- scene queries

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in FindAll(typeof(T), false, true)) return (T)o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (Object o in FindAll(typeof(T), false, false)) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type) => FindAll(type, false, false).ToArray();



		private static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
		{
			var result = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
			{
				foreach (GameObject root in SceneManagement.SceneManager.AllLoadedRoots())
				{
					CollectInScene(root, type, includeInactive, firstOnly, result);
					if (firstOnly && result.Count > 0) return result;
				}
			}
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) return result;
			// Assets and other engine objects in memory (ScriptableObjects, Materials...).
			foreach (Object o in LiveObjects())
			{
				if (o is GameObject || o is Component) continue;
				if (type.IsInstanceOfType(o))
				{
					result.Add(o);
					if (firstOnly) return result;
				}
			}
			return result;
		}

		private static void CollectInScene(GameObject go, Type type, bool includeInactive, bool firstOnly, List<Object> result)
		{
			if (!includeInactive && !go.activeSelf) return;
			if (type.IsInstanceOfType(go)) { result.Add(go); if (firstOnly) return; }
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					result.Add(c);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				CollectInScene(child.gameObject, type, includeInactive, firstOnly, result);
				if (firstOnly && result.Count > 0) return;
			}
		}

		// ---------------------------------------------------------------- instantiate

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Clone(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Clone(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, true, position, rotation);
		}
	}
}
