/*
 * Runs the scanner station where a creature is researched. Interacting either offers the scanner
 * town project, when it is only available, or, once it is active or beyond, calls Rugnolia over to
 * start her work dialogue. The static WhatOobletAreWeAboutToResearch fills the shared toResearch,
 * reward and figurineReward fields for the creature that WorldManager.ResearchOoblet reports as
 * not yet researched. Scan_Routine moves that creature onto the scan pad, waits four seconds,
 * returns it and appends a research record to WorldManager.rugnoliasResearch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using static WorldManager;

public class OobletScanner : MonoBehaviour, IInteractable
{
    public Transform dialogueHook;
    public Transform oobletHook;
    Transform _transform;

    /// <summary>
    /// Static, so the values prepared by WhatOobletAreWeAboutToResearch are shared by every scanner
    /// and are overwritten on each call.
    /// </summary>
    public static OobletStats toResearch;
    public static Reward reward;
    public static Reward figurineReward;

    public CameraSetting cameraSetting;
    public ParticleSystem woosh;

    void Awake()
    {
        _transform = transform;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
            i.completeAction += Scan;
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public static void WhatOobletAreWeAboutToResearch()
    {
        // The money reward is looked up by the integer value of the rarity, and the table covers
        // only values 0 to 2. For example, a rarity with value 1 gives 100.
        toResearch = WorldManager.ResearchOoblet.GetNonResearchedOoblet();
        reward = new Reward();
        reward.rewardType = Reward.RewardType.money;
        int[] moneys = new int[] { 50, 100, 300 };
        reward.quantity = moneys[(int)toResearch.rarity];
        figurineReward = new Reward();
        figurineReward.rewardType = Reward.RewardType.item;
        figurineReward.quantity = 1;
        figurineReward.item = FigurineLibrary.Get().GetFig(toResearch.oobletType.species, toResearch.rarity);

        // When FigurineLibrary has no figurine for this species and rarity, figurineReward is set
        // to null. Readers of it must allow for that.
        if (figurineReward.item == null)
        {
            figurineReward = null; //should never happen anyways
        }
    }

    #region Forced Materials
    //Dynamically loaded assets
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion

    public TownProjects.TownProjectStatus TPStatus1()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.scanner).Status;
    }

    public void Scan(PlayerInteraction i)
    {
        // The status is compared with >= against active, so this relies on the enum order. A
        // status that is neither available nor at or past active does nothing.
        if(TPStatus1() == TownProjects.TownProjectStatus.available)
        {
            UI_TinstleTaskInitiate uiTinstleTask = ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>();
            uiTinstleTask.Init(TownProjects.TownProjectTag.scanner, _transform);
            // Subscribing BeginScanTP means the town project only starts if the task panel later
            // fires its action.
            UI_TinstleTaskInitiate.instance.action += BeginScanTP;
        }
        else if(TPStatus1() >= TownProjects.TownProjectStatus.active)
            Scan();
    }

    public void BeginScanTP()
    {
        TownProjectState.Get(TownProjects.TownProjectTag.scanner).Begin();
    }

    public void Scan()
    {
        // Rugnolia's controller must exist in the scene for her to walk over. Otherwise the player
        // only gets a short "not around" message signed with her name.
        if(NPCController.Get(NPCName.rugnolia) != null)
        {
            StartCoroutine(GetRugnoliaOverHere());
        }
        else
        {
            string n = StaticNPCData.Get(NPCName.rugnolia).npcName_obj;
            TextObject tt = TextObject.Create(
                "miscDialogue/notAround",
                "I'm not around right now, come back later - {0}",
                "merchant");
            ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().
                ShowText(tt.ToString(n), true, 700);
        }
    }

    public IEnumerator GetRugnoliaOverHere()
    {
        // The game enters cutscene state before she walks, so the player can't interact while she
        // is on her way.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        NPCController npc = NPCController.Get(NPCName.rugnolia);
        // Her stand point is cleared so that her own schedule doesn't pull her back while she
        // walks to dialogueHook.
        NPCStatus.Get(NPCName.rugnolia).standPoint = null;
        npc.WalkToHere(dialogueHook);
        OobletManager.Timeout tm = new OobletManager.Timeout();
        // The loop waits one frame at a time and stops when she arrives or when the Timeout
        // reports it has passed 20. Without that limit, a blocked path would hold the cutscene
        // forever.
        while (!npc.ReachedTarget() && !tm.TimedOut(20))
        {
            yield return null;
        }

        NPCMovementManager.HookUsingJustInteractionHook(dialogueHook.GetComponent<InteractionHook>(), NPCName.rugnolia);

        // Her work dialogue is forced to the front of the talk order, so the cutscene dialogue
        // that starts next uses it.
        DialogueHandler.HijackTalkyOrder(StaticNPCData.Get(NPCName.rugnolia).workDialogue);
        DialogueHandler.I().BeginCutsceneDialogue(NPCName.rugnolia, DialogueHandler.ZoomType.none);
    }

    public IEnumerator Scan_Routine()
    {
        CameraLerp.InstantSwitch(oobletHook, cameraSetting);

        // The creature is fetched again here rather than read from toResearch.
        OobletStats oob = WorldManager.ResearchOoblet.GetNonResearchedOoblet();
        
        OobletAccessory oobmobile = null;
        // Only the first car-type accessory is taken off, and its visuals are refreshed so the
        // creature is shown without it while being scanned.
        for (int i = 0; i < oob.accessories.Count; i++)
        {
            OobletAccessory acc = oob.accessories[i];
            if (acc.type == OobletAccessory.AccessoryType.car)
            {
                oobmobile = acc;
                oob.accessories.RemoveAt(i);
                oob.RefreshAccessoryVisuals();
                break;
            }
        }

        try
        {
            OobletController oobController = oob.OC();
            // The original position is kept so the creature can be put back where it stood after
            // the four-second wait.
            Vector3 origPos = oobController.transform.position;
            oobController.GetComponent<FollowBaby>().doFollow = false;
            oobController.DisableForBeingMovedInCode();
            oobController.transform.position = oobletHook.position;
            oobController.transform.rotation = oobletHook.rotation;

            Player.instance.Teleport(_transform.Find("playerHook"));
            woosh.Play();

            oobController.PlayStarjump();
            ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().scanner, oobletHook.position);

            float waitTime = 4f;
            yield return new WaitForSeconds(waitTime); // wait until the animation gets to the stuff you want to

            oobController.transform.position = origPos;
            oobController.ResumeNavMeshAgentControl();
            oobController.GetComponent<FollowBaby>().doFollow = true;
            // The research record is added only after the wait, so a run that ends earlier records
            // nothing.
            ResearchThisOoblet(oob);
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.scanOoblet);

            string s1 = TextObject.Create("UI_misc/scanComplete",
                "{0} scan complete",
                "").ToString(oob.oobletType.visualName_obj);
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(s1, 100f, 
                "", 3, 0f, AudioLibrary.Get().scanComplete); // the part where it displays which ooblet we scanned
        }
        finally
        {
            // The car is appended rather than reinserted, so it ends up last in the accessories
            // list instead of at its old index.
            if (oobmobile != null)
            {
                oob.accessories.Add(oobmobile);
                oob.RefreshAccessoryVisuals();
            }
        }


    }

    /// <summary>
    /// Creates the research list on first use, then appends one species and rarity record. Scanning
    /// the same creature twice adds two records.
    /// </summary>
    void ResearchThisOoblet(OobletStats oob)
    {
        if(ManagerSingleton<WorldManager>.I().rugnoliasResearch == null)
            ManagerSingleton<WorldManager>.I().rugnoliasResearch = new List<ResearchOoblet>();

        ResearchOoblet ro = new ResearchOoblet();
        ro.species = oob.oobletType.species;
        ro.rarity = oob.rarity;
        ManagerSingleton<WorldManager>.I().rugnoliasResearch.Add(ro);
    }
}
