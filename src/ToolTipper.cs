/*
 * Holds the tooltip texts for one UI element and shows them while that element is the event
 * system's current selection. Update polls IsSelected every frame and, while it holds, asks the
 * shared tooltip panel to show this component's texts at the element's position. The submit0 and
 * submit1 setters put a prompt into either the mouse-click slot or the button slot, according to
 * the current control scheme. They also clear the other slot, so only one of each pair carries
 * text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToolTipper : MonoBehaviour
{
    public bool uiSelected;
    [TextArea]
    public string btn0;
    [TextArea]
    public string btn1;
    [TextArea]
    public string btn2;
    [TextArea]
    public string btn3;
    [TextArea]
    public string click0;
    [TextArea]
    public string click1;
    [TextArea]
    public string stackModifier;
    public Vector2 offset;

    public bool leftAlign;
    private Selectable selectable;
    /// <summary>
    /// A new array is built on every read, so later changes to the fields show up at once.
    /// </summary>
    internal string[] allStrings => new string[] { btn0, btn1, btn2, btn3, click0, click1, stackModifier };

    public string submit0
    {
        set
        {
            SetBtn0OrMouseClick0(value);
        }
    }

    public string submit1
    {
        set
        {
            SetBtn1OrMouseClick1(value);
        }
    }
    public int depthIfApplicable = -1, sortingOrderIfApplicable = -1;
    private void Awake()
    {
        selectable = GetComponent<Selectable>();
    }

    private void Update()
    {
        uiSelected = IsSelected();
        if (uiSelected)
        {
            // The tooltip is requested again on every frame the element stays selected.
            OpenTT();
        }
    }

    public bool IsSelected()
    {
        if (selectable != null)
        {
            // An attached Selectable that is not interactable blocks the tooltip even when it
            // holds the selection; elements without a Selectable skip this check.
            if (!selectable.IsInteractable())
            {
                return false;
            }
        }
        if (ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject != gameObject)
        {
            return false;
        }
        return true;
    }

    public void OpenTT()
    {
        UI_Tooltipper ui_Tooltipper = ManagerSingleton<UIManager>.I().GetPanel<UI_Tooltipper>(null);
        ui_Tooltipper.ShowTooltip(transform.position, this);
    }

    private void UserHasSelected(BaseEventData eventData)
    {
        uiSelected = true;
    }

    private void UserHasUnSelected(BaseEventData eventData)
    {
        uiSelected = false;
    }

    void SetBtn0OrMouseClick0(string str)
    {
        // For example, setting submit0 to "remove" under keyboard and mouse gives click0 =
        // "remove" and btn0 = ""; any other scheme gives the reverse.
        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            click0 = str;
            btn0 = "";
        }
        else
        {
            click0 = "";
            btn0 = str;
        }
    }
    void SetBtn1OrMouseClick1(string str)
    {
        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            click1 = str;
            btn1 = "";
        }
        else
        {
            click1 = "";
            btn1 = str;
        }
    }
}
