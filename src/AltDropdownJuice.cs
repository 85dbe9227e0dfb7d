/*
 * Gives a TMP dropdown the same selection feedback as the button version. Update decides from the
 * EventSystem whether the dropdown is selected, and each change scales it and its backing, plays a
 * sound, rocks it and fires OnSelect or OnDeselect. Start finds the owning panel and hooks the
 * pointer, submit and optional repeat handlers into an EventTrigger. It can also resize itself:
 * the first resize records the original widths of the dropdown and of the first Image under the
 * backing, ResizeButton scales both from the label length, and ResizeButtonToDefault restores
 * them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Prime31.ZestKit;

public class AltDropdownJuice : MonoBehaviour
{
    /// <summary>
    /// Optional graphic that copies this object's rotation every frame, appears only while the
    /// dropdown is selectable, and holds the Image that the resize methods change.
    /// </summary>
    public Transform backing;
    public ParticleSystem backingParticleSystem;
    /// <summary>
    /// isSelected is the state Update wants; big is the state the visuals show, and IsSelected acts
    /// only where the two differ.
    /// </summary>
    bool isSelected;
    [System.NonSerialized]
    public bool mouseIsOver;
    bool big;
    /// <summary>
    /// Held so StopRotate can stop the ping-pong tilt.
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
    /// Frame stamps set by pointer enter and exit for other code to compare; these and mouseIsOver
    /// are runtime-only.
    /// </summary>
    [System.NonSerialized]
    public int mouseEntered_frame;
    [System.NonSerialized]
    public int mouseExited_frame;
    public bool canBeAutoSelected = true;
    public bool playSoundOnSelect = true;
    public bool playSoundOnPress = true;

    /// <summary>
    /// Always greys out, unlike the button version; the flag is only reported through IsDisabled,
    /// and selection follows the dropdown's interactable state.
    /// </summary>
    public void Disable()
    {
        disabled = true;
        GraphicsLibrary.GreyOut(gameObject, true);
    }

    public void UnDisable()
    {
        disabled = false;
        GraphicsLibrary.GreyOut(gameObject, false);
    }

    public bool IsDisabled()
    {
        return disabled;
    }

    //repeating button code.

    float lastRepeat;
    /// <summary>
    /// Number of repeat calls in the current hold; it picks the interval in RepeatRate and drops to
    /// zero when the hold ends.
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
    /// Keeps only the new handler by clearing the event first. Set it before Start if mouse holds
    /// should repeat, since the pointer down and up hooks are added only when repeatButton is true
    /// at Start.
    /// </summary>
    public void SetRepeatAction(buttonDelegate repeatAction)
    {
        repeatButton = true;
        this.repeatAction = null;
        this.repeatAction += repeatAction;
    }

    /// <summary>
    /// The first five repeats are 0.125 s apart; from the sixth on they are 0.0625 s apart, so a
    /// held input speeds up after about half a second.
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

        // Timing uses unscaled time, so a time scale of zero does not stop repeats.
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
                // The reset makes the next hold's first check pass at once, because any
                // unscaledTime exceeds -100 + 0.125.
                lastRepeat = -100f;
            }
        }

        // The selection state is computed first and then turned into visual transitions in the
        // same frame.
        CheckIfSelected();
        IsSelected();
        if (backing != null)
        {
            backing.transform.rotation = transform.rotation;

            // The two checks keep the backing active exactly while AmSelectable is true, and
            // change it only when it differs.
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
    /// Clears the backing and particles on disable; scale, tilt and big stay as they were.
    /// </summary>
    void OnDisable()
    {
        if (backing != null)
        {
            backing.gameObject.SetActive(false);
        }
        StopParticles();
    }

    /// <summary>
    /// Edge-triggered through big, so sounds, tweens and callbacks fire once per change, not every
    /// frame.
    /// </summary>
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
    /// QuadOut ease over 0.3 s back to unSelectedSize, then the tilt returns to zero.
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
    /// Order within the transition: sound, scale tweens with a BackOut overshoot, particles,
    /// OnSelect, then the tilt and colour.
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
    /// A controller scheme cuts the swing to a quarter, e.g. 4 degrees becomes 1.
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
    /// Starting at -amount and tweening to +amount with ping-pong loops centres the rocking on
    /// zero, 0.7 s per swing.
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
    /// stop(false) leaves the angle where it is, and a separate 0.3 s tween then brings it back to
    /// zero.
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
    /// False when the dropdown or an enclosing CanvasGroup blocks interaction, or when the object
    /// is inactive in the hierarchy.
    /// </summary>
    bool AmSelectable()
    {
        if (!Btn().IsInteractable())
        {
            return false;
        }
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        return true;
    }

    void CheckIfSelected()
    {
        // HUD mode leaves the EventSystem selection alone and highlights on hover only.
        if (HudButton)
        {
            DontSelectMe();
            isSelected = mouseIsOver;
            return;
        }
        // When the mouse is not the active input, a mouse-only dropdown drops the EventSystem
        // selection; evaluation then continues below.
        if (mouseOnly && !ManagerSingleton<InputController>.I().UsingMouse())
        {
            DontSelectMe();
        }
        bool selectedBecauseOfMouse = (ManagerSingleton<InputController>.I().UsingMouse() && (mouseIsOver));
        bool selectedBecauseOfEventSystem = ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == gameObject;
        // After this, selection rests on the EventSystem's current object, since the mouse term
        // survives only when it matches this object.
        if (selectedBecauseOfMouse && ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject != gameObject)
        {
            selectedBecauseOfMouse = false;
        }
        // Gives up a selection that is no longer selectable so the highlight cannot stick.
        if (selectedBecauseOfEventSystem && !AmSelectable())
        {
            ManagerSingleton<InputController>.I().SelectThis(null);
            isSelected = false;
            return;
        }
        bool selected = selectedBecauseOfMouse || selectedBecauseOfEventSystem;
        if (selected && Btn().interactable)
        {
            // Records this dropdown with its panel every frame it remains selected.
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
    /// Leaves the selection untouched unless it is this object.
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
        // Mouse hover makes this the EventSystem selection, which CheckIfSelected turns into a
        // highlight.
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
        // Gives up the selection on exit only if it is still this object.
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

        // Always looks up the parent panel at Start, replacing any earlier value.
        panelIBelongTo = GetComponentInParent<UI_Panel>();

        // Each call appends an EventTrigger entry; Start runs once, so each handler is added once.
        AddUIEvent(new System.Action<BaseEventData>(MouseIsOver), EventTriggerType.PointerEnter, gameObject);
        AddUIEvent(new System.Action<BaseEventData>(MouseIsNotOver), EventTriggerType.PointerExit, gameObject);

        if (!HudButton)
        {
            AddUIEvent(new System.Action<BaseEventData>(Click), EventTriggerType.Submit, gameObject);
            // Pointer down plays the press sound directly; Submit goes through Click, which needs
            // the dropdown interactable and selected.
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
            // The backing starts at its unselected scale.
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
    /// Set once the original widths are stored, so later resizes always start from the widths
    /// before any resize.
    /// </summary>
    bool collectedOriginalDimensions = false;

    /// <summary>
    /// Reads the width of this RectTransform and of the first Image under the backing; the backing
    /// must have an Image in its children.
    /// </summary>
    void CollectOriginalDimensions()
    {
        originalWidth = ((RectTransform)transform).sizeDelta.x;
        originalBackingWidth = backing.gameObject.GetComponentInChildren<Image>().rectTransform.sizeDelta.x;
        collectedOriginalDimensions = true;
    }

    /// <summary>
    /// Restores both stored widths and keeps both heights; if no resize has run yet, the current
    /// widths are stored first and restored unchanged.
    /// </summary>
    public void ResizeButtonToDefault()
    {
        if (!collectedOriginalDimensions)
        {
            CollectOriginalDimensions();
        }
        Image childImage = backing.gameObject.GetComponentInChildren<Image>();
        RectTransform childRectTransform = childImage.rectTransform;
        childRectTransform.sizeDelta = new Vector2(originalBackingWidth, childRectTransform.sizeDelta.y);
        ((RectTransform)transform).sizeDelta = new Vector2(originalWidth, ((RectTransform)transform).sizeDelta.y);
    }

    /// <summary>
    /// Backing width becomes this object's width plus offset, with the height unchanged; width 200
    /// and offset 40 give 240.
    /// </summary>
    public void ResizeBacking(float offset)
    {
        Vector2 d = ((RectTransform)backing).sizeDelta;
        d.x = ((RectTransform)transform).sizeDelta.x + offset;
        ((RectTransform)backing).sizeDelta = d;
    }

    /// <summary>
    /// Works from the stored originals, so calling it again with the same label gives the same size
    /// instead of growing.
    /// </summary>
    public void ResizeButton()
    {
        if (!collectedOriginalDimensions)
        {
            CollectOriginalDimensions();
        }
        Image childImage = backing.gameObject.GetComponentInChildren<Image>();
        RectTransform childRectTransform = childImage.rectTransform;
        // Uses the first legacy Text found in the children, or the first TMP text if there is none.
        Text legacyText = GetComponentInChildren<Text>();
        string label = legacyText != null ? legacyText.text : GetComponentInChildren<TMPro.TMP_Text>().text;
        // With an original width of 200, a backing of 240, a 10-character label and a multiplier
        // of 30, add is 10 * 30 / 200 = 1.5.
        float add = label.Length * DataLibrary.Get().textLengthButtonWidthMultiplier / originalWidth;
        Vector2 size = ((RectTransform)transform).sizeDelta;
        // This makes the width label length times the multiplier, 300 in the example, whatever the
        // original width.
        size.x = originalWidth * add;
        ((RectTransform)transform).sizeDelta = size;
        size = childRectTransform.sizeDelta;
        // The backing keeps its original ratio to the dropdown: 240 * 1.5 = 360 in the example.
        size.x = originalBackingWidth * add;
        childRectTransform.sizeDelta = size;
    }

    /// <summary>
    /// Submit plays the press sound only if the dropdown is interactable and selected.
    /// </summary>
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
    /// Adds a trigger entry, creating the EventTrigger component if needed; entries add up with
    /// each call.
    /// </summary>
    public static void AddUIEvent(System.Action<BaseEventData> callback, EventTriggerType et, GameObject to)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = et;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(callback));
        GetEventTrigger(to).triggers.Add(entry);
    }

    TMPro.TMP_Dropdown btn;

    /// <summary>
    /// Cached on first use; the object must carry a TMP_Dropdown.
    /// </summary>
    TMPro.TMP_Dropdown Btn()
    {
        if (btn == null)
        {
            btn = GetComponent<TMPro.TMP_Dropdown>();
        }
        return btn;
    }

    /// <summary>
    /// Returns the object's EventTrigger, adding one if it has none.
    /// </summary>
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
