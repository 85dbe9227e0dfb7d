/*
 * Drives one multi-step quest chain as a single persisted EventState kept on the quest manager,
 * where every comparison relies on the enum's declaration order. Engine callbacks move the state
 * forward: balloon arrivals, scene loads, returns from battle, quest completion and per-frame
 * trigger checks in Update. The state then decides which dialogue each trail NPC gets, whether
 * that NPC is hidden or blocked from talking, and which lighting is used. A spawned companion,
 * found by its GameObject name, first follows the player and is later handed to another NPC. The
 * chain ends when the final tower cutscene calls AllDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class EventChain_NullwhereTrail3 : WorldEventChain
{
	/// <summary>
	/// Reads the state straight from the quest manager, so the static helpers below work even
	/// before InitializeEventChain sets the instance.
	/// </summary>
	public static EventChain_NullwhereTrail3.EventState GetES()
	{
		return ManagerSingleton<QuestManager>.I().nullwhere_state;
	}

	/// <summary>
	/// The write is skipped when the value is unchanged, but ESChanged still runs on every call, so
	/// setting findOogum twice spawns the companion twice.
	/// </summary>
	public void SetES(EventChain_NullwhereTrail3.EventState state)
	{
		Debug.Log(state);
		if (ManagerSingleton<QuestManager>.I().nullwhere_state != state)
		{
			ManagerSingleton<QuestManager>.I().nullwhere_state = state;
		}
		this.ESChanged(state);
	}

	private void ESChanged(EventChain_NullwhereTrail3.EventState state)
	{
		if (state == EventChain_NullwhereTrail3.EventState.findOogum)
		{
			this.SpawnOogum();
		}
	}

	/// <summary>
	/// Clears the schedules of all twelve trail NPCs, then repairs the battle dialogue of each of
	/// the four battlers not yet beaten. On a first run, or while the state is still none, it
	/// starts the chain at meetNilda.
	/// </summary>
	public override void InitializeEventChain(bool firstTime)
	{
		EventChain_NullwhereTrail3.instance = this;
		NPCName[] trailNpcs = new NPCName[]
		{
			NPCName.nullwhere_nibby,
			NPCName.howlingHowurb,
			NPCName.nullwhere_glarence,
			NPCName.dreadfulDreek,
			NPCName.eerieEhrid,
			NPCName.nullwhere_spookySteev,
			NPCName.nullwhere_native1,
			NPCName.nullwhere_native3,
			NPCName.nullwhere_nilda,
			NPCName.wilba,
			NPCName.nullwhere_boss,
			NPCName.nullwhere_scalissa
		};
		for (int i = 0; i < trailNpcs.Length; i++)
		{
			NPCStatus.Get(trailNpcs[i]).currentSchedule = null;
		}
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.howlingHowurb))
		{
			this.ResetBattleDialogueIfNecessary(NPCName.howlingHowurb, "howurb_nullwhere_battle");
		}
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.nullwhere_glarence))
		{
			this.ResetBattleDialogueIfNecessary(NPCName.nullwhere_glarence, "glarence_nullwhere_battle");
		}
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.dreadfulDreek))
		{
			this.ResetBattleDialogueIfNecessary(NPCName.dreadfulDreek, "dreek_nullwhere_battle");
		}
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.eerieEhrid))
		{
			this.ResetBattleDialogueIfNecessary(NPCName.eerieEhrid, "ehrid_nullwhere_battle");
		}
		if (firstTime || EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.none)
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.meetNilda);
			return;
		}
	}

	/// <summary>
	/// Looks up the dialogue group by key, then resets the NPC's saved position in it to the
	/// group's first node unless the current node is labelled "start", "rematch" or "try again". If
	/// the NPC has no status for the group yet, nothing is changed.
	/// </summary>
	private void ResetBattleDialogueIfNecessary(NPCName whom, string v)
	{
		DialogueGroup dialogueGroup = this.ET().NonDefaultDialogue(v);
		DialogueHandler.DialogueStatus dialogueStatus = NPCStatus.Get(whom).GetDialogueStatus(dialogueGroup);
		if (dialogueStatus == null)
		{
			return;
		}
		int node = dialogueStatus.node;
		string helperLabel = dialogueGroup.GetNode(node).helperLabel;
		if (!(helperLabel == "start") && !(helperLabel == "rematch") && !(helperLabel == "try again"))
		{
			int id = dialogueGroup.nodes[0].id;
			NPCStatus.Get(whom).GetDialogueStatus(dialogueGroup).node = id;
			Debug.LogError("found an error with " + whom.ToString() + " dialogue, repairing");
		}
	}

	/// <summary>
	/// The fixed name "nullwhereOogum" is how ReleaseOogum, OogumFollow and the scene-load code
	/// find this object again. The 2x scale applies to every spawn path.
	/// </summary>
	public void SpawnOogum()
	{
		OobletStats randomStarterMobletStats = OobletLibrary.Get().GetRandomStarterMobletStats(OobletSpecies.oogum, false, false);
		Transform spot = GameObject.Find("oogumSpot").transform;
		GameObject oogum = OobletSpeciesData.Get(OobletSpecies.oogum).SpawnOoblet(randomStarterMobletStats, spot.position, spot.rotation, null);
		oogum.transform.localScale = Vector3.one * 2f;
		oogum.name = "nullwhereOogum";
	}

	/// <summary>
	/// Needs the FollowBaby that OogumFollow adds. Without it, or without the object, the call
	/// silently does nothing, so OogumFollow must run first.
	/// </summary>
	public void ReleaseOogum()
	{
		GameObject oogum = GameObject.Find("nullwhereOogum");
		if (oogum == null)
		{
			return;
		}
		FollowBaby followBaby = oogum.GetComponent<FollowBaby>();
		if (followBaby == null)
		{
			return;
		}
		followBaby.Init(true, NPCController.Get(NPCName.nullwhere_nibby));
	}

	/// <summary>
	/// Marks sub-quest slot 0 of the find quest as 1 and plays the follow effect only on this first
	/// pickup. Reloads go through OogumFollow(false).
	/// </summary>
	private void FoundOogum()
	{
		this.SetES(EventChain_NullwhereTrail3.EventState.foundOogum);
		ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().nullwhere_findOogum.questData).SetManualNum(0, 1);
		this.OogumFollow(true);
	}

	/// <summary>
	/// If the companion is missing, it is spawned and the method recurses once with effect forced
	/// to false. A second pass finds the object by its new name.
	/// </summary>
	private void OogumFollow(bool effect = false)
	{
		GameObject oogum = GameObject.Find("nullwhereOogum");
		if (oogum == null)
		{
			this.SpawnOogum();
			this.OogumFollow(false);
			return;
		}
		FollowBaby followBaby = oogum.AddComponent<FollowBaby>();
		followBaby.Init(true, Player.instance);
		if (effect)
		{
			followBaby.OC().GenericEffect();
		}
	}

	/// <summary>
	/// Only acts after the boss is beaten and before the lever has set nearlyDone, so pulling it
	/// again later does nothing.
	/// </summary>
	public void LeverPulled()
	{
		if (EventChain_NullwhereTrail3.GetES() != EventChain_NullwhereTrail3.EventState.defeatedPezboot)
		{
			return;
		}
		base.StartCoroutine(this.PullLever_R());
	}

	/// <summary>
	/// The timeline is 1 s hold, pull animation, 1 s, then a 0.3 s tween. The state changes 0.2 s
	/// into the tween, and the closing cutscene plays 3 s after that, about 5.2 s in all.
	/// </summary>
	private IEnumerator PullLever_R()
	{
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
		OobnetLever lever = GameObject.FindObjectOfType<OobnetLever>();
		lever.handle.localEulerAngles = new Vector3(-50f, 0f, 0f);
		CameraLerp.InstantSwitch(lever.transform, "lookAtLever");
		Player.instance.Teleport(lever.transform.Find("playerHook"));
		yield return new WaitForSeconds(1f);
		Player.instance.PA().PlayClip("leverPull", 1f);
		yield return new WaitForSeconds(1f);
		lever.handle.ZKlocalEulersTo(new Vector3(50f, 0f, 0f), 0.3f).setEaseType(EaseType.QuadIn).start();
		yield return new WaitForSeconds(0.2f);
		// Must come before the lighting refresh, because GetLighting only returns the lights-on
		// schedule from nearlyDone onward.
		this.SetES(EventChain_NullwhereTrail3.EventState.nearlyDone);
		this.ChangeNullwhereLighting();
		yield return new WaitForSeconds(3f);
		NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().nullwhere_leverPulled);
		yield break;
	}

	/// <summary>
	/// Returns true when this chain takes over the arrival with its own cutscene, and false to let
	/// normal arrival run.
	/// </summary>
	public override bool BalloonExit_Instance(SceneTag s)
	{
		if (s == SceneTag.nullwhereTrail)
		{
			// Promotes none to meetNilda so the check right below plays the intro in the same
			// arrival.
			if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.none)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.meetNilda);
			}
			if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.meetNilda)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.howurb);
				// Removes the in-scene copies of these NPCs while the intro plays. The refresh
				// after the fade then rebuilds them for the new howurb state.
				NPCName[] trailNpcs = new NPCName[]
				{
					NPCName.howlingHowurb,
					NPCName.nullwhere_glarence,
					NPCName.nullwhere_nibby,
					NPCName.dreadfulDreek,
					NPCName.nullwhere_spookySteev,
					NPCName.wilba,
					NPCName.eerieEhrid,
					NPCName.nullwhere_scalissa
				};
				for (int i = 0; i < trailNpcs.Length; i++)
				{
					NPCStatus.Get(trailNpcs[i]).npcInScene.DestroySelfAndOoblets();
				}
				NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetNilda);
				NewCutsceneSystem.instance.endAction_afterFade += delegate()
				{
					ManagerSingleton<WorldManager>.I().ForceRefreshAllNPCs();
				};
				return true;
			}
		}
		// First landing back in town after the lever. It moves to tinstleCutscene and starts the
		// tower quest, and RunToTower fires once the cutscene has faded out.
		if (s == SceneTag.newBadgetown_whitebox && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.nearlyDone)
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.tinstleCutscene);
			NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().landingInBadgetown_nullwhere);
			NewCutsceneSystem.instance.endAction_afterFade += this.RunToTower;
			ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().nullwhere_badgetownTower, true);
			return true;
		}
		return false;
	}

	private void RunToTower()
	{
		this.SetES(EventChain_NullwhereTrail3.EventState.runToBadgetownTower);
	}

	/// <summary>
	/// Checks only run while the game is in the default GameState value. Any other state, such as
	/// the cutscene state set by PullLever_R, pauses them.
	/// </summary>
	private void Update()
	{
		if (ServiceSingleton<GameManager>.I().currentState != default(GameManager.GameState))
		{
			return;
		}
		SceneTag sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
		if (sceneTag == SceneTag.nullwhereTrail)
		{
			this.SceneUpdate_Nullwhere();
			return;
		}
		if (sceneTag == SceneTag.nullwhere_towerRoom)
		{
			this.SceneUpdate_NullwhereTower();
			return;
		}
		if (sceneTag == SceneTag.newBadgetown_whitebox)
		{
			this.SceneUpdate_Badgetown();
		}
	}

	/// <summary>
	/// Navigation guidance under the key "nullwhere" points to the tower room only during
	/// runToBadgetownTower. In every other state it is ended every frame, which clears any leftover
	/// guidance.
	/// </summary>
	private void SceneUpdate_Badgetown()
	{
		if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.runToBadgetownTower)
		{
			this.NavIf("nullwhere", SceneTag.newBadgetown_whitebox, SceneTag.badgetownTowerRoom, string.Empty);
			return;
		}
		NavigationMagic.End("nullwhere");
	}

	private TriggerList TL()
	{
		return EventLibrary.Get().nullwhere_triggers;
	}

	/// <summary>
	/// After the boss fight, stepping on the tower trigger makes the player voice the warning not
	/// to leave. No state changes here.
	/// </summary>
	private void SceneUpdate_NullwhereTower()
	{
		if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.defeatedPezboot)
		{
			if (this.Trigger("towerTrigger", EventLibrary.Get().townProject_triggers))
			{
				DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, UnlockLibrary.Get().oobnet_dontLeave, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
			}
		}
	}

	/// <summary>
	/// Checks triggers in a fixed order and returns after the first hit, so at most one dialogue or
	/// pickup starts per frame. Each condition is an upper bound on the state. For example, at
	/// state dreek the howurb, glarence, nibby and oogum checks all fail, and the dreek trigger is
	/// tested next.
	/// </summary>
	private void SceneUpdate_Nullwhere()
	{
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.howlingHowurb) && this.Trigger("howurb", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.howlingHowurb), false, false);
			return;
		}
		if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.nullwhere_glarence) && this.Trigger("glarence", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.nullwhere_glarence), false, false);
			return;
		}
		if (EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.foundOogum && this.Trigger("nibby", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.nullwhere_nibby), false, false);
			return;
		}
		if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.findOogum && this.Trigger("oogum", this.TL()))
		{
			this.FoundOogum();
			return;
		}
		if (EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.dreek && this.Trigger("dreek", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.dreadfulDreek), false, false);
			return;
		}
		if (EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.ehrid && this.Trigger("ehrid", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.eerieEhrid), false, false);
			return;
		}
		if (EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.bringBunglebuns && this.Trigger("steev", this.TL()))
		{
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.nullwhere_spookySteev), false, false);
			return;
		}
		// The state is advanced before the dialogue starts, which also makes this trigger stop
		// firing on later frames.
		if (EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.scalissa && this.Trigger("scalissa", this.TL()))
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.meetPersimmyInTower);
			DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.nullwhere_scalissa), false, false);
			return;
		}
	}

	/// <summary>
	/// From nearlyDone on, the same lights-on schedule fills all three slots. Otherwise null leaves
	/// the choice to the lighting system.
	/// </summary>
	public static DaySchedule[] GetLighting()
	{
		if (EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.nearlyDone)
		{
			DaySchedule eventData = EventLibrary.Get().nullwhere_lightsOn;
			return new DaySchedule[]
			{
				eventData,
				eventData,
				eventData
			};
		}
		return null;
	}

	/// <summary>
	/// An NPC that already has a controller is never reported hidden. Ehrid, Glarence and Steev
	/// disappear once the state passes their own step, and Howurb and Dreek once the boss is
	/// beaten. Every other NPC stays visible.
	/// </summary>
	internal static bool NPCShouldBeHidden(NPCName npc)
	{
		if (NPCController.Get(npc) != null)
		{
			return false;
		}
		if (npc == NPCName.eerieEhrid)
		{
			return EventChain_NullwhereTrail3.GetES() > EventChain_NullwhereTrail3.EventState.ehrid;
		}
		if (npc == NPCName.nullwhere_glarence)
		{
			return EventChain_NullwhereTrail3.GetES() > EventChain_NullwhereTrail3.EventState.glarence;
		}
		if (npc == NPCName.nullwhere_spookySteev)
		{
			return EventChain_NullwhereTrail3.GetES() > EventChain_NullwhereTrail3.EventState.bringBunglebuns;
		}
		return (npc == NPCName.howlingHowurb || npc == NPCName.dreadfulDreek) && EventChain_NullwhereTrail3.DefeatedPezboot();
	}

	/// <summary>
	/// Only the boss fight is overridden, with a win or lose cutscene in place of the normal
	/// post-battle dialogue.
	/// </summary>
	public override bool OverridePostBattleDialogue_Instance(NPCName whom, bool won)
	{
		if (whom == NPCName.nullwhere_boss)
		{
			if (won)
			{
				NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().persimmyPlayerWin);
			}
			else
			{
				NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().persimmyPlayerLose);
			}
			return true;
		}
		return false;
	}

	public override void AnySceneLoaded(SceneTag s)
	{
		// Entering the tower early jumps the state straight to meetPersimmyInTower without SetES.
		// No log or ESChanged runs, and the next check then plays the meeting in the same load.
		if (s == SceneTag.nullwhere_towerRoom && EventChain_NullwhereTrail3.GetES() < EventChain_NullwhereTrail3.EventState.meetPersimmyInTower)
		{
			ManagerSingleton<QuestManager>.I().nullwhere_state = EventChain_NullwhereTrail3.EventState.meetPersimmyInTower;
		}
		if (s == SceneTag.nullwhere_towerRoom && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.meetPersimmyInTower)
		{
			ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().nullwhere_defeatPezboot, true);
			this.SetES(EventChain_NullwhereTrail3.EventState.metPersimmyInTower);
			NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetPersimmy);
		}
		// Rebuilds the companion for the current step on every trail load. After foundOogum it
		// waits for Nibby and hands it over.
		if (s == SceneTag.nullwhereTrail)
		{
			if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.findOogum)
			{
				this.SpawnOogum();
			}
			if (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.foundOogum)
			{
				this.SpawnOogum();
				this.OogumFollow(false);
			}
			if (EventChain_NullwhereTrail3.GetES() > EventChain_NullwhereTrail3.EventState.foundOogum)
			{
				base.StartCoroutine(this.OogumForNibby());
			}
		}
		// insideBadgetownTower is included so a reload before the cutscene ends replays it.
		// AllDone runs before the fade.
		if (s == SceneTag.badgetownTowerRoom && (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.runToBadgetownTower || EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.tinstleCutscene || EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.insideBadgetownTower))
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.insideBadgetownTower);
			NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().nullwhere_insideBadgetownTower);
			NewCutsceneSystem.instance.endAction_beforeFade += this.AllDone;
		}
	}

	/// <summary>
	/// Polls once per frame until Nibby's controller exists, because ReleaseOogum needs that NPC as
	/// the follow target.
	/// </summary>
	private IEnumerator OogumForNibby()
	{
		while (NPCController.Get(NPCName.nullwhere_nibby) == null)
		{
			yield return null;
		}
		this.SpawnOogum();
		// Adds the FollowBaby that ReleaseOogum then retargets from the player to Nibby.
		this.OogumFollow(false);
		this.ReleaseOogum();
		yield break;
	}

	/// <summary>
	/// Finishes the town project and the tower quest, then sets done before ending the chain so the
	/// final state is recorded.
	/// </summary>
	private void AllDone()
	{
		TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower, true).BeDone();
		ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().nullwhere_badgetownTower.questData);
		this.SetES(EventChain_NullwhereTrail3.EventState.done);
		EventChainHelper.EndEC(EventChainType.newNullwhere, this);
	}

	/// <summary>
	/// Switches the next scene transition to a 1 s alpha fade with the simplest walk, so the
	/// arrival cutscene starts from a plain fade.
	/// </summary>
	private void OverrideSceneTransitionForCutscene()
	{
		ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I().sceneTransition._fifoTime = 1f;
		ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
		ServiceSingleton<GameManager>.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
	}

	/// <summary>
	/// Uses the same state conditions as AnySceneLoaded's tower-room cutscenes, so the transition
	/// is changed only for loads that will play one.
	/// </summary>
	public override void SceneBeganLoad(SceneTag s)
	{
		if (s == SceneTag.nullwhere_towerRoom && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.meetPersimmyInTower)
		{
			this.OverrideSceneTransitionForCutscene();
		}
		if (s == SceneTag.badgetownTowerRoom && (EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.runToBadgetownTower || EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.tinstleCutscene || EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.insideBadgetownTower))
		{
			this.OverrideSceneTransitionForCutscene();
		}
	}

	/// <summary>
	/// A grave battle in the scene is handled first. Any loss returns here, and a won grave battle
	/// completes it and returns. Only a won battle outside a grave battle reaches the chain switch
	/// below.
	/// </summary>
	public override void ReturnedFromBattle_Instance(bool won)
	{
		GraveSecret graveSecret = GameObject.FindObjectOfType<GraveSecret>();
		if (graveSecret != null)
		{
			if (!won)
			{
				if (graveSecret && graveSecret.doingGraveBattle)
				{
					graveSecret.BattleLost();
				}
				return;
			}
			if (graveSecret && graveSecret.doingGraveBattle)
			{
				graveSecret.SetCompleted();
				return;
			}
		}
		NPCName nPCName = ManagerSingleton<OobletManager>.I().playerLastBattledWhom;
		// Advances only when the last opponent matches the current step. For example, at glarence
		// beating Howurb again changes nothing, while beating Glarence moves on to nibby.
		switch (EventChain_NullwhereTrail3.GetES())
		{
		case EventChain_NullwhereTrail3.EventState.howurb:
			if (nPCName == NPCName.howlingHowurb)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.glarence);
				return;
			}
			break;
		case EventChain_NullwhereTrail3.EventState.glarence:
			if (nPCName == NPCName.nullwhere_glarence)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.nibby);
				return;
			}
			break;
		case EventChain_NullwhereTrail3.EventState.dreek:
			if (nPCName == NPCName.dreadfulDreek)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.spookySteev);
				return;
			}
			break;
		case EventChain_NullwhereTrail3.EventState.ehrid:
			if (nPCName == NPCName.eerieEhrid)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.scalissa);
				return;
			}
			break;
		case EventChain_NullwhereTrail3.EventState.meetPersimmyInTower:
		case EventChain_NullwhereTrail3.EventState.metPersimmyInTower:
			if (nPCName == NPCName.nullwhere_boss)
			{
				this.SetES(EventChain_NullwhereTrail3.EventState.defeatedPezboot);
				// A lighting failure is reported and swallowed, so the quest completion below
				// still runs.
				try
				{
					this.ChangeNullwhereLighting();
				}
				catch (Exception ex)
				{
					DebugGUI.OobletsException("post-battle-nullwhere 0", ex, false, false, string.Empty);
				}
				ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().nullwhere_defeatPezboot.questData);
				return;
			}
			break;
		}
	}

	/// <summary>
	/// If the scene has no LightingSystem, the call throws and is reported instead of propagating.
	/// </summary>
	private void ChangeNullwhereLighting()
	{
		try
		{
			LightingSystem lightingSystem = GameObject.FindObjectOfType<LightingSystem>();
			lightingSystem.FetchAppropriateLightingSettings(false);
		}
		catch (Exception ex)
		{
			DebugGUI.OobletsException("post-battle-nullwhere 1", ex, false, false, string.Empty);
		}
	}

	/// <summary>
	/// Finishing the find quest moves on to dreek and hands the companion to Nibby. Finishing the
	/// bunglebuns quest opens the ehrid step.
	/// </summary>
	public override void QuestCompleted_Instance(QuestStatus qs)
	{
		if (qs.questData == EventLibrary.Get().nullwhere_findOogum.questData)
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.dreek);
			this.ReleaseOogum();
		}
		if (qs.questData == EventLibrary.Get().nullwhere_bunglebuns.questData)
		{
			this.SetES(EventChain_NullwhereTrail3.EventState.ehrid);
		}
	}

	private static bool NullwhereScene()
	{
		return ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.nullwhereTrail || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.nullwhere_towerRoom;
	}

	/// <summary>
	/// Returns true to block conversation. The first check blocks every NPC in the trail or tower
	/// scenes for which no override dialogue is found. Ehrid, Steev and Glarence are only talkable
	/// during their own step. The natives stay blocked until the boss is beaten.
	/// </summary>
	public static bool DisallowDialogue_S(NPCName whom)
	{
		if (WorldEventChain.OverrideDialogue(whom) == null && EventChain_NullwhereTrail3.NullwhereScene())
		{
			return true;
		}
		if (whom == NPCName.nullwhere_scalissa)
		{
			// Blocks Scalissa up to and including her step, so her scene only starts through the
			// trigger in SceneUpdate_Nullwhere.
			return (EventChain_NullwhereTrail3.EventState.scalissa >= EventChain_NullwhereTrail3.GetES()) ? true : false;
		}
		if (whom == NPCName.nullwhere_nibby && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.nibby)
		{
			return true;
		}
		if (whom == NPCName.nullwhere_native1 || whom == NPCName.nullwhere_native3)
		{
			return (EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.defeatedPezboot) ? false : true;
		}
		if (whom == NPCName.nullwhere_boss && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.defeatedPezboot)
		{
			return true;
		}
		if (whom == NPCName.eerieEhrid && EventChain_NullwhereTrail3.GetES() != EventChain_NullwhereTrail3.EventState.ehrid)
		{
			return true;
		}
		if (whom == NPCName.nullwhere_spookySteev && EventChain_NullwhereTrail3.GetES() != EventChain_NullwhereTrail3.EventState.spookySteev)
		{
			return true;
		}
		if (whom == NPCName.nullwhere_glarence && EventChain_NullwhereTrail3.GetES() != EventChain_NullwhereTrail3.EventState.glarence)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Applies only in the three Nullwhere scenes. The numeric indexes point into the template's
	/// nonDefaultDialogues array, so reordering that array changes who says what. Slot 11 is shared
	/// by Nilda, the natives and Nibby after the boss is beaten.
	/// </summary>
	public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
	{
		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.nullwhereTrail && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.nullwhere_legacy && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.nullwhere_towerRoom)
		{
			return null;
		}
		switch (whom)
		{
		case NPCName.nullwhere_nilda:
			if (EventChain_NullwhereTrail3.DefeatedPezboot())
			{
				return this.ET().nonDefaultDialogues[11];
			}
			return this.ET().nonDefaultDialogues[0];
		case NPCName.nullwhere_native1:
		case NPCName.nullwhere_native3:
			if (EventChain_NullwhereTrail3.DefeatedPezboot())
			{
				return this.ET().nonDefaultDialogues[11];
			}
			return null;
		case NPCName.howlingHowurb:
			if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.howlingHowurb))
			{
				return this.ET().NonDefaultDialogue("howurb_nullwhere_battle");
			}
			return this.ET().NonDefaultDialogue("howurb_nullwhere_return");
		case NPCName.nullwhere_glarence:
			return this.ET().nonDefaultDialogues[2];
		case NPCName.nullwhere_nibby:
			if (EventChain_NullwhereTrail3.DefeatedPezboot())
			{
				return this.ET().nonDefaultDialogues[11];
			}
			return this.ET().nonDefaultDialogues[3];
		case NPCName.dreadfulDreek:
			if (EventChain_NullwhereTrail3.PlayerHasNotDefeatedNPC(NPCName.dreadfulDreek))
			{
				return this.ET().NonDefaultDialogue("dreek_nullwhere_battle");
			}
			return this.ET().NonDefaultDialogue("dreek_nullwhere_return");
		case NPCName.eerieEhrid:
			return this.ET().nonDefaultDialogues[5];
		case NPCName.nullwhere_spookySteev:
			return this.ET().nonDefaultDialogues[6];
		case NPCName.nullwhere_scalissa:
			return this.ET().nonDefaultDialogues[7];
		case NPCName.nullwhere_boss:
			if (EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.nearlyDone)
			{
				return this.ET().nonDefaultDialogues[10];
			}
			return this.ET().nonDefaultDialogues[8];
		case NPCName.wilba:
			return this.ET().nonDefaultDialogues[9];
		default:
			return null;
		}
	}

	public static bool DefeatedPezboot()
	{
		return EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.defeatedPezboot;
	}

	/// <summary>
	/// Relies on enum order. At state glarence, Howurb counts as beaten (glarence &gt; howurb) but
	/// Glarence does not. Any NPC not listed returns true.
	/// </summary>
	public static bool PlayerHasNotDefeatedNPC(NPCName whom)
	{
		switch (whom)
		{
		case NPCName.howlingHowurb:
			return EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.howurb;
		case NPCName.nullwhere_glarence:
			return EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.glarence;
		case NPCName.dreadfulDreek:
			return EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.dreek;
		case NPCName.eerieEhrid:
			return EventChain_NullwhereTrail3.GetES() <= EventChain_NullwhereTrail3.EventState.ehrid;
		default:
			return true;
		}
	}

	internal static bool CreepCultMoved()
	{
		// True once the tower is entered, when in portForward, or when portForward is set in the
		// visited-scenes list.
		bool portForwardReached = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.portForward || HelperMonkey.SafeFetch<bool>((int)SceneTag.portForward, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn);
		return EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.insideBadgetownTower || portForwardReached;
	}

	public EventTemplate ET()
	{
		return EventLibrary.Get().nullwhere;
	}

	/// <summary>
	/// True from nearlyDone until the chain is done, unless the tower project is already finished.
	/// </summary>
	public override bool IsAlmostFinished()
	{
		return EventChain_NullwhereTrail3.GetES() >= EventChain_NullwhereTrail3.EventState.nearlyDone && EventChain_NullwhereTrail3.GetES() != EventChain_NullwhereTrail3.EventState.done && !TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower, true).IsDone();
	}

	/// <summary>
	/// Set by InitializeEventChain.
	/// </summary>
	public static EventChain_NullwhereTrail3 instance;

	/// <summary>
	/// Declaration order is the story order. Every &lt;, &lt;=, &gt; and &gt;= check above depends
	/// on it, so a value inserted mid-list shifts all of them.
	/// </summary>
	public enum EventState
	{
		none,
		meetNilda,
		howurb,
		glarence,
		nibby,
		findOogum,
		foundOogum,
		dreek,
		spookySteev,
		bringBunglebuns,
		ehrid,
		scalissa,
		meetPersimmyInTower,
		metPersimmyInTower,
		defeatedPezboot,
		nearlyDone,
		tinstleCutscene,
		runToBadgetownTower,
		insideBadgetownTower,
		done
	}
}
