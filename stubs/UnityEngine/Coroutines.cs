// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds..., CustomYieldInstruction, AsyncOperation), written from how src/ calls them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
		internal bool m_Done;
		internal bool m_Running;
		internal CoroutineRunner.WaitKind m_Wait;
		internal float m_WaitUntil;
		internal int m_YieldFrame;
		internal object m_WaitObject;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float m_WaitUntilTime = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
				// A finished instance can be yielded again (cached instances are common).
				if (!wait) m_WaitUntilTime = -1f;
				return wait;
			}
		}

		public override void Reset() { m_WaitUntilTime = -1f; }
	}

	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> m_Completed;
		internal bool m_IsDone;
		internal float m_Progress;
		internal Action m_OnActivate;

		public bool isDone => m_IsDone;

		public float progress => m_IsDone ? 1f : m_Progress;

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_IsDone) value?.Invoke(this);
				else m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		internal void Complete()
		{
			if (m_IsDone) return;
			m_IsDone = true;
			m_Progress = 1f;
			Action<AsyncOperation> cb = m_Completed;
			m_Completed = null;
			if (cb != null)
			{
				try { cb(this); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	/// <summary>The per-frame coroutine scheduler behind MonoBehaviour.StartCoroutine.</summary>
	internal static class CoroutineRunner
	{
		internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, Coroutine, AsyncOp }

		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static void Reset()
		{
			foreach (Coroutine c in s_All) c.m_Done = true;
			s_All.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (Object.IsNull(owner)) return null;
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
			c.m_Stack.Add(routine);
			owner.m_Coroutines.Add(c);
			s_All.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(Coroutine c)
		{
			if (c.m_Done) return;
			Finish(c, false);
		}

		internal static void StopAllOf(MonoBehaviour mb)
		{
			if (mb.m_Coroutines.Count == 0) return;
			foreach (Coroutine c in mb.m_Coroutines.ToArray()) Stop(c);
		}

		private static void Finish(Coroutine c, bool resumeWaitersNow)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			c.m_WaitObject = null;
			s_All.Remove(c);
			c.m_Owner?.m_Coroutines.Remove(c);
			if (c.m_Waiters.Count == 0) return;
			Coroutine[] waiters = c.m_Waiters.ToArray();
			c.m_Waiters.Clear();
			foreach (Coroutine w in waiters)
			{
				if (w.m_Done) continue;
				if (resumeWaitersNow && !w.m_Running) Step(w);
				else
				{
					w.m_Wait = WaitKind.NextFrame;
					w.m_YieldFrame = Time.frameCount;
				}
			}
		}

		/// <summary>Runs the coroutine until it yields something that waits, or ends.</summary>
		internal static void Step(Coroutine c)
		{
			if (c.m_Done || c.m_Running) return;
			c.m_Running = true;
			int guard = 0;
			try
			{
				while (!c.m_Done)
				{
					// Unity sets no such limit and would hang on an endless run of yields that
					// never wait; here the coroutine is parked until the next frame after 100000
					// steps in one call.
					if (++guard > 100000)
					{
						// Something yields finished waits forever; give the frame back.
						c.m_Wait = WaitKind.NextFrame;
						c.m_YieldFrame = Time.frameCount;
						return;
					}
					IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
					bool moved;
					try
					{
						moved = top.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e, c.m_Owner);
						c.m_Running = false;
						Finish(c, true);
						return;
					}
					if (c.m_Done) return;
					if (!moved)
					{
						c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
						if (c.m_Stack.Count == 0)
						{
							c.m_Running = false;
							Finish(c, true);
							return;
						}
						continue;
					}
					if (!SetWait(c, top.Current)) continue;
					return;
				}
			}
			finally
			{
				c.m_Running = false;
			}
		}

		/// <summary>Decides what a yielded value waits for; false means go on at once.</summary>
		private static bool SetWait(Coroutine c, object y)
		{
			c.m_YieldFrame = Time.frameCount;
			c.m_WaitObject = null;
			switch (y)
			{
				case null:
					c.m_Wait = WaitKind.NextFrame;
					return true;
				case WaitForSeconds ws:
					c.m_Wait = WaitKind.Seconds;
					c.m_WaitUntil = Time.time + ws.m_Seconds;
					return true;
				case WaitForEndOfFrame _:
					c.m_Wait = WaitKind.EndOfFrame;
					return true;
				case Coroutine co:
					if (co.m_Done || ReferenceEquals(co, c)) return false;
					c.m_Wait = WaitKind.Coroutine;
					c.m_WaitObject = co;
					co.m_Waiters.Add(c);
					return true;
				case AsyncOperation op:
					c.m_Wait = WaitKind.AsyncOp;
					c.m_WaitObject = op;
					return true;
				case IEnumerator e:
					// Nested enumerators (CustomYieldInstruction, handles, plain IEnumerator) run inside this coroutine.
					c.m_Stack.Add(e);
					return false;
				default:
					c.m_Wait = WaitKind.NextFrame;
					return true;
			}
		}

		/// <summary>Resumes the coroutines whose wait of the given phase is over.</summary>
		internal static void ResumeAfterUpdate()
		{
			if (s_All.Count == 0) return;
			int frame = Time.frameCount;
			float now = Time.time;
			foreach (Coroutine c in s_All.ToArray())
			{
				if (c.m_Done || c.m_YieldFrame >= frame) continue;
				bool ready;
				switch (c.m_Wait)
				{
					case WaitKind.NextFrame: ready = true; break;
					case WaitKind.Seconds: ready = now >= c.m_WaitUntil; break;
					case WaitKind.AsyncOp: ready = ((AsyncOperation)c.m_WaitObject).isDone; break;
					default: ready = false; break;
				}
				if (ready) Step(c);
			}
		}

		internal static void ResumeEndOfFrame()
		{
			if (s_All.Count == 0) return;
			foreach (Coroutine c in s_All.ToArray())
			{
				if (!c.m_Done && c.m_Wait == WaitKind.EndOfFrame) Step(c);
			}
		}
	}
}
