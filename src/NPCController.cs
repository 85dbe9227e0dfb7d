/*
 * Drives one non-player character in a scene: its navigation state, animator clips, head look,
 * held props and accessories, and how player interactions turn into dialogue or gifts. Awake
 * caches the layer controller and the default head scale. Init adds an AgentDriver and footsteps,
 * restores any saved head swell, attaches seasonal accessories and starts a coroutine whose Tick
 * picks the beckon type a few times a second. Each frame, Update drives the quest particles and
 * animator parameters, and LateUpdate pins the character to a locked interaction hook, aims the
 * neck and moves the hand helper. Player input reaches DetermineAction, which adds a dialogue or
 * gift callback to the interaction's completeAction. Both destroy methods clear the matching
 * NPCStatus scene reference and undo the lighting system's NPC count that Init raised.
 */
using System;
using System.Collections;
using Stats;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class NPCController : MonoBehaviour, IDynamicInteractable, IInteractable, IFollowee
{
	/// <summary>
	/// Values passed to SwitchState. The AgentDriver receives standing for both standing and nope.
	/// notSet is the starting value, so the first SwitchState call with any other value always
	/// applies unless busy is set.
	/// </summary>
	public enum BehaviourType
	{
		nope = 0,
		wander = 1,
		standing = 2,
		talkingToPlayer = 3,
		inBattle = 4,
		specialNoNav = 5,
		journey = 6,
		notSet = 7,
		wanderRun = 8,
		gamerScurry = 9
	}

	/// <summary>
	/// Set by Tick on each cycle. dailyo and new_questUpdate make RefreshDailyoIndicator spawn an
	/// indicator, and questUpdate switches Wave to a clap with quest effects.
	/// </summary>
	public enum BeckonType
	{
		none,
		questUpdate,
		dailyo,
		new_questUpdate
	}

	private int currentWalkableNode = -1;

	[NonSerialized]
	public AgentDriver agentDriver;

	[NonSerialized]
	public Animator animator;

	public float verticalOffset;

	public float animatorMultiplier;

	/// <summary>
	/// The serialization attribute maps data saved under the field name "head" onto this field.
	/// This bone is the anchor for accessories, the dialogue head hook, the indicator and quest
	/// particles, and it is the bone that Head rotates.
	/// </summary>
	[FormerlySerializedAs("head")]
	public Transform neck;

	/// <summary>
	/// Scaled uniformly by the head-swell coroutine. Awake reads its x scale as the default.
	/// </summary>
	public Transform head;

	public Transform spine;

	private Player player;

	/// <summary>
	/// Smoothed neck rotation kept between frames. Each LateUpdate moves it toward a target and
	/// writes it to the neck.
	/// </summary>
	private Quaternion lerpedLookRotation;

	[NonSerialized]
	public NPCName whom;

	/// <summary>
	/// While true, SwitchState ignores every request.
	/// </summary>
	internal bool busy;

	/// <summary>
	/// Destroyed together with the NPC. HasHappyBabies expects every entry to carry a FollowBaby
	/// component.
	/// </summary>
	public GameObject[] instancedFollowBabies;

	private NPCStatus npcStatus;

	private NPCLayerController npcLayerController;

	public Transform hips;

	private BehaviourType state = BehaviourType.notSet;

	private Transform headHookForDialogue;

	public WanderHelper wanderHelper;

	public ScurryHelper scurryHelper;

	public bool feelLikeBattle;

	public bool manuallyControlHead;

	public Vector3 manualHeadLookPosition;

	public const bool loveHearts = false;

	/// <summary>
	/// Cleared for good by DontAllowInteraction. Nothing in this class sets it back.
	/// </summary>
	private bool canDialogue = true;

	/// <summary>
	/// Cleared during the one-second cooldown in EndDialogue, so a closing dialogue cannot reopen
	/// at once.
	/// </summary>
	private bool canRedialogue = true;

	/// <summary>
	/// Caps the wait for follow babies at five seconds before the NPC destroys itself offscreen.
	/// </summary>
	private Timer mDestroyOffScreen = new Timer();

	private bool wearingMask;

	private GameObject wornMask;

	private GameObject attachedBreath;

	[NonSerialized]
	public bool wearingBirthdayHat;

	[NonSerialized]
	public GameObject wornBirthdayHat;

	[NonSerialized]
	public BattlePlan battlePlan;

	private DailyoIndicator dailyoIndicator;

	public BeckonType beckon;

	private Animation bouncer;

	[NonSerialized]
	private Transform mouth;

	private NewFollowbabyTest followBabyHooker;

	/// <summary>
	/// heldItem is the spawned object and heldItem_itm is the item it came from. RenderHeldItem
	/// sets and clears the two together.
	/// </summary>
	private GameObject heldItem;

	private CollectableItem heldItem_itm;

	public bool amDuplicateNPC;

	public bool amShopInstance;

	public InteractionHook duplicateNPC_interactionHook;

	private GameObject questDingDing;

	public const bool useEarlyUpdateForThatThing = false;

	/// <summary>
	/// The running head-swell coroutine, kept so that a new swell can stop it first.
	/// </summary>
	private IEnumerator mIEHeadSwell;

	/// <summary>
	/// Stays 0 if no head transform is assigned.
	/// </summary>
	private float defaultHeadScale;

	public Transform overrideHeadTarget;

	/// <summary>
	/// Starts far in the past so the six-second cooldown in Head never blocks the first wave.
	/// </summary>
	private float timeReacted = -10000f;

	public bool ignoreHeadDistance;

	public bool disallowHeadLook;

	/// <summary>
	/// The last clip put in the gesture slot, so OverrideGesture can skip a costly reassignment of
	/// the same clip.
	/// </summary>
	private AnimationClip overridenGesture;

	/// <summary>
	/// Eased toward its target in AnimatorBehaviour and sent to the animator as "movingValue".
	/// </summary>
	private float movingValue;

	private float waitingOrDancing;

	public string animatorState;

	private InteractionHook lastHk;

	/// <summary>
	/// Backing field for the lazily created overrideController property.
	/// </summary>
	private AnimatorOverrideController overrideController1;

	private AnimationClip curIdleClip;

	private AnimationClip curWalkClip;

	private AnimationClip curHoldingClip;

	/// <summary>
	/// While true, OverrideIdleAnimation ignores changes. ChangeHeadSwell resets it to false when
	/// it stops a running swell.
	/// </summary>
	private bool disallowIdleChange;

	private Transform rightHand_cache;

	private Transform leftHand_cache;

	/// <summary>
	/// An unparented helper that LateUpdate moves to the right hand's position. Held items parented
	/// to it follow the hand's position but not its rotation.
	/// </summary>
	private Transform handPositionHelper;

	[SerializeField]
	private CollectableItem testItem;

	private Timer headSwellTimer = new Timer();

	/// <summary>
	/// Returns the normal scene instance, or the shop instance when there is no normal one. The two
	/// pseudo-names that stand for no real character return null.
	/// </summary>
	public static NPCController Get(NPCName whose)
	{
		if (whose == NPCName.playersOwnThoughts)
		{
			return null;
		}
		if (whose == NPCName.nobody)
		{
			return null;
		}
		NPCController npcController = NPCStatus.Get(whose).npcInScene;
		if (npcController == null)
		{
			npcController = NPCStatus.Get(whose).shopNpcInScene;
		}
		return npcController;
	}

	/// <summary>
	/// Unlike Get, this never falls back to the normal scene instance.
	/// </summary>
	public static NPCController GetShopVersion(NPCName whose)
	{
		if (whose == NPCName.playersOwnThoughts)
		{
			return null;
		}
		if (whose == NPCName.nobody)
		{
			return null;
		}
		return NPCStatus.Get(whose).shopNpcInScene;
	}

	public void DontAllowInteraction()
	{
		canDialogue = false;
	}

	internal bool InvolvedInCutscene()
	{
		if (NewCutsceneSystem.instance == null)
		{
			return false;
		}
		return NewCutsceneSystem.instance.NPCInvolved(whom);
	}

	/// <summary>
	/// Returns two entries: the fixed header "simple", then the NPC's object name from its static
	/// data.
	/// </summary>
	public string[] FetchHeaders()
	{
		return new string[2]
		{
			"simple",
			StaticNPCData.Get(whom).npcName_obj
		};
	}

	/// <summary>
	/// Reuses an IKPoint already on the object or adds one, so repeated calls only change the
	/// target.
	/// </summary>
	public void PointAt(Transform hk)
	{
		if (base.gameObject == null)
		{
			return;
		}
		IKPoint ikPoint = base.gameObject.GetComponent<IKPoint>();
		if (ikPoint == null)
		{
			ikPoint = base.gameObject.AddComponent<IKPoint>();
		}
		ikPoint.pointAt = hk;
	}

	/// <summary>
	/// Created once without a parent. Each call moves it to the neck's current position and the
	/// character's rotation, so it does not follow the NPC between calls.
	/// </summary>
	public Transform GetHeadHookForDialogue()
	{
		if (headHookForDialogue == null)
		{
			headHookForDialogue = new GameObject().transform;
			headHookForDialogue.gameObject.name = whom.ToString() + "_headhook";
		}
		headHookForDialogue.position = neck.position;
		headHookForDialogue.rotation = base.transform.rotation;
		return headHookForDialogue;
	}

	public void MaskModeRefresh()
	{
		// wearMask is fixed at false, so this only ever removes a worn mask.
		bool wearMask = false;
		if (wearingMask == wearMask)
		{
			return;
		}
		if (!wearMask)
		{
			if (wornMask != null)
			{
				UnityEngine.Object.Destroy(wornMask);
			}
		}
		else
		{
			// Default mask placement. The switch below overrides scale and position for two
			// characters.
			Vector3 pos = new Vector3(0f, -0.226f, 0.06f);
			Vector3 rot = new Vector3(3.276f, 0f, 0f);
			float scale = 22.3608f;
			switch (whom)
			{
			case NPCName.zuffle:
				scale = 1.62964201f;
				pos = new Vector3(0f, -0.0118f, 0.0088f);
				break;
			case NPCName.polt:
				scale = 24.78471f;
				pos = new Vector3(0f, -0.228f, 0.087f);
				break;
			}
			// Builds the mask from the first wearable mesh of the library item looked up by this
			// identifier.
			GameObject go = HelperMonkey.MakeMesh(((WearableItem)FullItemLibrary.Get().GetItemByUUID("c7953805c0d509e48b85ac0ff300ea2f")).GetWearableMeshes()[0].Attachable() as Mesh);
			wornMask = AttachSpecialAccessory(go, pos, rot, scale);
		}
		wearingMask = wearMask;
	}

	/// <summary>
	/// Only ever attaches. Passing false removes nothing, and two characters are skipped. Each call
	/// with true spawns another breath effect, and attachedBreath keeps only the latest one.
	/// </summary>
	public void ColdBreathRefresh(bool should)
	{
		if (should)
		{
			switch (whom)
			{
			case NPCName.zuffle:
			case NPCName.polt:
				return;
			}
			Vector3 pos = new Vector3(0f, 0.01f, 0.07f);
			Vector3 eulerAngles = new Vector3(0f, 180f, 0f);
			float scale = 0.36967632f;
			GameObject gO = UnityEngine.Object.Instantiate(GraphicsLibrary.Get().coldWeatherBreath);
			attachedBreath = AttachSpecialAccessory(gO, pos, eulerAngles, scale);
		}
	}

	/// <summary>
	/// With no joint given, it attaches to the neck. If the neck's name contains "neck" in any
	/// case, it uses the neck's first child whose name contains "head" instead, and stays on the
	/// neck if there is none. With worldScale, the accessory is briefly unparented so the scale is
	/// set in world units. Reparenting with Unity's default keeps that world scale, and the local
	/// values adjust to match. The emissive refresh at the end gives the new renderers the NPC's
	/// property block.
	/// </summary>
	public GameObject AttachSpecialAccessory(GameObject acc, Vector3 pos, Vector3 rot, float scale, bool worldScale = false, Transform joint = null)
	{
		Transform attachPoint = neck;
		if (joint == null)
		{
			if (attachPoint.gameObject.name.ToLower().Contains("neck"))
			{
				for (int i = 0; i < attachPoint.childCount; i++)
				{
					if (attachPoint.GetChild(i).gameObject.name.ToLower().Contains("head"))
					{
						attachPoint = attachPoint.GetChild(i);
						break;
					}
				}
			}
		}
		else
		{
			attachPoint = joint;
		}
		acc.transform.parent = attachPoint;
		acc.transform.localPosition = pos;
		acc.transform.localEulerAngles = rot;
		if (worldScale)
		{
			acc.transform.parent = null;
			acc.transform.localScale = Vector3.one * scale;
			acc.transform.parent = attachPoint;
		}
		else
		{
			acc.transform.localScale = Vector3.one * scale;
		}
		RefreshEmissiveShader();
		return acc;
	}

	/// <summary>
	/// Emission value per character, 1 by default. One property block is shared by every renderer
	/// under the NPC and replaces whatever block each renderer had before.
	/// </summary>
	private void RefreshEmissiveShader()
	{
		float value = 1f;
		if (whom == NPCName.polt)
		{
			value = 0.2f;
		}
		else if (whom == NPCName.persimmy)
		{
			value = 0.8f;
		}
		else if (whom == NPCName.urpa)
		{
			value = 0.5f;
		}
		else if (whom == NPCName.lizzie)
		{
			value = 0.5f;
		}
		else if (whom == NPCName.nurna)
		{
			value = 0.5f;
		}
		else if (whom == NPCName.churles)
		{
			value = 0.3f;
		}
		else if (whom == NPCName.parfette)
		{
			value = 0.6f;
		}
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		materialPropertyBlock.SetFloat(LightingSystem._EMISSION_VALUE, value);
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].SetPropertyBlock(materialPropertyBlock);
		}
	}

	public void CreateBattlePlan()
	{
		battlePlan = new BattlePlan();
		battlePlan.CreateBattlePlan(whom, false);
	}

	/// <summary>
	/// The special label makes cancelling return the game to its normal state and snap the camera
	/// to default. Any other label makes cancelling reopen the NPC's dialogue. Each call adds
	/// another handler to cancelAction.
	/// </summary>
	public void MakeBattle(string label)
	{
		CreateBattlePlan();
		ManagerSingleton<UIManager>.I().GetPanel<UI_BattlePlanner>().Init(battlePlan, this);
		if (label != null && label == "specialpezbootbattleLaunch")
		{
			UI_BattlePlanner.instance.cancelAction += ServiceSingleton<GameManager>.I().GoToNormalState;
			UI_BattlePlanner.instance.cancelAction += CameraLerp.InstantDefault;
		}
		else
		{
			UI_BattlePlanner.instance.cancelAction += PlayerCancelledBattle;
		}
	}

	public void PlayerCancelledBattle()
	{
		LaunchDialogue(null);
	}

	/// <summary>
	/// Spawns one of each friendship particle prefab at the mouth.
	/// </summary>
	public void Dailyo_New()
	{
		GameObject[] friendshipParticles = GraphicsLibrary.Get().friendshipParticles;
		foreach (GameObject original in friendshipParticles)
		{
			UnityEngine.Object.Instantiate(original, Mouth().position, Quaternion.identity);
		}
	}

	private void Awake()
	{
		npcLayerController = GetComponentInChildren<NPCLayerController>();
		if (npcLayerController == null)
		{
			npcLayerController = base.gameObject.AddComponent<NPCLayerController>();
		}
		if (head != null)
		{
			defaultHeadScale = head.localScale.x;
		}
	}

	/// <summary>
	/// feelLikeBattle is set only when this character takes part in the dance barn and the current
	/// scene is the dance barn. The npcs count raised here is lowered by both destroy methods.
	/// </summary>
	public void Init(NPCName whoo)
	{
		feelLikeBattle = (DanceBarnPracticeMatch.NPCIsUsedInDanceBarn(whoo) && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.danceBarn);
		LightingSystem.instance.npcs++;
		if (GetComponent<FootSteps>() == null)
		{
			FootSteps footSteps = base.gameObject.AddComponent<FootSteps>();
			footSteps.volume = 0.5f;
			footSteps.justUseAnimationEvents = true;
			footSteps.disableDust = true;
		}
		animator = GetComponent<Animator>();
		// Added on every call, unlike FootSteps, which is added only when missing.
		agentDriver = base.gameObject.AddComponent<AgentDriver>();
		GetComponent<NavMeshAgent>().baseOffset = verticalOffset;
		RefreshDialogueType();
		npcStatus = NPCStatus.Get(whoo);
		if (npcStatus != null)
		{
			// All three swell fields at zero mark a status that has never stored a swell, so the
			// factor starts at 1.
			if (npcStatus.headSwellFactor == 0f && npcStatus.headSwellDay == 0 && npcStatus.headSwellTime == 0)
			{
				npcStatus.headSwellFactor = 1f;
			}
			if (npcStatus.headSwellFactor != defaultHeadScale)
			{
				// save is false so the day and tick stored with the earlier swell are kept, and
				// the timed revert in Head still applies.
				ChangeHeadSwell(npcStatus.headSwellFactor, save: false);
			}
		}
		StartCoroutine(Tick_Routine());
		RefreshDailyoIndicator();
		MaskModeRefresh();
		// Breath is shown outdoors on festive dates or while snowing.
		ColdBreathRefresh((GameManager.FestiveDate() || ServiceSingleton<GameManager>.I().IsSnowing()) && !LightingSystem.SInterior());
		BirthdayEvent.BirthdayHatRefresh(BirthdayEvent.BirthdayHatShould(), this);
		EventChain_HalloweenEvent.CostumeAttachments(this);
		RenderHeldItem(npcStatus.heldItem);
		RefreshEmissiveShader();
	}

	/// <summary>
	/// Spawns an indicator only for dailyo or new_questUpdate, and only if none exists yet (Unity's
	/// bool check treats a destroyed indicator as missing). Nothing here removes it when beckon
	/// returns to none.
	/// </summary>
	public void RefreshDailyoIndicator()
	{
		if ((beckon != BeckonType.dailyo && beckon != BeckonType.new_questUpdate) || dailyoIndicator)
		{
			return;
		}
		dailyoIndicator = UnityEngine.Object.Instantiate(NPCLibrary.Get().dailyoIndicator).GetComponent<DailyoIndicator>();
		dailyoIndicator.Init(neck, whom, this);
	}

	public void React()
	{
		PerformGesture(DialogueGroup.DialogueGesture.exciteClap, DialogueGroup.DialogueFX.alarmed);
		BounceNPC();
		AudioManager.Play3DClip(AudioLibrary.Get().toot2, neck.position);
	}

	/// <summary>
	/// Returns early on the random PercentBasedChance roll, when not beckoning, or outside the
	/// normal game state. Otherwise it plays a random daily gesture with daily effects, or a clap
	/// with quest effects for questUpdate.
	/// </summary>
	public void Wave()
	{
		if (HelperMonkey.PercentBasedChance(25f, 100f) || beckon == BeckonType.none || ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
		{
			return;
		}
		DialogueGroup.DialogueGesture gesture = NPCLibrary.Get().dailyoGestures[UnityEngine.Random.Range(0, NPCLibrary.Get().dailyoGestures.Length)];
		DialogueGroup.DialogueFX fX = DialogueGroup.DialogueFX.gotADailyo;
		if (beckon == BeckonType.questUpdate)
		{
			gesture = DialogueGroup.DialogueGesture.exciteClap;
			fX = DialogueGroup.DialogueFX.quest;
		}
		PerformGesture(gesture, fX);
		ServiceSingleton<AudioManager>.I().PlayByVoiceTag_3D(StaticNPCData.Get(whom).voiceTag, neck.position, 0.3f);
	}

	/// <summary>
	/// The random 0.1–0.4 s wait spreads the NPCs' Tick calls over time. The loop runs until Unity
	/// stops the coroutine.
	/// </summary>
	private IEnumerator Tick_Routine()
	{
		while (true)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.4f));
			Tick();
		}
	}

	/// <summary>
	/// If the most recent quest beckons on fulfil and all its sub-quests are done while in the
	/// normal state, the method returns and leaves beckon as it was. Otherwise the order is: an
	/// event-chain beckon, then a daily (never for shop instances), then none.
	/// </summary>
	private void Tick()
	{
		if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal && NPCStatus.Get(whom).MostRecentQuest() != null && NPCStatus.Get(whom).MostRecentQuest().questData.beckonOnFulfil && NPCStatus.Get(whom).MostRecentQuest().AllSubQuestsDone())
		{
			return;
		}
		if (WorldEventChain.NPCShouldBeckon(whom))
		{
			beckon = BeckonType.new_questUpdate;
			RefreshDailyoIndicator();
		}
		else if (NPCStatus.Get(whom).NPCHasDaily() && !amShopInstance)
		{
			beckon = BeckonType.dailyo;
			RefreshDailyoIndicator();
		}
		else
		{
			beckon = BeckonType.none;
		}
	}

	/// <summary>
	/// Creates a new helper object on each call. SwitchState ends the previous helper when leaving
	/// gamerScurry.
	/// </summary>
	private void StartScurry()
	{
		GetInteractionHook(out var hk);
		scurryHelper = new GameObject("scurryHelper").AddComponent<ScurryHelper>();
		scurryHelper.Go(hk, this);
	}

	/// <summary>
	/// Ends any running helper before creating a new one. Speed is 4.5 when running and 3
	/// otherwise.
	/// </summary>
	private void StartWander(bool run)
	{
		if (wanderHelper != null)
		{
			wanderHelper.End();
		}
		GetInteractionHook(out var hk);
		wanderHelper = new GameObject("wanderHelper").AddComponent<WanderHelper>();
		wanderHelper.Go(hk, this);
		wanderHelper.speed = (run ? 4.5f : 3f);
	}

	/// <summary>
	/// The index picks an entry in the ooblet library's clip list. The Animation instance is
	/// created once and reused.
	/// </summary>
	public void BounceNPC(int clip = 5)
	{
		if (bouncer == null)
		{
			bouncer = UnityEngine.Object.Instantiate(OobletLibrary.Get().rootBouncer).GetComponent<Animation>();
		}
		HelperMonkey.I().Bounce(OobletLibrary.Get().clips[clip], bouncer, base.transform);
	}

	/// <summary>
	/// Cached after the first lookup. Needs a FaceAnimator somewhere under the NPC.
	/// </summary>
	public Transform Mouth()
	{
		if (mouth == null)
		{
			mouth = GetComponentInChildren<FaceAnimator>().mouthMesh.transform;
		}
		return mouth;
	}

	/// <summary>
	/// Errors from PlayEmotion are logged with this object as context and not rethrown, so
	/// EndDialogue, EnableNavAgent and UsingHk keep running.
	/// </summary>
	public void SetFaceToInteractionHook()
	{
		FaceAnimator faceAnimator = GetComponentInChildren<FaceAnimator>();
		if (faceAnimator && GetInteractionHook(out var hook))
		{
			try
			{
				faceAnimator.PlayEmotion(hook.spotFaceRoutine);
			}
			catch (Exception exception)
			{
				UnityEngine.Debug.LogError(exception, base.gameObject);
			}
		}
	}

	public bool CanBeInteractedWith()
	{
		if (!WorldEventChain.NPCCanBeInteractedWith(whom))
		{
			return false;
		}
		if (amShopInstance)
		{
			CustomerState.PurchaseState purchaseState = ManagerSingleton<PlayerShopManager>.I().GetCustomerState(whom).purchaseState;
			// Purchase states Entering and the three values from 5 to 7 block interaction. The
			// unsigned cast turns any value below 5 into a huge number, so one comparison covers
			// the range 5..7 (for example 4 - 5 wraps to 4294967295, which fails the test).
			if (purchaseState == CustomerState.PurchaseState.Entering || (uint)(purchaseState - 5) <= 2u)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unity's overloaded == makes a destroyed component compare equal to null, so callers get null
	/// in that case.
	/// </summary>
	public NavMeshAgent Agent()
	{
		if (this == null)
		{
			return null;
		}
		return GetComponent<NavMeshAgent>();
	}

	/// <summary>
	/// Finds or creates a child holding NewFollowbabyTest. Because worldPositionStays is false, the
	/// new child sits at the NPC's origin. The call is then passed on to that component.
	/// </summary>
	public void FetchTarget(FollowBaby f)
	{
		if (followBabyHooker == null)
		{
			followBabyHooker = GetComponentInChildren<NewFollowbabyTest>();
		}
		if (followBabyHooker == null)
		{
			GameObject hookObject = new GameObject("fb_hook");
			hookObject.transform.SetParent(base.transform, worldPositionStays: false);
			followBabyHooker = hookObject.AddComponent<NewFollowbabyTest>();
		}
		followBabyHooker.FetchTarget(f);
	}

	/// <summary>
	/// True as soon as one follow baby has enough ego to battle. False for a null or empty array.
	/// </summary>
	public bool HasHappyBabies()
	{
		if (instancedFollowBabies == null || instancedFollowBabies.Length == 0)
		{
			return false;
		}
		for (int i = 0; i < instancedFollowBabies.Length; i++)
		{
			if (instancedFollowBabies[i].GetComponent<FollowBaby>().Stats().EnoughEgoToBattle())
			{
				return true;
			}
		}
		return false;
	}

	public void DestroyOnceOffscreen(float wait = 10f)
	{
		StartCoroutine(DestroyOnceOffscreenRoutine(wait));
	}

	/// <summary>
	/// Waits the given time, then until both the feet and a point 2 units above them are offscreen.
	/// Next it asks each baby to destroy itself offscreen with no delay. It then waits, ticking the
	/// timer each frame, until every baby entry reads null or five seconds pass, and finally
	/// destroys the NPC.
	/// </summary>
	public IEnumerator DestroyOnceOffscreenRoutine(float wait)
	{
		yield return new WaitForSeconds(wait);
		while (HelperMonkey.PositionIsOnScreen(base.transform.position) || HelperMonkey.PositionIsOnScreen(base.transform.position + Vector3.up * 2f))
		{
			yield return null;
		}
		if (instancedFollowBabies != null)
		{
			for (int i = 0; i < instancedFollowBabies.Length; i++)
			{
				instancedFollowBabies[i].GetComponent<FollowBaby>().OC().DestroyOnceOffscreen(0f);
			}
			mDestroyOffScreen.StartTimer(5f);
			while (!mDestroyOffScreen.IsFinished())
			{
				mDestroyOffScreen.OnTick();
				bool flag = false;
				for (int j = 0; j < instancedFollowBabies.Length; j++)
				{
					if (instancedFollowBabies[j] != null)
					{
						flag = true;
					}
				}
				if (!flag)
				{
					break;
				}
				yield return null;
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Makes sure an Interactable exists and routes its interactions to this controller.
	/// </summary>
	public void RefreshDialogueType()
	{
		Interactable interactable = base.gameObject.GetComponent<Interactable>();
		if (interactable == null)
		{
			interactable = base.gameObject.AddComponent<Interactable>();
			interactable.generateMissingMaterials = true;
		}
		interactable.interactor = this;
	}

	/// <summary>
	/// A shop instance reacts only to button 1: purchase states 1 to 4 start assist dialogue,
	/// WaitingToCheckout starts checkout, and every other state does nothing. Normal NPCs first
	/// pass the gates for a recent talk in fallback mode, event-chain blocks and both dialogue
	/// flags. After that, any current event chain may take over the action before the default talk
	/// (button 0) or gift (button 1) callback is added.
	/// </summary>
	public void DetermineAction(PlayerInteraction i)
	{
		if (amShopInstance && i.btnPress == 1)
		{
			CustomerState.PurchaseState purchaseState = ManagerSingleton<PlayerShopManager>.I().GetCustomerState(whom).purchaseState;
			// The unsigned cast turns 0 into 4294967295, so this one test covers exactly the
			// values 1 to 4.
			if ((uint)(purchaseState - 1) <= 3u)
			{
				i.completeAction += ShopAssistDialogue;
				return;
			}
			if (purchaseState != CustomerState.PurchaseState.WaitingToCheckout)
			{
				return;
			}
			i.completeAction += CheckoutDialogue;
		}
		else
		{
			if (amShopInstance)
			{
				return;
			}
			if (NPCStatus.Get(whom).dialogueRunningMode == NPCStatus.DialogueRunningMode.fallback && NPCStatus.Get(whom).TalkedToRecently(1))
			{
				return;
			}
			if (WorldEventChain.DisallowDialogue(whom))
			{
				return;
			}
			bool hankerbotRunning = SystemToggle.HankerbotIsRunning();
			if (!canDialogue || !canRedialogue)
			{
				return;
			}
			switch (i.btnPress)
			{
			case 0:
			{
				for (int k = 0; k < ManagerSingleton<WorldManager>.I().currentEventChains.Count; k++)
				{
					if (ManagerSingleton<WorldManager>.I().currentEventChains[k].OverrideNPCDetermineAction(this, i))
					{
						return;
					}
				}
				i.completeAction += LaunchDialogue;
				break;
			}
			case 1:
			{
				for (int j = 0; j < ManagerSingleton<WorldManager>.I().currentEventChains.Count; j++)
				{
					if (ManagerSingleton<WorldManager>.I().currentEventChains[j].OverrideNPCDetermineAction(this, i))
					{
						return;
					}
				}
				if (i.hotbarItem.IsEmpty())
				{
					break;
				}
				CollectableItem template = i.hotbarItem.template;
				// A daily gift needs Hankerbot running, a giftable item without the giftNonDailyo
				// tag, and a daily-type NPC. Tagged items take the other path whether or not
				// Hankerbot runs. Any other item adds no callback.
				if (hankerbotRunning && !template.IsTaggedAs(ItemTag.giftNonDailyo) && template.IsGiftable() && StaticNPCData.Get(whom).IsDailyoNPC())
				{
					i.completeAction += GiftItem_DailyoType;
				}
				else if (template.IsTaggedAs(ItemTag.giftNonDailyo))
				{
					i.completeAction += GiftItem_NonDailyoType;
				}
				break;
			}
			}
		}
	}

	/// <summary>
	/// The template is read and stored as the held item before ConsumeOne, so the reference is
	/// taken before the stack changes.
	/// </summary>
	private void GiftItem_NonDailyoType(PlayerInteraction i)
	{
		CollectableItem template = i.hotbarItem.template;
		NPCStatus.Get(whom).HeldItemGot(template);
		i.hotbarItem.ConsumeOne();
		if (template)
		{
			template.Gifted(1, whom);
		}
	}

	/// <summary>
	/// GiveHanker decides acceptance. The statistic is logged only on acceptance, but the thanks or
	/// refusal dialogue runs either way.
	/// </summary>
	public void GiftItem_DailyoType(PlayerInteraction i)
	{
		bool accept = NPCStatus.Get(whom).GiveHanker(i);
		if (accept)
		{
			ManagerSingleton<Statistics>.I().LogAction(ActionType.giftItem);
		}
		LaunchDialogue_Gift(accept);
	}

	/// <summary>
	/// The parameter is ignored, so this works both as a completeAction callback and as the
	/// battle-cancel path, which passes null. An event chain can override the talk entirely.
	/// </summary>
	public void LaunchDialogue(PlayerInteraction i)
	{
		if (!WorldEventChain.OverrideTalkAction(whom))
		{
			LaunchTalkDialogue(null);
		}
	}

	public void ShopAssistDialogue(PlayerInteraction i)
	{
		LaunchTalkDialogue(ManagerSingleton<PlayerShopManager>.I().GetCustomerResponse(whom));
	}

	public void CheckoutDialogue(PlayerInteraction i)
	{
		LaunchTalkDialogue(null);
	}

	/// <summary>
	/// Registers the NPC's yes or no hanker message for the "[hankerThank]" token before the thanks
	/// or refusal group takes over the talk order.
	/// </summary>
	public void LaunchDialogue_Gift(bool accept)
	{
		DialogueGroup dialogueGroup = (accept ? NPCLibrary.Get().giftThanks_replacer : NPCLibrary.Get().giftNoThanks_replacer);
		string replaceWith = (accept ? StaticNPCData.Get(whom).hankerMessage_yes : StaticNPCData.Get(whom).hankerMessage_no);
		DialogueHandler.I().AddStringReplacer("[hankerThank]", replaceWith);
		LaunchTalkDialogue(dialogueGroup);
	}

	/// <summary>
	/// The NPC may not turn toward the player when it is off the navmesh, or when it is not
	/// journeying and its hook is missing or locked. The final avoidance call goes straight to
	/// AgentDriver, not through the local wrapper that swaps in cutsceneActor.
	/// </summary>
	public void LaunchTalkDialogue(DialogueGroup dg)
	{
		bool npcCanSwivel = true;
		if (agentDriver.isOffMesh)
		{
			UnityEngine.Debug.Log("because off mesh");
			npcCanSwivel = false;
		}
		InteractionHook hk;
		bool hook = GetInteractionHook(out hk);
		if (!Journeying() && (!hook || hk.Locked()))
		{
			UnityEngine.Debug.Log("because locked");
			npcCanSwivel = false;
		}
		if (dg != null)
		{
			DialogueHandler.HijackTalkyOrder(dg);
		}
		DialogueHandler.I().BeginVoluntaryDialogue(this, npcCanSwivel);
		agentDriver.SetAgentAvoidance(Agent(), DataLibrary.AvoidanceLevel.staticNPC);
	}

	/// <summary>
	/// A null item leaves any current held item in place. An existing held item is released through
	/// its own item before the new prefab is spawned on the hand helper.
	/// </summary>
	internal void RenderHeldItem(CollectableItem item)
	{
		if (item == null)
		{
			return;
		}
		if (heldItem_itm != null)
		{
			ReleaseHeldItem(heldItem_itm, heldItem);
			heldItem = null;
			heldItem_itm = null;
		}
		GameObject heldObject = UnityEngine.Object.Instantiate(item.holdableItemProperties.prefab, HandPosition().position, Quaternion.identity);
		heldObject.transform.parent = HandPosition();
		heldItem = heldObject;
		heldItem_itm = item;
	}

	/// <summary>
	/// Only LateUpdate passes true. That unparents the helper and copies the right hand's position,
	/// not its rotation. Every other call returns the helper as it is.
	/// </summary>
	private Transform HandPosition(bool updateTransformPosition = false)
	{
		if (handPositionHelper == null)
		{
			handPositionHelper = new GameObject("handPositionHelper").transform;
		}
		if (updateTransformPosition)
		{
			handPositionHelper.parent = null;
			handPositionHelper.position = RightHand().position;
		}
		return handPositionHelper;
	}

	private void ReleaseHeldItem(CollectableItem item, GameObject instanced)
	{
		item.ReleaseHeldItem(instanced);
	}

	/// <summary>
	/// Duplicate NPCs use their assigned hook. Others look up the hook for the stand point in their
	/// status. The result is true only when a hook was found.
	/// </summary>
	private bool GetInteractionHook(out InteractionHook hook)
	{
		if (amDuplicateNPC)
		{
			hook = duplicateNPC_interactionHook;
			return hook != null;
		}
		SceneInfo.StandPoint standPoint = NPCStatus.Get(whom).standPoint;
		hook = InteractionHook.Find(standPoint);
		return hook != null;
	}

	public bool Journeying()
	{
		return NPCStatus.Get(whom).IsJourneying();
	}

	/// <summary>
	/// sqrMagnitude above 1 means moving faster than 1 unit per second.
	/// </summary>
	public bool Moving_ForFollowBaby()
	{
		if (Journeying())
		{
			return true;
		}
		if (Agent().velocity.sqrMagnitude > 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Switches to inBattle and runs to the opponent stand point. KeepMeHere resends the order
	/// every half second while the battle lasts and the NPC has drifted more than 1 flat unit away.
	/// </summary>
	public void JoinBattle()
	{
		SwitchState(BehaviourType.inBattle);
		Transform hook = ManagerSingleton<BattleHandler>.I().LayoutGroup().Find("opponentStandPoint");
		StandAtPoint(hook, run: true);
		StartCoroutine(KeepMeHere(hook));
	}

	private IEnumerator KeepMeHere(Transform hook)
	{
		while (BattleHandler.currentlyInBattle)
		{
			yield return new WaitForSeconds(0.5f);
			if (HelperMonkey.FlattenedDistance(base.transform.position, hook.position) > 1f)
			{
				StandAtPoint(hook, run: true);
			}
		}
	}

	public void Teleport(Transform t)
	{
		Teleport(t.position, t.rotation);
	}

	public void Teleport(Vector3 position, Quaternion rot)
	{
		agentDriver.Teleport(position, rot);
	}

	/// <summary>
	/// Same-state requests and requests while busy are ignored. Moving between wander and wanderRun
	/// keeps the old helper only until StartWander replaces it. specialNoNav and notSet are stored
	/// without telling the AgentDriver. For journey, a path already under way (for example, one
	/// paused by MakeNPCStandForDialogue) is resumed; otherwise the status's current journey starts
	/// walking this NPC.
	/// </summary>
	public void SwitchState(BehaviourType s)
	{
		if (s != state && !busy)
		{
			state = s;
			if (state != BehaviourType.wander && state != BehaviourType.wanderRun && wanderHelper != null)
			{
				wanderHelper.End();
				wanderHelper = null;
			}
			if (state != BehaviourType.gamerScurry && scurryHelper != null)
			{
				scurryHelper.End();
				scurryHelper = null;
			}
			if (state == BehaviourType.inBattle)
			{
				agentDriver.SwitchState(state, this);
			}
			else if (state == BehaviourType.wander || state == BehaviourType.wanderRun)
			{
				agentDriver.SwitchState(state, this);
				StartWander(state == BehaviourType.wanderRun);
			}
			else if (state == BehaviourType.gamerScurry)
			{
				agentDriver.SwitchState(state, this);
				StartScurry();
			}
			else if (state == BehaviourType.talkingToPlayer)
			{
				agentDriver.SwitchState(BehaviourType.talkingToPlayer, this);
				agentDriver.PauseStrolling("hey hello?");
			}
			else if (state == BehaviourType.standing || state == BehaviourType.nope)
			{
				agentDriver.SwitchState(BehaviourType.standing, this);
				agentDriver.PauseStrolling("what now" + state);
			}
			else if (state == BehaviourType.journey)
			{
				agentDriver.SwitchState(BehaviourType.journey, this);
				if (agentDriver.followPathStatus == AgentDriver.followingPathStatus.none)
				{
					npcStatus.currentJourney.WalkMe(this);
				}
				else
				{
					agentDriver.followPathStatus = AgentDriver.followingPathStatus.running;
				}
			}
		}
	}

	public BehaviourType GetState()
	{
		return state;
	}

	private void Update()
	{
		QuestDingDingDing();
		AnimatorBehaviour();
	}

	/// <summary>
	/// Acts only when "has an initial quest" and "particles exist" disagree: it spawns the
	/// particles under the neck, or ends their emitters and forgets them.
	/// </summary>
	private void QuestDingDingDing()
	{
		bool hasInitQuest = NPCStatus.Get(whom).HasInitQuest();
		bool dingShowing = questDingDing != null;
		if (hasInitQuest != dingShowing)
		{
			if (hasInitQuest)
			{
				questDingDing = UnityEngine.Object.Instantiate(GraphicsLibrary.Get().trigger_particleEffect, neck);
				return;
			}
			AutoDestroy.EndAllParticleEmittersInGameObject(questDingDing);
			questDingDing = null;
		}
	}

	/// <summary>
	/// A null hook is logged and ignored. matchRotation makes the agent turn to the hook's rotation
	/// on arrival.
	/// </summary>
	public void WalkToHere(Transform hook, bool run = false, bool matchRotation = false)
	{
		if (hook == null)
		{
			UnityEngine.Debug.LogError("passed a null hook " + whom);
			return;
		}
		agentDriver.SetDestination(hook, matchRotation ? AgentDriver.DriveRotationMode.matchHook : AgentDriver.DriveRotationMode.none, run);
	}

	/// <summary>
	/// The switch comes first, so a running path ends up paused rather than cancelled.
	/// </summary>
	public void MakeNPCStandForDialogue()
	{
		SwitchState(BehaviourType.talkingToPlayer);
		if (agentDriver.followPathStatus != AgentDriver.followingPathStatus.none)
		{
			agentDriver.followPathStatus = AgentDriver.followingPathStatus.paused;
		}
	}

	/// <summary>
	/// Blocks redialogue for one second, then restores the state the status calls for. The checks
	/// skip everything if the NPC was destroyed during the wait.
	/// </summary>
	public IEnumerator EndDialogue()
	{
		canRedialogue = false;
		yield return new WaitForSeconds(1f);
		if (!(base.gameObject == null) && !(this == null))
		{
			SwitchState(npcStatus.WhatShouldNPCBeDoing());
			canRedialogue = true;
			SetFaceToInteractionHook();
		}
	}

	public bool ReachedTarget()
	{
		return agentDriver.ReachedTarget();
	}

	/// <summary>
	/// Runs after animation and agent movement, so a locked hook (when not journeying) has the
	/// final say on position and rotation each frame. Unlocked hooks make the NPC nudgeable. Head
	/// look and the hand helper are then updated against the final pose.
	/// </summary>
	private void LateUpdate()
	{
		if (GetInteractionHook(out var hook) && !Journeying())
		{
			if (hook.Locked())
			{
				SetAgentAvoidance(Agent(), DataLibrary.AvoidanceLevel.staticNPC);
				base.transform.position = hook.transform.position;
				base.transform.rotation = hook.transform.rotation;
			}
			else
			{
				SetAgentAvoidance(Agent(), DataLibrary.AvoidanceLevel.nudgeableNPC);
			}
		}
		Head();
		HandPosition(updateTransformPosition: true);
	}

	/// <summary>
	/// The day and tick are stamped only for a non-default target when saving, but the factor is
	/// stored either way. The curve value is remapped unclamped from start to target. For example,
	/// start 1, target 2 and curve value 1.1 give scale 2.1, so overshooting curves overshoot the
	/// scale. The last line snaps to the exact target.
	/// </summary>
	private IEnumerator _HeadSwell(float targetScale, bool save, float startDelay = 0f)
	{
		if (startDelay > 0f)
		{
			yield return new WaitForSeconds(startDelay);
		}
		headSwellTimer.StartTimer(0.33f);
		float start = head.localScale.x;
		float target = targetScale;
		if (target != defaultHeadScale && save)
		{
			npcStatus.headSwellDay = ServiceSingleton<GameManager>.I().day;
			npcStatus.headSwellTime = ServiceSingleton<GameManager>.I().timeOfDayInTicks;
		}
		npcStatus.headSwellFactor = target;
		while (!headSwellTimer.IsFinished())
		{
			headSwellTimer.OnTick();
			float d = HelperMonkey.RemapUnclamped(GraphicsLibrary.Get().npcHeadSwellCurve.Evaluate(headSwellTimer.GetCompletePercent()), 0f, 1f, start, target);
			head.localScale = Vector3.one * d;
			yield return null;
		}
		head.localScale = Vector3.one * target;
	}

	/// <summary>
	/// Stops a swell that is still running so two coroutines never fight over the head scale.
	/// </summary>
	public void ChangeHeadSwell(float targetScale, bool save = true, float startDelay = 0f)
	{
		if (mIEHeadSwell != null)
		{
			StopCoroutine(mIEHeadSwell);
			disallowIdleChange = false;
		}
		mIEHeadSwell = _HeadSwell(targetScale, save, startDelay);
		StartCoroutine(mIEHeadSwell);
	}

	/// <summary>
	/// Does nothing for duplicates or without a spine. The swell reverts only when both the day and
	/// the tick are past the stored ones. For example, stored day 3 at tick 500: day 4 at tick 400
	/// keeps it, and day 4 at tick 600 reverts it. StartCoroutine runs the swell up to its first
	/// yield, so the factor is reset at once and the revert is not retriggered on the next frame.
	/// </summary>
	private void Head()
	{
		if (amDuplicateNPC)
		{
			return;
		}
		if (spine == null)
		{
			return;
		}
		if (head && npcStatus.headSwellFactor != defaultHeadScale && ServiceSingleton<GameManager>.I().day > npcStatus.headSwellDay && ServiceSingleton<GameManager>.I().timeOfDayInTicks > npcStatus.headSwellTime)
		{
			ChangeHeadSwell(defaultHeadScale);
		}
		if (neck == null)
		{
			UnityEngine.Debug.LogWarning("you forgot the head");
			return;
		}
		player = Player.instance;
		if (player == null || disallowHeadLook)
		{
			return;
		}
		if (!manuallyControlHead && !amShopInstance)
		{
			Vector3 toTarget = HeadTarget().position - neck.position;
			Quaternion lookRotation = Quaternion.LookRotation(toTarget);
			float angleFromSpine = Quaternion.Angle(spine.rotation, lookRotation);
			// Beyond 80 degrees from the spine or 5 units away, the neck eases back toward the
			// spine's rotation instead of turning further.
			if (angleFromSpine > 80f || toTarget.magnitude > 5f)
			{
				lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, spine.rotation, Time.deltaTime * 7f);
			}
			else
			{
				lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, lookRotation, Time.deltaTime * 7f);
			}
			neck.rotation = lerpedLookRotation;
			// Wave is tried only while the player is within 4 units, the target is less than 100
			// degrees off the spine, and at least 6 seconds have passed since the last attempt.
			if (angleFromSpine < 100f && Time.time - timeReacted > 6f && Vector3.Distance(Player.instance.transform.position, base.transform.position) < 4f)
			{
				Wave();
				timeReacted = Time.time;
			}
		}
		else if (amShopInstance)
		{
			// Shop instances look at manualHeadLookPosition only when manuallyControlHead is set.
			// Otherwise they ease toward the spine's rotation, more slowly than normal NPCs.
			Vector3 toManualTarget = manualHeadLookPosition - neck.position;
			Quaternion manualLookRotation = Quaternion.LookRotation(toManualTarget);
			if (!manuallyControlHead)
			{
				manualLookRotation = spine.rotation;
			}
			if (Quaternion.Angle(spine.rotation, manualLookRotation) > 80f || toManualTarget.magnitude > 5f)
			{
				lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, spine.rotation, Time.deltaTime * 5f);
			}
			else
			{
				lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, manualLookRotation, Time.deltaTime * 5f);
			}
			neck.rotation = lerpedLookRotation;
		}
	}

	/// <summary>
	/// During a cutscene that involves this NPC, the requested level is replaced by cutsceneActor.
	/// </summary>
	public void SetAgentAvoidance(NavMeshAgent navMeshAgent, DataLibrary.AvoidanceLevel lvl)
	{
		DataLibrary.SetAgentAvoidance(navMeshAgent, InvolvedInCutscene() ? DataLibrary.AvoidanceLevel.cutsceneActor : lvl);
	}

	public Renderer GetRenderer()
	{
		return GetComponentInChildren<SkinnedMeshRenderer>();
	}

	private Transform HeadTarget()
	{
		if (overrideHeadTarget)
		{
			return overrideHeadTarget;
		}
		return player.head;
	}

	private bool PlayerIsNear(float distance = 3f)
	{
		return PlayerIsNearTo(base.transform, distance);
	}

	/// <summary>
	/// Uses a strict less-than test, so a player exactly at the distance does not count. Returns
	/// false when there is no player.
	/// </summary>
	private bool PlayerIsNearTo(Transform to, float distance = 3f)
	{
		if (!Player.HasInstance)
		{
			return false;
		}
		if (Vector3.Distance(to.position, Player.instance.transform.position) < distance)
		{
			return true;
		}
		return false;
	}

	public void StandAtPoint(Transform t, bool run = false)
	{
		agentDriver.StandAtPoint(t, run);
	}

	/// <summary>
	/// The off-mesh flag is set before the agent is disabled, so LaunchTalkDialogue stops turning
	/// the NPC right away.
	/// </summary>
	public void DisableNavAgent()
	{
		agentDriver.isOffMesh = true;
		Agent().enabled = false;
	}

	/// <summary>
	/// specialNoNav NPCs stay off-mesh and are never re-initialised. Others rebuild the driver and
	/// return to the state their status calls for.
	/// </summary>
	public void EnableNavAgent()
	{
		if (state == BehaviourType.specialNoNav)
		{
			agentDriver.isOffMesh = true;
			return;
		}
		agentDriver.Init();
		SwitchState(npcStatus.WhatShouldNPCBeDoing());
		SetFaceToInteractionHook();
	}

	/// <summary>
	/// none gives head look back, but the animator is not touched. Gesture data is indexed by the
	/// enum value. Effects are spawned in every case; InstanceFX skips only none.
	/// </summary>
	public void PerformGesture(DialogueGroup.DialogueGesture gesture, DialogueGroup.DialogueFX fx)
	{
		if (gesture == DialogueGroup.DialogueGesture.none)
		{
			disallowHeadLook = false;
		}
		if (animator != null && gesture != DialogueGroup.DialogueGesture.none)
		{
			DialogueGestureLibrary.Gesture gestureData = DialogueGestureLibrary.Get().gestures[(int)gesture];
			disallowHeadLook = gestureData.disallowHeadLook;
			OverrideGesture(gestureData.clip);
			StartCoroutine(PlayGesture(gestureData.upperBodyOnly));
		}
		InstanceFX(fx);
	}

	/// <summary>
	/// Assigning an override clip resets the animator. So each layer's current state and normalized
	/// time are saved, the clip is swapped, the animator is stepped by zero, and every layer is
	/// replayed from where it was.
	/// </summary>
	private void OverrideGesture(AnimationClip clip)
	{
		if (!(overridenGesture == clip))
		{
			AnimatorStateInfo[] layerStates = new AnimatorStateInfo[animator.layerCount];
			for (int i = 0; i < animator.layerCount; i++)
			{
				layerStates[i] = animator.GetCurrentAnimatorStateInfo(i);
			}
			overrideController["stubClip_gesture"] = clip;
			animator.Update(0f);
			for (int j = 0; j < animator.layerCount; j++)
			{
				animator.Play(layerStates[j].nameHash, j, layerStates[j].normalizedTime);
			}
			overridenGesture = clip;
		}
	}

	/// <summary>
	/// Waits for the animator to initialise. Layer 2's weight is 0 for upper-body-only gestures and
	/// 1 otherwise, then the gesture trigger fires.
	/// </summary>
	private IEnumerator PlayGesture(bool upperBodyOnly)
	{
		while (!animator.isInitialized)
		{
			yield return null;
		}
		if (upperBodyOnly)
		{
			animator.SetLayerWeight(2, 0f);
		}
		else
		{
			animator.SetLayerWeight(2, 1f);
		}
		animator.SetTrigger("gesture");
	}

	/// <summary>
	/// Spawns the effect 0.4 units above the neck with the prefab's own rotation.
	/// </summary>
	private void InstanceFX(DialogueGroup.DialogueFX fx)
	{
		if (fx != DialogueGroup.DialogueFX.none)
		{
			GameObject fxPrefab = DataLibrary.Get().dialogueFX[(int)fx];
			UnityEngine.Object.Instantiate(fxPrefab, neck.transform.position + Vector3.up * 0.4f, fxPrefab.transform.rotation);
		}
	}

	/// <summary>
	/// Duplicates always idle with the battle clip. Speed is forced to 0 when pinned to a locked
	/// hook outside a journey. A talking state can be replaced by walking or jogging when the agent
	/// moves. movingValue swings between -0.05 and 1.05 at 2.5 per second, taking 0.44 s end to
	/// end. Walking and jogging scale playback by speed, so speed 3 with a multiplier of 0.4 plays
	/// at 1.2.
	/// </summary>
	private void AnimatorBehaviour()
	{
		if (amDuplicateNPC)
		{
			OverrideIdleAnimation(NPCLibrary.Get().npcBattleClip);
			return;
		}
		bool usingHook = false;
		InteractionHook hk;
		bool hook = GetInteractionHook(out hk);
		bool pinnedAtHook = hook && hk.Locked();
		float speed = agentDriver.GetCurrentFlattenedSpeed();
		if (!Journeying() && pinnedAtHook)
		{
			speed = 0f;
		}
		animatorState = "standing";
		if (state == BehaviourType.talkingToPlayer)
		{
			if (Journeying() || !pinnedAtHook)
			{
				animatorState = "talking";
			}
			if (pinnedAtHook)
			{
				animatorState = "talkingLocked";
			}
		}
		if (agentDriver.IsMoving() || speed > 0.5f)
		{
			animatorState = "walking";
			if (speed > NumberLibrary.Get().npc_joggingThreshold)
			{
				animatorState = "jogging";
			}
		}
		movingValue = Mathf.MoveTowards(movingValue, (animatorState == "jogging") ? 1.05f : (-0.05f), Time.deltaTime * 2.5f);
		waitingOrDancing = Mathf.MoveTowards(waitingOrDancing, (animatorState == "standing") ? 1 : 0, Time.deltaTime * 2.5f);
		float playbackSpeed = 1f;
		switch (animatorState)
		{
		default:
			playbackSpeed = speed * animatorMultiplier;
			break;
		case "standing":
		case "talking":
		case "talkingLocked":
			playbackSpeed = 1f;
			break;
		}
		if (animator.isInitialized)
		{
			animator.SetBool("moving", animatorState == "walking" || animatorState == "jogging");
			animator.SetFloat("movingValue", movingValue);
			animator.SetBool("talking", animatorState == "talking");
			animator.speed = playbackSpeed;
		}
		AnimationClip clip = null;
		AnimationClip walkOrRunClip = null;
		if (state == BehaviourType.inBattle)
		{
			clip = NPCLibrary.Get().npcBattleClip;
		}
		else if (!hook || Journeying() || hk.clip == null)
		{
			clip = NPCLibrary.Get().fallbackAnimationClip;
		}
		else
		{
			usingHook = true;
			UsingHk(hk);
			clip = hk.clip;
			walkOrRunClip = hk.walkOrRunClip;
		}
		if (!usingHook)
		{
			NotUsingHk();
		}
		if (animatorState == "talking" || animatorState == "talkingLocked")
		{
			if (hook && hk.talkClip_ifApplicable != null)
			{
				clip = hk.talkClip_ifApplicable;
			}
		}
		OverrideIdleAnimation(clip);
		OverrideWalkAndRunClip(walkOrRunClip);
	}

	/// <summary>
	/// Tells the previous hook once when the NPC stops using it.
	/// </summary>
	private void NotUsingHk()
	{
		if (!(lastHk == null))
		{
			lastHk.NPCEndHk(this);
			lastHk = null;
		}
	}

	/// <summary>
	/// Notifies a hook and refreshes the face only when the hook changes, not every frame.
	/// </summary>
	private void UsingHk(InteractionHook interactionHook)
	{
		if (!(lastHk == interactionHook))
		{
			lastHk = interactionHook;
			interactionHook.NPCBeganHk(this);
			SetFaceToInteractionHook();
		}
	}

	/// <summary>
	/// First access wraps the animator's current controller and installs the wrapper in its place.
	/// The animator must already be assigned, which Init does.
	/// </summary>
	public AnimatorOverrideController overrideController
	{
		get
		{
			if (overrideController1 == null)
			{
				overrideController1 = new AnimatorOverrideController();
				overrideController1.runtimeAnimatorController = animator.runtimeAnimatorController;
				animator.runtimeAnimatorController = overrideController1;
			}
			return overrideController1;
		}
	}

	public void OverrideIdleAnimation(AnimationClip clip)
	{
		if (!(curIdleClip == clip) && !disallowIdleChange)
		{
			curIdleClip = clip;
			overrideController["stubClip_idle"] = clip;
		}
	}

	/// <summary>
	/// Both the walking and jogging slots receive the same clip.
	/// </summary>
	public void OverrideWalkAndRunClip(AnimationClip clip)
	{
		if (!(curWalkClip == clip))
		{
			curWalkClip = clip;
			overrideController["walking"] = clip;
			overrideController["jogging"] = clip;
		}
	}

	public void OverrideHoldingAnimation(AnimationClip clip)
	{
		if (!(curHoldingClip == clip))
		{
			curHoldingClip = clip;
			overrideController["humanoid_holdingFlute"] = clip;
		}
	}

	/// <summary>
	/// An exception anywhere in the loop is reduced to one logged error, and any babies after the
	/// failing one are left alone.
	/// </summary>
	public void DestroyOoblets()
	{
		try
		{
			if (instancedFollowBabies == null)
			{
				return;
			}
			GameObject[] babies = instancedFollowBabies;
			foreach (GameObject followBaby in babies)
			{
				if (followBaby != null)
				{
					UnityEngine.Object.Destroy(followBaby.gameObject);
				}
			}
		}
		catch
		{
			UnityEngine.Debug.LogError("couldn't destroy ooblets");
		}
	}

	/// <summary>
	/// Clears npcInScene so Get stops returning this instance and tells the hook to drop it as a
	/// world prop. The final destroy is skipped if Unity has already destroyed the object.
	/// </summary>
	public void DestroySelfAndOoblets()
	{
		LightingSystem.instance.npcs--;
		DestroyOoblets();
		if (heldItem != null)
		{
			UnityEngine.Object.Destroy(heldItem);
		}
		if (GetInteractionHook(out var hook))
		{
			hook.RemoveWorldProp(this);
		}
		NPCStatus.Get(whom).npcInScene = null;
		if (this != null && base.gameObject != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Same teardown for the shop copy. It clears shopNpcInScene instead and leaves hooks alone.
	/// </summary>
	public void DestroyShopSelfAndOoblets()
	{
		LightingSystem.instance.npcs--;
		if (instancedFollowBabies != null)
		{
			GameObject[] babies = instancedFollowBabies;
			foreach (GameObject followBaby in babies)
			{
				if (followBaby != null)
				{
					UnityEngine.Object.Destroy(followBaby.gameObject);
				}
			}
		}
		if (heldItem != null)
		{
			UnityEngine.Object.Destroy(heldItem);
		}
		NPCStatus.Get(whom).shopNpcInScene = null;
		if (this != null && base.gameObject != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// A found transform is cached. A failed search is not cached, so it repeats on every call.
	/// </summary>
	public Transform RightHand()
	{
		rightHand_cache = GetChildContainsName("righthand", rightHand_cache);
		return rightHand_cache;
	}

	public Transform LeftHand()
	{
		leftHand_cache = GetChildContainsName("lefthand", leftHand_cache);
		return leftHand_cache;
	}

	/// <summary>
	/// Props are attached only when the configuration is valid and names the left or right hand.
	/// Any other hand value attaches nothing.
	/// </summary>
	public void AttachProp(CollectableItem item)
	{
		if (item.holdableItemProperties.ValidConfiguration())
		{
			if (item.holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.left)
			{
				AttachLeftHandProp(item);
			}
			else if (item.holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.right)
			{
				AttachRightHandProp(item);
			}
		}
	}

	public void AttachProp(HoldableItemProperties holdableItemProperties, Mesh objectMesh)
	{
		if (holdableItemProperties.ValidConfiguration())
		{
			if (holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.left)
			{
				AttachLeftHandProp(holdableItemProperties, objectMesh);
			}
			else if (holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.right)
			{
				AttachRightHandProp(holdableItemProperties, objectMesh);
			}
		}
	}

	/// <summary>
	/// The fixed name is how RemoveRightHandProp finds the prop again. The right hand uses layer 4
	/// and the left hand layer 3, each set to the item's target weight.
	/// </summary>
	public void AttachRightHandProp(CollectableItem item)
	{
		Transform prop = CreateProp(item).transform;
		prop.SetParent(RightHand(), worldPositionStays: false);
		prop.name = "interactionHook_rightHandProp";
		prop.localPosition = item.holdableItemProperties.defaultPos;
		prop.localRotation = Quaternion.Euler(item.holdableItemProperties.defaultRot);
		prop.localScale = Vector3.one * item.holdableItemProperties.meshScale;
		OverrideHoldingAnimation(item.holdableItemProperties.clip);
		npcLayerController.SetWeights(4, item.holdableItemProperties.targetLayerWeight);
	}

	public void AttachRightHandProp(HoldableItemProperties holdableItemProperties, Mesh objectMesh)
	{
		Transform prop = HelperMonkey.MakeMesh(objectMesh).transform;
		prop.SetParent(RightHand(), worldPositionStays: false);
		prop.name = "interactionHook_rightHandProp";
		prop.localPosition = holdableItemProperties.defaultPos;
		prop.localRotation = Quaternion.Euler(holdableItemProperties.defaultRot);
		prop.localScale = Vector3.one * holdableItemProperties.meshScale;
		OverrideHoldingAnimation(holdableItemProperties.clip);
		npcLayerController.SetWeights(4, holdableItemProperties.targetLayerWeight);
	}

	public void AttachLeftHandProp(CollectableItem item)
	{
		Transform prop = CreateProp(item).transform;
		prop.SetParent(LeftHand(), worldPositionStays: false);
		prop.name = "interactionHook_leftHandProp";
		prop.localPosition = item.holdableItemProperties.defaultPos;
		prop.localRotation = Quaternion.Euler(item.holdableItemProperties.defaultRot);
		prop.localScale = Vector3.one * item.holdableItemProperties.meshScale;
		OverrideHoldingAnimation(item.holdableItemProperties.clip);
		npcLayerController.SetWeights(3, item.holdableItemProperties.targetLayerWeight);
	}

	public void AttachLeftHandProp(HoldableItemProperties holdableItemProperties, Mesh objectMesh)
	{
		Transform prop = HelperMonkey.MakeMesh(objectMesh).transform;
		prop.SetParent(LeftHand(), worldPositionStays: false);
		prop.name = "interactionHook_leftHandProp";
		prop.localPosition = holdableItemProperties.defaultPos;
		prop.localRotation = Quaternion.Euler(holdableItemProperties.defaultRot);
		prop.localScale = Vector3.one * holdableItemProperties.meshScale;
		OverrideHoldingAnimation(holdableItemProperties.clip);
		npcLayerController.SetWeights(3, holdableItemProperties.targetLayerWeight);
	}

	/// <summary>
	/// Prefab items are instantiated. Other items are built from their mesh.
	/// </summary>
	private GameObject CreateProp(CollectableItem item)
	{
		if (item.holdableItemProperties.holdType == HoldableItemProperties.HoldType.prefab)
		{
			return UnityEngine.Object.Instantiate(item.holdableItemProperties.prefab);
		}
		return HelperMonkey.MakeMesh(item.mesh);
	}

	public void RemoveAllProps()
	{
		RemoveRightHandProp();
		RemoveLeftHandProp();
	}

	/// <summary>
	/// Find searches only direct children of the hand, and only the first match is destroyed. The
	/// layer weight is reset to 0 even when no prop was found.
	/// </summary>
	public void RemoveRightHandProp()
	{
		Transform prop = RightHand().transform.Find("interactionHook_rightHandProp");
		if (prop != null)
		{
			GameObject propObject = prop.gameObject;
			if (propObject != null)
			{
				UnityEngine.Object.Destroy(propObject);
			}
		}
		npcLayerController.SetWeights(4, 0f);
	}

	public void RemoveLeftHandProp()
	{
		Transform prop = LeftHand().transform.Find("interactionHook_leftHandProp");
		if (prop != null)
		{
			GameObject propObject = prop.gameObject;
			if (propObject != null)
			{
				UnityEngine.Object.Destroy(propObject);
			}
		}
		npcLayerController.SetWeights(3, 0f);
	}

	/// <summary>
	/// Searches active transforms, the NPC's own included, in hierarchy order. The first
	/// case-insensitive name match wins.
	/// </summary>
	private Transform GetChildContainsName(string name, Transform cached)
	{
		if (cached != null)
		{
			return cached;
		}
		Transform[] children = GetComponentsInChildren<Transform>();
		foreach (Transform child in children)
		{
			if (child.gameObject.name.ToLower().Contains(name.ToLower()))
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// Editor context-menu test hooks. Both use the right hand, and Add attaches testItem.
	/// </summary>
	[ContextMenu("Add")]
	private void DebugAttachLeftHandProp()
	{
		AttachRightHandProp(testItem);
	}

	[ContextMenu("Remove")]
	private void DebugRemoveLeftHandProp()
	{
		RemoveRightHandProp();
	}

	/// <summary>
	/// Has an empty body, so a call with this argument type does nothing.
	/// </summary>
	public void FetchTarget(PatootBehav pb)
	{
	}
}
