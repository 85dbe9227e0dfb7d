// Stand-in for the Unity player loop: UnityEngine.Host is the one non-Unity entry a host (example/, tests) uses to reset the world, run frames and report what a player or the physics would (an IMGUI button press, a collision).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>Runs the engine's part: frames, and a clean world between runs. Not part of Unity's API.</summary>
	public static class Host
	{
		/// <summary>Every error and exception logged through Debug since the last Reset ("LogError: ..." / "Exception: ...").</summary>
		public static readonly List<string> Errors = new List<string>();

		/// <summary>Print Debug.Log/LogWarning to the console (errors are always printed).</summary>
		public static bool LogToConsole = true;

		/// <summary>Destroys every object, unloads the scenes, clears registry additions, resets the clock and in-memory PlayerPrefs.</summary>
		public static void Reset()
		{
			PlayerLoop.Reset();
			Errors.Clear();
		}

		/// <summary>Runs one frame of dt seconds (unscaled).</summary>
		public static void Frame(float dt = 1f / 60f)
		{
			PlayerLoop.Frame(dt);
		}

		/// <summary>Clicks the IMGUI button labelled label in the next frame's OnGUI pass (the first one drawn with it), as a mouse click on it would.</summary>
		public static void PressGUIButton(string label)
		{
			GUI.s_Pressed = label;
		}

		/// <summary>The collision the engine reports (OnCollisionEnter) when a body runs into collider: no physics is simulated, so the host reports contacts.</summary>
		public static Collision Collision(Collider collider)
		{
			return new Collision { collider = collider };
		}

		public static void RunFrames(int n, float dt = 1f / 60f)
		{
			for (int i = 0; i < n; i++) PlayerLoop.Frame(dt);
		}

		/// <summary>Runs frames until cond() holds (checked before each frame); false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> cond, int maxFrames = 10000, float dt = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond()) return true;
				PlayerLoop.Frame(dt);
			}
			return cond();
		}

		private static readonly Dictionary<System.Reflection.Assembly, List<(System.Reflection.FieldInfo field, object value)>> s_Statics = new Dictionary<System.Reflection.Assembly, List<(System.Reflection.FieldInfo, object)>>();

		/// <summary>
		/// What a domain reload does to a game's scripts when play starts again: the static fields of
		/// the assembly's classes go back to the values their initializers gave them. The first call
		/// records those values (before any run has changed them); each later call puts them back,
		/// with fresh copies of collections. Call after Reset, before the next run.
		/// </summary>
		public static void ReloadStatics(System.Reflection.Assembly assembly)
		{
			if (!s_Statics.TryGetValue(assembly, out var initial))
			{
				initial = new List<(System.Reflection.FieldInfo, object)>();
				foreach (Type type in assembly.GetTypes())
				{
					if (type.ContainsGenericParameters) continue;
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
					foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						if (field.IsLiteral || field.IsInitOnly) continue;
						initial.Add((field, CopyOf(field.GetValue(null))));
					}
				}
				s_Statics[assembly] = initial;
				return;
			}
			foreach (var (field, value) in initial)
			{
				field.SetValue(null, CopyOf(value));
			}
		}

		private static object CopyOf(object value)
		{
			if (value is Array array) return array.Clone();
			Type type = value?.GetType();
			if (type != null && type.IsGenericType && type.Namespace == "System.Collections.Generic" && value is IEnumerable)
			{
				try
				{
					return Activator.CreateInstance(type, value);
				}
				catch (Exception)
				{
				}
			}
			return value;
		}
	}

	/// <summary>The engine's internal loop: behaviour registry, lifecycle, deferred destroys.</summary>
	internal static class PlayerLoop
	{
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		private struct PendingDestroy { public Object obj; public float at; public bool timed; }
		private static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
		private static readonly HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);
		internal static int s_AssetBuildDepth;
		private static int s_BatchDepth;
		private static readonly List<GameObject> s_BatchQueue = new List<GameObject>();
		private static bool s_InFrame;

		internal static void Reset()
		{
			// Everything in the scenes goes, with OnDisable/OnDestroy as in a real teardown.
			foreach (GameObject root in SceneManager.AllRootsIncludingAssets())
			{
				try { DestroyNow(root); }
				catch (Exception e) { Debug.LogException(e); }
			}
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_GameObject != null) DestroyNow(mb.m_GameObject);
			}
			// Assets and other engine objects (ScriptableObjects, Materials...) go too: the next run loads fresh ones.
			foreach (Object o in Object.LiveObjects())
			{
				if (o is GameObject || o is Component) continue;
				try { DestroyNow(o); }
				catch (Exception e) { Debug.LogException(e); }
				o.m_Destroyed = true;
			}
			Object.ForgetAll();
			CoroutineRunner.Reset();
			s_Behaviours.Clear();
			s_StartQueue.Clear();
			s_PendingDestroys.Clear();
			s_Destroying.Clear();
			s_AssetBuildDepth = 0;
			s_BatchDepth = 0;
			s_BatchQueue.Clear();
			SceneManager.Reset();
			AssetRegistry.ResetAdditions();
			Time.Reset();
			GUI.s_Pressed = null;
			QualitySettings.Reset();
			PlayerPrefs.ResetInMemory();
			Application.ResetState();
		}

		// ---------------------------------------------------------------- the frame

		internal static void Frame(float dt)
		{
			if (s_InFrame) throw new InvalidOperationException("Host.Frame called from inside a frame");
			s_InFrame = true;
			try
			{
				// Destroys asked for between frames (the host's own calls) took effect at the end of the frame they belong to.
				ProcessDestroys();
				Time.BeginFrame(dt);
				SceneManager.ProcessPendingLoads();
				RunStarts();
				RunFixed();
				RunStarts();
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (IsRunning(mb) && mb.Messages.Update != null) MessageSet.Call(mb, mb.Messages.Update);
				}
				CoroutineRunner.ResumeAfterUpdate();
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (IsRunning(mb) && mb.Messages.LateUpdate != null) MessageSet.Call(mb, mb.Messages.LateUpdate);
				}
				// Unity draws the IMGUI after the frame's updates; a pressed label lasts this one pass.
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (IsRunning(mb) && mb.Messages.OnGUI != null) MessageSet.Call(mb, mb.Messages.OnGUI);
				}
				GUI.s_Pressed = null;
				CoroutineRunner.ResumeEndOfFrame();
				ProcessDestroys();
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
			}
			finally
			{
				s_InFrame = false;
			}
		}

		private static bool IsRunning(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Started && mb.m_OnEnableCalled;

		private static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_StartQueue.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableCalled) continue;
					mb.m_Started = true;
					object r = MessageSet.Call(mb, mb.Messages.Start);
					if (r is IEnumerator e && !mb.m_Destroyed) mb.StartCoroutine(e);
				}
			}
		}

		private static void RunFixed()
		{
			float step = Time.s_FixedDeltaTime;
			int steps = 0;
			while (Time.s_FixedTime + step <= Time.s_Time + 1e-5f && steps < 10)
			{
				steps++;
				Time.s_FixedTime += step;
				Time.s_FixedUnscaledTime += Time.s_TimeScale > 0f ? step / Time.s_TimeScale : step;
				Time.s_InFixedStep = true;
				try
				{
					foreach (MonoBehaviour mb in s_Behaviours.ToArray())
					{
						if (IsRunning(mb) && mb.Messages.FixedUpdate != null) MessageSet.Call(mb, mb.Messages.FixedUpdate);
					}
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
			}
			if (steps == 10) Time.s_FixedTime = Time.s_Time;
		}

		// ---------------------------------------------------------------- lifecycle

		internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);

		internal static void BeginBatch() => s_BatchDepth++;

		internal static void EndBatch()
		{
			if (--s_BatchDepth > 0) return;
			s_BatchDepth = 0;
			while (s_BatchQueue.Count > 0)
			{
				GameObject[] queued = s_BatchQueue.ToArray();
				s_BatchQueue.Clear();
				foreach (GameObject go in queued)
				{
					if (!go.m_Destroyed && go.IsLiveActive) ActivateSubtree(go);
				}
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			GameObject go = c.m_GameObject;
			if (!go.IsLiveActive) return;
			if (s_BatchDepth > 0)
			{
				s_BatchQueue.Add(go);
				return;
			}
			Activate(mb);
		}

		private static void Activate(MonoBehaviour mb)
		{
			EnsureAwake(mb);
			if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.IsLiveActive) DoEnable(mb);
		}

		internal static void EnsureAwake(MonoBehaviour mb)
		{
			if (mb.m_Awoken) return;
			mb.m_Awoken = true;
			MessageSet.Call(mb, mb.Messages.Awake);
		}

		internal static void DoEnable(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled) return;
			mb.m_OnEnableCalled = true;
			MessageSet.Call(mb, mb.Messages.OnEnable);
			if (!mb.m_Started && !mb.m_StartQueued && !mb.m_Destroyed)
			{
				mb.m_StartQueued = true;
				s_StartQueue.Add(mb);
			}
		}

		internal static void DoDisable(MonoBehaviour mb)
		{
			if (!mb.m_OnEnableCalled) return;
			mb.m_OnEnableCalled = false;
			MessageSet.Call(mb, mb.Messages.OnDisable);
		}

		/// <summary>go's activeInHierarchy flipped: OnEnable/Awake or OnDisable through its active subtree.</summary>
		internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
		{
			if (nowActive)
			{
				if (s_BatchDepth > 0) s_BatchQueue.Add(go);
				else ActivateSubtree(go);
			}
			else DeactivateSubtree(go);
		}

		private static void ActivateSubtree(GameObject go)
		{
			if (go.m_Destroyed || !go.m_ActiveSelf) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed && go.IsLiveActive) Activate(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				ActivateSubtree(child.m_GameObject);
		}

		private static void DeactivateSubtree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed)
				{
					DoDisable(mb);
					CoroutineRunner.StopAllOf(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf) DeactivateSubtree(child.m_GameObject);
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float t)
		{
			s_PendingDestroys.Add(new PendingDestroy { obj = obj, at = Time.time + t, timed = t > 0f });
		}

		private static void ProcessDestroys()
		{
			if (s_PendingDestroys.Count == 0) return;
			for (int guard = 0; guard < 10; guard++)
			{
				var due = new List<Object>();
				for (int i = 0; i < s_PendingDestroys.Count; i++)
				{
					PendingDestroy p = s_PendingDestroys[i];
					if (!p.timed || Time.s_Time >= p.at)
					{
						due.Add(p.obj);
						s_PendingDestroys.RemoveAt(i);
						i--;
					}
				}
				if (due.Count == 0) return;
				foreach (Object o in due)
				{
					if (!Object.IsNull(o)) DestroyNow(o);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj) || s_Destroying.Contains(obj)) return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead (" + t.name + ").");
					break;
				case Component c:
					DestroyComponent(c);
					break;
				case ScriptableObject so:
					s_Destroying.Add(so);
					try { so.RunDestroyed(); }
					finally { s_Destroying.Remove(so); so.m_Destroyed = true; }
					break;
				default:
					obj.m_Destroyed = true;
					break;
			}
		}

		private static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, list);
		}

		private static void DestroyGameObject(GameObject go)
		{
			var all = new List<GameObject>();
			Collect(go, all);
			foreach (GameObject g in all) s_Destroying.Add(g);
			try
			{
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						if (c is MonoBehaviour mb && !mb.m_Destroyed)
						{
							DoDisable(mb);
							CoroutineRunner.StopAllOf(mb);
						}
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
						{
							s_Destroying.Add(mb);
							MessageSet.Call(mb, mb.Messages.OnDestroy);
							CoroutineRunner.StopAllOf(mb);
						}
					}
				}
			}
			finally
			{
				go.m_Transform.DetachFromParentOrScene();
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components)
					{
						c.m_Destroyed = true;
						s_Destroying.Remove(c);
					}
					g.m_Destroyed = true;
					s_Destroying.Remove(g);
				}
			}
		}

		private static void DestroyComponent(Component c)
		{
			s_Destroying.Add(c);
			try
			{
				if (c is MonoBehaviour mb)
				{
					DoDisable(mb);
					CoroutineRunner.StopAllOf(mb);
					if (mb.m_Awoken) MessageSet.Call(mb, mb.Messages.OnDestroy);
					CoroutineRunner.StopAllOf(mb);
				}
			}
			finally
			{
				c.m_GameObject?.m_Components.Remove(c);
				c.m_Destroyed = true;
				s_Destroying.Remove(c);
			}
		}

		/// <summary>OnApplicationQuit on every live behaviour (Application.Quit).</summary>
		internal static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Awoken && mb.Messages.OnApplicationQuit != null) MessageSet.Call(mb, mb.Messages.OnApplicationQuit);
			}
		}
	}
}
