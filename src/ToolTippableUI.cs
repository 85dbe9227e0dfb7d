/*
 * Shows a tooltip while this UI object is the event system's current selection, checked every
 * frame from Update. Selection counts only if any Selectable on this object is interactable.
 * panelType 2 goes to the new tooltip panel and other values to the older one, whose open instance
 * is closed when its version differs from panelType.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToolTippableUI : MonoBehaviour {

    public int depthIfApplicable = -1;

	public bool uiSelected;
	public string tooltipMessage;
	public string aButton;
	public string xButton;
	public string yButton;
	public string bButton;
	public Vector2 offset;
	public int panelType;

    public bool leftAlign;

    private Selectable selectable;
    void Awake() {
        selectable = GetComponent<Selectable>();
    }

    void Update() {
		uiSelected = IsSelected();

		if(uiSelected) {
			OpenTT();
		}
	}

    public bool IsSelected() {
        if (selectable != null) {
            if (selectable.IsInteractable() == false)
            { return false; }
        }
		return (ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject);
    }

	public void OpenTT() {
        if (panelType == 2)
        { OpenTTNew(); }
        else {
            ManagerSingleton<UIManager>.I().GetPanel<UI_Tooltip>(null, panelType, -1).ShowTooltip(transform.position, this);
        }
        // Runs every frame while selected, so this close check repeats too.
        if (UI_Tooltip.instance != null && UI_Tooltip.instance.version != panelType) {
            UI_Tooltip.instance.InstantClose();
        }
	}

    private void OpenTTNew() {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Tooltip_New>(null, 0, -1).ShowTooltip(transform.position, this);
    }

	private void UserHasSelected(BaseEventData eventData) {
		uiSelected = true;
	}

	private void UserHasUnSelected(BaseEventData eventData) {
		uiSelected = false;
	}
}
