/*
 * Adapts a UI_List to callers through per-row events that carry the row index and the row
 * transform. FillList resizes the list, then invokes renderDelegate and initializes any element
 * helper for each row. Every frame, Update turns right-click, action and split-stack input into
 * button events, and hover frame stamps into mouse events. Update also turns EventSystem selection
 * changes into select and deselect events. It tracks the last selected object overall and the last
 * one inside this list; SelectLastSelected and the button handlers use the latter. Submit tells
 * single from double submits with a short unscaled-time window.
 */
using Rewired;
using UnityEngine;

public class ListBehaviourHandler : MonoBehaviour {
    public UI_List uiList;
    /// <summary>
    /// Found in Start. Update reads its closing flag, so this component needs a UI_Panel ancestor.
    /// </summary>
    UI_Panel panelIBelongTo;
    float lastClickTime = 0;
    /// <summary>
    /// Seconds of unscaled time within which a second Submit counts as a double submit.
    /// </summary>
    const float doubleClickPeriod = .2f;
    Transform _transform;
    public bool useMoreReliableDeselect;

    public bool selectFirstItem = true;
    public delegate void ItemDelegate(int index, Transform root);
    public event ItemDelegate renderDelegate;
    public event ItemDelegate submitDelegate;
    public event ItemDelegate selectDelegate;
    public event ItemDelegate deselectDelegate;
    public event ItemDelegate rightClickDelegate;
    public event ItemDelegate doubleSubmitDelegate;
    public event ItemDelegate xButtonDelegate;
    public event ItemDelegate stackButtonDelegate;
    public event ItemDelegate mouseEnterDelegate;
    public event ItemDelegate mouseExitDelegate;

    /// <summary>
    /// Clears both the list contents and the delegates listed in ResetDelegates.
    /// </summary>
    public void Reset() {
        uiList.Reset();
        ResetDelegates();
    }

    public void ResetDelegates() {
        renderDelegate = null;
        submitDelegate = null;
        selectDelegate = null;
        deselectDelegate = null;
        doubleSubmitDelegate = null;
        mouseEnterDelegate = null;
        mouseExitDelegate = null;
        rightClickDelegate = null;
        xButtonDelegate = null;
    }

    /// <summary>
    /// Re-renders at the current size, running renderDelegate again for every row.
    /// </summary>
    public void Refresh() {
        FillList(uiList.currentSize);
    }

    void Awake() {
        _transform = transform;
    }

    public void Start() {
        panelIBelongTo = GetComponentInParent<UI_Panel>();
    }
    
    /// <summary>
    /// Rows 0 to length-1 are rendered in order. Each row is rendered before its
    /// ListBehaviourHandler_Element is bound to this handler.
    /// </summary>
    public void FillList(int length) {
        uiList.ResizeTo(length);
        for (int i = 0; i < length; i++) {
            if (renderDelegate != null) {
                renderDelegate(i, uiList.items[i].transform);
            }
            if(uiList.items[i].GetComponent<ListBehaviourHandler_Element>() != null) {
                uiList.items[i].GetComponent<ListBehaviourHandler_Element>().Init(this);
            }
        }
        // Auto-selection requires row 0 to contain a Button. It is skipped if that button is
        // inactive in the hierarchy.
        if(length > 0 && selectFirstItem) {
            UnityEngine.UI.Button b = uiList.items[0].GetComponentInChildren<UnityEngine.UI.Button>();
            GameObject bObj = b.gameObject;
            if(bObj.activeInHierarchy)
            ManagerSingleton<InputController>.I().SelectThis(bObj);
        }
    }

    /// <summary>
    /// Selection seen in the previous Update, anywhere in the scene. Null when nothing was
    /// selected.
    /// </summary>
    GameObject lastSelectedGameObject;
    /// <summary>
    /// Most recent selection that was a descendant of this list. It is not cleared when selection
    /// moves elsewhere.
    /// </summary>
    GameObject lastSelectedGameObjectOfMine;
    UnityEngine.EventSystems.EventSystem es;

    /// <summary>
    /// Looks up the first EventSystem found once and caches it for later calls.
    /// </summary>
    UnityEngine.EventSystems.EventSystem ES() {
        if(es == null) {
            es = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        }

        return es;
    }

    /// <summary>
    /// Falls back to the first row's button when nothing in this list has been selected yet.
    /// </summary>
    public void SelectLastSelected() {
        if(lastSelectedGameObjectOfMine == null) {
            ManagerSingleton<InputController>.I().SelectThis(uiList.items[0].GetComponentInChildren<UnityEngine.UI.Button>().gameObject);
        } else {
            ManagerSingleton<InputController>.I().SelectThis(lastSelectedGameObjectOfMine);
        }
    }

    /// <summary>
    /// Walks the rows in order, remembering the latest active one, and stops early only if row
    /// index is active. If it is not, the result is the last active row. For example, with rows 0
    /// and 2 active and index 1, row 2 is chosen. An index past the end behaves the same way.
    /// </summary>
    public void TryToSelectIndex_FallBacktoClosest(int index) {
        GameObject target = null;

        for (int i = 0; i < uiList.items.Length; i++) {
            if(uiList.items[i].activeInHierarchy) {
                target = uiList.items[i];
                if(i == index) {
                    break;
                }
            }
        }

        if(target != null) {
            ManagerSingleton<UIManager>.I().SelectAButton(target.transform);
        }
    }
    
    /// <summary>
    /// Nothing is handled while the owning panel is closing.
    /// </summary>
    void Update() {
        if(panelIBelongTo.closing) {
            return;
        }

        InputController i;
        Rewired.Player p;
        InputController.GetInputObjects(out i, out p);
        if (i.RightClickDown()) {
            RightClick();
        }
        if (i.MenuActionBtn(p)) {
            XButton();
        }
        // Split-stack input counts only under the keyboard-and-mouse control scheme.
        if (i.SplitStackBtn() && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse) {
            StackClicked();
        }

        MouseOverCheck();

        // With none of these delegates, selection tracking is skipped entirely, so the
        // last-selected fields stop updating. rightClickDelegate is included because RightClick
        // relies on lastSelectedGameObjectOfMine.
        if(selectDelegate == null && deselectDelegate == null && rightClickDelegate == null) {
            return;
        }

        // Three cases. Selection cleared: deselect the previous object if it belonged to this
        // list, then forget it. Unchanged: nothing happens. Changed: deselect the previous object,
        // record the new one, and raise select if the new one is inside this list.
        if(ES().currentSelectedGameObject == null) {
            // The parent check matters because the default deselect path reads the parent.
            if(lastSelectedGameObject != null && lastSelectedGameObject.transform.parent != null) {
                if(lastSelectedGameObject.transform.IsChildOf(_transform) && deselectDelegate != null) {
                    // The reliable path resolves the row from any descendant and skips unmatched
                    // objects (-1). The default path assumes the selected object is a direct child
                    // of a row and uses its parent.
                    if (useMoreReliableDeselect) {
                        int index = uiList.GetIndexByChild(lastSelectedGameObject.transform);
                        if(index != -1) {
                            deselectDelegate(index, uiList.items[index].transform);
                        }
                    } else {
                        deselectDelegate(uiList.GetIndex(lastSelectedGameObject.transform.parent.gameObject), lastSelectedGameObject.transform.parent);
                    }
                }
            }
            lastSelectedGameObject = null;
        } else if(ES().currentSelectedGameObject == lastSelectedGameObject) {

        } else {
            if(lastSelectedGameObject != null) {
                if(lastSelectedGameObject.transform.IsChildOf(_transform) && deselectDelegate != null) {
                    if (useMoreReliableDeselect) {
                        int index = uiList.GetIndexByChild(lastSelectedGameObject.transform);
                        if(index != -1) {
                            deselectDelegate(index, uiList.items[index].transform);
                        }
                    } else {
                        deselectDelegate(uiList.GetIndex(lastSelectedGameObject.transform.parent.gameObject), lastSelectedGameObject.transform.parent);
                    }
                }
            }
            lastSelectedGameObject = ES().currentSelectedGameObject;
            // Only descendants update lastSelectedGameObjectOfMine. The select index comes from
            // GetIndexByChild, and -1 raises no event.
            if (lastSelectedGameObject.transform.IsChildOf(_transform)) {
                lastSelectedGameObjectOfMine = lastSelectedGameObject;
                
                if (selectDelegate != null) {
                    int index = uiList.GetIndexByChild(lastSelectedGameObject.transform);
                    if(index != -1) {
                        selectDelegate(index, uiList.items[index].transform);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires mouse events on the frame whose number matches an AltButtonJuice2 enter or exit stamp
    /// in a row. Rows without that component are skipped.
    /// </summary>
    private void MouseOverCheck() {
        if(mouseEnterDelegate == null && mouseExitDelegate == null) {
            return;
        }
        if(uiList == null || uiList.items == null) { return; }
        for (int i = 0; i < uiList.items.Length; i++) {
            // A null row ends the scan, so rows after it get no mouse events this frame.
            if(uiList.items[i] == null) {
                return;
            }
            AltButtonJuice2 bj = uiList.items[i].GetComponentInChildren<AltButtonJuice2>();
            if(bj == null) {
                continue;
            }
            if(bj.mouseEntered_frame == Time.frameCount) {
                if(mouseEnterDelegate != null) {
                    mouseEnterDelegate(i, uiList.items[i].transform);
                }
            }
            if(bj.mouseExited_frame == Time.frameCount) {
                if(mouseExitDelegate != null) {
                    mouseExitDelegate(i, uiList.items[i].transform);
                }
            }
        }
    }

    public void Submit(GameObject btnRoot) {
        if (submitDelegate != null) {
            // Needs a prior single submit within 0.2 s and the split-stack button not held.
            // Example: submits at 10.00 and 10.15 give a single then a double. A third at 10.25
            // counts as single again because of the reset below. A double submit does not also
            // call submitDelegate.
            if (lastClickTime != 0 && Time.unscaledTime - lastClickTime <= doubleClickPeriod && !ManagerSingleton<InputController>.I().SplitStackBtnHeld()) {
                lastClickTime = 0;
                if (doubleSubmitDelegate != null) {
                    doubleSubmitDelegate(uiList.GetIndex(btnRoot), btnRoot.transform);
                }
            } else {
                lastClickTime = Time.unscaledTime;
                submitDelegate(uiList.GetIndex(btnRoot), btnRoot.transform);
            }
            
        }
    }

    /// <summary>
    /// btnRoot must lie inside a row, because the resolved index is used directly to index items.
    /// </summary>
    public void RightClick(Transform btnRoot) {
        if (rightClickDelegate != null) {
            int index = uiList.GetIndexByChild(btnRoot);
            rightClickDelegate(index, uiList.items[index].transform);
        }
    }

    public void XButton(Transform btnRoot) {
        if (xButtonDelegate != null) {
            int index = uiList.GetIndexByChild(btnRoot);
            xButtonDelegate(index, uiList.items[index].transform);
        }
    }
    /// <summary>
    /// Acts only when this list's last selected object is still the EventSystem's current
    /// selection. StackClicked and RightClick below follow the same rule.
    /// </summary>
    public void XButton() {
        if(xButtonDelegate == null) {
            return;
        }

        if (lastSelectedGameObjectOfMine != null && ES().currentSelectedGameObject == lastSelectedGameObjectOfMine) {
            XButton(lastSelectedGameObjectOfMine.transform);
        }
    }
    public void StackClicked() {
        if(stackButtonDelegate == null) {
            return;
        }

        if (lastSelectedGameObjectOfMine != null && ES().currentSelectedGameObject == lastSelectedGameObjectOfMine) {
            StackClicked(lastSelectedGameObjectOfMine.transform);
        }
    }

    public void StackClicked(Transform btnRoot) {
        if (stackButtonDelegate != null) {
            int index = uiList.GetIndexByChild(btnRoot);
            stackButtonDelegate(index, uiList.items[index].transform);
        }
    }

    
    public void RightClick() {
        if(rightClickDelegate == null) {
            return;
        }

        if (lastSelectedGameObjectOfMine != null && ES().currentSelectedGameObject == lastSelectedGameObjectOfMine) {
            RightClick(lastSelectedGameObjectOfMine.transform);
        }
    }

}
