/*
 * Each frame checks whether this object is the event system's current selection; a Selectable that
 * is not interactable does not count. While selected, it asks the shared simple tooltip panel to
 * show this component at its position.
 */
using UnityEngine;
using UnityEngine.UI;

public class LittleTooltip_JustTxtNotGlyph : MonoBehaviour
{
    public bool uiSelected;
    Selectable selectable;

    public string tooltipMessage;
    public Vector2 offset;
    public float depth;
    public int type;

    void Awake()
    {
        selectable = GetComponent<Selectable>();
    }

    public bool IsSelected()
    {
        if (selectable != null)
        {
            // A non-interactable Selectable never counts as selected, even if the event system
            // still points at it. Objects without a Selectable skip this check.
            if (!selectable.IsInteractable())
            {
                return false;
            }
        }
        return ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        uiSelected = IsSelected();

        if (uiSelected)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_LittleSimpleTooltip>(null, 0, 121).ShowTooltip(transform.position, this);
        }
    }
}
