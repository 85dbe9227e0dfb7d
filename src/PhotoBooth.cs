/*
 * Runs a paid photo booth. Interacting asks the player to pay and then to pick ooblets. A cutscene
 * coroutine then walks the player in, takes a run of shots and walks them out. For each shot it
 * copies the chosen ooblets and a player or NPC body into a pose group, forces fixed lighting and
 * hands the booth camera to PhotoGenerator, which captures and shows the photo. chosenOoblets,
 * humanClone and instancedOoblets are shared between these steps, so PoseOoblets needs
 * chosenOoblets set first and ReleaseOoblets needs PoseOoblets to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PhotoBooth : MonoBehaviour, IInteractable, IStandHelper {

    /// <summary>
    /// How many flash-and-capture cycles TakeMUltiplePhotos_Routine runs for one payment.
    /// </summary>
    public int numberOfShots = 4;
    /// <summary>
    /// When set, Update starts one capture that is not shown and clears the flag in the same frame.
    /// </summary>
    public bool retake;
    /// <summary>
    /// The body copy posed for the current shot. It is destroyed after capture only when resetAfter
    /// is set.
    /// </summary>
    GameObject humanClone;

    /// <summary>
    /// Each posed body gets a fresh override controller built on this one, so the pose clip can
    /// replace the idle clip without changing this asset.
    /// </summary>
    public RuntimeAnimatorController playerAnimator;
    public Transform camHk;
    /// <summary>
    /// Used when the chosen pose group has no child named human.
    /// </summary>
    public Transform fallbackHumanHook;
    /// <summary>
    /// The curtain is tweened to the position and scale of curtain_open or curtain_closed.
    /// </summary>
    public Transform curtain;
    public Transform curtain_open;
    public Transform curtain_closed;

    public Material curtainMaterial;
    /// <summary>
    /// One entry is picked at random for curtainMaterial on each shot, so the array must not be
    /// empty.
    /// </summary>
    public Texture2D[] curtains;

    /// <summary>
    /// When set, every shot uses this pose. When null, a pose group is picked at random from the
    /// scene.
    /// </summary>
    public PhotoBoothPoseGrp displayPose;

    /// <summary>
    /// The gummy count is checked before the planner opens, but the gummies are only taken after
    /// all shots.
    /// </summary>
    public const int costOfPhotos = 10;

    public static TextObject notEnoughGummies;
    public static TextObject payConfirmation;
    public static TextObject tooManyPhotosConfirmation;
    public static TextObject deleteTooltip;

    /// <summary>
    /// The four static TextObjects stay null until this runs, so it must come before any prompt,
    /// error tip or delete tooltip that reads them.
    /// </summary>
    public static void LocalizeStrings() {
        notEnoughGummies = TextObject.QuickObj("You don't have enough gummies", "UI_Misc", 20, "", "");
        // {0} is filled in TakePhoto with the cost after yellow highlighting.
        payConfirmation = TextObject.QuickObj("Pay {0} gummies for 4 photos?", "UI_Misc", 20, "", "");
        tooManyPhotosConfirmation = TextObject.QuickObj("You have taken too many photos. Do you want to delete some?", "UI_Misc", 20, "", "");
        deleteTooltip = TextObject.QuickObj("delete", "UI_Misc", 20, "", "");
    }

    /// <summary>
    /// Each array needs at least four delays, because PlayerEnterRoutine reads indices 0 to 3.
    /// </summary>
    public float[] enterTiming;
    public float[] exitTiming;

    public Transform animHook;

    /// <summary>
    /// Filled by compacting the planner's slot array, so each pick's position here, not its slot,
    /// picks its pose hook.
    /// </summary>
    List<PlayerOoblet> chosenOoblets;

    public Material flashMaterial;

    public Light flashLight;

    float flashValue;

    /// <summary>
    /// The camera framing the game cuts to at once when a session starts.
    /// </summary>
    public CameraSetting cameraSetting;

    public AudioSequence curtainSound;
    public AudioSequence cameraSound;

    public Camera cam;

    public bool CanBeInteractedWith() {
        return true;
    }

    /// <summary>
    /// Only button index 0 hooks up the pay prompt; other buttons add nothing.
    /// </summary>
    public void DetermineAction(PlayerInteraction i) {
        if (i.btnPress == 0) {
            i.completeAction += TakePhoto;
        }
    }

    private void PlayerEnter(PlayerInteraction i) {
        StartCoroutine(PlayerEnterRoutine());
    }

    /// <summary>
    /// Entry and exit share this sequence; the flag only picks the timing array and the clip name.
    /// Example with enterTiming {0.2, 1, 0.5, 0.8}: snap to animHook, wait 0.2s, play the clip,
    /// wait 1s, swap the idle, wait 0.5s, open the curtain (0.4s tween), wait 0.8s, then close it.
    /// </summary>
    IEnumerator PlayerEnterRoutine(bool enter = true) {

        float[] timing = enter ? enterTiming : exitTiming;

        Player.instance.transform.position = animHook.position;
        Player.instance.transform.rotation = animHook.rotation;
        yield return new WaitForSeconds(timing[0]);

        Player.instance.PA().PlayClip(enter ? "enterPhotoBooth" : "exitPhotoBooth", 1f);
        yield return new WaitForSeconds(timing[1]);

        // Idle 21 stays on through the shots; TakeMUltiplePhotos_Routine sets idle 0 back at the
        // end.
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[21]);
        yield return new WaitForSeconds(timing[2]);

        yield return StartCoroutine(CurtainOpenOrClose(true));

        yield return new WaitForSeconds(timing[3]);

        yield return StartCoroutine(CurtainOpenOrClose(false));
    }


    /// <summary>
    /// Tweens position and scale together over 0.4s and returns only once both have stopped, so a
    /// caller yielding on it waits for the whole motion.
    /// </summary>
    IEnumerator CurtainOpenOrClose(bool open = true) {

        ServiceSingleton<AudioManager>.I().PlaySequence(curtainSound);

        var tween = curtain.ZKpositionTo((open ? curtain_open : curtain_closed).position, 0.4f).setEaseType(Prime31.ZestKit.EaseType.QuadOut);
        var tween2 = curtain.ZKlocalScaleTo((open ? curtain_open : curtain_closed).localScale, 0.4f).setEaseType(Prime31.ZestKit.EaseType.QuadOut);
        tween.start();
        tween2.start();

        while (tween.isRunning() || tween2.isRunning()) {
            yield return null;
        }

    }

    public string[] FetchHeaders() {
        return new string[0];
    }

    void TakePhoto(PlayerInteraction i) {
        // The cost is highlighted before it fills the {0} slot of the prompt.
        string gummiesHighlight = GraphicsLibrary.Get().HighlightRichText_Yellow(costOfPhotos.ToString());
        string gummies = payConfirmation.ToString(gummiesHighlight);
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(gummies, 0f, false);
        // Only the confirm action is wired here, to ConfirmTakePhoto.
        UI_ConfirmationDialog.instance.action += ConfirmTakePhoto;
    }

    void ConfirmTakePhoto() {
        if (ManagerSingleton<InventoryManager>.I().money < costOfPhotos) {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(notEnoughGummies.ToString());
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_PhotoPlanner>().Init();
        // onDone gets the planner's slot array. Nulls are dropped, so picks in slots 0 and 2
        // become indices 0 and 1.
        UI_PhotoPlanner.instance.onDone = (oobs) => {
            chosenOoblets = new List<PlayerOoblet>();
            for (int i = 0; i < oobs.Length; i++) {
                if (oobs[i] != null) {
                    chosenOoblets.Add(oobs[i]);
                }
            }
            StartCoroutine(TakeMUltiplePhotos_Routine());
        };
    }

    public bool repeat;
    float lastRepeat;
    public bool resetAfter;

    /// <summary>
    /// Both fades from white to black last 0.5s, the same wait the shot loop makes before
    /// capturing, so capture starts once the fade has ended.
    /// </summary>
    void Flash() {
        ServiceSingleton<AudioManager>.I().PlaySequence(cameraSound);
        flashMaterial.color = Color.white;
        flashMaterial.ZKcolorTo(Color.black, 0.5f, "_Color").start();

        flashLight.color = Color.white;
        flashLight.ZKcolorTo(Color.black, 0.5f).start();
    }

    /// <summary>
    /// Order: enter the cutscene state and hide the tool, cut the camera and walk in, then pause
    /// one second. For each shot it flashes, waits, captures and shows, then holds. Only after the
    /// last shot are the gummies taken; then the player walks out and the state, camera, idle and
    /// tool are restored.
    /// </summary>
    IEnumerator TakeMUltiplePhotos_Routine() {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);
        ToolJoint.Cutscene_NoTool_Static(true);

        CameraLerp.InstantSwitch(transform, cameraSetting, false);

        yield return StartCoroutine(PlayerEnterRoutine());
        yield return new WaitForSeconds(1);

        for (int i = 0; i < numberOfShots; i++) {
            Flash();
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(TakePhoto_Routine(true));
            // The next shot waits while the shown-photo panel exists, so the player must close
            // each photo before the loop goes on.
            while (UI_ShowPhoto.instance != null) {
                yield return null;
            }
        }
        yield return new WaitForSeconds(1);

        // pay gummies
        ManagerSingleton<InventoryManager>.I().money -= costOfPhotos;

        yield return StartCoroutine(PlayerEnterRoutine(false));
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0);

        CameraLerp.InstantDefault();

        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        ToolJoint.Cutscene_NoTool_Static(false);
    }

    /// <summary>
    /// Size of the in-game photo; PhotoGenerator's saveable capture doubles each side to 1440x1600.
    /// </summary>
    public const int photoWidth = 720;
    public const int photoHeight = 800;

    public UnityStandardAssets.ImageEffects.ColorCorrectionCurves curves;

    /// <summary>
    /// Merged over the in-game photo only, not over the saveable capture.
    /// </summary>
    public Texture2D overlay;

    /// <summary>
    /// Each call starts a new photo id and clears PhotoGenerator's textures, so every shot gets new
    /// textures rather than overwriting the last.
    /// </summary>
    IEnumerator TakePhoto_Routine(bool showPhoto = false) {
        PhotoGenerator.InitNewPhoto();

        curtainMaterial.mainTexture = curtains[UnityEngine.Random.Range(0, curtains.Length)];
        // When displayPose is null, the scene must hold at least one pose group.
        var allPhotoPoseGrps = GameObject.FindObjectsOfType<PhotoBoothPoseGrp>();
        var usePose = displayPose == null ?
                allPhotoPoseGrps[UnityEngine.Random.Range(0, allPhotoPoseGrps.Length)] :
                displayPose;

        PoseOoblets(usePose);
        PoseHuman(usePose, npcIfApplicable);

        // One frame passes between posing and capturing.
        yield return null;
        // Fixed booth lighting is forced for the capture. Lighting is only recalculated afterwards
        // in the resetAfter branch.
        LightingSystem.instance.ForceLightSettings(photoBoothLighting);
        PhotoGenerator.instance.CaptureImages(cam, overlay);

        if (resetAfter) {
            ReleaseOoblets();
            Destroy(humanClone);
            LightingSystem.instance.FetchAppropriateLightingSettings(true);
            LightingSystem.instance.NewCalculate();
        }

        if (showPhoto) {
            PhotoGenerator.instance.ShowPhoto();
        }
    }

    /// <summary>
    /// Copies made by PoseOoblet for the current shot; ReleaseOoblets destroys them and sets the
    /// list to null.
    /// </summary>
    List<OobletController> instancedOoblets;

    /// <summary>
    /// UnityEngine.Object overloads ==, so this also skips objects that are already destroyed.
    /// </summary>
    void DestroyIfPossible(UnityEngine.Object obj) {
        if (obj != null) {
            GameObject.Destroy(obj);
        }
    }

    public DaySchedule photoBoothLighting;

    /// <summary>
    /// nobody means the player's body is copied; any other value instances that NPC instead.
    /// </summary>
    public NPCName npcIfApplicable;

    void PoseHuman(PhotoBoothPoseGrp pose, NPCName npcIfApplicable) {
        // Find runs twice when the child exists, giving the same result both times.
        Transform poseHook = pose.transform.Find("human") == null ? fallbackHumanHook : pose.transform.Find("human");

        if (npcIfApplicable == NPCName.nobody) {
            humanClone = GameObject.Instantiate(Player.instance.transform.Find("allPieces").gameObject, poseHook);
        }
        else {
            var npc = ManagerSingleton<WorldManager>.I().InstanceNPC(npcIfApplicable, poseHook);
            npc.transform.parent = poseHook;
            humanClone = npc.gameObject;
            DestroyIfPossible(npc);
        }

        // Errors while removing components are logged, and the pose still goes on.
        try {
            foreach (var fps in GetComponentsInChildren<FloppySpine>()) {
                DestroyIfPossible(fps);
            }
            DestroyIfPossible(humanClone.GetComponent<PlayerLayerController>());
            DestroyIfPossible(humanClone.GetComponent<FootSteps>());
            DestroyIfPossible(humanClone.GetComponent<PlayerCreator>());
            DestroyIfPossible(humanClone.GetComponent<NewVerticalLerper>());
            DestroyIfPossible(humanClone.GetComponent<NavMeshAgent>());
        } catch (Exception e) {
            Debug.LogError(e);
        }

        Animator anim = humanClone.GetComponent<Animator>();
        AnimatorOverrideController overrideController = new AnimatorOverrideController(playerAnimator);
        anim.runtimeAnimatorController = overrideController;

        // The pose's body clip replaces the idle clip by name.
        overrideController["standard_idle_legacy"] = pose.humanClip;

        // WriteDefaultValues and then Update(0) apply the new clip right away, before the frame
        // the capture waits for.
        anim.WriteDefaultValues();
        anim.Update(0);

        // Zeroing the local transform under poseHook puts the body exactly on the hook.
        // Unparenting afterwards keeps that world placement.
        humanClone.transform.localScale = Vector3.one;
        humanClone.transform.localRotation = Quaternion.identity;
        humanClone.transform.localPosition = Vector3.zero;

        humanClone.transform.parent = null;

        // The face is frozen on the pose's brow, eye and mouth.
        humanClone.GetComponentInChildren<FaceAnimator>().DisplayFreezeFrame(pose.brow, pose.eye, pose.mouth);
    }

    /// <summary>
    /// repeat sets retake at most once per 0.3s. With lastRepeat at 10.0, a Time.time of 10.2 does
    /// nothing, while 10.31 sets retake and moves lastRepeat to 10.31. The capture then starts in
    /// the next frame's Update.
    /// </summary>
    void Update() {
        if (retake) {
            StartCoroutine(TakePhoto_Routine());
            retake = false;
        }
        if (repeat) {
            if (Time.time > lastRepeat + 0.3f) {
                retake = true;
                lastRepeat = Time.time;
            }
        }
    }

    void PoseOoblets(PhotoBoothPoseGrp pose) {
        // A new list is made on each call; the ith chosen ooblet goes to the hook for index i.
        instancedOoblets = new List<OobletController>();
        for (int i = 0; i < chosenOoblets.Count; i++) {
            PoseOoblet(chosenOoblets[i].stats, i, pose);
        }
    }

    /// <summary>
    /// Needs PoseOoblets to have run since the last release, because the list is null afterwards.
    /// </summary>
    void ReleaseOoblets() {
        for (int i = 0; i < instancedOoblets.Count; i++) {
            Destroy(instancedOoblets[i].gameObject);
        }
        instancedOoblets = null;
    }

    void PoseOoblet(OobletStats oob, int index, PhotoBoothPoseGrp pose) {
        // Index 2 looks for a child named ooblet2, so a pose group needs one such child for each
        // chosen ooblet.
        Transform poseHook = pose.transform.Find("ooblet" + index.ToString());

        OobletController oc = oob.oobletInWorld.GetComponent<OobletController>();

        // Works on a copy, so the ooblet in the world keeps its components and its follow
        // behaviour.
        oc = Instantiate(oc.gameObject).GetComponent<OobletController>();
        // turn off follow if you have one
        Destroy(oc.GetComponent<FollowBaby>());

        FaceAnimator fa = oc.GetComponentInChildren<FaceAnimator>();
        if (fa != null) {
            fa.FreezeBlink();
        }

        // The copy's own movement, animator and controller are switched off before its joints are
        // set by hand.
        oc.DisableForBeingMovedInCode();

        oc.transform.position = poseHook.position;
        oc.transform.rotation = poseHook.rotation;
        oc.animator.enabled = false;

        oc.enabled = false;

        RetargetedJoint_New[] retargetJoints = oc.GetComponentsInChildren<RetargetedJoint_New>();



        // Each retargeted joint is placed from the species' rig type.
        foreach (RetargetedJoint_New rtj in retargetJoints) {
            PoseJoint(rtj, oob.GetRigType());
        }

        instancedOoblets.Add(oc);

    }

    /// <summary>
    /// Sets the joint's reference to a fixed local offset looked up by rig type and tag, with zero
    /// rotation in every case. Tags or rig types that are not listed stay at the origin. Example: a
    /// longLeg rightLeg goes to (0.156, 1.359, 0), and leftLeg mirrors it with a negated x.
    /// </summary>
    void PoseJoint(RetargetedJoint_New joint, OobletSpeciesData.RigType rigType) {
        var assignedLoc = Vector3.zero;
        var assignedRot = Vector3.zero;

        switch (rigType) {
            case OobletSpeciesData.RigType.longLeg:
                switch (joint.tag) {
                    case RetargetTag.rightLeg: assignedLoc = new Vector3(0.1557975f, 1.359284f, 0); break;
                    case RetargetTag.leftLeg: assignedLoc = new Vector3(-0.1557975f, 1.359284f, 0); break;

                    case RetargetTag.rightLowerLeg: assignedLoc = new Vector3(0, -0.5703563f, 0); break;
                    case RetargetTag.leftLowerLeg: assignedLoc = new Vector3(0, -0.5703563f, 0); break;

                    case RetargetTag.rightFoot: assignedLoc = new Vector3(0, -0.5789877f, 0); break;
                    case RetargetTag.leftFoot: assignedLoc = new Vector3(0, -0.5789877f, 0); break;
                }
                break;
            case OobletSpeciesData.RigType.stubbyBoy:
            
                switch (joint.tag) {
                    case RetargetTag.body: assignedLoc = new Vector3(0, 0, 0); break;
                    case RetargetTag.leftArm: assignedLoc = new Vector3(-0.25668f, 0.4595913f, -0.01403243f); break;
                    case RetargetTag.leftLeg: assignedLoc = new Vector3(-0.1332874f, 0.2770019f, -0.008633583f); break;
                    case RetargetTag.rightLeg: assignedLoc = new Vector3(0.1332874f, 0.2770019f, -0.008633583f); break;
                    case RetargetTag.rightArm: assignedLoc = new Vector3(0.25668f, 0.4595913f, -0.01403243f); break;

                }
                break;

            case OobletSpeciesData.RigType.quadStack:

                switch (joint.tag) {
                    case RetargetTag.leftArm: break;
                    case RetargetTag.body: assignedLoc = new Vector3(0, 0, 0); break;
                    case RetargetTag.leftLeg: assignedLoc = new Vector3(-0.25668f, 0.4595913f, -0.01403243f); break;
                    case RetargetTag.rightLeg: assignedLoc = new Vector3(-0.1332874f, 0.2770019f, -0.008633583f); break;
                    case RetargetTag.leftBackLeg: assignedLoc = new Vector3(0.1332874f, 0.2770019f, -0.008633583f); break;
                    case RetargetTag.rightBackLeg: assignedLoc = new Vector3(0.25668f, 0.4595913f, -0.01403243f); break;

                }
                break;

        }

        joint.referenceJoint.localPosition = assignedLoc;
        joint.referenceJoint.localRotation = Quaternion.Euler(assignedRot);
        // Called only after both the position and rotation are written.
        joint.ManualUpdate();
    }

    public NumberLibrary.MinMax GetStandDistance() {
        return new NumberLibrary.MinMax(0, 0);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement() {
        return PlayerInteraction.StandRequirement.none;
    }
}
