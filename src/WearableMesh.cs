using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on each worn mesh attached to a player hook and remembers which wearable put it there,
/// so the attached meshes can be kept in step with what is worn.
/// </summary>
public class WearableMesh : MonoBehaviour
{
	static List<WearableMesh> attached = new List<WearableMesh>();

	public CollectableItem.WearableMesh mesh;

	public WearableItem from;

	public void Init(CollectableItem.WearableMesh mesh, WearableItem from)
	{
		this.mesh = mesh;
		this.from = from;
		attached.Add(this);
	}

	/// <summary>
	/// Drops meshes already destroyed, and destroys those whose wearable is no longer worn.
	/// </summary>
	public static void Refresh()
	{
		List<WearableItem> worn = ManagerSingleton<InventoryManager>.I().wornItems;
		for (int i = attached.Count - 1; i >= 0; i--)
		{
			if (attached[i] == null)
			{
				attached.RemoveAt(i);
			}
			else if (worn == null || !worn.Contains(attached[i].from))
			{
				Destroy(attached[i].gameObject);
				attached.RemoveAt(i);
			}
		}
	}
}
