// Stand-in for Unity's UnityEngine.Events (UnityAction delegates, UnityEvent with a real listener list), written from how src/ calls it.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		// Listeners added from code; Unity's persistent (inspector) calls do not exist here.
		public void RemoveAllListeners()
		{
			ClearListeners();
		}

		protected abstract void ClearListeners();
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			// A copy, so listeners may add or remove listeners while being called.
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}

		protected override void ClearListeners()
		{
			listeners.Clear();
		}
	}

	[System.Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			listeners.Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}

		protected override void ClearListeners()
		{
			listeners.Clear();
		}
	}
}
