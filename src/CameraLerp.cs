/*
 * Drives a camera rig that each frame eases its root transform toward a target transform plus the
 * offset from the active CameraSetting. A pitch child and a camera child carry the tilt, height,
 * zoom and twist. Update reads player stick input into temporary yaw and pitch offsets, advances
 * any setting animation, and has CamValues compute the target values that Lerp then moves toward.
 * The static helpers, SceneLoad_Walk and the fancy-camera coroutine set a target and setting and
 * then snap straight to them. While the free camera runs, ChangeTarget (unless forced) and
 * SwitchState do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31.ZestKit;
using UnityEngine;

public class CameraLerp : MonoBehaviour {
	// singleton
	public static CameraLerp instance;

	/// <summary>
	/// Copied from each setting in SwitchState and multiplied by DeltaTime to give the per-frame
	/// lerp factor.
	/// </summary>
	public float positionalLerpSpeed;
	public float rotationalLerpSpeed;
	public Transform cameraTarget;
	/// <summary>
	/// World position the root eases toward, recomputed by CamValues.
	/// </summary>
	Vector3 target;

	public CameraSetting cameraSetting;

	public Transform pitchController;
	public Transform twistController;


	/// <summary>
	/// Local rotation of cameraTransform, a roll around z from the setting's Twist.
	/// </summary>
	Quaternion targetTwistRotation;
	Quaternion targetPitchRotation;
	/// <summary>
	/// Local position of cameraTransform: y is the height and z the zoom; x is never written, so it
	/// stays 0.
	/// </summary>
	Vector3 targetCameraPosition;

	Quaternion targetRotation;

	public Transform cameraTransform;
	Camera cam;

	/// <summary>
	/// Gathered once in Awake, so halters created later are not checked by InsideHalter.
	/// </summary>
	private GameObject[] cameraHalters;
	private AreaTriggerToScene2[] cameraHalters2;

	private bool ready;

	public CustomShake shaker;
	private Transform _transform;

	/// <summary>
	/// Separate listener object, repositioned every Update instead of parented to the rig.
	/// </summary>
	private Transform al;

	private bool camFound;
	/// <summary>
	/// True while either stick axis is at least 0.01; when false, Lerp lets the player offsets
	/// drift back to zero.
	/// </summary>
	private bool playerFiddling = false;

	/// <summary>
	/// Player-driven yaw and pitch in degrees, clamped to the setting's limits in CamValues.
	/// </summary>
	public float rotOffset;
	public float pitchOffset;

	private Vector3 directionalOffset;

	internal bool show;

	void Awake() {
		// it makes this audiolistener always be right next to the player
		Destroy(GetComponentInChildren<AudioListener>());

		// The listener is not parented, so Update must place it every frame.
		al = new GameObject().transform;
		al.gameObject.AddComponent<AudioListener>();

		instance = this;
		cam = Camera.main;
		cameraHalters = GameObject.FindGameObjectsWithTag("cameraHalter");
		cameraHalters2 = FindObjectsOfType<AreaTriggerToScene2>();

		cam.nearClipPlane = 0.15f;
		_transform = transform;
	}

	public static void Static_DebugGUI() {
		if (instance == null) {
			GUILayout.Box("no instance of this class exists yet");
			return;
		}

		instance.Instance_DebugGUI();
	}

	/// <summary>
	/// The setting and target are set before InstantSnapToState, because the snap reads both.
	/// </summary>
	public static void InstantDefault() {
		instance.DefaultState();
		instance.ChangeTargetToPlayer();
		instance.InstantSnapToState();
	}

	public static void InstantSwitch(Transform target, string cameraSetting) {
		instance.ChangeTarget(target);
		instance.SwitchState(cameraSetting);
		instance.InstantSnapToState();
	}

	public static void InstantSwitch(Transform target, CameraSetting cameraSetting, bool clearCutsceneOffsets = false) {
		if (clearCutsceneOffsets) {
			if (NewCutsceneSystem.instance != null) {
				NewCutsceneSystem.instance.currentCamFromCurrentNode = null;
			}
		}
		instance.ChangeTarget(target);
		instance.SwitchState(cameraSetting);
		instance.InstantSnapToState();
	}


	/// <summary>
	/// The setting's JSON is stored as a string inside the SavePositionHelper JSON, together with
	/// the target's pose and whether the target was the player.
	/// </summary>
	public void Instance_DebugGUI() {
		if (GUILayout.Button("copy current camera setting to clipboard")) {
			var toSaveJson = JsonUtility.ToJson(cameraSetting, true);
			bool isPlayer = cameraTarget == Player.instance.transform;
			HelperMonkey.Clipboard = JsonUtility.ToJson(new SavePositionHelper(toSaveJson, cameraTarget.position, cameraTarget.eulerAngles, isPlayer), true);
		}

		if (GUILayout.Button("pull camera - relative to player")) {
			SavePositionHelper content = new SavePositionHelper();
			JsonUtility.FromJsonOverwrite(HelperMonkey.Clipboard, content);
			var isPlayer = content.isPlayer;

			// The copy is overwritten, so the asset it came from stays unchanged.
			cameraSetting = Instantiate(cameraSetting);
			JsonUtility.FromJsonOverwrite(content.cameraSetting, cameraSetting);

			if (isPlayer) {
				cameraTarget = Player.instance.transform;
			} else {
				cameraTarget = new GameObject().transform;
				cameraTarget.position = content.pos;
				cameraTarget.eulerAngles = content.eulerRot;
			}

			InstantSnapToState();
		}

		// Unlike the relative pull, this always rebuilds the saved pose on a new object, even when
		// the saved target was the player.
		if (GUILayout.Button("pull camera - global")) {
			SavePositionHelper content = new SavePositionHelper();
			JsonUtility.FromJsonOverwrite(HelperMonkey.Clipboard, content);
			var isPlayer = content.isPlayer;

			cameraSetting = Instantiate(cameraSetting);
			JsonUtility.FromJsonOverwrite(content.cameraSetting, cameraSetting);

			cameraTarget = new GameObject().transform;

			cameraTarget.position = content.pos;
			cameraTarget.eulerAngles = content.eulerRot;
			InstantSnapToState();
		}

		Instance_DebugGUI_FancyCam();
	}

	private string fancyCamGuiString = "";
	/// <summary>
	/// camFound is only recomputed when the text changes, so the button colour reflects the last
	/// typed name.
	/// </summary>
	public void Instance_DebugGUI_FancyCam() {
		GUILayout.BeginHorizontal(GUILayout.Width(300));

		GUIStyle myButtonStyle = new GUIStyle(GUI.skin.button);
		myButtonStyle.normal.textColor = camFound ? Color.green : Color.red;
		if (GUILayout.Button("play fancy cam", myButtonStyle, GUILayout.Width(100))) {
			if (camFound) {
				PlayFancyCamera(CameraLibrary.Get().GetCameraFancySetting(fancyCamGuiString));
			}
		}

		var newString = GUILayout.TextField(fancyCamGuiString, GUILayout.Width(200));
		if (fancyCamGuiString != newString) {
			fancyCamGuiString = newString;
			camFound = CameraLibrary.Get().GetCameraFancySetting(fancyCamGuiString) != null;
		}
		GUILayout.EndHorizontal();
	}

    /// <summary>
    /// The falloff is scaled by the strength: for example, 2 and 0.5 call BeginShake(2, 1).
    /// </summary>
    public void Shake(float multiplier, float falloffMultiplier) {
        if (shaker == null) {
            return;
        }
		shaker.BeginShake(multiplier, multiplier*falloffMultiplier);
	}

	public void MatchButDontFollow(float offset = 180) {
        Debug.Log("MatchButDontFollow");
		SwitchState(cameraSetting.MatchButDontFollow(cameraTarget, offset));
	}


	public IEnumerator SceneLoad_Walk() {
		SwitchState(DefaultForThisScene());
		ChangeTargetToPlayer();

		InstantSnapToState();

		yield return null;
	}

	public void DefaultState() {
		SwitchState(DefaultForThisScene());
	}

	/// <summary>
	/// Precision mode takes a library setting, picked by whether the scene is the player house;
	/// otherwise the scene data supplies the setting.
	/// </summary>
	CameraSetting DefaultForThisScene() {
		// check for if you're in precisionMode - which messes with the camera
		if (ManagerSingleton<InputController>.I().inPrecisionMode) {
			var sceneIn = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
			return CameraLibrary.Get().GetCameraSetting(sceneIn == SceneTag.playerHouse ? "precision_minus90" : "precision");
		}

		return SceneData.GetCameraSetting();
	}

	/// <summary>
	/// The listener sits 6 units from the rig toward the camera: with the rig at the origin and the
	/// camera at (0,0,-10), it lands at (0,0,-6). It is placed even when there is no target.
	/// CamValues must run before Lerp so that Lerp eases toward this frame's targets.
	/// </summary>
	void Update() {
		var subVar = ((_transform.position - cam.transform.position));
		subVar = subVar.normalized;
		al.transform.position = _transform.position - subVar * 6f;
		al.transform.rotation = cam.transform.rotation;


		if (!cameraTarget)
			return;

		PlayerControlABit();
		Animate(Time.deltaTime);
		CamValues();
		Lerp();
		PresetShake();
	}

	void PlayerControlABit() {
		if (NewFreeCam.freeCamRunning) {
			return;
		}

		InputController inputController;
		Rewired.Player p;
		InputController.GetInputObjects(out inputController, out p);

		var pitch = inputController.FreeCamPitch(p);
		var orientation = inputController.FreeCamOrientation(p);
		if (Mathf.Abs(pitch) < 0.01f && Mathf.Abs(orientation) < 0.01f) {
			playerFiddling = false;
			return;
		}

		playerFiddling = true;

		// The offsets grow by input times playerCamSpeed per second. CamValues clamps them
		// afterwards.
		pitchOffset += pitch * DeltaTime() * NumberLibrary.Get().playerCamSpeed;
		rotOffset += orientation * DeltaTime() * NumberLibrary.Get().playerCamSpeed;
	}


	private void PresetShake() {
		if (cameraSetting != null && cameraSetting.continuousShake != 0) {
			shaker.MaintainShake(cameraSetting.continuousShake);
		}
	}

	/// <summary>
	/// On its first animated frame a setting is cloned and marked instanced, so that Animate
	/// changes the copy and not the shared setting.
	/// </summary>
	void Animate(float deltaTime) {
		if (cameraSetting.cameraAnimation.enabled) {
			if (!cameraSetting.HasBeenInstanced()) {
				cameraSetting = Instantiate(cameraSetting);
				cameraSetting.instanced = true;
			}
			cameraSetting.Animate(deltaTime);
		}
	}

	/// <summary>
	/// force changes the target even while the free camera is running.
	/// </summary>
	public void ChangeTarget(Transform to, bool force = false) {
		if (force) {
			cameraTarget = to;
			return;
		}

		if (NewFreeCam.freeCamRunning) {
			return;
		}

		cameraTarget = to;
	}

	public void ChangeTargetToPlayer() {
		ChangeTarget(Player.instance.transform);
	}

	public void SwitchState(string to) {
		if (NewFreeCam.freeCamRunning) {
			return;
		}

		var setting = CameraLibrary.Get().GetCameraSetting(to);

		// An unknown name leaves the current setting in place.
		if (setting == null) {
			return;
		}

		SwitchState(setting);
	}


	public void SwitchState(CameraSetting to) {
		if (NewFreeCam.freeCamRunning) {
			return;
		}

		cameraSetting = to;

		positionalLerpSpeed = to.positionalLerpSpeed;
		rotationalLerpSpeed = to.rotationalLerpSpeed;

		// A nonzero shakeBlast starts a one-off shake on every switch, including the re-apply done
		// by Zoom.
		if (to.shakeBlast != 0) {
			shaker.BeginShake(to.shakeBlast, to.shakeBlast);
		}
	}

	/// <summary>
	/// Makes a private copy before fields such as zoom or fieldOfView are edited.
	/// </summary>
	public void CloneSetting() {
		if (!cameraSetting.HasBeenInstanced()) {
			cameraSetting = Instantiate(cameraSetting);
		}
	}

	public void Zoom(float amount, bool isDelta = true) {
        Debug.Log("Zoom");
		CloneSetting();

		if (isDelta) {
			cameraSetting.zoom += amount;
		} else {
			cameraSetting.zoom = amount;
		}

		SwitchState(cameraSetting);
	}

	/// <summary>
	/// Returning early inside a halter in normal state keeps the previous targets, so Lerp keeps
	/// easing toward values that are no longer updated. With matchOrientationOfTarget, the offset
	/// uses the target's own axes: (0,2,-5) means 2 above and 5 behind the target. Otherwise the
	/// offset is along world axes.
	/// </summary>
	void CamValues() {
		if (InsideHalter() && ServiceSingleton<GameManager>.I().InNormalState()) {
			return;
		}
		if (cameraTarget == null) {
			return;
		}
		target = cameraTarget.position + cameraSetting.Offset();

		if (!cameraSetting.matchOrientationOfTarget && !cameraSetting.matchScenePreferedOrientation) {
			targetRotation = Quaternion.Euler(0, cameraSetting.Orientation(), 0);
		} else if (cameraSetting.matchOrientationOfTarget) {
			targetRotation = cameraTarget.rotation;
			targetRotation = Quaternion.Euler(
				cameraTarget.eulerAngles.x, 
				cameraTarget.eulerAngles.y + cameraSetting.OrientationOffsetFromTarget(), 
				cameraTarget.eulerAngles.z);
			target = cameraTarget.position +
				cameraTarget.right * cameraSetting.Offset().x +
				cameraTarget.up * cameraSetting.Offset().y +
				cameraTarget.forward * cameraSetting.Offset().z;
		} else {
			targetRotation = Quaternion.Euler(0, SceneOrientation() + cameraSetting.OrientationOffsetFromTarget(), 0);
			target = cameraTarget.position + cameraSetting.Offset();
		}

		rotOffset = Mathf.Clamp(rotOffset, cameraSetting.playerRotOffset.min, cameraSetting.playerRotOffset.max);
		pitchOffset = Mathf.Clamp(pitchOffset, cameraSetting.playerPitchOffset.min, cameraSetting.playerPitchOffset.max);

		// The yaw is built as base rotation, then player yaw, then cutscene yaw. The pitch is the
		// setting's pitch followed by the player's pitch.
		targetRotation *= Quaternion.Euler(0, rotOffset, 0);
		targetRotation *= Quaternion.Euler(0, NewCutsceneSystem.CamRotOffset(), 0);

		targetTwistRotation = Quaternion.Euler(0, 0, cameraSetting.Twist());
		targetPitchRotation = Quaternion.Euler(cameraSetting.Pitch(), 0, 0) * Quaternion.Euler(pitchOffset, 0, 0);

		targetCameraPosition.y = cameraSetting.height;
		targetCameraPosition.z = (cameraSetting.Zoom() + NewCutsceneSystem.CamZoomOffset());

		// Smoothed at dirSpeed, so moving to a new lead eases in instead of jumping.
		directionalOffset = Vector3.Lerp(directionalOffset, GetDirectionalOffset(), DeltaTime() * cameraSetting.dirSpeed);
		target += directionalOffset;
	}

	/// <summary>
	/// Only while following the player does it push the target ahead along the player's forward by
	/// directionalPlayerOffset.
	/// </summary>
	private Vector3 GetDirectionalOffset() {
		if (Player.HasInstance && cameraTarget == Player.instance.transform) {
			return Player.instance.transform.forward * cameraSetting.directionalPlayerOffset;
		}
		return Vector3.zero;

	}

	float SceneOrientation() {
		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.notApplicable)
			return 0;
		return SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation;
	}

	/// <summary>
	/// Snaps by writing the CamValues results directly. If a halter blocked CamValues, the snap
	/// uses the last computed targets.
	/// </summary>
	public void InstantSnapToState() {
		CamValues();

		_transform.position = target;
		_transform.rotation = targetRotation;
		pitchController.localRotation = targetPitchRotation;
		cameraTransform.localPosition = targetCameraPosition;
		cam.fieldOfView = cameraSetting.FieldOfView();
		cameraTransform.localRotation = targetTwistRotation;
	}

	/// <summary>
	/// Copies the target's pose into a new object, so the camera stays where the target was and no
	/// longer follows it.
	/// </summary>
	public void Detach() {
		var go = new GameObject();
		var t = go.transform;
		t.rotation = cameraTarget.rotation;
		t.position = cameraTarget.position;

		cameraTarget = t;
	}

	bool InsideHalter() {
		foreach (var obj in cameraHalters) {
			if (HalterBounds(obj).Contains(cameraTarget.position)) {
				return true;
			}
		}

		for (int i = 0; i < cameraHalters2.Length; i++) {
			if (cameraHalters2[i].triggered) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A box centred on the halter, with the scale as its size: scale (4,2,4) at the origin spans
	/// (-2,-1,-2) to (2,1,2).
	/// </summary>
	Bounds HalterBounds(GameObject halter) {
		return new Bounds {
			center = halter.transform.position,
			extents = halter.transform.localScale * .5f
		};
	}

	/// <summary>
	/// Each property closes a fraction of the remaining gap equal to DeltaTime times speed. At 60
	/// fps with speed 5 that is about 8% per frame, and factors above 1 clamp to an instant jump.
	/// </summary>
	void Lerp() {
		if (!playerFiddling) {
			pitchOffset = Mathf.Lerp(pitchOffset, 0, DeltaTime() * NumberLibrary.Get().playerCamReturnSpeed);
			rotOffset = Mathf.Lerp(rotOffset, 0, DeltaTime() * NumberLibrary.Get().playerCamReturnSpeed);
		}

		_transform.position = Vector3.Lerp(_transform.position, target, DeltaTime() * positionalLerpSpeed);
		_transform.rotation = Quaternion.Slerp(_transform.rotation, targetRotation, DeltaTime() * rotationalLerpSpeed);
		pitchController.localRotation = Quaternion.Slerp(pitchController.localRotation, targetPitchRotation, DeltaTime() * rotationalLerpSpeed);
		cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, targetCameraPosition, DeltaTime() * positionalLerpSpeed);
		cameraTransform.localRotation = Quaternion.Slerp(cameraTransform.localRotation, targetTwistRotation, DeltaTime() * rotationalLerpSpeed);
		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, cameraSetting.FieldOfView(), DeltaTime() * positionalLerpSpeed);
	}

	/// <summary>
	/// While the free camera is frozen, unscaled time keeps the rig moving whatever Time.timeScale
	/// is.
	/// </summary>
	float DeltaTime() {
		if (NewFreeCam.freeCamRunning && NewFreeCam.frozen) {
			return Time.unscaledDeltaTime;
		}
		return Time.deltaTime;
	}

	public void PlayFancyCamera(CameraFancySetting fancyCam) {
		StartCoroutine(PlayFancyRoutine(fancyCam));
	}

	/// <summary>
	/// Routes the camera to a new hook object, which the tweens then move. The loop waits on the
	/// position tween only, so the rotation tween is given the same duration and ease. The field of
	/// view is lerped over timer / step.time and set exactly after each step. Afterwards the camera
	/// returns to the scene default on the player.
	/// </summary>
	IEnumerator PlayFancyRoutine(CameraFancySetting fancyCam) {
		Transform camhook = new GameObject().transform;
		camhook.transform.position = fancyCam.startPos;
		camhook.transform.rotation = Quaternion.Euler(fancyCam.startRot);

		ChangeTarget(camhook);
		SwitchState(fancyCam.setting);
		InstantSnapToState();

		CloneSetting();
		cameraSetting.fieldOfView = fancyCam.startFov;
		var startFov = cameraSetting.getFieldOfView;

		yield return new WaitForSeconds(fancyCam.startDelay);

		for (var i = 0; i < fancyCam.fancySettings.Count; i++) {
			var step = fancyCam.fancySettings[i];
			var tweenPos = camhook.ZKpositionTo(step.targetPos, step.time).setEaseType(step.easeType);

			var tweenRot = camhook.ZKrotationTo(Quaternion.Euler(step.targetRot), step.time).setEaseType(step.easeType).start();

			tweenPos.start();

			var timer = 0f;
			while (tweenPos.isRunning()) {
				timer += Time.deltaTime;
				cameraSetting.fieldOfView = Mathf.Lerp(startFov, step.cameraFov, timer / step.time);
				yield return null;
			}

			tweenPos.stop(true);
			cameraSetting.fieldOfView = step.cameraFov;
			startFov = cameraSetting.getFieldOfView;

			yield return new WaitForSeconds(step.hold);
		}

		DefaultState();
		ChangeTargetToPlayer();
		InstantSnapToState();
	}

	/// <summary>
	/// Its public fields are serialized by JsonUtility. The parameterless constructor gives the
	/// debug pull buttons an empty object to overwrite.
	/// </summary>
	[Serializable]
	public class SavePositionHelper {
		public string cameraSetting;
		public Vector3 pos;
		public Vector3 eulerRot;

		public bool isPlayer;

		public SavePositionHelper(string cs, Vector3 p, Vector3 er, bool isP) {
			cameraSetting = cs;
			pos = p;
			eulerRot = er;
			isPlayer = isP;
		}

		public SavePositionHelper() {
		}
	}
}
