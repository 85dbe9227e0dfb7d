/*
 * Keeps UI keyboard or controller focus inside `rootToCheck`: each frame, if the EventSystem's
 * current selection is empty or lies outside that transform, it asks the UI manager to select a
 * button within it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectorHelper : MonoBehaviour
{
    public Transform rootToCheck;
    // Update is called once per frame
    void Update()
    {
        if(!ChildOfThisIsSelected(rootToCheck))
        {
            ManagerSingleton<UIManager>.I().SelectAButton(rootToCheck);
        }
    }

    bool ChildOfThisIsSelected(Transform t)
    {
        GameObject selected = ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject;
        if(selected == null)
        {
            return false;
        }
        // IsChildOf is also true for the root itself, so selecting the root counts as inside.
        if(selected.transform.IsChildOf(t))
        {
            return true;
        }
        return false;
    }
}
