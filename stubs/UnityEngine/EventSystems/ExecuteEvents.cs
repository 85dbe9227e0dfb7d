// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents and handler interfaces, written from how src/ calls it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		private static readonly EventFunction<IPointerExitHandler> s_PointerExitHandler =
			(handler, eventData) => handler.OnPointerExit((PointerEventData)eventData);

		public static EventFunction<IPointerExitHandler> pointerExitHandler
		{
			get { return s_PointerExitHandler; }
		}

		// Calls the function on every enabled component of the target that implements T.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			List<T> handlers = new List<T>();
			foreach (Component component in target.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (component is T handler && (behaviour == null || behaviour.enabled))
				{
					handlers.Add(handler);
				}
			}
			foreach (T handler in handlers)
			{
				// An exception from a handler propagates and skips the remaining handlers, unlike
				// Unity, which logs it and goes on.
				functor(handler, eventData);
			}
			return handlers.Count > 0;
		}
	}
}
