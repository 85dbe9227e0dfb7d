/*
 * Marks a named spot that the player can sit on and that NPCs can occupy, optionally with a prop.
 * Static Find methods resolve a stand point or a name to a hook in the current scene by comparing
 * name hashes against a cached array of all hooks. When the player interacts, SitOnMe overrides
 * the idle clip and enters the cutscene state. Update then pins the player to the hook until
 * cancel is pressed. NPC controllers call NPCBeganHk and NPCEndHk around their use of the hook to
 * attach and remove the prop chosen by specialBehaviour.
 */
using UnityEngine;
using Rewired;

public class InteractionHook : MonoBehaviour, IInteractable {
	public AnimationClip clip;
	public AnimationClip talkClip_ifApplicable;
	public AnimationClip walkOrRunClip;
	public StandType standType;
	public DialogueGroup.DialogueEmote spotFaceRoutine;
	public SpecialBehaviour specialBehaviour;
	Transform _transform;
	public enum SpecialBehaviour {
		none, attachStick, attachAngel, attachCup, attachBall, attachRhimyTrunk, attachYosoreMop, attachItem
	}
	/// <summary>
	/// Filled lazily by Find. It is rebuilt when empty, or when its first entry has been destroyed,
	/// as after a scene change.
	/// </summary>
	public static InteractionHook[] hooks;
	bool playerIsSittingOnMe;
	string m_name;
	int m_nameHashed;
	public GameObject prop;
	public float wanderWaitChance = 33;
	public enum StandType {
		free, limited, locked, wander, wanderRun, gamerScurry
	}

	[Header("Attach Item Properties")]
	public Mesh itemMesh;
	public HoldableItemProperties itemProperties;

	public static InteractionHook Find (SceneInfo.StandPoint sp) {
		if (sp == null) {
			return null;
		}
		// A hook logged on the stand point wins before any scene check is made.
		if (sp.loggedHook_special != null) {
			return sp.loggedHook_special;
		}
		if (sp.scene == SceneTag.notApplicable || sp.scene != ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()) {
			return null;
		}
		// The name lookup result is stored on the stand point, so later calls skip the search.
		if (sp.interactionHook_cached == null) {
			sp.interactionHook_cached = Find(sp.name);
		}
		return sp.interactionHook_cached;
		
	}
	public static InteractionHook Find (string hkName) {
		if (hooks == null || hooks.Length == 0 || hooks[0] == null) {
			hooks = FindObjectsOfType<InteractionHook>();
		}
		// Matching uses the hashes set in Start, so only hooks that have already run Start can be
		// found.
		int hsh = hkName.GetHashCode();
		for (int i = 0; i < hooks.Length; i++) {
			if (hooks[i].GetNameHashed() == hsh) {
				return hooks[i];
			}
		}
		Debug.LogError(string.Format("Failed to find hook for: {0} fell back to: {1}", hkName, hooks[0].name));
		return null;
	}
	
	public bool CanBeInteractedWith () {
		return true;
	}

	public string[] FetchHeaders () {
		return new string[0];
	}

	public void DetermineAction (PlayerInteraction i) {
		// Sitting happens only once the interaction completes, not when the action is chosen.
		i.completeAction += SitOnMe;
	}

	public bool Locked () {
		return standType == StandType.locked;
	}

	public void SitOnMe (PlayerInteraction i) {
		Player.instance.GetComponent<PlayerAnimator>().OverrideIdleAnimation(clip);
		playerIsSittingOnMe = true;
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
	}
	public string GetName () {
		return m_name;
	}
	public int GetNameHashed () {
		return m_nameHashed;
	}
	void Awake () {
		_transform = transform;
	}

	void Start () {
		m_name = gameObject.name;
		m_nameHashed = m_name.GetHashCode();
	}

	void Update () {
		if(playerIsSittingOnMe){
			// The player is snapped to the hook every frame while seated, which overrides any
			// other movement.
			Player.instance.transform.position = _transform.position;
			Player.instance.transform.rotation = _transform.rotation;
			InputController ic;
			Rewired.Player p_active;
			InputController.GetInputObjects(out ic, out p_active);
			if(ic.CancelBtn(p_active)){
				ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
				playerIsSittingOnMe = false;
				// Cancelling returns the normal state and restores the library's standard idle
				// clip.
				Player.instance.GetComponent<PlayerAnimator>().OverrideIdleAnimation(GraphicsLibrary.Get().standardPlayerIdle);
			}
		}
	}

	internal void NPCBeganHk (NPCController nPCController) {
		switch (specialBehaviour) {
 			case SpecialBehaviour.attachStick:
 				AttachRightHandProp(nPCController);
 				break;
 			case SpecialBehaviour.attachCup:
 				AttachLeftHandProp(nPCController);
 				break;
 			case SpecialBehaviour.attachAngel:
 			case SpecialBehaviour.attachBall:
				AttachWorldProp(nPCController);
				break;
			case SpecialBehaviour.attachRhimyTrunk:
				AttachWorldProp(nPCController);
				break;
			case SpecialBehaviour.attachYosoreMop:
				AttachRightHandProp(nPCController);
				break;
			case SpecialBehaviour.attachItem:
				// Item props go through the NPC's own prop system rather than the prop field.
				nPCController.AttachProp(itemProperties, itemMesh);
				break;
 			default:
 				break;
 		}
	}
	internal void NPCEndHk (NPCController nPCController) {
		switch (specialBehaviour) {
 			case SpecialBehaviour.attachStick:
 				RemoveRightHandProp(nPCController);
 				break;
 			case SpecialBehaviour.attachCup:
 				RemoveLeftHandProp(nPCController);
 				break;
 			case SpecialBehaviour.attachAngel:
 			case SpecialBehaviour.attachBall:
					RemoveWorldProp(nPCController);
 				break;
			case SpecialBehaviour.attachItem:
				nPCController.RemoveAllProps();
				break;
			// Trunk and mop props are left in place when the NPC ends.
			case SpecialBehaviour.attachRhimyTrunk:
			case SpecialBehaviour.attachYosoreMop:
				break;
 			default:
 				break;
 		}
	}

	void AttachWorldProp (NPCController nPCController) {
		GameObject go = Instantiate(prop);
		go.transform.SetParent(_transform, false);
		// The fixed name is how RemoveWorldProp finds this instance again.
		go.gameObject.name = "interactionHook_prp";
	}
	public void RemoveWorldProp (NPCController nPCController) {
		Transform t = _transform.Find("interactionHook_prp");
		if (t != null) {
			Destroy(t.gameObject);
		}
	}

	void AttachRightHandProp (NPCController nPCController) {
		GameObject go = Instantiate(prop);
		go.transform.SetParent(nPCController.RightHand(), false);
		// Each hand prop gets a fixed name, so the matching remove method can find it under that
		// hand.
		go.gameObject.name = "interactionHook_rightHandProp";
	}
	void AttachLeftHandProp (NPCController nPCController) {
		GameObject go = Instantiate(prop);
		go.transform.SetParent(nPCController.LeftHand(), false);
		go.gameObject.name = "interactionHook_leftHandProp";
	}
	void RemoveRightHandProp (NPCController nPCController) {
		Destroy(nPCController.RightHand().transform.Find("interactionHook_rightHandProp").gameObject);
	}
	void RemoveLeftHandProp (NPCController nPCController) {
		Destroy(nPCController.LeftHand().transform.Find("interactionHook_leftHandProp").gameObject);
	}
}
