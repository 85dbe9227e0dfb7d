/*
 * Adds selection feedback to a UI Button. Each frame Update decides whether the button counts as
 * selected, and a change plays a sound, scales the button and its optional backing, starts a
 * rocking tilt, fires OnSelect or OnDeselect and can recolour the Image. Selection is read from
 * the EventSystem's current object, which pointer enter and exit move onto and off this object, so
 * mouse hover and controller navigation share one selection. Start hooks the pointer, submit and
 * repeat handlers into an EventTrigger. With repeatButton set, holding the pointer or the confirm
 * input calls the repeat action at a rate that speeds up.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Prime31.ZestKit;

public class AltButtonJuice2 : MonoBehaviour
{
    /// <summary>
    /// Optional graphic kept at this button's rotation each frame and shown only while the button
    /// is selectable; it has its own selected and unselected scales.
    /// </summary>
    public Transform backing;
    public ParticleSystem backingParticleSystem;
    /// <summary>
    /// Wanted selection state, recomputed every frame by CheckIfSelected.
    /// </summary>
    bool isSelected;
    [System.NonSerialized]
    public bool mouseIsOver;
    /// <summary>
    /// Whether the selected visuals are applied; compared with isSelected so each transition runs
    /// once instead of every frame.
    /// </summary>
    bool big;
    /// <summary>
    /// Kept so StopRotate can halt the looping tilt.
    /// </summary>
    ITween<Vector3> rotateTween;
    public System.Action OnSelect;
    public System.Action OnDeselect;
    bool disabled;
    UI_Panel panelIBelongTo;
    public bool doChangeColor;
    public Color normalColor;
    public Color selectedColor;
    public float selectedSize = 1.2f;
    public float unSelectedSize = 1f;
    public float backing_unSelectedSize = 1f;
    public float backing_selectedSize = 1.7f;
    public float rotateAmt = 4f;
    public bool mouseOnly;
    public bool HudButton;
    public Color backingColor = new Color(0.204f, 0.149f, 0.345f);
    /// <summary>
    /// Frame numbers of the last pointer enter and exit, stamped in MouseIsOver and MouseIsNotOver
    /// for other code to compare; not saved with the object.
    /// </summary>
    [System.NonSerialized]
    public int mouseEntered_frame;
    [System.NonSerialized]
    public int mouseExited_frame;
    public bool canBeAutoSelected = true;
    public bool playSoundOnSelect = true;
    public bool playSoundOnPress = true;

    /// <summary>
    /// Sets the flag read back by IsDisabled and by default greys the object out; selection in this
    /// class follows the Button's interactable state instead.
    /// </summary>
    public void Disable(bool greyout = true)
    {
        disabled = true;
        if (greyout)
        {
            GraphicsLibrary.GreyOut(gameObject, true);
        }
    }

    public void UnDisable(bool greyOut = true)
    {
        disabled = false;
        if (greyOut)
        {
            GraphicsLibrary.GreyOut(gameObject, false);
        }
    }

    public bool IsDisabled()
    {
        return disabled;
    }

    //repeating button code.

    float lastRepeat;
    /// <summary>
    /// Counts repeat calls in the current hold; reset to zero when the hold ends, which returns
    /// RepeatRate to its slow interval.
    /// </summary>
    int repeats;

    public delegate void buttonDelegate();

    public event buttonDelegate repeatAction;

    void RepeatAction()
    {
        repeats++;
        if (repeatAction != null)
        {
            repeatAction();
        }
    }

    /// <summary>
    /// Replaces any earlier handlers with this one and turns on repeat mode. Call it before Start
    /// runs, because Start registers the pointer down and up handlers only if repeatButton is
    /// already true; otherwise only a held confirm input triggers repeats.
    /// </summary>
    public void SetRepeatAction(buttonDelegate repeatAction)
    {
        repeatButton = true;
        this.repeatAction = null;
        this.repeatAction += repeatAction;
    }

    /// <summary>
    /// For a hold starting at t=0, calls land near 0, 0.125, 0.25, 0.375 and 0.5 s; repeats is then
    /// 5, so later calls come about every 0.0625 s.
    /// </summary>
    float RepeatRate()
    {
        if (repeats < 5)
        {
            return 0.125f;
        }
        else
        {
            return 0.0625f;
        }
    }

    void Update()
    {
        // Uses unscaled time so repeats keep firing while the time scale is zero.
        if (repeatButton)
        {
            InputController ic;
            Rewired.Player reInput;
            InputController.GetInputObjects(out ic, out reInput);
            if (mouseIsDown || (isSelected && ic.ConfirmBtnHold(reInput)))
            {
                if (Time.unscaledTime > lastRepeat + RepeatRate())
                {
                    lastRepeat = Time.unscaledTime;
                    RepeatAction();
                }
            }
            else
            {
                repeats = 0;
                // Setting lastRepeat far in the past makes the next hold fire on its first frame,
                // since unscaledTime > -100 + 0.125 always holds.
                lastRepeat = -100f;
            }
        }

        // CheckIfSelected must update isSelected before IsSelected applies any transition in the
        // same frame.
        CheckIfSelected();
        IsSelected();
        if (backing != null)
        {
            backing.transform.rotation = transform.rotation;

            // The backing is hidden while the Button is not interactable or this object is
            // inactive in the hierarchy, and shown again once both hold.
            if (backing.gameObject.activeSelf && !AmSelectable())
            {
                backing.gameObject.SetActive(false);
            }
            if (!(backing.gameObject.activeSelf) && AmSelectable())
            {
                backing.gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// Hides the backing and clears particles so a disabled button leaves no highlight; the scale
    /// and tilt tweens are left as they are.
    /// </summary>
    void OnDisable()
    {
        if (backing != null)
        {
            backing.gameObject.SetActive(false);
        }
        StopParticles();
    }

    void IsSelected()
    {
        if (isSelected && !big)
        {
            BecomeSelected();
        }
        if (!isSelected && big)
        {
            BecomeUnSelected();
        }
    }

    /// <summary>
    /// Reverses BecomeSelected with a QuadOut ease over 0.3 s in unscaled time, then eases the tilt
    /// back to zero.
    /// </summary>
    void BecomeUnSelected()
    {
        transform.ZKlocalScaleTo(Vector3.one * unSelectedSize, 0.3f).setEaseType(EaseType.QuadOut).setIsTimeScaleIndependent().start();
        if (backing != null)
        {
            backing.ZKlocalScaleTo(Vector3.one * backing_unSelectedSize, 0.3f).setEaseType(EaseType.QuadOut).setIsTimeScaleIndependent().start();
        }
        StopParticles();
        if (OnDeselect != null)
        {
            OnDeselect();
        }
        big = false;
        StopRotate();
        if (doChangeColor)
        {
            GetImage().color = normalColor;
        }
    }

    /// <summary>
    /// BackOut easing overshoots the target scale a little before settling, and unscaled time keeps
    /// the tweens running at a time scale of zero.
    /// </summary>
    void BecomeSelected()
    {
        if (playSoundOnSelect)
        {
            ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().buttonSelect);
        }
        transform.ZKlocalScaleTo(Vector3.one * selectedSize, 0.3f).setEaseType(EaseType.BackOut).setIsTimeScaleIndependent().start();
        if (backing != null)
        {
            backing.ZKlocalScaleTo(Vector3.one * backing_selectedSize, 0.3f).setEaseType(EaseType.BackOut).setIsTimeScaleIndependent().start();
        }
        if (backingParticleSystem != null)
        {
            backingParticleSystem.Play();
        }
        if (OnSelect != null)
        {
            OnSelect();
        }
        big = true;
        StartRotate();
        if (doChangeColor)
        {
            GetImage().color = selectedColor;
        }
    }

    Image cachedImage;

    Image GetImage()
    {
        if (cachedImage == null)
        {
            cachedImage = GetComponent<Image>();
        }
        return cachedImage;
    }

    /// <summary>
    /// With the controller scheme the tilt is a quarter of rotateAmt, so the default 4 degrees
    /// becomes 1 degree.
    /// </summary>
    float RotateAmt()
    {
        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller)
        {
            return rotateAmt * 0.25f;
        }
        return rotateAmt;
    }

    /// <summary>
    /// Snaps to -amount and then ping-pongs to +amount over 0.7 s per leg, so the button rocks
    /// evenly around zero.
    /// </summary>
    void StartRotate()
    {
        transform.localEulerAngles = new Vector3(0f, 0f, -RotateAmt());
        rotateTween = transform.ZKlocalEulersTo(new Vector3(0f, 0f, RotateAmt()), 0.7f).setLoops(LoopType.PingPong, 1000);
        rotateTween.setEaseType(EaseType.SineInOut);
        rotateTween.setIsTimeScaleIndependent();
        rotateTween.start();
    }

    /// <summary>
    /// Stops the loop where it is, without jumping to its end, then eases the angle to zero over
    /// 0.3 s; does nothing until StartRotate has run once.
    /// </summary>
    public void StopRotate()
    {
        if (rotateTween != null)
        {
            rotateTween.stop(false);
            transform.ZKlocalEulersTo(Vector3.zero, 0.3f).setIsTimeScaleIndependent().start();
        }
    }

    /// <summary>
    /// IsInteractable also takes enclosing CanvasGroups into account, so a non-interactable group
    /// makes the button unselectable even when its own flag is set.
    /// </summary>
    bool AmSelectable()
    {
        if (!Btn().IsInteractable())
        {
            return false;
        }
        if(!gameObject.activeInHierarchy)
        {
            return false;
        }
        return true;
    }

    void CheckIfSelected()
    {
        // HUD buttons never keep the EventSystem selection; their highlight follows pointer hover
        // alone.
        if (HudButton)
        {
            DontSelectMe();
            isSelected = mouseIsOver;
            return;
        }
        // In mouse-only mode the button gives up the EventSystem selection whenever the mouse is
        // not the active input, so controller navigation cannot highlight it.
        if (mouseOnly && !ManagerSingleton<InputController>.I().UsingMouse())
        {
            DontSelectMe();
        }
        bool selectedBecauseOfMouse = (ManagerSingleton<InputController>.I().UsingMouse() && (mouseIsOver));
        bool selectedBecauseOfEventSystem = ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject;
        // The mouse term is cleared unless the EventSystem agrees, so it can be true only when
        // selectedBecauseOfEventSystem is; the EventSystem, which MouseIsOver moves onto this
        // object, decides the result.
        if (selectedBecauseOfMouse && ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject != gameObject)
        {
            selectedBecauseOfMouse = false;
        }
        // A selected button that stops being selectable gives up the selection at once instead of
        // staying highlighted.
        if (selectedBecauseOfEventSystem && !AmSelectable())
        {
            ManagerSingleton<InputController>.I().SelectThis(null);
            isSelected = false;
            return;
        }
        bool selected = selectedBecauseOfMouse || selectedBecauseOfEventSystem;
        if (selected && Btn().interactable)
        {

            // Tells the owning panel this was the last selected button, on every frame it stays
            // selected.
            if (panelIBelongTo != null)
            {
                panelIBelongTo.LogLastSelectedButton(gameObject);
            }
            isSelected = true;
        }
        else
        {
            isSelected = false;
        }
    }

    /// <summary>
    /// Acts only when the selection is this object, so other buttons keep theirs.
    /// </summary>
    void DontSelectMe()
    {
        if (ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject)
        {
            isSelected = false;
            ManagerSingleton<InputController>.I().SelectThis(null);
        }
    }

    void MouseIsOver(BaseEventData eventData)
    {
        mouseEntered_frame = Time.frameCount;
        if (HudButton)
        {
            mouseIsOver = true;
            return;
        }
        // Hovering with the mouse moves the EventSystem selection here, and CheckIfSelected reads
        // it on the next Update.
        if (ManagerSingleton<InputController>.I().UsingMouse())
        {
            ManagerSingleton<InputController>.I().SelectThis(gameObject);
        }     
        mouseIsOver = true;
    }

    bool mouseIsDown;

    void PointerDown(BaseEventData eventData)
    {
        mouseIsDown = true;
    }

    void PointerUp(BaseEventData eventData)
    {
        mouseIsDown = false;
    }

    void MouseIsNotOver(BaseEventData eventData)
    {
        mouseExited_frame = Time.frameCount;
        if (HudButton)
        {
            mouseIsOver = false;
            return;
        }
        // Gives up the selection on exit only if it is still this object, so leaving one button
        // does not clear another's hover selection.
        if (ManagerSingleton<InputController>.I().UsingMouse() && ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject)
        {
            ManagerSingleton<InputController>.I().SelectThis(null);
        }
        mouseIsOver = false;
    }

    float originalWidth;
    float originalBackingWidth;
    void Start()
    {
        if (doChangeColor)
        {
            GetImage().color = normalColor;
        }

        // Finds the nearest UI_Panel among the parents once, for LogLastSelectedButton.
        if (panelIBelongTo == null)
        {
            panelIBelongTo = GetComponentInParent<UI_Panel>();
        }

        // Each call adds a new EventTrigger entry, so these handlers must be registered only once,
        // as Start does.
        AddUIEvent(new System.Action<BaseEventData>(MouseIsOver), EventTriggerType.PointerEnter, gameObject);
        AddUIEvent(new System.Action<BaseEventData>(MouseIsNotOver), EventTriggerType.PointerExit, gameObject);

        if (!HudButton)
        {
            AddUIEvent(new System.Action<BaseEventData>(Click), EventTriggerType.Submit, gameObject);
            // The press sound plays on pointer down, while Submit plays it through Click only if
            // the button is interactable and selected.
            AddUIEvent(new System.Action<BaseEventData>(PressSound), EventTriggerType.PointerDown, gameObject);
            if (repeatButton)
            {
                AddUIEvent(new System.Action<BaseEventData>(PointerDown), EventTriggerType.PointerDown, gameObject);
                AddUIEvent(new System.Action<BaseEventData>(PointerUp), EventTriggerType.PointerUp, gameObject);
            }
        }

        if (backing != null)
        {
            backing.gameObject.GetComponentInChildren<Image>().color = backingColor;
            // Starts the backing at its unselected scale so the first selection tween grows from a
            // known size.
            backing.localScale = new Vector3(backing_unSelectedSize, backing_unSelectedSize, backing_unSelectedSize);
        }
        StopParticles();
    }

    void StopParticles()
    {
        if (backingParticleSystem != null)
        {
            backingParticleSystem.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// Sets the backing width to this button's width plus offset and keeps its height; a width of
    /// 200 and an offset of 40 give 240. Both transforms must be RectTransforms.
    /// </summary>
    public void ResizeBacking(float offset)
    {
        Vector2 d = ((RectTransform)backing).sizeDelta;
        d.x = ((RectTransform)transform).sizeDelta.x + offset;
        ((RectTransform)backing).sizeDelta = d;
    }

    void Click(BaseEventData eventData)
    {
        if (!Btn().IsInteractable())
        {
            return;
        }
        if (!isSelected)
        {
            return;
        }
        PressSound();
    }

    public bool repeatButton = false;

    void PressSound(BaseEventData eventData = null)
    {
        if (playSoundOnPress)
        {
            ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().button);
        }
    }

    /// <summary>
    /// Creates the EventTrigger if the object has none. Entries add up, so registering the same
    /// callback twice makes it run twice per event.
    /// </summary>
    public static void AddUIEvent(System.Action<BaseEventData> callback, EventTriggerType et, GameObject to)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = et;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(callback));
        GetEventTrigger(to).triggers.Add(entry);
    }

    Button btn;

    /// <summary>
    /// Cached on first use; the object needs a Button component.
    /// </summary>
    Button Btn()
    {
        if (btn == null)
        {
            btn = GetComponent<Button>();
        }
        return btn;
    }

    public static EventTrigger GetEventTrigger(GameObject onElement)
    {
        EventTrigger trigger = onElement.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = onElement.AddComponent<EventTrigger>();
        }
        return trigger;
    }
}
