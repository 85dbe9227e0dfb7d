/*
 * Base behaviour for a screen-space UI panel that runs its own open and close animation, its
 * sounds, optional game pausing, and whether its CanvasGroups accept input. LaunchAnimation puts
 * the canvas on the UI camera, may pause time, plays the opening tweens and picks an initial
 * selection. BeginClose or BeginInstantClose block input, restore time, report the close to
 * UIManager and run the closing tweens, after which CloseCoroutine frees the particles and
 * destroys the object. The opening and closing flags notify UIManager when set, and BaseUpdate
 * re-runs ModalBlocks when UIManager reports a change, so interactivity follows the highest modal
 * panel. Subclasses tune sizing through panelSizeScale and fontSizeScale, and hook into closing
 * through OnPanelIsClosing and OnPanelIsDestroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;

public class UI_Panel : MonoBehaviour
{
    /// <summary>
    /// Selected when the panel launches; TryToSelectSomething overwrites it with the last logged
    /// selection, so from then on it holds that button.
    /// </summary>
    public GameObject defaultButton;
    /// <summary>
    /// In auto mode a modal panel accepts input only while it is UIManager's highest modal.
    /// </summary>
    public bool isModal;
    /// <summary>
    /// In auto mode a non-modal panel with this set loses input while some other panel is the
    /// highest modal.
    /// </summary>
    public bool blockedByModals;
    public bool lowPass;
    public bool usePersp;
    public bool blur;
    public bool brightenSwatchSat;
    /// <summary>
    /// When set, launching sets the desired time scale to 0, and closing restores 1 unless other
    /// pausers remain.
    /// </summary>
    public bool pausesGame;
    public bool autoSelectSomethingInControllerMode;
    public ParticleSystem[] particleEffects;
    public UIPanelTween tweenTemplates;
    /// <summary>
    /// Starts at auto, the enum's zero value; BlockInteractions and UnblockInteractions switch it,
    /// and ModalBlocks acts only in auto and alwaysOff.
    /// </summary>
    [NonSerialized]
    public CanvasInteractableMode interactableMode;
    /// <summary>
    /// Unscaled time of the last ButtonPressed call; it starts at 0, so before any press
    /// TimeSinceButtonPress measures time since startup.
    /// </summary>
    float lastButtonPress;
    /// <summary>
    /// Index into the audio library's panelSounds; -1 plays nothing.
    /// </summary>
    public int closingNoise = -1;
    public int openingNose = -1;
    /// <summary>
    /// Alpha the modal child group fades up to in a modalFade open tween.
    /// </summary>
    public float modalAlpha = 0.9f;
    /// <summary>
    /// Font scaling is off by default because fontSizeScale returns -1; a subclass turns it on by
    /// returning a positive value.
    /// </summary>
    public bool autoScaleFontsForSmallScreens { get { return fontSizeScale > 0; } }

    public bool autoScalePanelForSmallScreens
    {
        get
        {
            // Any value other than 100 enables TryScalePanel.
            return !(panelSizeScale == 100);
        }
    }

    // per subpanel these are flexible, 100 = 1080p default, lower numbers smaller text on default size
    public virtual int panelSizeScale { get { return 100; } } 
    public virtual float fontSizeScale { get { return -1; } }

    public enum CanvasInteractableMode
    {
        auto = 0,
        manualOn = 1,
        manualOff = 2,
        alwaysOff = 3,
    }

    public void OverrideSortOrder(int order)
    {
        GetComponent<Canvas>().sortingOrder = order;
    }

    /// <summary>
    /// Unscaled time keeps this working while pausesGame holds the time scale at 0; for example, a
    /// press 0.1 s ago with v = 0.25 returns true.
    /// </summary>
    public bool ButtonPressedRecently(float v)
    {
        if (TimeSinceButtonPress() < v) return true;
        return false;
    }

    public void ButtonPressed()
    {
        lastButtonPress = Time.unscaledTime;
    }

    public float TimeSinceButtonPress()
    {
        return Time.unscaledTime - lastButtonPress;
    }

    /// <summary>
    /// tt overrides tweenTemplates for this launch only. The order is noise, canvas placement,
    /// optional pause, opening tweens, then the initial selection.
    /// </summary>
    public virtual void LaunchAnimation(UIPanelTween tt = null)
    {
        PlayNoise(openingNose);
        Canvas c = GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceCamera;
        c.worldCamera = UIManager.I().UICam();
        if (pausesGame)
        {
            // dontChangeTimeScale is raised together with the zero time scale; the close paths
            // lower it again when they restore 1.
            GameManager.I().dontChangeTimeScale = true;
            GameManager.I().SetDesiredTimeScale(0);
        }
        TweenOpen(tt);

        if (defaultButton != null)
        {
            InputController.I().SelectThis(defaultButton);
        }

        // With no default button, something is selected only for the controller scheme or when the
        // cursor is hidden.
        if(defaultButton == null)
        {
            if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller || Cursor.visible == false)
                UIManager.I().SelectAButton(transform);
        }
    }

    public void ClickableCancel()
    {
        InputController.I().Click_CancelBtn();
    }



    [NonSerialized]
    public GameObject lastSelectedButton;
    /// <summary>
    /// Falls back to UIManager.SelectAButton whenever the candidate is missing, inactive, not
    /// Selectable, refused by CanAutoSelectThisBtn or not interactable. It does nothing while
    /// closing, so focus is not pulled into a panel that is on its way out.
    /// </summary>
    void TryToSelectSomething()
    {
        if (closing)
            return;

        if(lastSelectedButton != null)
        {
            defaultButton = lastSelectedButton;
        }

        bool hasLegit = false;
        try
        {
            if (defaultButton != null && defaultButton.activeInHierarchy && defaultButton.TryGetComponent(out Selectable s) && UIManager.I().CanAutoSelectThisBtn(defaultButton))
            {
                if (s != null && s.IsInteractable())
                {
                    hasLegit = true;
                }
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
            hasLegit = false;
        }
        if (hasLegit)
        {
            InputController.I().SelectThis(defaultButton);
        }
        else
        {
            UIManager.I().SelectAButton(transform);            
        }
    }

    public void LogLastSelectedButton(GameObject btn)
    {
        lastSelectedButton = btn; 
    }

    /// <summary>
    /// this == null is true for a destroyed Unity object, so a call arriving after Destroy returns
    /// early.
    /// </summary>
    public void BaseUpdate()
    {
        if (this == null || gameObject == null)
            return;

        if (UIManager.I().somethingChanged)
            ModalBlocks();

        if (autoSelectSomethingInControllerMode)
        {
            // Auto-selection runs only when the cursor is hidden or on console builds, and only
            // when the event system has nothing selected, so focus is picked up again on any frame
            // it is lost.
            if (Cursor.visible == false || BuildProperties.console)
            {
                if (InputController.I().GetEventSystem().currentSelectedGameObject == null)
                {
                    TryToSelectSomething();
                }
            }
        }
    }

    /// <summary>
    /// Applies the interactivity rule to the panel's top-level CanvasGroups; manualOn and manualOff
    /// leave them as they are. Tutorial guiding or an opening or closing transition disables input
    /// first. After that, modal panels follow whether they are the highest modal, blockedByModals
    /// panels give way to any other highest modal, and every other panel stays on.
    /// </summary>
    public void ModalBlocks()
    {
        if (interactableMode == CanvasInteractableMode.auto)
        {

            bool same = UIManager.I().highestModal == this;
            // True only when a different panel is the highest modal, so a panel never blocks
            // itself.
            bool highestModalExists = UIManager.I().highestModal != null && UIManager.I().highestModal != this;

            bool transiting = opening || closing;
            if (tutorialIsGuiding || transiting)
            {
                AttemptInteractableToggle(false);
            }
            else
            {
                if (isModal)
                {
                    AttemptInteractableToggle(same);
                }
                else
                {
                    if (blockedByModals)
                    {
                        AttemptInteractableToggle(!highestModalExists);
                    }
                    else
                    {
                        AttemptInteractableToggle(true);
                    }
                }
            }
        }
        else if (interactableMode == CanvasInteractableMode.alwaysOff)
        {
            AttemptInteractableToggle(false);
        }       
    }

    /// <summary>
    /// Returns the answer ModalBlocks would apply, without touching the groups, and also reports
    /// manualOn as true and manualOff as false; keep the two methods in step when changing the
    /// rules. Example: a non-modal, blockedByModals panel in auto mode while another panel is the
    /// highest modal returns false.
    /// </summary>
    public bool CalcModalBlocks()
    {
        switch (interactableMode)
        {
            case CanvasInteractableMode.auto:
                bool same = UIManager.I().highestModal == this;
                bool highestModalExists = UIManager.I().highestModal != null && UIManager.I().highestModal != this;

                bool transiting = opening || closing;
                if (tutorialIsGuiding || transiting)
                {
                    return false;
                }
                else
                {
                    if (isModal)
                    {
                        return same;
                    }
                    else
                    {
                        if (blockedByModals)
                        {
                            return !highestModalExists;
                        }
                        else
                        {
                            return true;
                        }                        
                    }
                }
            case CanvasInteractableMode.alwaysOff:
                return false;
            case CanvasInteractableMode.manualOff:
                return false;
            case CanvasInteractableMode.manualOn:
                return true;
            default:
                return true;
        }
    }

    /// <summary>
    /// Clamps each axis of sizeDelta down to maxSize and never enlarges it; for example, (800, 300)
    /// with a max of (600, 400) becomes (600, 300). t must be a RectTransform.
    /// </summary>
    public void RectMaxSize(Transform t, Vector2 maxSize)
    {
        RectTransform r = t as RectTransform;
        Vector2 sizeDelta = r.sizeDelta;
        if (sizeDelta.x > maxSize.x)
            sizeDelta.x = maxSize.x;
        if (sizeDelta.y > maxSize.y)
            sizeDelta.y = maxSize.y;
        r.sizeDelta = sizeDelta;
    }

    [NonSerialized]
    bool privOpening;
    /// <summary>
    /// Setting it notifies UIManager, and while it is true ModalBlocks disables input;
    /// OpenCoroutine clears it.
    /// </summary>
    public bool opening
    {
        get
        {
            return privOpening;
        }
        set
        {
            privOpening = value;
            UIManager.SomethingChanged();
        }
    }
    /// <summary>
    /// Each template offsets its group and tweens it back to the current layout. opening stays true
    /// for the longest tween plus 0.05 s. When tt is null, tweenTemplates must be assigned.
    /// </summary>
    public void TweenOpen(UIPanelTween tt)
    {
        opening = true;

        UIPanelTween useThisTT = tt;
        if (tt == null)
            useThisTT = tweenTemplates;

        for (int i = 0; i < useThisTT.tweens.Length; i++)
        {
            PerformTweenTemplateOpen(useThisTT.tweens[i]);
        }
        
        StartCoroutine(OpenCoroutine(LongestTween(useThisTT.tweens)));
    }

    /// <summary>
    /// CloseCoroutine does not yield when instant, so StartCoroutine runs it to the end at once and
    /// the panel is destroyed within this call.
    /// </summary>
    public void InstantClose()
    {
        StartCoroutine(CloseCoroutine(0, true));
    }

    public void TweenClose(UIPanelTween tt)
    {
        for (int i = 0; i < tt.tweens.Length; i++)
        {
            PerformTweenTemplateClose(tt.tweens[i]);
        }
        StartCoroutine(CloseCoroutine(LongestTween(tt.tweens)));
    }

    /// <summary>
    /// Particle systems are unparented before the Destroy so they are not destroyed along with the
    /// panel, and NewAutoDestroy takes them over. The 0.1 s pads the wait past the longest closing
    /// tween.
    /// </summary>
    IEnumerator CloseCoroutine(float waitTime, bool instant = false)
    {
        if (!instant)
            yield return new WaitForSecondsRealtime(waitTime + 0.1f);

        for (int i = 0; i < particleEffects.Length; i++)
        {
            particleEffects[i].transform.parent = null;
            NewAutoDestroy.Particles(particleEffects[i], 0);
        }
        OnPanelIsDestroyed();
        Destroy(gameObject);
    }

    IEnumerator OpenCoroutine(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime + 0.05f);
        opening = false;
    }

    /// <summary>
    /// Takes the largest TotalTime, or 0 for an empty array, and raises it to 0.2 s for modal
    /// panels; for example, tweens of 0.1 and 0.15 s give 0.15, or 0.2 if isModal.
    /// </summary>
    float LongestTween(UIPanelTween.Tween[] ofThese)
    {
        float tweenTime = 0;
        for (int i = 0; i < ofThese.Length; i++)
        {
            if (ofThese[i].TotalTime() > tweenTime)
            {
                tweenTime = ofThese[i].TotalTime();
            }
        }



        if (isModal && tweenTime < 0.2f)
        {
            return 0.2f;
        }

        return tweenTime;
    }

    CanvasGroup cg;

    /// <summary>
    /// Looks up the child named panel once and caches its CanvasGroup; the named overload below
    /// searches on every call.
    /// </summary>
    public CanvasGroup GetCanvasGroup()
    {
        if(cg == null)
        {
            cg = transform.Find("panel").GetComponent<CanvasGroup>();
        }

        return cg;
    }
    public CanvasGroup GetCanvasGroup(string transformName)
    {
        return transform.Find(transformName).GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// An empty grpName means the child named panel. For a missing named child, Find returns null,
    /// the .transform access throws, and the catch turns that into null so the callers log a
    /// warning.
    /// </summary>
    RectTransform GetGrpTransform(UIPanelTween.Tween template)
    {
        if (template.grpName == "")
            return transform.Find("panel").transform as RectTransform;
        else try
        {
            return transform.Find(template.grpName).transform as RectTransform;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Sets the group to its start state by subtracting value from its resting state, then tweens
    /// back to the stored resting state in unscaled time, so it also runs while paused. Example: a
    /// scale template with value 0.5 on scale 1 starts at 0.5 and grows to 1; an alpha template
    /// with value 1 on alpha 1 starts at 0 and fades in.
    /// </summary>
    public void PerformTweenTemplateOpen(UIPanelTween.Tween template)
    {
        RectTransform useT = GetGrpTransform(template);
        
        if(useT == null)
        {
            Debug.LogWarning("could not find grp transform " + template.grpName + " " + gameObject.name);
            return;
        }

        if (template.type == UIPanelTween.Tween.TweenType.translateY)
        {
            Vector2 temp = useT.anchoredPosition;

            Vector2 worldPosDelta = template.value * Vector2.up;
            worldPosDelta = HelperMonkey.ReferenceResPointToScaledScreenPoint(worldPosDelta, gameObject.GetComponent<Canvas>(), GetComponent<CanvasScaler>());
            worldPosDelta.x = useT.anchoredPosition.x;

            useT.anchoredPosition -= worldPosDelta;
            useT.ZKanchoredPositionTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.rotateZ)
        {
            Vector3 temp = useT.localEulerAngles;
            // Rotation starts value degrees behind the current Z angle; for example, value 10 on
            // an angle of 0 starts at -10 and turns back to 0.
            useT.localEulerAngles -= new Vector3(0, 0, template.value);
            useT.ZKlocalEulersTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.translateX)
        {
            Vector2 temp = useT.anchoredPosition;

            Vector2 worldPosDelta = template.value * Vector2.right;
            worldPosDelta = HelperMonkey.ReferenceResPointToScaledScreenPoint(worldPosDelta, gameObject.GetComponent<Canvas>(), GetComponent<CanvasScaler>());

            useT.anchoredPosition -= worldPosDelta;
            worldPosDelta.y = useT.anchoredPosition.y;

            useT.ZKanchoredPositionTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.scale)
        {
            Vector3 temp = useT.localScale;
            useT.localScale -= Vector3.one * template.value;
            useT.ZKlocalScaleTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.alpha)
        {
            CanvasGroup g = GetCanvasGroup(template.grpName);
            float temp = g.alpha;
            g.alpha -= template.value;
            g.ZKalphaTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        // Ignores value and fades the modal child from 0 up to modalAlpha; panels without a modal
        // child skip this.
        if(template.type == UIPanelTween.Tween.TweenType.modalFade)
        {
            CanvasGroup g = GetModal();
            if (g != null)
            {
                g.alpha = 0;
                g.ZKalphaTo(modalAlpha, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
            }
        }
    }

    /// <summary>
    /// Returns null when the panel has no child named modal, which both modalFade branches check
    /// for.
    /// </summary>
    public CanvasGroup GetModal()
    {
        Transform t = transform.Find("modal");
        if (!t) // not every panel has an original modal
            return null;
        return t.gameObject.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Inverse of the open step: each tween runs from the current state to the current state minus
    /// value. A scale template with value 0.5 shrinks 1 to 0.5, and an alpha value of 1 fades 1 to
    /// 0. Nothing is reset afterward because the panel is destroyed once the longest tween ends.
    /// </summary>
    public void PerformTweenTemplateClose(UIPanelTween.Tween template)
    {
        RectTransform useT = GetGrpTransform(template);

        if (useT == null)
        {
            Debug.LogWarning("could not find grp transform");
            return;
        }

        if (template.type == UIPanelTween.Tween.TweenType.translateY)
        {
            Vector2 temp = useT.anchoredPosition - HelperMonkey.GetAnchoredScreenPosition(useT, Vector2.up * template.value);
            temp = HelperMonkey.ReferenceResPointToScaledScreenPoint(temp, gameObject.GetComponent<Canvas>(), GetComponent<CanvasScaler>(), useT);
            temp.x = useT.anchoredPosition.x;

            useT.ZKanchoredPositionTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.rotateZ)
        {
            Vector3 temp = useT.localEulerAngles - new Vector3(0, 0, template.value);
            useT.ZKlocalEulersTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.translateX)
        {
            Vector2 temp = useT.anchoredPosition - HelperMonkey.GetAnchoredScreenPosition(useT, Vector2.right * template.value);
            temp = HelperMonkey.ReferenceResPointToScaledScreenPoint(temp, gameObject.GetComponent<Canvas>(), GetComponent<CanvasScaler>(), useT);
            temp.y = useT.anchoredPosition.y;

            useT.ZKanchoredPositionTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.scale)
        {
            Vector3 temp = useT.localScale - Vector3.one * template.value;
            useT.ZKlocalScaleTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }

        if (template.type == UIPanelTween.Tween.TweenType.alpha)
        {
            CanvasGroup g = GetCanvasGroup(template.grpName);
            float temp = g.alpha - template.value;
            g.ZKalphaTo(temp, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
        }


        if (template.type == UIPanelTween.Tween.TweenType.modalFade)
        {
            CanvasGroup g = GetModal();
            if (g != null)
            {
                // Fades the modal child to 0, whatever modalAlpha is.
                g.ZKalphaTo(0, template.time).setIsTimeScaleIndependent().setDelay(template.delay).setEaseType(template.easing).start();
            }
        }
    }



    /// <summary>
    /// With shallow true, only CanvasGroups whose parent is the panel root, or that have no parent,
    /// change, and nested groups keep their own settings. Shallow false forces every group, which
    /// the close paths use. interactable and blocksRaycasts are set together, so a disabled panel
    /// also lets raycasts pass through. GetComponentsInChildren skips inactive objects, so their
    /// groups keep their earlier state. Failures are logged, not thrown.
    /// </summary>
    public void AttemptInteractableToggle(bool toggle, bool shallow = true)
    {
        if (this == null || gameObject == null)
            return;

        try
        {
            CanvasGroup[] cs = null;
            try
            {
                cs = gameObject.GetComponentsInChildren<CanvasGroup>();
            }
            catch(Exception e)
            {
                DebugGUI.OobletsException("could not get groups", e, false);
                return;
            }
            if (cs == null)
                return;

            for (int i = 0; i < cs.Length; i++)
            {
                if (cs[i] == null)
                {
                    DebugGUI.OobletsException("group is null", null, false);
                    continue;
                }
                if (shallow)
                {
                    if (cs[i].transform.parent == null || cs[i].transform.parent == transform) // only take the "top" interaction layer, none of the layers within layers
                    {
                        cs[i].interactable = toggle;
                        cs[i].blocksRaycasts = toggle;
                    }
                }
                else
                {
                    cs[i].interactable = toggle;
                    cs[i].blocksRaycasts = toggle;
                }
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("could not toggle interaction", e, false);
        }
    }

    /// <summary>
    /// Not set in this class; in auto mode, while it is true, input is disabled just as during a
    /// transition.
    /// </summary>
    [NonSerialized]
    public bool tutorialIsGuiding;

    bool privClosing;
    /// <summary>
    /// Guards BeginClose and BeginInstantClose against running twice and stops auto-selection;
    /// setting it notifies UIManager.
    /// </summary>
    public bool closing
    {
        get
        {
            return privClosing;
        }
        set
        {
            privClosing = value;
            UIManager.SomethingChanged();
        }
    }
    /// <summary>
    /// Destroys the panel at once, with no noise, no tweens, no closing flag and no
    /// OnPanelIsClosing or OnPanelIsDestroyed calls. It still restores time when no other pausers
    /// remain and reports the close to UIManager.
    /// </summary>
    public void CloseImmediate()
    {
        AttemptInteractableToggle(false, false);
        if (!UIManager.I().OtherPausersExist(this))
        {
            GameManager.I().SetDesiredTimeScale(1);
            GameManager.I().dontChangeTimeScale = false;
        }

        UIManager.I().PanelClosed(this);
        Destroy(gameObject);
    }

    public void BeginClose()
    {
        BeginClose(null);
    }

    public void BlockInteractions(bool shallow = true)
    {
        // manualOff stops ModalBlocks from turning input back on later.
        interactableMode = CanvasInteractableMode.manualOff;
        AttemptInteractableToggle(false, shallow);
    }

    public void UnblockInteractions(bool setToAuto = true)
    {
        // auto hands control back to ModalBlocks; manualOn keeps the panel enabled whatever the
        // modals are. The toggle is shallow, so nested groups turned off by a deep block are not
        // re-enabled.
        interactableMode = setToAuto ? CanvasInteractableMode.auto : CanvasInteractableMode.manualOn;
        AttemptInteractableToggle(true);
    }



    // call from button or whatever to close - tweens out, closes out, res of the game is ready to go
    public void BeginClose(UIPanelTween tt = null)
    {        
        // Repeated calls are ignored once closing is set, so a double click plays one noise and
        // runs one close.
        if (closing)
            return;

        PlayNoise(closingNoise);

        // A deep block comes first, so no group on the panel takes input during the closing tween.
        BlockInteractions(false);
        closing = true;
        
        // Time goes back to 1 only if UIManager reports no other pausing panel; otherwise that
        // pauser keeps the game stopped.
        if (!UIManager.I().OtherPausersExist(this))
        {
            GameManager.I().SetDesiredTimeScale(1);
            GameManager.I().dontChangeTimeScale = false;
        }

        UIManager.I().PanelClosed(this);
        TweenClose(tt == null ? tweenTemplates : tt);
        // Runs after the tweens have started; OnPanelIsDestroyed follows later, once
        // CloseCoroutine's wait ends.
        OnPanelIsClosing();
    }

    /// <summary>
    /// Same sequence as BeginClose, but InstantClose runs OnPanelIsDestroyed and Destroy before
    /// OnPanelIsClosing, so on this path the two hooks fire in reverse order.
    /// </summary>
    public void BeginInstantClose()
    {
        if (closing)
            return;

        PlayNoise(closingNoise);

        BlockInteractions(false);
        closing = true;

        if (!UIManager.I().OtherPausersExist(this))
        {
            GameManager.I().SetDesiredTimeScale(1);
            GameManager.I().dontChangeTimeScale = false;
        }

        UIManager.I().PanelClosed(this);
        InstantClose();
        OnPanelIsClosing();
    }

    public virtual void OnPanelIsClosing()
    {

    }

    public virtual void OnPanelIsDestroyed()
    {

    }

    void PlayNoise(int i)
    {
        if (i == -1)
            return;

        AudioLibrary.Get().panelSounds[i].PlayRandom();
    }

    // convenience function for setting text
    public static void SetText(string n, Transform root, string txt)
    {
        HelperMonkey.SetText(n, root, txt);
    }

    /// <summary>
    /// Adds a ContextualFontSizeComponent set up with fontSizeScale to every TMP text under the
    /// panel, inactive ones included. Texts that already carry one are skipped, so repeated calls
    /// do not stack.
    /// </summary>
    internal void TryScaleFonts()
    {
        if (autoScaleFontsForSmallScreens == false)
            return;

        TMP_Text[] texts = GetComponentsInChildren<TMP_Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            TMP_Text t = texts[i];
            if (t.GetComponent<ContextualFontSizeComponent>() != null)
                continue;
            t.gameObject.AddComponent<ContextualFontSizeComponent>().Auto(fontSizeScale);
        }
    }

    internal void TryScalePanel()
    {
        if (autoScalePanelForSmallScreens == false)
            return;

        CanvasScaler s = GetComponent<CanvasScaler>();
        if (s == null)
            return;

        // The reference resolution grows as panelSizeScale shrinks: 80 gives ratio 1.25, a
        // 2400x1350 reference and 125 reference pixels per unit, while 125 gives 0.8 and 1536x864.
        // A panel without a CanvasScaler skips this.
        float ratio = 100f / (panelSizeScale * 1f);

        s.referenceResolution = new Vector2(1920, 1080) * ratio;
        s.referencePixelsPerUnit = ratio * 100;
    }
}
