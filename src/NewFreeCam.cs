/*
 * A debug free camera that, while it exists, rewrites CameraLerp's cameraSetting every frame from
 * input, using unscaled time so movement does not depend on the game's time scale. The static
 * ToggleFreeCam creates or destroys the instance and, on the way out, resets the camera and
 * unfreezes time. Update cycles between default and pivot modes with optional mouse look, and
 * converts offset, zoom and height when pivot mode is entered or left. It then applies pitch,
 * orientation, zoom, roll, pan and vertical movement. It also handles following the player,
 * stepping the speed, and freezing time through GameManager's normalTimeScale.
 */
using Rewired;
using UnityEngine;

public class NewFreeCam : MonoBehaviour
{
    public float freeCamSpeed = 10f;

    public static bool freeCamRunning;

    private Mode mode = Mode.DEFAULT;
    private bool followingPlayer;
    private bool recording;

    private float debug_orientation;
    /// <summary>
    /// Pivot state from the previous frame, compared in Update to detect a mode change.
    /// </summary>
    private bool wasCamPivotMode;
    private int modeInt;

    public static void ToggleFreeCam()
    {
        Debug.Log("TOGGLE FREE CAM");
        freeCamRunning = !freeCamRunning;
        NewFreeCam nfc = FindObjectOfType<NewFreeCam>();
        // Turning on only creates an object when none exists; turning off only acts when one does.
        if (nfc == null && freeCamRunning) {
            new GameObject().AddComponent<NewFreeCam>();
        }
        if (nfc != null && !freeCamRunning) {
            // frozen is static but the saved time scale lives on the instance, so time is unfrozen
            // before that instance is destroyed.
            if (frozen) {
                nfc.ToggleFreeze();
            }
            CameraLerp.instance.DefaultState();
            CameraLerp.instance.ChangeTargetToPlayer();
            Destroy(nfc.gameObject);
        }
        UI_QueuedAlert.NewAlert_B(freeCamRunning? "enabled free cam!" : "disabled free cam!", 1.3f, false);
    }

    public static bool ToggleCombo()
    {
        InputController.GetInputObjects(out var inputController, out var player);
        return inputController.HotItemDown_Held(player) && inputController.ContextBtn2(player);
    }

    /// <summary>
    /// Values are separate bits so modes combine with |, as in DEFAULT | MOUSE_LOOK (5), and are
    /// tested with &amp;.
    /// </summary>
    private enum Mode
    {
        DEFAULT = 1,
        CAM_PIVOT = 2,
        MOUSE_LOOK = 4
    }

    private void ToggleFollowPlayer()
    {
        followingPlayer = !followingPlayer;
        UI_QueuedAlert.NewAlert_B(followingPlayer ? "free cam following player" : "free cam static", 1.3f, false);
        if (followingPlayer) {
            CameraLerp.instance.ChangeTargetToPlayer();
            return;
        }
        // Static mode pins the camera to a new GameObject placed where the player stands now, so
        // the view no longer moves with the player.
        GameObject go = new GameObject("newTarget");
        go.transform.position = Player.instance.transform.position;
        CameraLerp.instance.ChangeTarget(go.transform, true);
    }

    private float UnscaledDeltaTime()
    {
        // Unscaled time keeps camera speed independent of the game's time scale, including while
        // frozen.
        return ReInput.time.unscaledDeltaTime;
    }

    private void Update()
    {
        // The setting is swapped for an Instantiate copy when it reports not being instanced, so
        // the edits below go to that copy rather than the original object.
        if (!CameraLerp.instance.cameraSetting.HasBeenInstanced()) {
            CameraLerp.instance.cameraSetting = Instantiate(CameraLerp.instance.cameraSetting);
        }

        // Number keys choose the frozen speed but have no effect unless frozen.
        if (Input.GetKeyDown(KeyCode.Alpha1)) {
            SetFrozenTo(1);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2)) {
            SetFrozenTo(2);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3)) {
            SetFrozenTo(3);
        }

        //Apparently main camera isnt overriden in camera lerp...
        Transform activeCamera = Camera.main.transform;
        InputController.GetInputObjects(out var inputController, out var player);
        bool usingController = MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller;
        CameraSetting setting = CameraLerp.instance.cameraSetting;

        if (inputController.FreeCamChangeMode(player) || (inputController.HotItemDown_Held(player) && inputController.ContextBtn1(player)))
        {
            // modeInt advances on each press. On keyboard the steps are 1 mouse look, 2 pivot and
            // 3 pivot with mouse look, then 4 falls to default and resets to 0. On a controller
            // the mouse-look steps are redirected, step 1 to pivot and step 3 to default.
            modeInt++;
            switch (modeInt)
            {
                case 0:
                    goto default;
                case 1:
                    if (!usingController)
                    {
                        mode = Mode.DEFAULT | Mode.MOUSE_LOOK;
                        UI_QueuedAlert.NewAlert_B("free cam mouse look", 1.3f, false);
                    }
                    else goto case 2;
                    break;
                case 2:
                    mode = Mode.CAM_PIVOT;
                    UI_QueuedAlert.NewAlert_B("free cam pivot", 1.3f, false);
                    break;
                case 3:
                    if(!usingController)
                    {
                        mode = Mode.CAM_PIVOT | Mode.MOUSE_LOOK;
                        UI_QueuedAlert.NewAlert_B("free cam pivot, mouse look", 1.3f, false);
                    }
                    else goto default;
                    break;
                default:
                    modeInt = 0;
                    mode = Mode.DEFAULT;
                    UI_QueuedAlert.NewAlert_B("free cam default", 1.3f, false);
                    break;
            }
                
        }

        bool isCamPivotMode = (mode & Mode.CAM_PIVOT) == Mode.CAM_PIVOT;

        // Runs only on the frame pivot mode is entered or left, moving the camera's current
        // placement into the other mode's fields.
        if (isCamPivotMode != wasCamPivotMode) {
            if (isCamPivotMode) {
                // Entering pivot puts the whole camera-to-target displacement into offset, with
                // zoom and height zeroed; a camera 3 right and 4 up of the target gives offset (3,
                // 4, 0).
                setting.zoom = 0;
                setting.offset = activeCamera.position - CameraLerp.instance.cameraTarget.position;
                setting.height = 0;
            }
            else {
                // Leaving pivot keeps the x and vertical differences (plus height) in offset and
                // turns the straight-line distance into a negative zoom; the same camera with
                // height 0 gives offset (3, 4, 0) and zoom -5.
                var pos = activeCamera.position;
                setting.offset = new Vector3((pos - CameraLerp.instance.cameraTarget.position).x, 0, 0);
                setting.offset.y = (pos.y - CameraLerp.instance.cameraTarget.position.y) + setting.height;
                setting.height = 0;
                setting.zoom = -Vector3.Distance(pos, CameraLerp.instance.cameraTarget.position);
            }
            wasCamPivotMode = isCamPivotMode;

        }


        // Mouse look applies only on keyboard and mouse, and only when its flag is set.
        bool mouseLook = !usingController && (mode & Mode.MOUSE_LOOK) == Mode.MOUSE_LOOK;
        // Reads the raw mouse axes from Rewired directly.
        Vector3 mouseDelta = new Vector3(-player.GetAxis(RewiredConsts.Action.MouseHorizontal), -player.GetAxis(RewiredConsts.Action.MouseVertical), 0f);

        debug_orientation = inputController.FreeCamOrientation(player);

        // Each rotation step is axis × unscaled delta × speed, doubled in pivot mode; an axis of 1
        // at 0.02 s and speed 10 adds 0.4 per frame in pivot mode.
        setting.pitch += ((mouseLook? mouseDelta.y : inputController.FreeCamPitch(player)) * UnscaledDeltaTime()) * (isCamPivotMode? 2 : 1) * freeCamSpeed;
        // The mouse x is negated once when read and again here, so orientation follows the raw
        // horizontal axis; orientationOffsetFromTarget gets the same amount.
        setting.orientation += ((mouseLook ? -mouseDelta.x : inputController.FreeCamOrientation(player)) * UnscaledDeltaTime()) * (isCamPivotMode ? 2 : 1) * freeCamSpeed;
        setting.orientationOffsetFromTarget += ((mouseLook ? -mouseDelta.x : inputController.FreeCamOrientation(player)) * UnscaledDeltaTime()) * (isCamPivotMode ? 2 : 1) * freeCamSpeed;
        // In pivot mode zoom is held at 0, so the zoom axis moves the offset along the camera's
        // forward instead.
        if (isCamPivotMode) {
            setting.offset += activeCamera.forward * (inputController.FreeCamZoomAxis(player) * UnscaledDeltaTime() * freeCamSpeed);
        }
        else {
            setting.zoom += inputController.FreeCamZoomAxis(player) * UnscaledDeltaTime() * freeCamSpeed;
        }

        setting.twist += inputController.FreeCamRoll(player) * UnscaledDeltaTime() * freeCamSpeed;

        // The right vector is flattened but not renormalised, so panning stays in the horizontal
        // plane and slows when the camera is rolled.
        Vector3 panDirection = activeCamera.right;
        panDirection.y = 0f;
        setting.offset -= panDirection * inputController.FreeCamPan(player) * UnscaledDeltaTime() * freeCamSpeed * 0.25f;

        if (inputController.HotItemUp_Held(player))
        {
            setting.offset += Vector3.up * UnscaledDeltaTime() * freeCamSpeed * 0.4f;
        }
        // HotItemDown is also half of the toggle and mode combos, so holding it for those combos
        // lowers the camera for as long as it is held.
        if (inputController.HotItemDown_Held(player))
        {
            setting.offset += Vector3.up * UnscaledDeltaTime() * freeCamSpeed  * -1 * 0.4f;
        }

        // Turning the free cam off here destroys this object at the end of the frame; the checks
        // below still run this frame.
        if (ToggleCombo()) {
            ToggleFreeCam();
        }

        if (inputController.FreeCamFollow(player)) {
            ToggleFollowPlayer();
        }

        if (inputController.FreecamSpeedUp(player))
        {
            SpeedInc();
        }

        if (inputController.FreecamSpeedDown(player))
        {
            SpeedDec();
        }

        if (inputController.FreeCamFreeze(player)) {
            ToggleFreeze();
        }
    }

    public static bool frozen;
    public float lastKnownTimeScale;
    public float frozenTimeScale;

    private void ToggleFreeze()
    {
        // Unfreezing restores the scale saved when freezing; freezing always starts at 0, and
        // SetFrozenTo can change it while frozen.
        if (frozen) {
            GameManager.I().normalTimeScale = lastKnownTimeScale;
            frozen = false;
        }
        else {
            frozenTimeScale = 0f;
            frozen = true;
            lastKnownTimeScale = GameManager.I().normalTimeScale;
            GameManager.I().normalTimeScale = frozenTimeScale;
        }
    }

    private void SetFrozenTo(int val)
    {
        if (!frozen) {
            return;
        }
        // Values other than 1 to 3 leave frozenTimeScale unchanged but still reapply it.
        if (val == 1) {
            frozenTimeScale = 0f;
        }
        if (val == 2) {
            frozenTimeScale = 0.25f;
        }
        if (val == 3) {
            frozenTimeScale = 0.5f;
        }
        GameManager.I().normalTimeScale = frozenTimeScale;
    }

    private void SpeedInc()
    {
        // Up to magnitude 5 the speed steps by 1; above that, 5 is added and the result is snapped
        // to the nearest multiple of 5, so 10 becomes 15 and 7 becomes 10.
        if (Mathf.Abs(freeCamSpeed) <= 5) {
            freeCamSpeed += 1f;
        }
        else {
            freeCamSpeed += 5f;
            freeCamSpeed /= 5;
            freeCamSpeed = Mathf.Round(freeCamSpeed);
            freeCamSpeed *= 5;
        }


        UIManager.I().GetPanel<UI_BetterLittleAlert>().Go("freeCamSpeed = " + freeCamSpeed);
    }


    private void SpeedDec()
    {
        // Works like SpeedInc in reverse: 10 drops to 5, then 4, 3 and so on. The speed can pass 0
        // and go negative, which reverses every movement scaled by it.
        if (Mathf.Abs(freeCamSpeed) <= 5) {
            freeCamSpeed -= 1f;
        }
        else {
            freeCamSpeed -= 5f;
            freeCamSpeed /= 5;
            freeCamSpeed = Mathf.Round(freeCamSpeed);
            freeCamSpeed *= 5;
        }


        UIManager.I().GetPanel<UI_BetterLittleAlert>().Go("freeCamSpeed = " + freeCamSpeed);
    }
}
