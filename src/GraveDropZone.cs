/*
 * A trigger that collects distinct pickups of requirementItem for graveParent. When the count
 * reaches itemCountNeeded, it hands the items over once and then ignores entries and exits until
 * ResetZone is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class GraveDropZone : MonoBehaviour
{
    public CollectableItem requirementItem;
    public List<GameObject> droppedItems = new List<GameObject>();
    public GraveSecret graveParent;
    public bool gotAllItems;

    [Header("Location Info")]
    public string locationName;

    private void OnTriggerEnter(Collider other)
    {
        NewPhysicsPickup pickup = other.gameObject.GetComponent<NewPhysicsPickup>();

        if (graveParent && pickup && pickup.item == requirementItem && !droppedItems.Contains(other.gameObject) && !gotAllItems)
        {
            droppedItems.Add(other.gameObject);

            // Destroyed pickups are pruned after each add, so the count includes only live
            // objects.
            droppedItems.RemoveAll(item => item == null);

            Debug.Log("Item count: " + droppedItems.Count + "/" + graveParent.itemCountNeeded);

            // For example, with itemCountNeeded 3, the third live pickup completes the zone.
            if(droppedItems.Count == graveParent.itemCountNeeded)
            {
                gotAllItems = true;
                graveParent.GraveGivenItems(droppedItems.ToArray());
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // After completion, exits are ignored, so the items already handed over stay in the list.
        if (droppedItems.Contains(other.gameObject) && !gotAllItems)
        {
            droppedItems.Remove(other.gameObject);
        }
    }

    public void ResetZone()
    {
        droppedItems.Clear();
        gotAllItems = false;
    }
}
