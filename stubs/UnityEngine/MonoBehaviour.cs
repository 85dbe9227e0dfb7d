// Stand-in for Unity's UnityEngine.MonoBehaviour and ScriptableObject (messages found by name, coroutines), written from how src/ calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_StartQueued;
		internal bool m_OnEnableCalled;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal MessageSet m_Messages;

		internal MessageSet Messages => m_Messages ?? (m_Messages = MessageSet.For(GetType()));

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine is logged and gives null here, whereas Unity's StartCoroutine throws
			// a NullReferenceException with the message "routine is null".
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			return CoroutineRunner.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = UnityEngine.Messages.FindMethod(GetType(), methodName, value == null ? 0 : 1, value?.GetType());
			if (m == null && value == null) m = UnityEngine.Messages.FindMethod(GetType(), methodName, 1, null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			return CoroutineRunner.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (ReferenceEquals(c.m_Root, routine)) CoroutineRunner.Stop(c);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null || !ReferenceEquals(routine.m_Owner, this)) return;
			CoroutineRunner.Stop(routine);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (c.m_MethodName == methodName) CoroutineRunner.Stop(c);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray()) CoroutineRunner.Stop(c);
		}
	}

	public class ScriptableObject : Object
	{
		internal bool m_OnEnableCalled;

		public ScriptableObject()
		{
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = CreateUninitialized(type);
			if (so != null) so.RunCreated();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		/// <summary>Constructs without Awake/OnEnable (asset loading fills the fields first).</summary>
		internal static ScriptableObject CreateUninitialized(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("ScriptableObject.CreateInstance: cannot create '" + type + "'");
				return null;
			}
			try
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					// Unity makes assets of classes that only declare constructors with arguments:
					// the object gets the engine's own construction and none of its own.
					object bare = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
					typeof(ScriptableObject).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(bare, null);
					return (ScriptableObject)bare;
				}
				return (ScriptableObject)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		/// <summary>Awake then OnEnable, as Unity does on creation or load.</summary>
		internal void RunCreated()
		{
			MessageSet ms = MessageSet.For(GetType());
			MessageSet.Call(this, ms.Awake);
			if (!m_Destroyed)
			{
				m_OnEnableCalled = true;
				MessageSet.Call(this, ms.OnEnable);
			}
		}

		internal void RunDestroyed()
		{
			MessageSet ms = MessageSet.For(GetType());
			if (m_OnEnableCalled)
			{
				m_OnEnableCalled = false;
				MessageSet.Call(this, ms.OnDisable);
			}
			MessageSet.Call(this, ms.OnDestroy);
		}
	}

	/// <summary>The engine messages a script type declares (any access level, most-derived first).</summary>
	internal sealed class MessageSet
	{
		private static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();

		public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus, OnApplicationPause;

		public static MessageSet For(Type type)
		{
			lock (s_Cache)
			{
				if (s_Cache.TryGetValue(type, out var set)) return set;
				Type stop = typeof(ScriptableObject).IsAssignableFrom(type) ? typeof(ScriptableObject) : typeof(MonoBehaviour);
				set = new MessageSet
				{
					Awake = Find(type, stop, "Awake", 0),
					OnEnable = Find(type, stop, "OnEnable", 0),
					Start = Find(type, stop, "Start", 0),
					Update = Find(type, stop, "Update", 0),
					LateUpdate = Find(type, stop, "LateUpdate", 0),
					OnGUI = Find(type, stop, "OnGUI", 0),
					FixedUpdate = Find(type, stop, "FixedUpdate", 0),
					OnDisable = Find(type, stop, "OnDisable", 0),
					OnDestroy = Find(type, stop, "OnDestroy", 0),
					OnApplicationQuit = Find(type, stop, "OnApplicationQuit", 0),
					OnApplicationFocus = Find(type, stop, "OnApplicationFocus", 1),
					OnApplicationPause = Find(type, stop, "OnApplicationPause", 1),
				};
				s_Cache[type] = set;
				return set;
			}
		}

		private static MethodInfo Find(Type type, Type stop, string name, int args)
		{
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length != args) continue;
					if (args == 1 && ps[0].ParameterType != typeof(bool)) continue;
					if (m.ReturnType != typeof(void) && !(name == "Start" && m.ReturnType == typeof(IEnumerator))) continue;
					return m;
				}
			}
			return null;
		}

		private static readonly Dictionary<MethodInfo, Func<object, object>> s_Invokers = new Dictionary<MethodInfo, Func<object, object>>();

		/// <summary>A compiled caller for a parameterless message (virtual dispatch kept, any access level).</summary>
		private static Func<object, object> Invoker(MethodInfo m)
		{
			lock (s_Invokers)
			{
				if (s_Invokers.TryGetValue(m, out var f)) return f;
			}
			Func<object, object> fn;
			try
			{
				ParameterExpression p = Expression.Parameter(typeof(object), "target");
				Expression call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
				Expression body = m.ReturnType == typeof(void)
					? (Expression)Expression.Block(call, Expression.Constant(null, typeof(object)))
					: Expression.Convert(call, typeof(object));
				fn = Expression.Lambda<Func<object, object>>(body, p).Compile();
			}
			catch (Exception)
			{
				fn = target =>
				{
					try { return m.Invoke(target, Array.Empty<object>()); }
					catch (TargetInvocationException e) { throw e.InnerException ?? e; }
				};
			}
			lock (s_Invokers) s_Invokers[m] = fn;
			return fn;
		}

		/// <summary>Calls a message; an exception is logged (as Unity does) and the loop goes on.</summary>
		public static object Call(object target, MethodInfo m, object[] args = null)
		{
			if (m == null) return null;
			try
			{
				if (args == null || args.Length == 0) return Invoker(m)(target);
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target as Object);
				return null;
			}
			catch (Exception e)
			{
				Debug.LogException(e, target as Object);
				return null;
			}
		}
	}
}
