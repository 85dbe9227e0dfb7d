/*
 * Shows or hides a set of GameObjects when a placed item is toggled, and labels the action with
 * onString or offString. On Start it applies the placeableToggle value reached through a parent
 * PlacedItemInteractor, if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaceableItemToggleObjs : MonoBehaviour,IPlaceableItemToggle
{
    public string onString;
    public string offString;
    public GameObject[] objsToToggle;

    private void Start()
    {
        var placedItemInteractor = gameObject.GetComponentInParent<PlacedItemInteractor>();

        if (placedItemInteractor != null)
        {
            // This makes the objects match the stored toggle state as soon as the item appears.
            OnToggle(placedItemInteractor.pwi2.placeableToggle);
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string ActionName(bool isActive)
    {
        // A false value gives offString and a true value gives onString.
        if (isActive == false) 
            return offString;
        return onString;
    }
    public void OnToggle(bool isActive)
    {
        for (int i = 0; i < objsToToggle.Length; i++)
        {
            objsToToggle[i].SetActive(isActive);
        }
    
    }
}
