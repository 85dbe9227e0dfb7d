// Stand-in for Unity's UnityEngine.Component and Behaviour (owner GameObject, lookups forwarded, enabled state), written from how src/ calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] private static GameObject s_PendingOwner;

		internal GameObject m_GameObject;

		/// <summary>
		/// Built with new rather than through Create, a component gets a null gameObject and
		/// nothing is logged, while Unity warns when a MonoBehaviour is created with new.
		/// </summary>
		public Component()
		{
			m_GameObject = s_PendingOwner;
			s_PendingOwner = null;
		}

		internal static Component Create(Type type, GameObject owner)
		{
			GameObject saved = s_PendingOwner;
			s_PendingOwner = owner;
			try
			{
				var c = (Component)Activator.CreateInstance(type, true);
				c.m_GameObject = owner;
				return c;
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			finally
			{
				s_PendingOwner = saved;
			}
		}

		internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.name : base.GetNameInternal();

		internal override void SetNameInternal(string value)
		{
			if (m_GameObject != null) m_GameObject.name = value;
			else base.SetNameInternal(value);
		}

		public GameObject gameObject => m_GameObject;

		public Transform transform => m_GameObject != null ? m_GameObject.m_Transform : null;

		public string tag
		{
			get => m_GameObject.tag;
			set => m_GameObject.tag = value;
		}

		public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();

		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

		public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);


		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);

		public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);

		public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject != null && m_GameObject.IsLiveActive)
				{
					if (value) PlayerLoop.ComponentAdded(mb);
					else PlayerLoop.DoDisable(mb);
				}
			}
		}
	}
}
