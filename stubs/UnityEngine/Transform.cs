// Stand-in for Unity's UnityEngine.Transform (parent/children, sibling order, Find, real local/world TRS math), written from how src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
		private Vector3 m_EulerHint;
		private bool m_HasEulerHint;

		/// <summary>Local position as the math sees it (a RectTransform derives x/y from its anchored position).</summary>
		internal virtual Vector3 LocalPos
		{
			get => m_LocalPosition;
			set => m_LocalPosition = value;
		}

		internal Transform(GameObject owner)
		{
			m_GameObject = owner;
		}

		/// <summary>Replaces this Transform with a RectTransform on the same GameObject (AddComponent&lt;RectTransform&gt;).</summary>
		internal void UpgradeToRect()
		{
			GameObject go = m_GameObject;
			var rt = new RectTransform(go);
			rt.m_Parent = m_Parent;
			rt.m_Children = m_Children;
			rt.m_LocalRotation = m_LocalRotation;
			rt.m_LocalScale = m_LocalScale;
			foreach (Transform child in m_Children) child.m_Parent = rt;
			if (m_Parent != null)
			{
				int i = m_Parent.m_Children.IndexOf(this);
				m_Parent.m_Children[i] = rt;
			}
			int ci = go.m_Components.IndexOf(this);
			go.m_Components[ci] = rt;
			go.m_Transform = rt;
			rt.LocalPos = m_LocalPosition;
			m_Children = new List<Transform>();
			m_Parent = null;
			m_Destroyed = true;
		}

		// ---------------------------------------------------------------- hierarchy

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent)) return;
			if (parent != null && (ReferenceEquals(parent, this) || parent.IsChildOf(this)))
			{
				Debug.LogError("SetParent: a transform cannot be parented to itself or to one of its children (" + name + ")");
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_GameObject.IsLiveActive;
			GameObject oldRoot = m_GameObject.RootObject;
			EngineScene scene = oldRoot.m_Scene;
			bool asset = oldRoot.m_IsAsset;

			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else SceneManager.RemoveRoot(m_GameObject);
			m_Parent = parent;
			if (parent != null) parent.m_Children.Add(this);
			else
			{
				m_GameObject.m_IsAsset = asset;
				if (!asset) SceneManager.AddRoot(m_GameObject, scene);
			}

			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
				m_LocalScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
			}
			bool nowActive = m_GameObject.IsLiveActive;
			if (wasActive != nowActive) PlayerLoop.HierarchyActiveChanged(m_GameObject, nowActive);
		}

		/// <summary>Removes this (a destroyed object's root) from its parent or scene.</summary>
		internal void DetachFromParentOrScene()
		{
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
				m_Parent = null;
			}
			else SceneManager.RemoveRoot(m_GameObject);
		}

		private static float SafeDiv(float a, float b) => Math.Abs(b) < 1e-12f ? 0f : a / b;

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		public int childCount => m_Children.Count;

		public Transform GetChild(int index)
		{
			// Throws ArgumentOutOfRangeException here, whereas Unity throws a UnityException with
			// the same message.
			if (index < 0 || index >= m_Children.Count) throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
			return m_Children[index];
		}

		public bool IsChildOf(Transform parent)
		{
			if (parent == null) return false;
			for (Transform t = this; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, parent)) return true;
			return false;
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				if (part == "..") next = current.m_Parent;
				else
				{
					foreach (Transform child in current.m_Children)
					{
						if (!child.m_Destroyed && child.m_GameObject.name == part) { next = child; break; }
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		private List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : SceneManager.RootTransformsOf(m_GameObject);

		public int GetSiblingIndex()
		{
			if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
			return SceneManager.RootIndexOf(m_GameObject);
		}

		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null)
			{
				SceneManager.SetRootIndex(m_GameObject, index);
				return;
			}
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if (index < 0) index = 0;
			if (index > list.Count) index = list.Count;
			list.Insert(index, this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		/// <summary>
		/// Unity's enumerator walks the live child list by index, so reparenting children inside a
		/// loop there can skip some of them. This one does not.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Snapshot so a loop may reparent or destroy children.
			return m_Children.ToArray().GetEnumerator();
		}

		// ---------------------------------------------------------------- local TRS

		public Vector3 localPosition
		{
			get => LocalPos;
			set => LocalPos = value;
		}

		public Quaternion localRotation
		{
			get => m_LocalRotation;
			set
			{
				m_LocalRotation = value;
				m_HasEulerHint = false;
			}
		}

		public Vector3 localScale
		{
			get => m_LocalScale;
			set => m_LocalScale = value;
		}

		public Vector3 localEulerAngles
		{
			get => m_HasEulerHint ? m_EulerHint : m_LocalRotation.eulerAngles;
			set
			{
				m_LocalRotation = Quaternion.Euler(value);
				m_EulerHint = value;
				m_HasEulerHint = true;
			}
		}

		// ---------------------------------------------------------------- world TRS

		public Vector3 position
		{
			get => m_Parent != null ? m_Parent.TransformPoint(LocalPos) : LocalPos;
			set => LocalPos = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
			set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_Parent == null) return m_LocalScale;
				Vector3 p = m_Parent.lossyScale;
				return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 forward
		{
			get => rotation * new Vector3(0f, 0f, 1f);
			set => rotation = Quaternion.LookRotation(value);
		}

		public Vector3 right
		{
			get => rotation * new Vector3(1f, 0f, 0f);
			set => rotation = FromTo(new Vector3(1f, 0f, 0f), value);
		}

		public Vector3 up
		{
			get => rotation * new Vector3(0f, 1f, 0f);
			set => rotation = FromTo(new Vector3(0f, 1f, 0f), value);
		}

		private static Quaternion FromTo(Vector3 from, Vector3 to)
		{
			float tl = (float)Math.Sqrt(to.x * to.x + to.y * to.y + to.z * to.z);
			if (tl < 1e-6f) return Quaternion.identity;
			Vector3 t = new Vector3(to.x / tl, to.y / tl, to.z / tl);
			float dot = from.x * t.x + from.y * t.y + from.z * t.z;
			Vector3 axis = new Vector3(from.y * t.z - from.z * t.y, from.z * t.x - from.x * t.z, from.x * t.y - from.y * t.x);
			float al = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			if (al < 1e-6f)
			{
				if (dot > 0f) return Quaternion.identity;
				Vector3 ortho = Math.Abs(from.x) < 0.9f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 1f, 0f);
				axis = new Vector3(from.y * ortho.z - from.z * ortho.y, from.z * ortho.x - from.x * ortho.z, from.x * ortho.y - from.y * ortho.x);
				return Quaternion.AngleAxis(180f, axis);
			}
			float angle = (float)(Math.Atan2(al, dot) * 180.0 / Math.PI);
			return Quaternion.AngleAxis(angle, new Vector3(axis.x / al, axis.y / al, axis.z / al));
		}

		// ---------------------------------------------------------------- space conversion

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = LocalToParent(position, true);
			return m_Parent != null ? m_Parent.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_Parent != null ? m_Parent.InverseTransformPoint(position) : position;
			return ParentToLocal(p, true);
		}

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = m_Parent != null ? m_Parent.InverseTransformVector(vector) : vector;
			return ParentToLocal(v, false);
		}

		private Vector3 LocalToParent(Vector3 p, bool translate)
		{
			Vector3 s = new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
			Vector3 r = m_LocalRotation * s;
			if (!translate) return r;
			Vector3 lp = LocalPos;
			return new Vector3(r.x + lp.x, r.y + lp.y, r.z + lp.z);
		}

		private Vector3 ParentToLocal(Vector3 p, bool translate)
		{
			if (translate)
			{
				Vector3 lp = LocalPos;
				p = new Vector3(p.x - lp.x, p.y - lp.y, p.z - lp.z);
			}
			Vector3 r = Quaternion.Inverse(m_LocalRotation) * p;
			return new Vector3(SafeDiv(r.x, m_LocalScale.x), SafeDiv(r.y, m_LocalScale.y), SafeDiv(r.z, m_LocalScale.z));
		}

		/// <summary>World TRS as a matrix (exact without non-uniform scale under rotation).</summary>
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		// ---------------------------------------------------------------- movement

		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public void Rotate(Vector3 eulers)
		{
			localRotation = m_LocalRotation * Quaternion.Euler(eulers);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			Vector3 offset = position - point;
			position = point + q * offset;
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, new Vector3(0f, 1f, 0f));

		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, new Vector3(0f, 1f, 0f));

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.x * dir.x + dir.y * dir.y + dir.z * dir.z < 1e-12f) return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
