// Stand-in for Unity's UnityEngine.GameObject (component list, activation, tags, lookups), written from how src/ calls it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal int m_Layer;
		/// <summary>Scene this object sits in when it is a root (children follow their root).</summary>
		internal EngineScene m_Scene;
		/// <summary>A registered prefab/asset: in no scene, its behaviours never run.</summary>
		internal bool m_IsAsset;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			base.SetNameInternal(name);
			bool rect = false;
			if (components != null)
				foreach (Type t in components) if (t != null && typeof(RectTransform).IsAssignableFrom(t)) rect = true;
			m_Transform = rect ? new RectTransform(this) : new Transform(this);
			m_Components.Add(m_Transform);
			if (PlayerLoop.s_AssetBuildDepth > 0) m_IsAsset = true;
			else SceneManager.AddNewRoot(this);
			if (components != null)
			{
				foreach (Type t in components)
				{
					if (t == null || typeof(Transform).IsAssignableFrom(t)) continue;
					AddComponent(t);
				}
			}
		}

		public GameObject gameObject => this;

		public Transform transform => m_Transform;

		public int layer
		{
			get => m_Layer;
			// Any value is stored here, while Unity reports an error for a layer outside 0 to 31.
			set => m_Layer = value;
		}

		public string tag
		{
			get => m_Tag;
			// Any non-empty string is accepted as a tag here, while Unity reports an error for a
			// tag that is not defined in the project's tag list.
			set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
		}

		public bool CompareTag(string tag) => m_Tag == tag;

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf) return false;
				}
				return true;
			}
		}

		internal GameObject RootObject
		{
			get
			{
				Transform t = m_Transform;
				while (t.m_Parent != null) t = t.m_Parent;
				return t.m_GameObject;
			}
		}

		/// <summary>Active in the hierarchy and part of a scene (not a registered prefab asset).</summary>
		internal bool IsLiveActive => activeInHierarchy && !RootObject.m_IsAsset;

		public Scene scene
		{
			get
			{
				GameObject root = RootObject;
				return root.m_Scene != null ? new Scene(root.m_Scene.handle) : default(Scene);
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value) return;
			bool before = IsLiveActive;
			m_ActiveSelf = value;
			bool after = IsLiveActive;
			if (before != after) PlayerLoop.HierarchyActiveChanged(this, after);
		}

		// ---------------------------------------------------------------- components

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (typeof(RectTransform).IsAssignableFrom(componentType) && !(m_Transform is RectTransform))
				{
					m_Transform.UpgradeToRect();
					return m_Transform;
				}
				return null;
			}
			// [RequireComponent] on the type (and its bases) adds the needed components first.
			foreach (Type req in RequiredComponents(componentType))
			{
				if (GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
			}
			Component c = Component.Create(componentType, this);
			// Unity's serializer gives a new script its serialized strings, arrays, lists and [Serializable] classes (never null).
			if (c is MonoBehaviour) UnityDefaults.Fill(c);
			m_Components.Add(c);
			if (c is MonoBehaviour mb) PlayerLoop.Register(mb);
			PlayerLoop.ComponentAdded(c);
			return c;
		}

		private static readonly Dictionary<Type, List<Type>> s_Required = new Dictionary<Type, List<Type>>();

		private static List<Type> RequiredComponents(Type t)
		{
			lock (s_Required)
			{
				if (s_Required.TryGetValue(t, out var list)) return list;
				list = new List<Type>();
				foreach (object a in t.GetCustomAttributes(true))
				{
					if (a.GetType().Name != "RequireComponent") continue;
					foreach (FieldInfo f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						if (f.FieldType == typeof(Type) && f.GetValue(a) is Type rt && !list.Contains(rt)) list.Add(rt);
					foreach (PropertyInfo p in a.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
						if (p.PropertyType == typeof(Type) && p.GetIndexParameters().Length == 0 && p.GetValue(a) is Type rt && !list.Contains(rt)) list.Add(rt);
				}
				s_Required[t] = list;
				return list;
			}
		}

		internal static bool Matches(Component c, Type type) => !c.m_Destroyed && type.IsInstanceOfType(c);

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (Matches(c, type)) return c;
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null && !(component is Object o && IsNull(o));
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			// The object it is called on is always searched, active or not; includeInactive is for the children.
			CollectInChildren(this, includeInactive, list, true, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(this, includeInactive, list, false);
			return list.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly, bool self = false)
		{
			if (!includeInactive && !self && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && c is T t)
				{
					list.Add(t);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				CollectInChildren(child.m_GameObject, includeInactive, list, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				GameObject go = t.m_GameObject;
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && c is T found) return found;
			}
			return default(T);
		}

		// ---------------------------------------------------------------- messages

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
				if (Messages.Send(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---------------------------------------------------------------- static lookups

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string path = name.StartsWith("/") ? name.Substring(1) : name;
			bool isPath = path.Contains("/");
			foreach (GameObject root in SceneManager.AllLoadedRoots())
			{
				if (!root.m_ActiveSelf) continue;
				if (isPath)
				{
					int slash = path.IndexOf('/');
					if (root.name != path.Substring(0, slash)) continue;
					Transform t = root.m_Transform.Find(path.Substring(slash + 1));
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				else
				{
					GameObject found = FindActiveByName(root, path);
					if (found != null) return found;
				}
			}
			return null;
		}

		private static GameObject FindActiveByName(GameObject go, string name)
		{
			if (!go.m_ActiveSelf) return null;
			if (go.name == name) return go;
			foreach (Transform child in go.m_Transform.m_Children)
			{
				GameObject found = FindActiveByName(child.m_GameObject, name);
				if (found != null) return found;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that no object carries gives an empty array here, whereas Unity throws when
			// the tag is not defined in the project.
			var list = new List<GameObject>();
			foreach (GameObject root in SceneManager.AllLoadedRoots())
				CollectWithTag(root, tag, list);
			return list.ToArray();
		}

		private static void CollectWithTag(GameObject go, string tag, List<GameObject> list)
		{
			if (!go.m_ActiveSelf) return;
			if (go.m_Tag == tag) list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
				CollectWithTag(child.m_GameObject, tag, list);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			string collider;
			switch (type)
			{
				case PrimitiveType.Sphere: collider = "SphereCollider"; break;
				case PrimitiveType.Capsule: case PrimitiveType.Cylinder: collider = "CapsuleCollider"; break;
				case PrimitiveType.Cube: collider = "BoxCollider"; break;
				default: collider = "MeshCollider"; break;
			}
			// Each of these is added only if this assembly defines a component type of that name,
			// and no mesh or material is assigned, whereas Unity's primitive always gets all
			// three, with its built-in mesh and the default material.
			foreach (string n in new[] { "MeshFilter", "MeshRenderer", collider })
			{
				Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
				if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) go.AddComponent(t);
			}
			return go;
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	/// <summary>Engine-message dispatch by method name (SendMessage, StartCoroutine(string)).</summary>
	internal static class Messages
	{
		internal static MethodInfo FindMethod(Type type, string name, int argCount, Type argType)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length != argCount) continue;
					if (argCount == 1 && argType != null && !ps[0].ParameterType.IsAssignableFrom(argType)) continue;
					return m;
				}
			}
			return null;
		}

		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 1, value?.GetType());
			object[] args;
			if (m != null) args = new[] { value };
			else
			{
				m = FindMethod(mb.GetType(), name, 0, null);
				if (m == null) return false;
				args = Array.Empty<object>();
			}
			try
			{
				m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}
	}
}
