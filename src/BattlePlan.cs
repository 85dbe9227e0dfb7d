/*
 * Describes a battle before it starts: the opponents, which of them exist only for the battle, the
 * battle type, the NPC and the tournament stage. Most CreateBattlePlan variants first log the
 * player's position into locationLogs, then fill plannedOpponents and spawnJustForBattle as
 * parallel arrays of equal length. The preview methods lay out a challenge prefab, spawn or walk
 * opponents onto its markers and attach indicator arrows. Cancel, Cancel_Version2 and
 * EveryoneReturn undo that by ending the arrows, removing or releasing opponents and restoring
 * logged positions. BattleHandler_NewStuff reads ChallengingBattle and npcName when forming teams.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BattlePlan
{
	public enum BattleType
	{
		voluntaryWild,
		npc,
		aggressiveWild,
		tournament,
		specialWild,
		ochServer,
	}

	public BattleableOoblet [] plannedOpponents;
	
	public BattleableOoblet[] plannedPlayers;

	/// <summary>
	/// Parallel to plannedOpponents. It is true where the opponent's world object is created only
	/// for this battle, so cancelling destroys it or sends it home instead of handing it back to
	/// its herder.
	/// </summary>
	public bool[] spawnJustForBattle;

	public BattleType battleType = BattleType.voluntaryWild;

	public Tournament.PlayStyle playStyle;
	
	public Transform previewPositionHooks;

	public NPCController npc;
	public NPCName npcName;

	public static TextObject battleMsg ;
	public static TextObject newMoveEarn ;

	const bool debug = false;

	/// <summary>
	/// Positions recorded before the battle, so EveryoneReturn can put the player and logged
	/// ooblets back. Each plan variant replaces the list.
	/// </summary>
	public List<LocationLogger> locationLogs;

	/// <summary>
	/// Indicator arrows made by CreateArrows, one per opponent slot, and ended by EndSFS.
	/// </summary>
	SimpleFollow[] sfs;

    /// <summary>
    /// Starts at -1 and is only assigned by CreateBattlePlan_Tournament.
    /// </summary>
    public int tournamentStage = -1;

	public static void LocalizeStrings()
	{
		// {0} receives the highlighted opponent name supplied by GetMsg.
		battleMsg = TextObject.Create ("UI_General/battleMsgConfirmation", "Dance challenge from {0}!");
		newMoveEarn = TextObject.Create ("UI_General/battle_newMove", "{0} got a new move!");
	}

	/// <summary>
	/// Each step has its own try, so a failure is logged through DebugGUI and the later steps still
	/// run. The stage picks which tournament ooblet indices fight: stage 0 uses index 0, stage 1
	/// uses 1 and 2, and stage 2 uses 3, 4 and 5. numberOfParticipants must match that count, or
	/// the method returns before filling opponents or setting npcName.
	/// </summary>
	public void CreateBattlePlan_Tournament(NPCName npcN, int numberOfParticipants, int stage, Tournament tournament)
	{
        try
        {
            locationLogs = new List<LocationLogger>();
            LocationLogger.LogThis(Player.instance, locationLogs);
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception a", e);
        }



        try
        {
            battleType = BattlePlan.BattleType.tournament;
            tournamentStage = stage;
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception b", e);
        }

        try
        {
            // The play style comes from the first entry of the world manager's tournament list,
            // whatever the stage.
            playStyle = ManagerSingleton<WorldManager>.I().tournamentPlayStyles[0];

            StaticNPCData npcData = StaticNPCData.Get(npcN);
        }
        catch (Exception e)
	    {
		    DebugGUI.OobletsException("tournament exception c", e);
	    }

        try
        {
            plannedOpponents = new BattleableOoblet[numberOfParticipants];
            spawnJustForBattle = new bool[plannedOpponents.Length];
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception d", e);
        }

        int[] oobsToUse = null;
        switch (stage)
        {
            case 0:
            {
                oobsToUse = new int[1] { 0 };

            } break;

            case 1:
            {
                oobsToUse = new int[2] { 1, 2 };

            } break;

            case 2:
            {
                oobsToUse = new int[3] { 3, 4, 5 };

            } break;
				
			default:
			{
				DebugGUI.OobletsException("why is stage: " + stage, null, false);
			} break;

        }

        try
        {
            // For example, stage 1 with numberOfParticipants 3 returns here and leaves all three
            // opponent slots null.
            if (oobsToUse.Length != numberOfParticipants)
            {
                Debug.LogError("uh oh spaghettio");
                return;
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception e", e);
        }

        try
        {
            for (int i = 0; i < oobsToUse.Length; i++)
            {
                int oobIndex = -1;

                try
                {
                    oobIndex = oobsToUse[i];
                }
                catch (Exception e)
                {
                    DebugGUI.OobletsException("tournament exception f", e);
                }

                try
                {
                    plannedOpponents[i] = new BattleableOoblet(tournament.ooblets[oobIndex], 1, BattleableOoblet.BattleOobletType.npcOoblet);
                }
                catch (Exception e)
                {
                    DebugGUI.OobletsException("tournament exception g", e);
                }
                try
                {
                    // Tournament opponents are reset to level 0 after construction.
                    plannedOpponents[i].oob.level = 0;
                }
                catch (Exception e)
                {
                    DebugGUI.OobletsException("tournament exception h", e);
                }
                try
                {
                    spawnJustForBattle[i] = true;

                }
                catch (Exception e)
                {
                    DebugGUI.OobletsException("tournament exception i", e);
                }
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception j", e);
        }

        try
        {
            this.npcName = npcN;
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("tournament exception k", e);
        }
    }

    /// <summary>
    /// Returns true for npc and tournament battles, or for any type when shouldBeChallengingBattle
    /// is set. BattleHandler_NewStuff passes the result into BattleTeam.CreateDeck.
    /// </summary>
    internal bool ChallengingBattle()
	{
		bool challenging = false;

		if (battleType == BattleType.npc)
		{
			challenging = true;
		}
		if (battleType == BattleType.tournament)
		{
			challenging = true;
		}

        if (shouldBeChallengingBattle)
        {
			challenging = true;
        }

        return challenging;
    }

    public bool isTutorial;
    /// <summary>
    /// Forces ChallengingBattle to true whatever the battle type.
    /// </summary>
    public bool shouldBeChallengingBattle;

	/// <summary>
	/// Builds opponents from templates. The first becomes the primary aggressor and the rest become
	/// wild friends. ooblets needs at least numberOfParticipants entries.
	/// </summary>
	public void CreateBattlePlan_ForceEvent (int numberOfParticipants, BattleTestHelper.OobletTemplateHelper[] ooblets, BattleType newBattleType = BattleType.specialWild)
	{
		locationLogs = new List<LocationLogger>();
		LocationLogger.LogThis(Player.instance, locationLogs);
		

		battleType = newBattleType;

		plannedOpponents = new BattleableOoblet[numberOfParticipants];
		spawnJustForBattle = new bool[plannedOpponents.Length];

		for (int i = 0; i < numberOfParticipants; i++)
		{
			plannedOpponents[i] = new BattleableOoblet(ooblets[i].GetStats(), 1, (i == 0 ? BattleableOoblet.BattleOobletType.primaryAgressor : BattleableOoblet.BattleOobletType.wildFriend));
			plannedOpponents[i].oob.level = 0;
			spawnJustForBattle[i] = true;
		}
	}

	
	/// <summary>
	/// NPC battle. The count from NumberOfParticipants is capped at the NPC's roster size: a player
	/// with 4 ooblets against an NPC with 3 gets 3 opponents, taken in roster order.
	/// </summary>
	public void CreateBattlePlan (NPCName whom, bool incClone)
	{
		locationLogs = new List<LocationLogger>();
		LocationLogger.LogThis(Player.instance, locationLogs);
		

		battleType = BattleType.npc;

		int numberOfParticipants = NumberOfParticipants(whom, null);
				
		StaticNPCData data = StaticNPCData.Get(whom);


        if (numberOfParticipants > data.ooblets.Length)
        {
            numberOfParticipants = data.ooblets.Length;
        }
		
		plannedOpponents = new BattleableOoblet[numberOfParticipants];
		spawnJustForBattle = new bool[plannedOpponents.Length];
		
		for (int i = 0; i < numberOfParticipants; i++)
		{
			plannedOpponents[i] = new BattleableOoblet(data.ooblets[i].GetStats(), 1, BattleableOoblet.BattleOobletType.npcOoblet);
			spawnJustForBattle[i] = true;
		}
		npcName = whom;
		// incClone also places a duplicate NPC at the preview hook through HookCloneNPC.
		if (incClone)
		{
			HookCloneNPC(whom);
		}
	}

	

	/// <summary>
	/// spawnJustForBattle is allocated here. Only the engaged ooblet (entry 0) already exists in the
	/// herd; the teammates the herd log adds are spawned just for the battle.
	/// </summary>
	public void CreateBattlePlan (OobletStats srcOoblet, HerdLog herd)
	{
		locationLogs = new List<LocationLogger>();
		LocationLogger.LogThis(Player.instance, locationLogs);
		

        battleType = BattleType.voluntaryWild;
        // The opponent count here is the length of the herd's deck, not NumberOfParticipants.
        OobletStats[] deck = herd.GetBattleOpponents(srcOoblet);
        plannedOpponents = new BattleableOoblet[deck.Length];
        spawnJustForBattle = new bool[plannedOpponents.Length];
        for (int i = 0; i < deck.Length; i++)
        {
            plannedOpponents[i] = new BattleableOoblet(deck[i], 1, i == 0 ? BattleableOoblet.BattleOobletType.primaryAgressor : BattleableOoblet.BattleOobletType.wildFriend);
            spawnJustForBattle[i] = i > 0;
        }
	}

    /// <summary>
    /// Shrine battle. Slot 0 is srcOoblet, marked as coming from a shrine, and the other slots are
    /// random level-1 starter moblets. Unlike the other variants, it immediately builds the preview
    /// hooks, walks the opponents into place and adds arrows.
    /// </summary>
    public void CreateBattlePlan_TreabieShrine(OobletStats srcOoblet)
    {
		bool altout_BribeMe = false;

		bool shrineOoblet = true;

		locationLogs = new List<LocationLogger>();
		LocationLogger.LogThis(Player.instance, locationLogs);

		battleType = BattleType.voluntaryWild;

		int numberOfParticipants = NumberOfParticipants(NPCName.nobody, null);

		// One roll covers all friends: a 30 in 100 chance that they share srcOoblet's species.
		// Otherwise each friend's species is drawn separately through GetRandomFriendOf.
		bool sameSpecies = HelperMonkey.PercentBasedChance(30f, 100f);
		
		plannedOpponents = new BattleableOoblet[numberOfParticipants];
		spawnJustForBattle = new bool[plannedOpponents.Length];

		// the shrine
		plannedOpponents[0] = new BattleableOoblet(srcOoblet, 1, shrineOoblet ? BattleableOoblet.BattleOobletType.primaryWild_fromShrine : BattleableOoblet.BattleOobletType.primaryAgressor);
		
		
		for (int i = 1; i < numberOfParticipants; i++)
		{
			OobletStats os = sameSpecies ? OobletLibrary.Get().GetRandomStarterMobletStats(srcOoblet.oobletType.species, true) : OobletLibrary.Get().GetRandomStarterMobletStats(GetRandomFriendOf(srcOoblet.oobletType.species), true);
			plannedOpponents[i] = new BattleableOoblet(os, 1, BattleableOoblet.BattleOobletType.wildFriend);

			plannedOpponents[i].oob.level = 1;
			spawnJustForBattle[i] = true;
		}

        if (!altout_BribeMe)
        {
            GetPreviewPositionHooks();

            SendErryone();
            CreateArrows();
        }
	}



	/// <summary>
	/// Restores each logged transform in logging order. An exception stops the loop and is only
	/// logged, so entries after it stay where they are.
	/// </summary>
	public void EveryoneReturn()
	{
		try 
		{
			// Nothing to restore when no plan method has run yet.
			if (locationLogs == null) return;
			
			for (int i = 0; i < locationLogs.Count; i++)
			{	
				locationLogs[i].ReturnToOriginal();
			}
		}
		catch (System.Exception ex)
		{
			DebugGUI.OobletsException("cant teleport participants back", ex, false);
		}
	}

	/// <summary>
	/// Aggressive wild battle. It matches the shrine variant except that slot 0 is a primary
	/// aggressor, friends are level 0, and no preview movement starts here.
	/// </summary>
	public void CreateBattlePlan_Attack (OobletStats srcOoblet)
	{
		locationLogs = new List<LocationLogger>();
		LocationLogger.LogThis(Player.instance, locationLogs);


		battleType = BattleType.aggressiveWild;

		int numberOfParticipants = NumberOfParticipants(NPCName.nobody, null);

        bool sameSpecies = HelperMonkey.PercentBasedChance(30f, 100f);
		plannedOpponents = new BattleableOoblet[numberOfParticipants];
        spawnJustForBattle = new bool[plannedOpponents.Length];
		
		plannedOpponents[0] = new BattleableOoblet(srcOoblet, 1, BattleableOoblet.BattleOobletType.primaryAgressor);

		
		for (int i = 1; i < numberOfParticipants; i++)
		{
			OobletStats os = sameSpecies ? OobletLibrary.Get().GetRandomStarterMobletStats(srcOoblet.oobletType.species, true) : OobletLibrary.Get().GetRandomStarterMobletStats(GetRandomFriendOf(srcOoblet.oobletType.species), true);

			plannedOpponents[i] = new BattleableOoblet(os, 1, BattleableOoblet.BattleOobletType.wildFriend);
			
			plannedOpponents[i].oob.level = 0;
            spawnJustForBattle[i] = true;
		}
	}

	#region Preview
	
	/// <summary>
	/// Instantiates the challenge layout at hook, turned to the scene's orientation, and puts each
	/// opponent on the marker child with the same index. Any opponent without a controller is
	/// spawned first. Levels are set to 4 here, overwriting the values set by the plan methods.
	/// </summary>
	public void CreatePreviewScene (Transform hook)
	{
		Transform center = GameObject.Instantiate(BattleLibrary.Get().challengeLayoutPrefab).transform;
		center.transform.position = hook.position;
		center.transform.eulerAngles = new Vector3(0f,SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation, 0f);

		
		for (int i = 0; i < plannedOpponents.Length; i++)
		{
			plannedOpponents[i].oob.level = 4;	
			// Markers are matched by index, so the layout needs at least as many marker children
			// as there are opponents.
			Transform marker = center.Find("ooblets").GetChild(i);		

			OobletController oc = GetOobletController(i, marker);
			
			oc.OverrideIdle(OobletLibrary.Get().standardIdles[1], 1f);

			oc.NavAgent().speed = 5f;
		
			
			oc.Teleport(marker);
		}
				
		if (npcName != NPCName.nobody)
		{
			HookCloneNPC(npcName);
		}
	}
	
	#endregion

	/// <summary>
	/// Uses the hook named fallback when the found hook's object name differs from the requested
	/// one. Exceptions are logged, not thrown.
	/// </summary>
	public void HookCloneNPC(NPCName npcN)
	{
		try 
		{
			string str = "battlePreview_npc";

			InteractionHook spot = InteractionHook.Find(str);
			if (spot.gameObject.name != str) 
			{
				spot = InteractionHook.Find("fallback");
			}
			npc = ManagerSingleton<WorldManager>.I().GetDuplicateNPC(npcN, spot.transform, true);
			

			npc.Teleport(spot.transform);
			npc.duplicateNPC_interactionHook = spot;
		}
		catch (System.Exception ex)
		{
			DebugGUI.OobletsException("couldn't hook clone npc", ex, false);
		}
	}

	/// <summary>
	/// mamoonia_bryter always fights with its full roster. Otherwise the count is the herd's
	/// battleSize, or 6 with no herd, capped at the player's ooblet count. For example, herd size 3
	/// with 5 player ooblets gives 3, and a null player list gives 0.
	/// </summary>
	public static int NumberOfParticipants(NPCName npc, HerdLog herd)
	{
		if  (npc == NPCName.mamoonia_bryter) 
		{
			return StaticNPCData.Get(npc).ooblets.Length;
		}
		else
		{
			int playerOobletCount = ManagerSingleton<OobletManager>.I().playerOoblets == null ? 0 : ManagerSingleton<OobletManager>.I().playerOoblets.Count;
			
			int participants = (herd == null ? 6 : herd.battleSize);
			
			if (participants >= playerOobletCount)
			{
				participants = playerOobletCount;
			}
			
			return participants;
		}

	}

	public void CreateArrows()
	{
		// One arrow slot per opponent.
		sfs = new SimpleFollow[spawnJustForBattle.Length];
		
		for (int i = 0; i < spawnJustForBattle.Length; i++)
		{			
			SimpleFollow sf = GameObject.Instantiate(BattleLibrary.Get().indicatorArrow).GetComponent<SimpleFollow>();
			
			// Arrows follow each opponent's controller transform, so every opponent must already
			// be spawned.
			sf.target = plannedOpponents[i].oob.OC().transform;
			sf.Snap();
			
			sfs[i] = sf;
		}
	}

	/// <summary>
	/// Ends the arrows, destroys only ooblets spawned for this battle, returns logged participants
	/// and removes any cloned NPC. The destroy and return steps each catch their own failures, so
	/// the later steps still run.
	/// </summary>
	public void Cancel_Version2()
	{
		EndSFS();
		
		for (int i = 0; i < spawnJustForBattle.Length; i++)
		{
			try 
			{	
				if (spawnJustForBattle[i] && plannedOpponents[i].oob.OC() != null)
				{
					GameObject.Destroy(plannedOpponents[i].oob.OC().gameObject);
				}
			}
			catch (System.Exception ex)
			{
				DebugGUI.OobletsException("couldn't destroy ooblets created for just this battle", ex, false);
			}
		}
		


		try 
		{		
			EveryoneReturn();
		}
		catch (System.Exception ex)
		{
			DebugGUI.OobletsException("couldn't return particpants to their original locations", ex, false);
		}

		if (npc != null) 
		{
			GameObject.Destroy(npc.gameObject);
		}
	}

    /// <summary>
    /// Lighter cancel. Spawned opponents run home instead of being destroyed, and pre-existing ones
    /// go back to their herder's needTarget state. Logged positions and the cloned NPC are left as
    /// they are.
    /// </summary>
    public void Cancel()
    {
        EndSFS();

        if (spawnJustForBattle != null)
        {
            for (int i = 0; i < spawnJustForBattle.Length; i++)
            {
                if (spawnJustForBattle[i])
                {
                    if (plannedOpponents[i] != null && plannedOpponents[i].oob != null && plannedOpponents[i].oob.OC() != null)
                    {
                        plannedOpponents[i].oob.OC().RunHome();
                    }
                }
                else
                {
                    plannedOpponents[i].oob.GetOobOfType<SimpleHerder>().EnterState(SimpleHerder.State.needTarget);
                }
            }
        }
    }

    public void EndSFS()
    {
        if (sfs != null)
        {
            for (int i = 0; i < sfs.Length; i++)
            {
                if (sfs[i] != null)
                {
                    sfs[i].End();
                }
            }
        }
    }

    /// <summary>
    /// With one or three opponents, the first marker is the centre. Otherwise a new GameObject is
    /// placed halfway between the first two markers and returned to the caller.
    /// </summary>
    public Transform GetCenter()
    {
        if (spawnJustForBattle.Length == 1 || spawnJustForBattle.Length == 3)
        {
            return previewPositionHooks.Find("ooblets").GetChild(0);
        }
        else
        {
            Transform center = new GameObject().transform;
            center.rotation = previewPositionHooks.rotation;
            center.position = Vector3.Lerp(previewPositionHooks.Find("ooblets").GetChild(0).position, previewPositionHooks.Find("ooblets").GetChild(1).position, 0.5f);

            return center;
        }
    }

    public void GetPreviewPositionHooks()
    {
        previewPositionHooks = FindPositionHooks();
    }

    /// <summary>
    /// A pending overridePositionHook takes priority and is cleared here. Otherwise, random spots
    /// behind the player are retried until all three markers project onto ground, and the markers
    /// are moved to those points.
    /// </summary>
    public Transform FindPositionHooks()
    {
        Transform hook = GameObject.Instantiate(BattleLibrary.Get().challengeLayoutPrefab).transform;

        if (overridePositionHook != null)
        {
            hook.transform.position = overridePositionHook.position;
            hook.transform.eulerAngles = new Vector3(0f, SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation, 0f);
            overridePositionHook = null;
            return hook;
        }

        hook.transform.eulerAngles = new Vector3(0f, SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation, 0f);

        hook.position = Player.instance.transform.position;

        Vector3[] positions = FindPosition(hook);

        bool foundPositions = (positions != null);

        while (foundPositions == false)
        {
            positions = FindPosition(hook);
            foundPositions = (positions != null);
        }


        for (int i = 0; i < 3; i++)
        {
            hook.Find("ooblets").GetChild(i).position = positions[i];
        }

        return hook;
    }


    /// <summary>
    /// When set, the next FindPositionHooks call uses this transform's position, then clears it.
    /// </summary>
    public static Transform overridePositionHook;

    private Vector3[] FindPosition(Transform hook)
    {
        Vector3[] originalPositions = new Vector3[3];


        // The layout centre is 1.5 units behind the player, jittered within a radius of 1.
        hook.position = HelperMonkey.GetRandomPositionInsideRadius(Player.instance.transform.position - hook.forward * 1.5f, 1f);

        for (int i = 0; i < 3; i++)
        {
            Vector3 target = hook.transform.Find("ooblets").GetChild(i).position;
            Vector3 end;

            // If any marker fails to find a downward position, the whole attempt is rejected and
            // null is returned.
            if (HelperMonkey.I().FindDownwardPositionOnPath(target, 1000, out end, 0.25f))
            {
                originalPositions[i] = end;
            }
            else
            {
                return null;
            }
        }

        return originalPositions;
    }

    /// <summary>
    /// Pauses the ooblet's herder if it has one, then has it walk to its own marker at speed 5 with
    /// an idle override.
    /// </summary>
    public void SendMeHere(int oobletIndex)
    {
        OobletController controller = GetOobletController_Legacy(oobletIndex);

        SimpleHerder sh = controller.GetComponent<SimpleHerder>();

        if (sh != null)
        {
            sh.EnterState(SimpleHerder.State.paused);
        }

        
        controller.OverrideIdle(OobletLibrary.Get().standardIdles[1], 1f);

        controller.NavAgent().speed = 5f;

        controller.GoHere(previewPositionHooks.Find("ooblets").GetChild(oobletIndex), true);
    }

    public void SendErryone()
    {
        for (int i = 0; i < plannedOpponents.Length; i++)
        {
            SendMeHere(i);
        }
    }

    
    public OobletController GetOobletController(int index, Transform hook)
    {
        if (plannedOpponents[index].oob.OC() == null)
        {				
            plannedOpponents[index].oob.oobletType.SpawnOoblet(plannedOpponents[index].oob, hook.position, Quaternion.identity);       
        }
        
        return plannedOpponents[index].oob.OC();
    }

    /// <summary>
    /// Battle-only opponents spawn at the marker two slots further along, shifted one unit right,
    /// so the layout needs index+3 children. Every ooblet, spawned or not, is logged so
    /// EveryoneReturn can restore it.
    /// </summary>
    public OobletController GetOobletController_Legacy(int index)
    {
        if (spawnJustForBattle[index])
        {
            Vector3 spawn = previewPositionHooks.Find("ooblets").GetChild(index + 2).position + Vector3.right;

            plannedOpponents[index].oob.oobletType.SpawnOoblet(plannedOpponents[index].oob, spawn, Quaternion.identity);

        }

        LocationLogger.LogThis(plannedOpponents[index].oob.OC(), locationLogs);

        return plannedOpponents[index].oob.OC();
    }

    public string GetMsg()
    {
        // Uses the first opponent's name, highlighted in red rich text.
        string hl = GraphicsLibrary.Get().HighlightRichText(plannedOpponents[0].oob.oobletType.visualName_obj, "#FF6B6B");

        string str = battleMsg.ToString(hl);

        return str;
    }

    /// <summary>
    /// Picks uniformly among the species' friends, or returns none when the list is empty.
    /// </summary>
    public static OobletSpecies GetRandomFriendOf(OobletSpecies of)
    {
        OobletSpeciesData data = OobletLibrary.Get().GetOobletType(of);

        var friends = data.Friends;

        if (friends.Count != 0)
        {
            return friends[UnityEngine.Random.Range(0, friends.Count)];
        }

        return OobletSpecies.none;
    }
}
