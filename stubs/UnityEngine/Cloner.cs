// Stand-in for Unity's Object.Instantiate machinery: deep-clones a GameObject hierarchy (serialized fields copied, inner references remapped) or copies an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Copies what Instantiate is given. For a GameObject or component, it first clones the whole
	/// GameObject tree and fills a map from each source object to its copy. Only then does it copy
	/// the fields of every non-Transform component, so references into the tree can be redirected
	/// to copies while outside references stay shared. It then places the root by parent, position
	/// and rotation, and returns the copy of the object that was passed. A ScriptableObject is
	/// rebuilt field by field, and any other engine object is copied shallowly with its arrays,
	/// lists and dictionaries duplicated.
	/// </summary>
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo != null) return CloneHierarchy(original, srcGo, parent, worldPositionStays, position, rotation);
			if (original is ScriptableObject so) return CloneScriptable(so);
			return CloneEngineObject(original);
		}

		// ---------------------------------------------------------------- GameObject hierarchies

		private static Object CloneHierarchy(Object original, GameObject src, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			PlayerLoop.BeginBatch();
			GameObject root;
			try
			{
				root = CloneObject(src, null, map);
				root.name = src.name + "(Clone)";
				var pairs = new List<KeyValuePair<Object, Object>>(map);
				var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				foreach (var kv in pairs)
				{
					if (kv.Key is Component sc && !(sc is Transform))
						CopyFields(sc, (Component)kv.Value, map, seen);
				}

				Transform rt = root.m_Transform;
				if (parent == null)
				{
					if (src.m_Transform.m_Parent != null)
					{
						rt.localPosition = src.m_Transform.position;
						rt.localRotation = src.m_Transform.rotation;
					}
				}
				else
				{
					rt.SetParent(parent, false);
					if (worldPositionStays && position == null)
					{
						rt.position = src.m_Transform.position;
						rt.rotation = src.m_Transform.rotation;
					}
				}
				if (position != null) rt.position = position.Value;
				if (rotation != null) rt.rotation = rotation.Value;
				if (root.IsLiveActive) PlayerLoop.HierarchyActiveChanged(root, true);
			}
			finally
			{
				PlayerLoop.EndBatch();
			}
			return map.TryGetValue(original, out Object result) ? result : root;
		}

		private static GameObject CloneObject(GameObject src, Transform parentClone, Dictionary<Object, Object> map)
		{
			Type[] tt = src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : null;
			var go = new GameObject(src.name, tt);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Tag = src.m_Tag;
			go.m_Layer = src.m_Layer;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			Transform st = src.m_Transform, ct = go.m_Transform;
			map[st] = ct;
			ct.m_LocalPosition = st.m_LocalPosition;
			ct.m_LocalRotation = st.m_LocalRotation;
			ct.m_LocalScale = st.m_LocalScale;
			if (st is RectTransform)
			{
				foreach (FieldInfo f in typeof(RectTransform).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					f.SetValue(ct, f.GetValue(st));
			}
			if (parentClone != null)
			{
				SceneManagement.SceneManager.RemoveRoot(go);
				ct.m_Parent = parentClone;
				parentClone.m_Children.Add(ct);
			}
			foreach (Component sc in src.m_Components.ToArray())
			{
				if (sc is Transform || sc.m_Destroyed) continue;
				Component cc = Component.Create(sc.GetType(), go);
				if (sc is Behaviour sb) ((Behaviour)cc).m_Enabled = sb.m_Enabled;
				cc.hideFlags = sc.hideFlags;
				go.m_Components.Add(cc);
				if (cc is MonoBehaviour mb) PlayerLoop.Register(mb);
				map[sc] = cc;
			}
			foreach (Transform child in st.m_Children.ToArray())
			{
				if (!child.m_Destroyed) CloneObject(child.m_GameObject, ct, map);
			}
			return go;
		}

		private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Dictionary<object, object> seen)
		{
			foreach (FieldInfo f in SerializationRules.CloneFields(src.GetType()))
			{
				object v = f.GetValue(src);
				f.SetValue(dst, CopyValue(v, f.FieldType, map, seen, 0, f.DeclaringType.Assembly == SerializationRules.EngineAssembly));
			}
		}

		/// <summary>Copies a field value: engine objects remapped into the clone or shared, collections and plain data copied.</summary>
		internal static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, Dictionary<object, object> seen, int depth, bool engineField)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Object o)
			{
				if (map != null && map.TryGetValue(o, out Object mapped)) return mapped;
				return v;
			}
			if (v is Delegate || v is Coroutine || v is IEnumerator) return null;
			if (depth > 10) return engineField ? v : null;
			if (seen.TryGetValue(v, out object done)) return done;
			if (t.IsArray)
			{
				var a = (Array)v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				if (!t.IsValueType) seen[v] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, seen, depth + 1, engineField), i);
				return copy;
			}
			if (v is IDictionary dict)
			{
				if (!engineField) return null;
				var copy = (IDictionary)Activator.CreateInstance(t);
				seen[v] = copy;
				foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, null, map, seen, depth + 1, true);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)v;
				var copy = (IList)Activator.CreateInstance(t);
				seen[v] = copy;
				Type et = t.GetGenericArguments()[0];
				bool delegates = typeof(Delegate).IsAssignableFrom(et);
				if (!delegates)
					foreach (object item in list) copy.Add(CopyValue(item, et, map, seen, depth + 1, engineField));
				return copy;
			}
			string ns = t.Namespace ?? "";
			if (ns == "System" || ns.StartsWith("System."))
			{
				// Other framework objects are not serialized by Unity; engine stand-ins keep theirs shared.
				return engineField ? v : null;
			}
			if (t.IsValueType)
			{
				object boxed = v;
				foreach (FieldInfo f in SerializationRules.CloneFields(t))
				{
					if (f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
					f.SetValue(boxed, CopyValue(f.GetValue(v), f.FieldType, map, seen, depth + 1, engineField || f.DeclaringType.Assembly == SerializationRules.EngineAssembly));
				}
				return boxed;
			}
			object inst;
			try
			{
				inst = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: RuntimeHelpers.GetUninitializedObject(t);
			}
			catch
			{
				inst = RuntimeHelpers.GetUninitializedObject(t);
			}
			seen[v] = inst;
			foreach (FieldInfo f in SerializationRules.CloneFields(t))
			{
				f.SetValue(inst, CopyValue(f.GetValue(v), f.FieldType, map, seen, depth + 1, f.DeclaringType.Assembly == SerializationRules.EngineAssembly));
			}
			return inst;
		}

		// ---------------------------------------------------------------- assets

		private static Object CloneScriptable(ScriptableObject src)
		{
			ScriptableObject so = ScriptableObject.CreateUninitialized(src.GetType());
			var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			CopyFields(src, so, null, seen);
			so.name = src.name + "(Clone)";
			so.hideFlags = src.hideFlags;
			so.RunCreated();
			return so;
		}

		private static Object CloneEngineObject(Object src)
		{
			Object copy = src.ShallowCopy();
			// Collections inside (material properties, mesh arrays...) must not be shared with the original.
			var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsLiteral || f.IsInitOnly) continue;
					object v = f.GetValue(src);
					if (v == null || v is string || v is Object || v is Delegate || f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
					if (v is Array || v is IDictionary || v is IList) f.SetValue(copy, CopyValue(v, f.FieldType, null, seen, 0, true));
				}
			}
			copy.name = src.name + "(Clone)";
			return copy;
		}
	}
}
