/*
 * Base component for world event chains: it persists across scene loads and supplies shared
 * helpers plus empty virtual hooks that subclasses override. Notifications and ImStuckAllowed
 * reach every live WorldEventChain found with FindObjectsOfType, while the other static queries
 * walk WorldManager's currentEventChains list, which counts as empty when currentEventChainsExist
 * is false. Permission queries such as beckoning or disallowing dialogue succeed on any true
 * answer, while ImStuckAllowed and NPCCanBeInteractedWith fail on any false one. Custom flags and
 * logged events are stored in QuestManager, not on the chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldEventChain : MonoBehaviour
{
	private GameObject[] dingdings;

	/// <summary>
	/// The flag array is created lazily with 100 slots when missing or empty, so valid indices are
	/// 0 to 99 and any other index throws; the array is shared by all chains.
	/// </summary>
	public void SetBool(int boolIndex, bool b)
	{
		if (QuestManager.I().eventChain_customBools == null || QuestManager.I().eventChain_customBools.Length == 0)
		{
			QuestManager.I().eventChain_customBools = new bool[100];
		}
		QuestManager.I().eventChain_customBools[boolIndex] = b;
	}

	/// <summary>
	/// Uses the same lazy creation as SetBool, so reading a flag nobody set returns false instead
	/// of failing.
	/// </summary>
	public static bool GetBool(int boolIndex)
	{
		if (QuestManager.I().eventChain_customBools == null || QuestManager.I().eventChain_customBools.Length == 0)
		{
			QuestManager.I().eventChain_customBools = new bool[100];
		}
		return QuestManager.I().eventChain_customBools[boolIndex];
	}

	/// <summary>
	/// Keeps the chain object alive across scene loads; EndChain is the step that removes and
	/// destroys it.
	/// </summary>
	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public void DefaultSchedule(NPCName who)
	{
		NPCStatus.Get(who).currentSchedule = null;
	}

	public QuestManager QM()
	{
		return QuestManager.I();
	}

	public void EndChain()
	{
		WorldManager.I().RemoveChain(this);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public static void ManuallyHookNPC(string hk, NPCName npc, bool moveIfAlreadyHere = false, bool walk = false)
	{
		// Resolves the named stand point in the scene currently loaded, then delegates to the
		// overload below.
		ManuallyHookNPC(SceneInfo.Get(GameManager.I().WhatSceneAreWeIn()).GetStandPoint(hk), npc, moveIfAlreadyHere, walk);
	}

	/// <summary>
	/// Records the stand point and clears any journey first. If no controller exists, the NPC is
	/// spawned there, using the alternate prefab when the stand point's name contains
	/// demolitionAlt, and both move flags are ignored; otherwise moveIfAlreadyHere teleports it and
	/// copies the rotation, and walk sends it walking, and both may apply.
	/// </summary>
	public static void ManuallyHookNPC(SceneInfo.StandPoint sp, NPCName npc, bool moveIfAlreadyHere = false, bool walk = false)
	{
		NPCStatus.Get(npc).standPoint = sp;
		NPCStatus.Get(npc).currentJourney = null;
		NPCController npcController = NPCController.Get(npc);
		if (npcController == null)
		{
			if (!sp.name.Contains("demolitionAlt"))
			{
				WorldManager.I().InstanceNPC(npc, sp.AsTransform());
			}
			else
			{
				WorldManager.I().InstanceNPC_AltPrefab(npc, sp.AsTransform());
			}
			return;
		}
		if (moveIfAlreadyHere)
		{
			npcController.Teleport(sp.AsTransform());
			npcController.transform.rotation = sp.AsTransform().rotation;
		}
		if (walk)
		{
			npcController.WalkToHere(sp.AsTransform());
		}
	}

	/// <summary>
	/// Acts only when the player is in currentScene. With no transform name it navigates toward
	/// targetScene; otherwise it finds the GameObject by that name, and throws if none exists.
	/// </summary>
	public void NavIf(string label, SceneTag currentScene, SceneTag targetScene = SceneTag.notApplicable, string _transform = "")
	{
		if (!(GameManager.I().WhatSceneAreWeIn() != currentScene))
		{
			if (_transform == "")
			{
				NavigationMagic.Go(targetScene, label);
			}
			else
			{
				NavigationMagic.Go(GameObject.Find(_transform).transform, label);
			}
		}
	}

	/// <summary>
	/// Scene-load hooks are empty here; a subclass overrides only the scenes it reacts to.
	/// </summary>
	public virtual void MossproutsLoaded()
	{
	}

	public virtual void ResidentialWestLoaded()
	{
	}

	public virtual void FurnitureShopLoaded()
	{
	}

	public virtual void NullwhereTrailLoaded()
	{
	}

	public virtual void BarnLoaded()
	{
	}

	public virtual void FrunbunsClubhouseLoaded()
	{
	}

	public virtual void PeaksnubsClubhouseLoaded()
	{
	}

	public virtual void ZupaMeadowsLoaded()
	{
	}

	public virtual void PurplePlaceLoaded()
	{
	}

	public virtual void PlayerFarmLoaded()
	{
	}

	public virtual void SeedShopLoaded()
	{
	}

	public virtual void BadgetownRevisedLoaded()
	{
	}

	public virtual void ClothingShopLoaded()
	{
	}

	public virtual void PlayerHouseLoaded()
	{
	}

	public virtual void LabLoaded()
	{
	}

	public virtual void PlayerFarmEntranceLoaded()
	{
	}

	public virtual void AnySceneLoaded(SceneTag s)
	{
	}

	public virtual void SceneBeganLoad(SceneTag s)
	{
	}

	public virtual void Trail0Loaded()
	{
	}

	public virtual void BadgetownLoaded()
	{
	}

	public virtual void InitializeEventChain(bool firstTime)
	{
	}

	public virtual void TickQuests()
	{
	}

	public virtual void ShoppingShopLoaded()
	{
	}

	public virtual bool IsAlmostFinished()
	{
		return false;
	}

	/// <summary>
	/// Targets are found by FindObjectsOfType rather than WorldManager's list, and destroyed
	/// entries are skipped.
	/// </summary>
	public static void ReturnedFromBattle(bool won)
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		for (int i = 0; i < chains.Length; i++)
		{
			if (chains[i] != null)
			{
				chains[i].ReturnedFromBattle_Instance(won);
			}
		}
	}

	/// <summary>
	/// Returns true only if every live chain allows it, so with no chains at all it returns true.
	/// </summary>
	public static bool ImStuckAllowed()
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			if (!worldEventChain.ImStuckAllowed_Instance())
			{
				return false;
			}
		}
		return true;
	}

	public virtual bool ImStuckAllowed_Instance()
	{
		return true;
	}

	/// <summary>
	/// Returns true as soon as any listed chain claims the balloon exit for the scene; later chains
	/// are not asked.
	/// </summary>
	public static bool BalloonExit(SceneTag scene)
	{
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (!(WorldManager.I().currentEventChains[i] == null) && WorldManager.I().currentEventChains[i].BalloonExit_Instance(scene))
			{
				return true;
			}
		}
		return false;
	}

	public virtual bool BalloonExit_Instance(SceneTag s)
	{
		return false;
	}

	public static void QuestCompleted(QuestStatus qs)
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			worldEventChain.QuestCompleted_Instance(qs);
		}
	}

	public static void DialogueEnded(NPCName withWhom)
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			worldEventChain.DialogueEnded_Instance(withWhom);
		}
	}

	public static void ItemPurchased(CollectableItem item)
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			worldEventChain.OnPurchaseItem(item);
		}
	}

	public virtual void DialogueEnded_Instance(NPCName withWhom)
	{
	}

	public virtual void OnPurchaseItem(CollectableItem item)
	{
	}

	public virtual void QuestCompleted_Instance(QuestStatus qs)
	{
	}

	public virtual void ReturnedFromBattle_Instance(bool won)
	{
	}

	public static void WokeUp()
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			worldEventChain.WokeUp_Instance();
		}
	}

	public virtual void WokeUp_Instance()
	{
	}

	/// <summary>
	/// Does nothing for a null template. It first applies the template's NPC location overrides,
	/// then installs each non-null assignable dialogue as its owner's primary dialogue in array
	/// order, logging a marker when a dialogue's reference UUID matches one fixed value.
	/// </summary>
	public void LoadDefaultState(EventTemplate eventTemplate)
	{
		if (!(eventTemplate == null))
		{
			eventTemplate.OverrideNPCLocations();
			for (int i = 0; i < eventTemplate.dialogueGroups2.Length; i++)
			{
				EventTemplate.AssignableDialogue assignableDialogue = eventTemplate.dialogueGroups2[i];
				if (assignableDialogue != null)
				{
					if (assignableDialogue.dg.referenceUUID == "82e74cd416b927d4ab3148180da0a4c8")
					{
						UnityEngine.Debug.Log("<color=yellow>HERE IT IS!!</color>");
					}
					DialogueHandler.I().OverridePrimaryDialogue(assignableDialogue.dg, assignableDialogue.whose);
				}
			}
		}
	}

	/// <summary>
	/// Captures the camera target and setting before running the routine and restores both
	/// afterward, then advances the current dialogue to its next node.
	/// </summary>
	public IEnumerator DialogueYieldWhileRoutine(IEnumerator routine)
	{
		Transform originalTarget = CameraLerp.instance.cameraTarget;
		CameraSetting originalSetting = CameraLerp.instance.cameraSetting;
		yield return StartCoroutine(routine);
		CameraLerp.instance.SwitchState(originalSetting);
		CameraLerp.instance.ChangeTarget(originalTarget);
		PerformNextNodeOfCurrentNPC();
	}

	/// <summary>
	/// Does nothing outside the normal state. The named custom event acts as an already-done flag:
	/// dialogue starts only if that event has not occurred and the trigger fires now.
	/// </summary>
	public void TriggerIfNot(string boolName, string triggerName, NPCName npc, TriggerList triggerList)
	{
		if (!GameManager.I().InNormalState())
		{
			return;
		}
		bool triggerSwitch = QuestManager.I().CustomEventOccured(boolName);
		TriggerIfNot(triggerSwitch, triggerName, npc, triggerList);
	}

	/// <summary>
	/// Unlike the string overload, this overload does not check for the normal state before
	/// starting dialogue.
	/// </summary>
	public void TriggerIfNot(bool triggerSwitch, string triggerName, NPCName npc, TriggerList triggerList)
	{
		NPCController npcController = NPCController.Get(npc);
		if (npcController)
		{
			DingDingShouldDing(npc, npcController.neck, triggerSwitch);
		}
		if (!triggerSwitch && triggerList.Get(triggerName).IsTriggeredNow())
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(npc));
		}
	}

	public void DingDingShouldDing(NPCName n, Transform t, bool swtch)
	{
	}

	public bool Trigger(string triggerName, TriggerList triggerList)
	{
		return triggerList.Get(triggerName).IsTriggeredNow();
	}

	public Transform FindTransform(string n)
	{
		return HelperMonkey.I().FindTransform(n);
	}

	public NPCController GetNPC(NPCName whom)
	{
		return NPCController.Get(whom);
	}

	public void PerformNextNodeOfCurrentNPC()
	{
		DialogueHandler.DialogueStatus dialogueStatus = DialogueGroup.currentDialogue;
		dialogueStatus.dg.SetNextDialogueItem(dialogueStatus.dg.GetNode(dialogueStatus.node), 0);
	}

	public void PerformCurrentNodeOfCurrentNPC()
	{
		DialogueHandler.DialogueStatus dialogueStatus = DialogueGroup.currentDialogue;
		dialogueStatus.dg.PerformNode(dialogueStatus.dg.GetNode(dialogueStatus.node));
	}

	public void SetDealio(DialogueGroup d, NPCName whose)
	{
		DialogueHandler.I().SetDealio(d, whose, false);
	}

	public void SetNPCScene(NPCName whom, SceneTag s)
	{
		DialogueHandler.I().SetNPCScene(whom, s);
	}

	public void SceneTriggerIfNot(string boolName, SceneTag scene, NPCName npc)
	{
		bool triggerSwitch = QuestManager.I().CustomEventOccured(boolName);
		SceneTriggerIfNot(triggerSwitch, scene, npc);
	}

	/// <summary>
	/// Dialogue starts only when the flag is false, the game is in the normal state and the player
	/// is in the given scene.
	/// </summary>
	public void SceneTriggerIfNot(bool triggerSwitch, SceneTag scene, NPCName npc)
	{
		NPCController npcController = NPCController.Get(npc);
		if (npcController)
		{
			DingDingShouldDing(npc, npcController.neck, !triggerSwitch);
		}
		if (!triggerSwitch && GameManager.I().InNormalState() && GameManager.I().WhatSceneAreWeIn() == scene)
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(npc));
		}
	}

	/// <summary>
	/// When the flag is set and the NPC is missing, it either spawns the NPC at a new empty
	/// GameObject one unit to the player's right, or logs an error and stops; the dialogue itself
	/// still waits for the normal state.
	/// </summary>
	public void DialogueIf(bool triggerSwitch, NPCName npc, bool instanceNPCIfMissing = false)
	{
		if (!triggerSwitch)
		{
			return;
		}
		if (NPCController.Get(npc) == null)
		{
			if (instanceNPCIfMissing)
			{
				Transform spawnPoint = new GameObject().transform;
				spawnPoint.position = Player.instance.transform.position + Player.instance.transform.right;
				WorldManager.I().InstanceNPC(npc, spawnPoint);
			}
			else
			{
				UnityEngine.Debug.LogError("we can't start a dialogue with an npc that doesn't exist!");
				return;
			}
		}
		if (GameManager.I().InNormalState())
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(npc));
		}
	}

	public TutorialTextLibrary TTL()
	{
		return TutorialTextLibrary.Get();
	}

	public bool Occured(string ev)
	{
		return QuestManager.I().CustomEventOccured(ev);
	}

	public void LogEvent(string ev)
	{
		QuestManager.I().LogCustomQuestEvent(ev);
	}

	/// <summary>
	/// Puts the game in cutscene state, waits 0.75 seconds, then starts a scene load that neither
	/// enters normal mode nor loads NPCs, yielding each frame until the transition reports
	/// complete; the routine does not return the game to the normal state.
	/// </summary>
	public IEnumerator TriggerCutsceneLoadOfScene(SceneTag scene)
	{
		GameManager.I().TransitionState(GameManager.GameState.cutscene);
		yield return new WaitForSeconds(0.75f);
		GameManager.I().sceneTransition = new SceneTransition(scene, 3f, 2f, SceneTransition.TravelMode.simpleWalk);
		GameManager.I().sceneTransition.enterNormalMode = false;
		GameManager.I().sceneTransition.doLoadNPCs = false;
		GameManager.I().BeginLoadScene();
		while (!GameManager.I().sceneTransition.complete)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Broadcasts to every live chain; newDayTag is unknown when the caller supplies none.
	/// </summary>
	public static void NewDay(int day, GameManager.DayTag newDayTag = GameManager.DayTag.unknown)
	{
		WorldEventChain[] chains = UnityEngine.Object.FindObjectsOfType<WorldEventChain>();
		foreach (WorldEventChain worldEventChain in chains)
		{
			worldEventChain.NewDay_Instance(day, newDayTag);
		}
	}

	public virtual void NewDay_Instance(int day, GameManager.DayTag newDayTag)
	{
	}

	/// <summary>
	/// Default per-chain answers are neutral: false or null here, and true for
	/// ImStuckAllowed_Instance and NPCCanBeInteractedWith_Instance, so a subclass overrides only
	/// what it changes.
	/// </summary>
	public virtual bool NPCShouldBeckon_Instance(NPCName whom)
	{
		return false;
	}

	public virtual bool OverrideTalkAction_Instance(NPCName whom)
	{
		return false;
	}

	public virtual bool QuickNoWalkDialogue_Instance(NPCName whom)
	{
		return false;
	}

	public virtual bool DisallowDialogue_Instance(NPCName whom)
	{
		return false;
	}

	public virtual DialogueGroup OverrideDialogue_Instance(NPCName whom)
	{
		return null;
	}

	public virtual bool OverridePostBattleDialogue_Instance(NPCName whom, bool won)
	{
		return false;
	}

	public virtual bool OverrideNPCDetermineAction(NPCController npcCtrl, PlayerInteraction i)
	{
		return false;
	}

	public virtual void ModifyLighting(LightingSettings lightingSetting)
	{
	}

	/// <summary>
	/// amount is passed by reference so an override can change it in place; the base leaves it
	/// untouched.
	/// </summary>
	public virtual void ModifyEnvironmentalParticleSystem(EnviroParticles_Props prop, ref float amount, EnviroParticles_Tag effectTag)
	{
	}

	public static bool NPCShouldBeckon(NPCName whom)
	{
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].NPCShouldBeckon_Instance(whom))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Interaction is allowed only if no listed chain forbids it, so with no chains it is allowed.
	/// </summary>
	public static bool NPCCanBeInteractedWith(NPCName whom)
	{
		WorldManager worldManager = WorldManager.I();
		for (int i = 0; i < ((!worldManager.currentEventChainsExist) ? 0 : worldManager.currentEventChains.Count); i++)
		{
			if (!worldManager.currentEventChains[i].NPCCanBeInteractedWith_Instance(whom))
			{
				return false;
			}
		}
		return true;
	}

	public virtual bool NPCCanBeInteractedWith_Instance(NPCName whom)
	{
		return true;
	}

	/// <summary>
	/// The static check on EventChain_NullwhereTrail3 runs before the list is consulted; any true
	/// answer ends the search.
	/// </summary>
	public static bool DisallowDialogue(NPCName whom)
	{
		if (EventChain_NullwhereTrail3.DisallowDialogue_S(whom))
		{
			return true;
		}
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].DisallowDialogue_Instance(whom))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Chains are asked first and then each town project's EV, and the first true returns, so town
	/// projects decide only when no chain overrides.
	/// </summary>
	public static bool OverrideTalkAction(NPCName whom)
	{
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].OverrideTalkAction_Instance(whom))
			{
				return true;
			}
		}
		for (int j = 0; j < WorldManager.I().townProjects.Length; j++)
		{
			if (WorldManager.I().townProjects[j].EV().OverrideTalkAction(whom))
			{
				return true;
			}
		}
		return false;
	}

	public static bool QuickNoWalkDialogue(NPCName whom)
	{
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].QuickNoWalkDialogue_Instance(whom))
			{
				return true;
			}
		}
		return false;
	}

	public static bool OverridePostBattleDialogue(NPCName whom, bool won)
	{
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].OverridePostBattleDialogue_Instance(whom, won))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// If the NPC is mamoonia_downmark and no EventChain_Mamoonia instance exists, the second
	/// non-default mamoonia dialogue is returned without asking any chain; otherwise the first
	/// listed chain with a non-null override wins.
	/// </summary>
	public static DialogueGroup OverrideDialogue(NPCName whom)
	{
		if (whom == NPCName.mamoonia_downmark && EventChain_Mamoonia.instance == null)
		{
			return EventLibrary.Get().mamoonia.nonDefaultDialogues[1];
		}
		for (int i = 0; i < ((!WorldManager.I().currentEventChainsExist) ? 0 : WorldManager.I().currentEventChains.Count); i++)
		{
			if (WorldManager.I().currentEventChains[i].OverrideDialogue_Instance(whom) != null)
			{
				return WorldManager.I().currentEventChains[i].OverrideDialogue_Instance(whom);
			}
		}
		return null;
	}
}
