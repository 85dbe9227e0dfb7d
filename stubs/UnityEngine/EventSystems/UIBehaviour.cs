// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (base of the UI components), written from how src/ calls it.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}
}
