/*
 * Shows a collectable item as a snowglobe the player can spin and shake in close-up, run as a UI
 * panel during a cutscene state. Init builds a root, spinner, shaker chain of GameObjects with the
 * snowglobe at the bottom, points the camera at it, and on PC adds a tilt-shift blur to the main
 * camera. Each Update then fades the panel UI, reads input to rotate the spinner or kick the
 * shaker, and on cancel undoes Init's changes before closing. The fields set in Init (root,
 * spinner, nnt, shakeParticles) are what Update and Scroll act on, so Init must run before input
 * is handled.
 */
using System;
using Rewired;
using TMPro;
using UnityStandardAssets.ImageEffects;
using UnityEngine;
using UnityEngine.UI;

public class UI_LookAtGlimmy : UI_Panel, IRecordInstance
{
    public static UI_LookAtGlimmy instance;
    GameObject root, spinner;
    NewNewTest nnt;
    public Shader tiltShiftShader;
    public GameObject shakeParticlesPrefab;
    [NonSerialized]
    public GameObject shakeParticles;
    bool retNormal;
    Action onClose;
    public CanvasGroup uiGrp;
    public bool uiOn = true;
    public float shakeFade = 1;
    public float rotateSpeed = 5;
    /// <summary>
    /// Gets the registered panel from UIManager and runs Init on it, so callers need not hold a
    /// reference.
    /// </summary>
    public static void LookAtGlimmy(CollectableItem itm, bool returnToNormalMode = true, Action closeAct = null)
    {
        UIManager.I().GetPanel<UI_LookAtGlimmy>().Init(itm, returnToNormalMode, closeAct);
    }
    public void Init(CollectableItem itm, bool returnToNormalMode, Action closeAct)
    {
        retNormal = returnToNormalMode;
        onClose = closeAct;
        GameManager.I().TransitionState(GameManager.GameState.cutscene);

        Player.instance.BeVisible(false);
        Snowglobe snowglobe = Snowglobe.GenerateFromRuntimeItem(itm as RuntimeItem, true);
        // Height above the player's position where the snowglobe is placed; console builds lift it
        // to 5.5 instead of 3.5.
        float height = 3.5f;
        if (BuildProperties.console)
            height = 5.5f;
        snowglobe.transform.position = Player.instance.transform.position + Vector3.up * height;
        SceneInfo scene = SceneInfo.Current();
        // Faces the globe using the scene's orientation minus 90 degrees, or a fixed 90 when there
        // is no current scene.
        snowglobe.transform.rotation = Quaternion.Euler(0, (scene != null ? scene.sceneOrientation - 90 : 90), 0);

        root = new GameObject("root");
        GameObject shaker = new GameObject("shake");
        spinner = new GameObject("spinner");
        spinner.transform.parent = root.transform;
        shaker.transform.parent = spinner.transform;


        // Root is moved to the globe's center before the globe is parented under shaker; Unity
        // keeps the globe's world position on reparenting, so spinning the spinner turns the globe
        // about its own center.
        root.transform.position = snowglobe.FindCenter();
        snowglobe.transform.parent = shaker.transform;

        // The shaker's NewNewTest starts with zero amplitude, so the globe stays still until
        // confirm raises it in Update.
        nnt = shaker.AddComponent<NewNewTest>();
        nnt.x = true;
        nnt.z = true;
        nnt.xMultiplier = -20;
        nnt.zMultiplier = 40;
        nnt.ySpeed = 10;
        nnt.amplitude = 0;

        CameraLerp.InstantSwitch(snowglobe.transform, snowglobe.presetSrc.GetCamera(), false);

        shakeParticles = Instantiate(shakeParticlesPrefab, snowglobe.petals.transform.parent);
        // Aligns the particle effect's first child with the petals' first child so the burst comes
        // from the same spot.
        shakeParticles.transform.GetChild(0).localPosition = snowglobe.petals.transform.GetChild(0).localPosition;

        if (BuildProperties.pc)
        {
            TiltShift tiltSh = Camera.main.gameObject.AddComponent<TiltShift>();
            tiltSh.tiltShiftShader = tiltShiftShader;
            tiltSh.mode = TiltShift.TiltShiftMode.IrisMode;
            tiltSh.blurArea = 14;
            tiltSh.maxBlurSize = 24;
        }
    }
    public void Update()
    {
        // Eases the UI toward shown or hidden at a rate of ten per unscaled second, so the fade
        // still runs if game time is scaled.
        if (uiGrp != null)
        {
            uiGrp.alpha = Mathf.Lerp(uiGrp.alpha, uiOn ? 1 : 0, Time.unscaledDeltaTime * 10);
        }

        if (opening || closing)
            return;
        InputController iCtrlr; Rewired.Player ctrlr;
        InputController.GetInputObjects(out iCtrlr, out ctrlr);
        SpinControls(ctrlr);
        // Cancel undoes Init: restores normal state and camera only if requested, shows the
        // player, removes the tilt-shift, and destroys root, which takes the spinner, shaker and
        // snowglobe with it.
        if (iCtrlr.CancelBtn(ctrlr))
        {
            if (retNormal)
            {
                GameManager.I().GoToNormalState();
                CameraLerp.InstantDefault();
            }
            Player.instance.BeVisible(true);
            UnityEngine.Object.Destroy(Camera.main.GetComponent<TiltShift>());
            Destroy(root);

            BeginClose();

            onClose?.Invoke();

            ButtonPressed();
        }


        if (iCtrlr.MenuActionBtn(ctrlr))
        {
            uiOn = !uiOn;
            ButtonPressed();
        }

        // Confirm starts a shake at full amplitude and plays the particles, ignored if a button
        // was pressed within the last half second.
        if (iCtrlr.ConfirmButton(ctrlr, false) && !ButtonPressedRecently(0.5f))
        {
            nnt.amplitude = 1f;
            shakeParticles.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
            ButtonPressed();
        }

        if(nnt!= null)
            nnt.amplitude = Mathf.Lerp(nnt.amplitude, 0, Time.deltaTime * shakeFade);

    }
    /// <summary>
    /// Picks the input path from the active control scheme; with neither scheme set, nothing spins.
    /// </summary>
    void SpinControls(Rewired.Player controller)
    {
        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller)
        {
            LeftStick_Update(controller);
        }
        if(MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            KBMouse_Update(controller);
        }
    }
    public void LeftStick_Update(Rewired.Player controller)
    {
        float hori = controller.GetAxis(RewiredConsts.Action.freeCam_pitch);
        float vert = controller.GetAxis(RewiredConsts.Action.freeCam_orientation);
        float forward = controller.GetAxis(RewiredConsts.Action.freeCam_zoom);

        // The value BiggestNumber picks from the pitch, orientation and zoom axes drives the spin.
        float biggestNum = HelperMonkey.BiggestNumber(new float[] { hori, vert, forward }, true);

        Scroll(biggestNum);
    }
    public void KBMouse_Update(Rewired.Player controller)
    {
        // Mouse scroll is doubled to match the stick's spin speed.
        Scroll(controller.GetAxis(RewiredConsts.Action.Scroll) * 2);
    }
    public void Scroll(float amt)
    {
     // Turns the spinner about world up by rotateSpeed times amt degrees per second; with
     // rotateSpeed 5 and amt 1 that is 5 degrees each second, in unscaled time.
     spinner.transform.Rotate(Vector3.up * Time.unscaledDeltaTime * rotateSpeed * amt);
    }

    public void RecordInstance()
    {
        instance = this;
    }
}
