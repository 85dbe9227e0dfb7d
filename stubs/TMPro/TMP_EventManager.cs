// Stand-in for TextMesh Pro's TMPro_EventManager and FastAction (the text-changed event), written from how src/ calls them.
using System;
using System.Collections.Generic;

namespace TMPro
{
	public class FastAction<A>
	{
		private readonly List<Action<A>> delegates = new List<Action<A>>();

		public void Add(Action<A> rhs)
		{
			if (!delegates.Contains(rhs))
			{
				delegates.Add(rhs);
			}
		}

		public void Remove(Action<A> rhs)
		{
			delegates.Remove(rhs);
		}

		public void Call(A param)
		{
			foreach (Action<A> d in delegates.ToArray())
			{
				d(param);
			}
		}
	}

	public static class TMPro_EventManager
	{
		public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
	}
}
