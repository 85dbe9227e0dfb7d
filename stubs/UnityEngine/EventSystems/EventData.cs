// Stand-in for Unity's UnityEngine.EventSystems event data (BaseEventData, PointerEventData, RaycastResult), written from how src/ calls it.
namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
	}

	public class BaseEventData : AbstractEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public float distance;

		public GameObject gameObject { get; set; }
	}
}
