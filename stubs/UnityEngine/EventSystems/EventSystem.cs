// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (the current selection, kept as real state), written from how src/ calls it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> systems = new List<EventSystem>();

		private GameObject selected;

		// Like Unity: the most recently enabled event system is the current one.
		public static EventSystem current
		{
			get
			{
				// Destroyed systems drop out.
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[systems.Count - 1] : null;
			}
			set
			{
				systems.Remove(value);
				if (value != null)
				{
					systems.Add(value);
				}
			}
		}

		public bool sendNavigationEvents { get; set; } = true;

		public GameObject currentSelectedGameObject
		{
			// A destroyed selection reads as null, as Unity's fake-null does.
			get { return selected != null ? selected : null; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			this.selected = selected;
		}

		// No graphics are drawn, so a pointer ray hits nothing.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		protected virtual void OnEnable()
		{
			current = this;
		}

		protected virtual void OnDisable()
		{
			systems.Remove(this);
		}
	}
}
