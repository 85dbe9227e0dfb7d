/*
 * Turns dialogue "message" nodes into game actions through Unity's SendMessage. Msg records which
 * DialogueGroup sent the node, then either runs the action now or defers it until the game is back
 * in its normal state. MsgNow sends the node's text as a method name, either to this component or,
 * for event-chain nodes, to a scene object named in an "Object.Method" text. Most handlers wrap a
 * coroutine in DialogueYieldWhileRoutine, which runs it to the end and then moves the current
 * NPC's dialogue on. Handlers share sourceOfLastMessage and several cutscene prop fields, so
 * paired spawn and destroy calls must run in order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TownProjects;
using Badges;
using Minigames;
using System;

/// <summary>
/// Lazily created singleton MonoBehaviour whose public methods are the targets of dialogue
/// SendMessage calls, so a method's name and its single optional string parameter form its contract
/// with dialogue data.
/// </summary>
public class DialogueMessageReciever : MonoBehaviour
{
    #region Singleton
    private static DialogueMessageReciever instance;
    /// <summary>
    /// Creates a new GameObject carrying this component on first use. instance is assigned only
    /// here, so a copy of this component placed in a scene by other means is not returned.
    /// </summary>
    public static DialogueMessageReciever I()
    {
        if (instance == null) instance = new GameObject("DialogueMessageReciever").AddComponent<DialogueMessageReciever>();
        return instance;
    }
    #endregion

    /// <summary>
    /// Set on every Msg call. The quest handlers read its associatedQuest, so they act on the group
    /// that sent the most recent message.
    /// </summary>
    DialogueGroup sourceOfLastMessage;

    /// <summary>
    /// Cutscene objects kept between separate messages, so that one handler can spawn a prop and a
    /// later handler can animate or destroy it.
    /// </summary>
    GameObject oobnetVideoServerProp;
    GameObject cageKeyMesh;
    Transform caseParentTransform;
    GameObject articleMesh;
    GameObject stampQuad;
    GameObject heldArticle;
    GameObject heldSeal;
    
    GameObject paperParticle;
    GameObject singlePaper;
    GameObject statueObject;

    /// <summary>
    /// Entry point for a message node. The deferred path returns early because MsgWhenDialogueOver
    /// advances the dialogue itself; falling through would advance it a second time.
    /// </summary>
    public void Msg(DialogueGroup.DialogueNode node, DialogueGroup source)
    {
        sourceOfLastMessage = source;

        if (node.msg_performWhenDialogueOver)
        {
            StartCoroutine(MsgWhenDialogueOver(node));
            return;
        }
        // Exceptions from the handler are logged with the group name and node id, then rethrown so
        // the failure still reaches the dialogue caller.
        try
        {
            MsgNow(node);
        }
        catch(Exception e)
        {
            Debug.LogError("Expection in: " + source.name + " " + node.id);
            throw e;
        }
        // With msg_yieldDialogue false, the dialogue advances as soon as the handler returns.
        // Handlers wrapped in DialogueYieldWhileRoutine advance again when their routine ends, so
        // a node whose flag is false would move on both now and later.
        if (!node.msg_yieldDialogue) PerformNextNodeOfCurrentNPC(); //yield the next dialogue item if we're supposed to

    }
    /// <summary>
    /// Resolves the target and method from the node and dispatches it. Example: text "Door.Open"
    /// with msg_sendToEventChain set calls Open on the scene object named "Door"; without the flag,
    /// a method on this component named by the whole text is called.
    /// </summary>
    public void MsgNow(DialogueGroup.DialogueNode node)
    {
        GameObject msgObject = this.gameObject;
        string msgFunction =node.text;
        string msgParameter = node.msg_parameter;
        
        // Only the first two dot-separated pieces are used. If GameObject.Find finds nothing,
        // msgObject is null and SendMessage throws.
        if (node.msg_sendToEventChain)
        {
            msgFunction = node.text.Split('.')[1];
            msgObject = GameObject.Find(node.text.Split('.')[0]);
        }

        // An empty parameter uses the parameterless SendMessage; otherwise the string is passed as
        // the one argument, so parameterised handlers take exactly one string.
        if (node.msg_parameter == "")
        {
            msgObject.SendMessage(msgFunction);
        }
        else
        {
            msgObject.SendMessage(msgFunction, msgParameter);
        }
    }
    /// <summary>
    /// Advances the dialogue first, then waits until the game state is normal again, then runs the
    /// action. The effect therefore happens only after the conversation has ended.
    /// </summary>
    public IEnumerator MsgWhenDialogueOver(DialogueGroup.DialogueNode node)
    {
        PerformNextNodeOfCurrentNPC();
        yield return StartCoroutine(WhileDialogue());

        MsgNow(node);
    }
    #region CutsceneSystemMessageCalls
    /// <summary>
    /// With no scanner in the scene, the dialogue is advanced at once so it does not wait for a
    /// routine that never starts. This is the one handler here that passes true, so the camera
    /// target and setting captured before the scan are restored afterwards.
    /// </summary>
    public void BeginOobletScan()
    {
        OobletScanner scanner = FindObjectOfType<OobletScanner>();
        if (scanner == null)
        {
            PerformNextNodeOfCurrentNPC();
            return;
        }
        StartCoroutine(DialogueYieldWhileRoutine(scanner.Scan_Routine(), true));
    }
    public void Cutscene_LookAtScanner()
    {
        // The camera is not restored when this ends, so it stays on the scanner view for the rest
        // of the dialogue.
        StartCoroutine(DialogueYieldWhileRoutine(LookAtScannerRoutine(), false));
    }
    public void OpenPortForwardCheatSheet()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenPortforwardCheatSheet_R(), false));
    }
    /// <summary>
    /// GetPanel opens the cheat screen; the loop then polls its static instance each frame and ends
    /// once the panel has cleared it.
    /// </summary>
    private IEnumerator OpenPortforwardCheatSheet_R()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeCheatScreen>();

        while (UI_ArcadeCheatScreen.instance != null)
        {
            yield return null;
        }
    }
    private IEnumerator LookAtScannerRoutine()
    {
        GameObject camHook = GameObject.Find("scannerCamHook");
        // The 2 second hold runs whether or not the camera hook was found.
        if (camHook != null) CameraLerp.InstantSwitch(camHook.transform, "lernery_lookAtScanner");
        yield return new WaitForSeconds(2);
    }
    /// <summary>
    /// "giftA" and "giftB" select gift baskets; any other value must parse as 0, 1 or 2 to index
    /// the export crates. A non-number throws FormatException and an index outside that range
    /// throws IndexOutOfRangeException. The openTownHall start value is overwritten in every
    /// branch.
    /// </summary>
    public void GiveExportCrateReward(string which)
    {
        TownProjectTag tagOfAssociatedExportCrate = TownProjectTag.openTownHall;
        bool isGiftBasket = false;

        switch (which)
        {
            case "giftA": tagOfAssociatedExportCrate = TownProjectTag.giftBasketA; isGiftBasket = true; break;
            case "giftB": tagOfAssociatedExportCrate = TownProjectTag.giftBasketB; isGiftBasket = true; break;
            default:        
                int exportIndex = int.Parse(which);
                tagOfAssociatedExportCrate = new TownProjectTag[]
                {
                    TownProjectTag.legacy_exportCrateA,
                    TownProjectTag.legacy_exportCrateB,
                    TownProjectTag.legacy_exportCrateC
                }[exportIndex];
                break;
        }

        ItemLibrary.ItemAndAmountGroup cost = TownProject.Get(tagOfAssociatedExportCrate).ItemCost();

        // The money reward equals the crate's item cost valued at merchant gummy prices. Example:
        // 3 of an item priced 10 plus 2 of an item priced 5 gives 3*10 + 2*5 = 40 gummies.
        int gummyCost = 0;
        for(int i = 0; i < cost.items.Length; i++)
        {
            gummyCost += cost.items[i].itm.MerchantPrice(PurchaseHook.Currency.gummies) * cost.items[i].amount;
        }

        // Gift baskets get a second slot for one token item on top of the money; export crates get
        // money only.
        Reward[] rwds = new Reward[isGiftBasket ? 2 : 1];
        rwds[0] = new Reward();
        rwds[0].rewardType = Reward.RewardType.money;
        rwds[0].quantity = gummyCost;

        if(isGiftBasket)
        {
            rwds[1] = new Reward();
            rwds[1].rewardType = Reward.RewardType.item;
            rwds[1].quantity = 1;
            rwds[1].item = FullItemLibrary.Get().GetItem("GotsaponToken");
        }

        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(rwds), false));
    }
    public void CompleteQuest()
    {
        // CompleteQuest_R also waits for any junk-get panels to close before the dialogue
        // continues.
        StartCoroutine(DialogueYieldWhileRoutine(CompleteQuest_R(), false));
    }
    /// <summary>
    /// WaitOneSecond, Wait and WaitTime all reach Wait_R; Wait and WaitTime are identical and
    /// differ only in the name the dialogue data uses.
    /// </summary>
    public void WaitOneSecond()
    {
        StartCoroutine(DialogueYieldWhileRoutine(Wait_R("1"), false));
    }
    public void Wait(string parameter)
    {
        StartCoroutine(DialogueYieldWhileRoutine(Wait_R(parameter), false));
    }
    public void WaitTime(string parameter)
    {
        StartCoroutine(DialogueYieldWhileRoutine(Wait_R(parameter), false));
    }
    IEnumerator Wait_R(string parameter)
    {
        // The parameter is read in seconds, with 1.0 passed as the fallback for SafeFloatParse.
        float time = HelperMonkey.SafeFloatParse(parameter, 1.0f);
        yield return new WaitForSeconds(time);
    }

    public void LookAtObject(string parameter)
    {
        StartCoroutine(DialogueYieldWhileRoutine(LookAtObjectRoutine(parameter), false));
    }
    private IEnumerator LookAtObjectRoutine(string parameter)
    {
        // A name that GameObject.Find cannot resolve makes .transform throw. The camera switch is
        // instant and is held for 3 seconds, and it is not restored afterwards.
        CameraLerp.InstantSwitch(GameObject.Find(parameter).transform, "lookAtObject_cutscene");
        yield return new WaitForSeconds(3);
    }

    public void ShowDeposit_ExportCrateA()
    {
        StartCoroutine(DialogueYieldWhileRoutine(ShowDeposit_Routine(TownProjectTag.legacy_exportCrateA), false));
    }
    public void ShowDeposit_ExportCrateB()
    {
        StartCoroutine(DialogueYieldWhileRoutine(ShowDeposit_Routine(TownProjectTag.legacy_exportCrateB), false));
    }
    public void ShowDeposit_ExportCrateC()
    {
        StartCoroutine(DialogueYieldWhileRoutine(ShowDeposit_Routine(TownProjectTag.legacy_exportCrateC), false));
    }
    /// <summary>
    /// Shared by the three export crate handlers. It opens the deposit panel for the crate and
    /// points the tutorial highlight at its deposit background, waiting until the panel is closed
    /// or closing.
    /// </summary>
    IEnumerator ShowDeposit_Routine(TownProjectTag tpTag)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_DepositTest>().Init(tpTag);
        ManagerSingleton<UIManager>.I().TutorialGuidiance(UI_DepositTest.instance, "panelB/deposit_bg", true);
        UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(0x0C003Du), 3, 0.4f);

        while (UI_DepositTest.ClosedOrClosing() == false)
        {
            
            yield return null;
        }
        // The guidance has to be released here; skipping it would leave the tutorial highlight on
        // screen after the panel has gone.
        ManagerSingleton<UIManager>.I().ReleaseTutorialGuidance();
    }

    public void OpenTownProjectsUI()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenTownProjectsUI_R(), false));
    }
    public void OpenPlennysUI()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenPlennysUI_R(), false));
    }
    public void DisplayEnergyTutorial()
    {
        StartCoroutine(DialogueYieldWhileRoutine(InformationAboutEnergy(), false));
    }
    /// <summary>
    /// Yields a single frame, so DisplayEnergyTutorial advances the dialogue on the next frame and
    /// shows nothing.
    /// </summary>
    IEnumerator InformationAboutEnergy()
    {
        yield return null;
    }
    /// <summary>
    /// A parameter that does not parse does nothing; negative values parse and are passed to
    /// FriendshipEarn unchanged. This handler never advances the dialogue itself.
    /// </summary>
    public void AddFriendshipPoints(string param)
    {
        int amount = -1;
        if (int.TryParse(param, out amount))
        {
            NPCStatus n = NPCStatus.Get(DialogueGroup.whoIsCurrentlyTalking);
            n.FriendshipEarn(amount);
        }
    }

    #endregion
    #region SimpleActions
    /// <summary>
    /// Completes the quest attached to the last message source, then waits until neither junk-get
    /// panel exists, so any reward screens opened during completion are closed before the dialogue
    /// advances.
    /// </summary>
    IEnumerator CompleteQuest_R()
    {
        var qs = ManagerSingleton<QuestManager>.I().GetQuestByData(sourceOfLastMessage.associatedQuest.questData);
        ManagerSingleton<QuestManager>.I().CompleteQuest(qs);
        while (UI_JunkGetScreen.instance != null || UI_JunkGet_Simple.instance != null) 
        {
            yield return null;
        }
    }
    IEnumerator OpenTownProjectsUI_R()
    {
        // Opens the grumboire modal on its badges page and waits on UI_GrumboireBadges.instance,
        // not on the modal's own instance.
        ManagerSingleton<UIManager>.I().GetPanel<UI_GrumboireModal>().OpenSpecific(UILibrary.GrumboirePage.badges);

        while (UI_GrumboireBadges.instance != null)
        {
            yield return null;
        }
    }
    IEnumerator OpenPlennysUI_R()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_QuestBoardQuests>().Init(false);

        while (UI_QuestBoardQuests.instance != null)
        {
            yield return null;
        }
    }
    /// <summary>
    /// Same completion as CompleteQuest, but with no waiting and no dialogue advance.
    /// </summary>
    public void CompleteQuest_Simple()
    {
        var qs = ManagerSingleton<QuestManager>.I().GetQuestByData(sourceOfLastMessage.associatedQuest.questData);
        ManagerSingleton<QuestManager>.I().CompleteQuest(qs);
    }
    public void CancelQuest()
    {
        var qs = ManagerSingleton<QuestManager>.I().GetQuestByData(sourceOfLastMessage.associatedQuest.questData);
        // Ends the last source's quest through EndQuest with the flag set to true.
        ManagerSingleton<QuestManager>.I().EndQuest(qs, true);
    }
    #endregion
    #region HelperStuff
    /// <summary>
    /// Yield control back to the NPC who is doing this, and return when you want.  
    /// You must manually go to the next dialogue when this is over
    /// </summary>
    IEnumerator DialogueYieldWhileRoutine(IEnumerator routine, bool returnToDefaultCam = false)
    {
        // The camera state is captured before the routine runs so that the restore branch can put
        // back what was on screen when the action began.
        Transform originalTarget = CameraLerp.instance.cameraTarget;
        CameraSetting originalSetting = CameraLerp.instance.cameraSetting;

        // Yielding on the nested StartCoroutine suspends this routine until the inner routine has
        // finished.
        yield return StartCoroutine(routine);

        if (returnToDefaultCam)
        {
            // Setting, then target, then an instant snap, so the restored view appears immediately
            // and is not lerped.
            CameraLerp.instance.SwitchState(originalSetting);
            CameraLerp.instance.ChangeTarget(originalTarget, false);
            CameraLerp.instance.InstantSnapToState();
        }

        // Runs even when the routine did nothing, so every wrapped handler ends by moving the
        // dialogue on.
        PerformNextNodeOfCurrentNPC();
    }


    IEnumerator BeginCurrentQuestWhenDialogueOver()
    {
        // Only logs an error and stops; it starts no quest.
        Debug.LogError("disabled this for now");
        yield break;
    }

    /// <summary>
    /// Returns the receiver name and method name that a node addresses. Example: "Door.Open" gives
    /// ["Door", "Open"]; a plain node gives ["DialogueMessageReciever", text]. The split is on
    /// every dot, so a text with more dots gives more than two entries.
    /// </summary>
    public static string[] GetMessageRecieverStrings(DialogueGroup.DialogueNode node)
    {
        if (node.msg_sendToEventChain)
        {
            return node.text.Split('.');
        }
        else
        {
            return new string[] { "DialogueMessageReciever", node.text };
        }
    }
    #endregion
    #region QuestAcceptanceCalls
    public void BeginQuest()
    {
        // Starts the last source's quest with whoever is talking now as the quest giver.
        ManagerSingleton<QuestManager>.I().InitiateQuest(DialogueGroup.whoIsCurrentlyTalking, sourceOfLastMessage.associatedQuest);
    }
    public void GiveQuestItems()
    {
        // Hands out the quest's pre-quest items through JunkGet_R, which waits for the reward
        // panel and then advances.
        JunkGet_R(sourceOfLastMessage.associatedQuest.questData.preQuestItemRecieve);
    }
    /// <summary>
    /// Moves the current dialogue to the first follow-up (index 0) of the node it is on and performs it. Many
    /// actions call this as their way to finish.
    /// </summary>
    public void PerformNextNodeOfCurrentNPC()
    {
        // Reads the static current dialogue, resolves its node id back to a node, and always takes
        // follow-up 0, so a branch other than the first is never picked from here.
        var dlg = DialogueGroup.currentDialogue;
        dlg.dg.SetNextDialogueItem(dlg.dg.GetNode(dlg.node), 0);
    }
    #endregion
    #region Shooing
    public void ShooFromFarmEntrance()
    {
        // Not wrapped: the routine first waits for the dialogue to end, so it does not advance the
        // dialogue and relies on the node letting the conversation finish.
        StartCoroutine(ShooFromFarmRoutine());
    }
    public IEnumerator ShooFromFarmRoutine()
    {
        yield return StartCoroutine(WhileDialogue());
        yield return StartCoroutine(ShooFromFarmRoutine_NoStateChange());
        // Returns the game to normal state only after the walk has finished or timed out.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }
    
    /// <summary>
    /// Puts the game in cutscene state, snaps the camera onto the player, and paths the player to
    /// "farmReturnPoint". Leaving the state is left to the caller.
    /// </summary>
    public IEnumerator ShooFromFarmRoutine_NoStateChange()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        CameraLerp.instance.ChangeTarget(Player.instance.transform, false);
        CameraLerp.instance.InstantSnapToState();

        // A 3 second cap keeps a blocked path from holding the cutscene forever. Example: started
        // at Time.time 10, the loop stops at 13 even if the player has not arrived.
        float timeout = Time.time + 3;
        Player.instance.SetPathTarget(GameObject.Find("farmReturnPoint").transform.position);
        while (!Player.instance.ReachedTarget() && Time.time < timeout)
        {
            yield return null;
        }
    }
    public void ShooPlayer()
    {
        StartCoroutine(ShooPlayerRoutine());
    }
    public IEnumerator ShooPlayerRoutine()
    {
        yield return StartCoroutine(WhileDialogue());
        yield return StartCoroutine(ShooPlayerRoutine_NoStateChange());
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }

    /// <summary>
    /// Same walk as the farm version, but to the exit of the last trigger entered. With no last
    /// trigger there is no walk, though the state still changes to cutscene and the camera still
    /// snaps.
    /// </summary>
    public IEnumerator ShooPlayerRoutine_NoStateChange()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        CameraLerp.instance.ChangeTarget(Player.instance.transform, false);
        CameraLerp.instance.InstantSnapToState();

        float timeout = Time.time + 3;
        if (TriggerList.lastTrigger  != null) { 
            Player.instance.SetPathTarget(TriggerList.lastTrigger.appropriateExit);
            while (!Player.instance.ReachedTarget() && Time.time < timeout)
            {
                yield return null;
            }
        }
    }
    #endregion
    /// <summary>
    /// Polls every frame until the game reports normal state, which is how the deferred and shooing
    /// routines detect the end of a dialogue.
    /// </summary>
    IEnumerator WhileDialogue()
    {
        while (ServiceSingleton<GameManager>.I().InNormalState() == false) yield return null;
    }
    bool PlayerIsAtStandPoint(Vector3 pos)
    {
        // Counts the player as at the point when within 0.2 world units of it.
        return Vector3.Distance(Player.instance.transform.position, pos) < 0.2f;
    }

    #region JunkGetStuff 
    /// <summary>
    /// Builds one sticker reward of quantity 1 with no item set, and passes the current speaker to
    /// the reward panel.
    /// </summary>
    public void StickerGet_CurrentNPC()
    {

        Reward rwd = new Reward();
        rwd.quantity = 1;
        rwd.rewardType = Reward.RewardType.sticker;

        Reward[] rwds = new Reward[] { rwd };
        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(rwds, DialogueGroup.whoIsCurrentlyTalking), false));
    }

    /// <summary>
    /// Combines the current NPC's friendship rewards with the general ones stored under
    /// NPCName.nobody. With no NPC-specific reward, the dialogue advances at once and nothing is
    /// given.
    /// </summary>
    public void FriendshipRewardGet_CurrentNPC()
    {
        StickerRewardLibrary.StickerReward npcReward = StaticNPCData.GetFriendshipReward(DialogueGroup.whoIsCurrentlyTalking);
        StickerRewardLibrary.StickerReward generalReward = StaticNPCData.GetFriendshipReward(NPCName.nobody);

        if (npcReward == null) { PerformNextNodeOfCurrentNPC(); return; }

        Reward[] npcRewards = npcReward.AsRewards();
        Reward[] generalRewards = generalReward.AsRewards();
        // The NPC rewards are copied first and the general ones after. Example: 2 NPC rewards and
        // 1 general give a 3-slot array with the general reward at index 2.
        Reward[] allRewards = new Reward[npcRewards.Length + generalRewards.Length];
        
        int i = 0;
        foreach(Reward r in npcRewards)
        {
            allRewards[i] = r;
            i++;
        }
        foreach (Reward r in generalRewards)
        {
            allRewards[i] = r;
            i++;
        }

        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(allRewards, DialogueGroup.whoIsCurrentlyTalking), false));
    }

    /// <summary>
    /// Chooses the ooblet to research and registers the "[ResearchOoblet]" replacer, so it must run
    /// before any dialogue line that uses that token.
    /// </summary>
    public void BeganResearchDialogue()
    {
        OobletScanner.WhatOobletAreWeAboutToResearch();
        DialogueHandler.I().AddStringReplacer("[ResearchOoblet]", OobletScanner.toResearch.oobletType.visualName_obj);
    }
    public void JunkGet_Research()
    {
        // The reward comes from a static field on OobletScanner; the figurine variant below reads
        // figurineReward the same way.
        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(new Reward[] { OobletScanner.reward}, NPCName.nobody), false));
    }
    public void JunkGet_Research_Figurine()
    {
        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(new Reward[] { OobletScanner.figurineReward }, NPCName.nobody), false));
    }
    public void FigurinesWereExplained()
    {
        ManagerSingleton<WorldManager>.I().figurinesExplained = true;
    }
    public void JunkGet_R(Reward[] r)
    {
        // Uses the GiveItems overload that resumes as soon as the panel is closing, not only once
        // it is gone.
        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(r), false));
    }

    /// <summary>
    /// Gives yourself a random amount of candy.
    /// </summary>
    public void HalloweenCandy()
    {
        // Unity's integer Random.Range excludes its upper bound, so the base amount is 1 or 2. The
        // speaker checks below then override it: 8 for NPCName.arah and 1 for millew or bazil.
        int amt = UnityEngine.Random.Range(1, 3);

        if (DialogueGroup.whoIsCurrentlyTalking == NPCName.arah)
        {
            amt = 8;
        }
        if (DialogueGroup.whoIsCurrentlyTalking == NPCName.millew || DialogueGroup.whoIsCurrentlyTalking == NPCName.bazil) {
            amt = 1;
        }
        StartCoroutine(DialogueYieldWhileRoutine(GiveCandy(amt), false));

    }
    /// <summary>
    /// Assumes this parameter is pure item data, so no need to tamper with it
    /// </summary>
    public void JunkGet(string parameter)
    {
        // The parameter is an item collection name, and the whole collection is given as rewards.
        JunkGet_R(ItemLibrary.Get().GetItemCollection(parameter).itemsAsReward);
    }
    /// <summary>
    /// Gives one of the item whose UUID is the parameter.
    /// </summary>
    public void JunkGetUUID(string parameter)
    {
        Reward a = new Reward();
        a.item = FullItemLibrary.Get().GetItemByUUID(parameter);
        a.quantity = 1;
        a.rewardType = Reward.RewardType.item;
        JunkGet_R(new Reward[] { a });
    }
    /// <summary>
    /// Removes every item of the named collection from the player's inventory without showing any
    /// UI and without advancing the dialogue.
    /// </summary>
    public void JunkTake(string parameter)
    {
        Reward[] r = ItemLibrary.Get().GetItemCollection(parameter).itemsAsReward;
        for (int i = 0; i < r.Length; i++)
        {
            // An entry that is not a CollectableItem becomes null through the as cast and is
            // skipped by TakeItemFromPlayer.
            TakeItemFromPlayer(r[i].item as CollectableItem, r[i].quantity);
        }
    }
    public void JunkTakeUUID(string parameter)
    {
        CollectableItem item = FullItemLibrary.Get().GetItemByUUID(parameter);
        TakeItemFromPlayer(item, 1);
    }
    void TakeItemFromPlayer(CollectableItem itm, int amt)
    {
        if (itm == null) return;

        ManagerSingleton<InventoryManager>.I().playerInventory.ConsumeThis(itm, amt);
    }

    public void EarnBadge()
    {
        // Awards whichever badge the BadgeManager lists first as owed, and plays its earning
        // routine before the dialogue continues.
        BadgeTag tagToEarn = ManagerSingleton<BadgeManager>.I().GetFirstOwedBadge();
        StartCoroutine(DialogueYieldWhileRoutine(ManagerSingleton<BadgeManager>.I().EarnBadge_Routine(tagToEarn), false));
    }

    #endregion
    #region UIOpenCalls
    public void OpenMerchantPanel()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenMerchantPanel_Routine(), false));
    }

    public void OpenTinstleTasks()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenTinstleTasks_R(), false));
    }

    IEnumerator OpenTinstleTasks_R()
    {
        // Waits 1.5 unscaled seconds before opening the tasks panel, so the delay is the same at
        // any time scale.
        yield return new WaitForSecondsRealtime(1.5f);
        var panel = ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTasks_New>();
        panel.Init();

        while (UI_TinstleTasks_New.instance != null)
        {
            yield return null;
        }
    }
    public void OpenPurchasePanel_Polt()
    {
        StartCoroutine(DialogueYieldWhileRoutine(OpenPurchasePanel_Polt_Routine(), false));
    }

    public void OpenQuestOnlyPanel(string parameter)
    {
        bool parseResult = false;
        bool.TryParse(parameter, out parseResult);
        
        // GetPanel makes sure the HUD exists before QuestShow is called on its static instance.
        ManagerSingleton<UIManager>.I().GetPanel<UI_QuestOnlyHUD>();
        UI_QuestOnlyHUD.instance.QuestShow(true);
    }

    public void CloseQuestOnlyPanel()
    {
        // Closes the HUD only when it exists; there is no dialogue advance in either case.
        if (UI_QuestOnlyHUD.instance)
        {
            UI_QuestOnlyHUD.instance.Close();
        }
    }

    /// <summary>
    /// Replaces the dialogue handler's queue with the speaking NPC's regular talk order and
    /// restarts it at index 0.
    /// </summary>
    public void RedirectToNormalDialogue()
    {
        var newDlg = NPCStatus.Get(DialogueGroup.whoIsCurrentlyTalking).GetTalkyOrder();
        DialogueHandler.I().talkyOrder = newDlg;
        DialogueHandler.I().talkyIndex = 0;
    }

    public void ForceZoom()
    {
        DialogueHandler.zoomDialogue = DialogueHandler.ZoomType.autoZoom;
    }

    #endregion
    #region CoroutinesForUICalls
    IEnumerator OpenMerchantPanel_Routine()
    {
        // The merchant shown depends on the scene the game is currently in.
        MerchantData shopParams = SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).merchant;
        ManagerSingleton<UIManager>.I().GetPanel<UI_Seller>().Init(shopParams);

        while (UI_Seller.instance != null)
        {
            yield return null;
        }
    }
    #endregion

    #region TutorialDialogue

    public void PlayerWalkToHook(string hkName)
    {
        StartCoroutine(DialogueYieldWhileRoutine(PlayerWalkToHookRoutine(hkName), false));
    }

    public void PlayerNod()
    {
        StartCoroutine(DialogueYieldWhileRoutine(PlayerNodRoutine(), false));
    }

    public void DMVCutscene_pt2()
    {
        // The DMV handlers each find the scene's DMVCounter and run one part of its ticket
        // sequence, so the parts must be sent in story order.
        var dmvCounter = FindObjectOfType<DMVCounter>();
        StartCoroutine(DialogueYieldWhileRoutine(dmvCounter.TakeTicketRoutine_pt2(), false));
    }
    public void DMVCutsceneAlt_pt2()
    {
        var dmvCounter = FindObjectOfType<DMVCounter>();
        StartCoroutine(DialogueYieldWhileRoutine(dmvCounter.TakeTicketRoutineAlt_pt2(), false));
    }
    public void DMVCutsceneAlt_pt2b()
    {
        var dmvCounter = FindObjectOfType<DMVCounter>();
        StartCoroutine(DialogueYieldWhileRoutine(dmvCounter.TakeTicketRoutineAlt_pt2b(), false));
    }
    public void DMVCutscene_pt3()
    {
        var dmvCounter = FindObjectOfType<DMVCounter>();
        StartCoroutine(DialogueYieldWhileRoutine(dmvCounter.TakeTicketRoutine_pt3(), false));
    }

    public void DMVCutscene_pt4()
    {
        var dmvCounter = FindObjectOfType<DMVCounter>();
        StartCoroutine(DialogueYieldWhileRoutine(dmvCounter.TakeTicketRoutine_pt4(), false));
    }


    IEnumerator PlayerNodRoutine()
    {
        // The head bob lasts 3 seconds but the routine ends after 1, so the dialogue resumes while
        // the nod is still playing.
        UI_NewDialogueBubble.GetHeadBopper(Player.instance.head.parent).StartTalking_Timed(3);
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Faces the player along the hook's forward direction by aiming at a point one unit ahead of
    /// it. There is no timeout, so an unreachable hook holds the dialogue; the 0.75 second pause
    /// follows arrival.
    /// </summary>
    IEnumerator PlayerWalkToHookRoutine(string hkName)
    {
        Transform hk = GameObject.Find(hkName).transform;
        Player.instance.SetPathTargetWithFixedOrientation(hk.position, hk.position + hk.forward);
        while (!Player.instance.ReachedTarget())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.75f);
    }

    public void OpenPatootChallengesPanel_PatootPerson()
    {
        // The panel is opened once, and the routine then waits for as long as its instance exists.
        StartCoroutine(DialogueYieldWhileRoutine(DoThisAndWait(() =>
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_RealtimeQuests>().Init();
        }, () =>
         {
             return UI_RealtimeQuests.instance != null;
         }), false));
    }

    /// <summary>
    /// Runs the action once, then polls the check every frame while it returns true. Example: a
    /// check of "panel instance != null" holds until the panel closes.
    /// </summary>
    IEnumerator DoThisAndWait(Action doThis, Func<bool> waitCheck)
    {
        doThis?.Invoke();
        while(waitCheck())
        {
            yield return null;
        }

    }

    IEnumerator OpenPurchasePanel_Polt_Routine()
    {
        // Always opens the purchase screen for the first item in the shop's list.
        ShopInventory.ShopItem shopScreen = ManagerSingleton<ShopManager>.I().poltShop.availableItems[0];

        ManagerSingleton<UIManager>.I().GetPanel<UI_Purchase_New2>().Init(shopScreen);
        while (UI_Purchase_New2.instance != null)
        {
            yield return null;
        }
    }
    #endregion
    /// <summary>
    /// Waits until the panel instance is gone, unlike the other overload, which resumes as soon as
    /// the panel is closing.
    /// </summary>
    public IEnumerator GiveItems(Reward[] reward, NPCName n)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(reward, n);

        while (UI_JunkGet_Simple.instance != null)
        {
            yield return null;
        }
    }
    public IEnumerator GiveItems(Reward[] reward)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(reward, NPCName.nobody, false);

        while (UI_JunkGet_Simple.ClosedOrClosing() == false)
        {
            yield return null;
        }
    }
    /// <summary>
    /// Adds amt of a random variation of one fixed item straight to the inventory, then waits on
    /// the junk-get panel.
    /// </summary>
    public IEnumerator GiveCandy(int amt)
    {
        NurnyItem nurny = FullItemLibrary.Get().GetItemByUUID("6bd482dd05a7f4e44a554b2de8c85850") as NurnyItem;
        InventoryManager.PlayerInventoryGetItem(nurny, true, nurny.GetRandomVariation(), amt);


        while (UI_JunkGet_Simple.ClosedOrClosing() == false)
        {
            yield return null;
        }
    }
    #region EventChainCalls (legacy_obscure)
    /// <summary>
    /// The NullwhereTrail handlers here and NewIntro_OobChallenge below have empty bodies, so
    /// messages naming them find a receiver and have no effect.
    /// </summary>
    public void NullwhereTrail_Cupcake()
    {
    }

    public void NullwhereTrail_DreekDefeated()
    {
    }
    
    public void NullwhereTrail_SteevSatisfied()
    {
    }
    
    public void NullwhereTrail_EhridDefeated()
    {
    }
    
    public void NullwhereTrail_NibbyMet()
    {
    }
    
    public void NullwhereTrail_HowurbDefeated()
    {
    }
    
    public void NullwhereTrail_PersimmyDefeated()
    {
    }
    
    public void NullwhereTrail_PersimmyBattle()
    {
    }

    public void NullwhereTrail_BeginNurnaQuest()
    {
    }    


    public void Mamoonia_BeanjuiceQuest()
    {
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.mamoonia_ottomatt, QuestLibrary.Get().mamoonia_beanjuiceQuest);
    }

    /// <summary>
    /// Starts the quest and then moves the trail event chain to its matching state; the event chain
    /// instance must already exist.
    /// </summary>
    public void Nullwhere_OogumQuest()
    {
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nullwhere_nibby, EventLibrary.Get().nullwhere_findOogum, true);
        EventChain_NullwhereTrail3.instance.SetES(EventChain_NullwhereTrail3.EventState.findOogum);
    }

    public void Nullwhere_SpookySteevQuest()
    {
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nullwhere_spookySteev, EventLibrary.Get().nullwhere_bunglebuns, true);
        EventChain_NullwhereTrail3.instance.SetES(EventChain_NullwhereTrail3.EventState.bringBunglebuns);
    }

    #endregion
    #region NPC Calls
    /// <summary>
    /// Logs an error on every call, then sends the current speaker to the "cultist2" hook with no
    /// time limit.
    /// </summary>
    public void NPCLeaveScene()
    {
        Debug.LogError("should probably switch to using the \"WithTimeout\" version of this method.");

        NPCName whom = DialogueGroup.whoIsCurrentlyTalking;
        StartCoroutine(DialogueYieldWhileRoutine(NPCLeaveScene_Routine(whom, "cultist2", true), false));
    }
    public void NPCLeaveScene_WithTimeout()
    {
        NPCName whom = DialogueGroup.whoIsCurrentlyTalking;
        StartCoroutine(DialogueYieldWhileRoutine(NPCLeaveScene_Timeout_Routine(whom, "cultist2", true), false));
    }

    /// <summary>
    /// The parameter is "npc|hook|run", such as "polt|exitHook|true". Missing parts become empty
    /// strings, and a run flag that does not parse counts as false.
    /// </summary>
    public void NPCLeaveSceneHook(string parameter)
    {
        string[] p = parameter.Split('|');
        string npcName = p.Length >= 1 ? p[0] : "";
        string hookName = p.Length >= 2 ? p[1] : "";
        string runString = p.Length >= 3 ? p[2] : "";

        NPCName n = NPCName.nobody;
        Enum.TryParse(npcName, out n);

        // If the name does not match, n stays NPCName.nobody; the method then logs and returns
        // without starting a routine, so the dialogue is not advanced.
        if(n == NPCName.nobody)
        {
            Debug.LogError("Couldn't find npc: " + npcName);
            return;
        }

        bool shouldRun = false;
        bool.TryParse(runString, out shouldRun);

        StartCoroutine(DialogueYieldWhileRoutine(NPCLeaveScene_Routine(n, hookName, shouldRun), false));
    }

    /// <summary>
    /// If the NPC is not present, the routine ends at once and the dialogue advances. Otherwise its
    /// stand point is cleared, it walks to the hook, and the routine waits on the NPC's offscreen
    /// routine before a 0.5 second pause.
    /// </summary>
    IEnumerator NPCLeaveScene_Routine(NPCName whom, string hook, bool run)
    {
        NPCController npc = NPCController.Get(whom);

        if (npc != null)
        {
            NPCStatus.Get(whom).standPoint = null;
            npc.WalkToHere(GameObject.Find(hook).transform, run: run);
            yield return npc.StartCoroutine(npc.DestroyOnceOffscreenRoutine(0));

            yield return new WaitForSeconds(0.5f);
        }
    }
    IEnumerator NPCLeaveScene_Timeout_Routine(NPCName whom, string hook, bool run)
    {
        NPCController npc = NPCController.Get(whom);

        if (npc != null)
        {
            NPCStatus.Get(whom).standPoint = null;
            npc.WalkToHere(GameObject.Find(hook).transform, run: run);
            // Same as NPCLeaveScene_Routine, except the offscreen wait is polled through
            // CoroutineHelper with a Timeout and the value 8, so the dialogue can resume even if
            // the NPC never leaves view.
            CoroutineHelper[] rts = CoroutineHelper.InitArr(
                new IEnumerator[]
                {
                    npc.DestroyOnceOffscreenRoutine(0)
                });
            HotAirBalloonCaller.Timeout tm = new HotAirBalloonCaller.Timeout();

            while(!CoroutineHelper.HelpersDoneOrTimedOut(rts, tm, 8, false))
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// The parameter is "hook|idle". The idle is parsed into DialogueIdle and its integer value
    /// indexes the gesture library's idles, so that array must follow the enum's order.
    /// </summary>
    public void SetHookIdleAnim(string parameter)
    {
        string[] p = parameter.Split('|');
        string hkName = p.Length >= 1 ? p[0] : "";
        string idle = p.Length >= 2 ? p[1] : "";

        Transform hook = NewCutsceneSystem.instance.GetTransformHook(hkName);
        if(hook == null)
        {
            Debug.LogError("Counledn't find hook: " + hkName);
            return;
        }

        DialogueGroup.DialogueIdle id = DialogueGroup.DialogueIdle.none;
        if(DialogueGroup.DialogueIdle.TryParse(idle, out id) == false)
        {
            Debug.LogError("Couldn't find matching DialogueIdles: " + idle);
            return;
        }

        InteractionHook iHook = hook.GetComponent<InteractionHook>();
        DialogueGestureLibrary.Gesture g = DialogueGestureLibrary.Get().idles[(int)id];
        iHook.clip = g.clip;
    }

    /// <summary>
    /// The parameter is "npc|gesture". NPCName.playersOwnThoughts sends the gesture to the player;
    /// for any other name, an NPC that is not present is skipped without a log.
    /// </summary>
    public void Cutscene_PerformGesture(string parameter)
    {
        var pSpl = parameter.Split('|');
        string whoStr = pSpl.Length >= 1 ? pSpl[0] : "";
        string gestStr = pSpl.Length >= 2 ? pSpl[1] : "";

        NPCName who = NPCName.nobody;
        if (NPCName.TryParse(whoStr, out who) == false)
        {
            Debug.LogError("Couldn't parse npc: " + whoStr);
            return;
        }

        NPCController npc = NPCController.Get(who);

        DialogueGroup.DialogueGesture gest = DialogueGroup.DialogueGesture.none;
        if (DialogueGroup.DialogueGesture.TryParse(gestStr, out gest) == false)
        {
            Debug.LogError("Couldn't parse gesture: " + gestStr);
            return;
        }

        if (who == NPCName.playersOwnThoughts)
        {
            Player.instance.PA().PerformGesture(gest, DialogueGroup.DialogueFX.none);
            return;
        }

        if (npc != null) npc.PerformGesture(gest, DialogueGroup.DialogueFX.none);
    }

    /// <summary>
    /// The parameter is "npc|collection". The prop is the first item of the named collection; a
    /// missing NPC, collection or collectable item ends the call, with a log for the last two.
    /// </summary>
    public void NPCAttachProp(string parameter)
    {
        string[] p = parameter.Split('|');
        string npcNameParameter = p.Length >= 1 ? p[0] : "";
        string itemParameter = p.Length >= 2 ? p[1] : "";

        NPCController whom = GetNPCFromParameter(npcNameParameter);
        if (whom == null) return;

        ItemLibrary.ItemCollection iCol = ItemLibrary.Get().GetItemCollection(itemParameter);
        if(iCol == null)
        {
            Debug.LogError("Item collection not found: " + itemParameter);
            return;
        }

        CollectableItem itm = iCol.itemsAsReward[0].item as CollectableItem;
        if(itm == null)
        {
            Debug.LogError("Item not found: " + itemParameter);
            return;
        }

        whom.AttachProp(itm);
    }
    /// <summary>
    /// The player version of NPCAttachProp, where the whole parameter is the collection name.
    /// </summary>
    public void PlayerAttachProp(string parameter)
    {
        ItemLibrary.ItemCollection iCol = ItemLibrary.Get().GetItemCollection(parameter);
        if (iCol == null)
        {
            Debug.LogError("Item collection not found: " + parameter);
            return;
        }

        CollectableItem itm = iCol.itemsAsReward[0].item as CollectableItem;
        if (itm == null)
        {
            Debug.LogError("Item not found: " + parameter);
            return;
        }

        Player.instance.AttachProp(itm);
    }
    public void NPCRemoveProp(string parameter)
    {
        string[] p = parameter.Split('|');
        string npcNameParameter = p.Length >= 1 ? p[0] : "";

        NPCController whom = GetNPCFromParameter(npcNameParameter);
        if (whom != null) whom.RemoveAllProps();
    }
    public void PlayerRemoveProp()
    {
        Player.instance.RemoveAllProps();
    }

    public void ChangeScene(string parameter)
    {
        // Without a NewCutsceneSystem nothing happens and the dialogue is not advanced.
        if(NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.ChangeScene(parameter), false));
            return;
        }
    }

    /// <summary>
    /// Returns null both when the name fails to parse, which is logged, and whatever
    /// NPCController.Get returns for an NPC that is not present.
    /// </summary>
    NPCController GetNPCFromParameter(string npcNameParameter)
    {
        NPCName whom = NPCName.nobody;
        if (NPCName.TryParse(npcNameParameter, out whom) == false)
        {
            Debug.LogError("Couldn't parse npc: " + npcNameParameter);
            return null;
        }

        return NPCController.Get(whom);
    }
    #endregion

    #region Pantsabear Hill Event Chain
    public void PBH_SpawnDeposit()
    {
        // Not wrapped, so this cutscene runs alongside the dialogue, which the handler does not
        // advance.
        StartCoroutine(EventChain_PantsabearHill.instance.SpawnAllPiecesDepositBoxCutscene());
    }
    public void PBH_SpawnAssembledStatue()
    {
        EventChain_PantsabearHill.instance.SpawnAssembledStatue();
    }
    public void PBH_DeliverFakeRock()
    {
        EventChain_PantsabearHill.instance.DeliverFakeRock();
    }

    public void PBH_SpawnDoorBear()
    {
        EventChain_PantsabearHill.instance.SpawnDoorBear();
    }
    public void PBH_DespawnDoorBear()
    {
        EventChain_PantsabearHill.instance.RemoveDoorBear();
    }

    #endregion
    #region Big Event Chain Calls

    #region Oobnet
    public void Oobnet_OpenOobnetUI()
    {
        EventChain_Oobnet.instance.OpenOobnetUI();
    }

    /// <summary>
    /// Spawns the server building under its hook and keeps it in oobnetVideoServerProp. It must run
    /// before Oobnet_VideonServerBuilding, which plays that object's Animation.
    /// </summary>
    public void Oobnet_VideonServer()
    {
        GameObject prefab = EventLibrary.Get().oobnetVideonServerBuilding;
        Transform hook = NewCutsceneSystem.instance.GetTransformHook("videonServerHook");
        oobnetVideoServerProp = Instantiate(prefab, hook);
    }
    public void Oobnet_VideonServerBuilding()
    {
        StartCoroutine(DialogueYieldWhileRoutine(_Oobnet_VideonServerBuilding(), false));
    }
    private IEnumerator _Oobnet_VideonServerBuilding()
    {
        // The NPC walks to the hook and performs the gesture; the animation then plays while the
        // camera move is started without being awaited.
        yield return StartCoroutine(NewCutsceneSystem.instance.RunOrWalkToHook_WaitForDestination("videon|videonServerHook|0",false));
        Cutscene_PerformGesture("videon|videonServer");
        Animation anim = oobnetVideoServerProp.GetComponent<Animation>();
        anim.Play();

        // The camera parameter is "hook|duration|setting", with the clip length as the duration.
        // Example: a 2.5 second clip gives
        // "cam_videonServerHook01|2.5|cam_oobnet_tower_focusVideonServer".
        StartCoroutine(NewCutsceneSystem.instance.CamLookAt($"cam_videonServerHook01|{anim.clip.length}|cam_oobnet_tower_focusVideonServer",false));

        yield return new WaitForSecondsRealtime(anim.clip.length);
    }

    public void Oobnet_VideonServerWire()
    {
        StartCoroutine(DialogueYieldWhileRoutine(_Oobnet_VideonServerWire(), false));
    }
    private IEnumerator _Oobnet_VideonServerWire()
    {
        // Swaps the building prop for the wire prop under the same hook and destroys it once its
        // animation has had time to play. The field then refers to a destroyed object, which
        // Unity's null check reports as null.
        if(oobnetVideoServerProp != null)Destroy(oobnetVideoServerProp);
        oobnetVideoServerProp = null;
        GameObject prefab = EventLibrary.Get().oobnetVideonServerBuildingWire;
        Transform hook = NewCutsceneSystem.instance.GetTransformHook("videonServerHook");
        oobnetVideoServerProp = Instantiate(prefab, hook);

        Cutscene_PerformGesture("videon|videonServerWires");
        Animation anim = oobnetVideoServerProp.GetComponent<Animation>();
        anim.Play();

        CameraLerp.InstantSwitch(GameObject.Find("cam_videonServerHook02").transform, CameraLibrary.Get().GetCameraSetting("cam_oobnet_tower_focusVideonServerWires"));
        yield return new WaitForSecondsRealtime(anim.clip.length);
        Destroy(oobnetVideoServerProp);
    }

    #endregion

    #region Tippy Top
    public void TippyTop_RhimyComplete()
    {
        StartCoroutine(EventChain_TippyTop.instance.OnRhimyTrunkOpen());
    }
    #endregion

    #region AfterHQ
    public void AfterHQ_SpawnCageKey()
    {
        

    }

    public void AfterHQ_DropCase()
    {
        
        // Finds the case through the hip and spine bone path of the NPCName.polt model and
        // remembers the key mesh inside it. AfterHQ_GetCageKey and AfterHQ_DestroyCase both depend
        // on these fields, so this must run first.
        caseParentTransform = NPCController.Get(NPCName.polt).transform.Find("mixamorig:Hips/mixamorig:Spine/poltCaseParent");
        cageKeyMesh = caseParentTransform.Find("poltCase/bungleMineKey").gameObject;

        // Unparenting leaves the case in the world, so it falls where it is and does not follow
        // the running NPC; its Animator's "Fall" flag plays the drop.
        caseParentTransform.parent = null;
        caseParentTransform.GetComponentInChildren<Animator>().SetBool("Fall", true);

        Cutscene_PerformGesture("polt|poltRun");
        ServiceSingleton<AudioManager>.I().PlaySequence(EventLibrary.Get().poltDropCase);
    }

    public void AfterHQ_DestroyCase()
    {
        if (caseParentTransform != null) Destroy(caseParentTransform.gameObject);
    }

    public void AfterHQ_GetCageKey()
    {
        // Removes the visible key first, then gives the key item through the reward panel.
        Destroy(cageKeyMesh);
        Reward cageKey = new Reward() { item = EventLibrary.Get().bunglemineCageKey, quantity = 1 };
        StartCoroutine(DialogueYieldWhileRoutine(GiveItems(new Reward[] { cageKey }, NPCName.nobody), false));
    }
    


    public void AfterHQ_SpawnArticle()
    {
        Transform hook = GameObject.Find("deskHook").transform;
        // Places the article mesh at the desk hook and scales it by 35.
        articleMesh = HelperMonkey.MakeItemMesh(EventLibrary.Get().exposeArticle);
        Transform t = articleMesh.transform;
        t.SetParent(hook);
        t.localPosition = new Vector3(0, 0, 0);
        t.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        t.localScale = new Vector3(35, 35, 35);
    }
    public void AfterHQ_StampArticle()
    {
        Transform hook = GameObject.Find("deskHook").transform;

        // A plain quad carrying the seal material. The 90 degree X rotation lays Unity's upright
        // quad flat on the desk beside the article.
        stampQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        stampQuad.GetComponent<MeshRenderer>().material = EventLibrary.Get().sealMat;
        Transform t = stampQuad.transform;
        t.SetParent(hook);
        t.localPosition = new Vector3(0.0911f, 0.003f, -0.011f);
        t.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
        t.localScale = new Vector3(0.15f, 0.15f, 0.15f);

        ServiceSingleton<AudioManager>.I().PlaySequence(EventLibrary.Get().stampSound);
    }

    public void AfterHQ_GivePlayerArticle()
    {
        heldArticle = HelperMonkey.MakeItemMesh(EventLibrary.Get().exposeArticle);
        Transform t = heldArticle.transform;
        // worldPositionStays false makes the local values below relative to the hand bone and not
        // the world.
        t.SetParent(Player.instance.hand, worldPositionStays: false);
        t.name = "ochArticle";
        t.localPosition = new Vector3(-0.004f, 0.276f, 0.224f);
        t.localRotation = Quaternion.Euler(-90, -13.2f, -85);
        t.localScale = Vector3.one * 30;
    }
    public void AfterHQ_GivePlayerStamp()
    {
        heldSeal = HelperMonkey.MakeItemMesh(EventLibrary.Get().ohcSeal);
        Transform t = heldSeal.transform;
        t.SetParent(Player.instance.rightHand, worldPositionStays: false);
        t.name = "ohcSeal";
        t.localPosition = new Vector3(0, 0.12f, 0.059f);
        t.localRotation = Quaternion.Euler(0, 0, 90);
        t.localScale = Vector3.one * 0.6f;
    }
    /// <summary>
    /// Removes the props held in the player's hands; AfterHQ_RemoveArticle below clears the desk
    /// article and stamp.
    /// </summary>
    public void AfterHQ_RemoveProps()
    {
        if(heldArticle != null) Destroy(heldArticle);
        if(heldSeal != null) Destroy(heldSeal);
    }

    public void AfterHQ_RemoveArticle()
    {
        Destroy(articleMesh);
        Destroy(stampQuad);
    }

    

    #endregion

    #region StoryFinale
    public void Finale_PapersFall()
    {
        // The particle object stays in paperParticle until Finale_PapersFall_End destroys it.
        paperParticle = Instantiate(DataLibrary.Get().finalePapersParticle);
    }
    public void Finale_PapersFall_End()
    {
        if (paperParticle != null) Destroy(paperParticle);
    }
    public void Finale_PaperLand(string parameter)
    {
        StartCoroutine(PaperLandSequence(parameter));
    }

    /// <summary>
    /// Not wrapped, so the dialogue does not wait for this timeline. Example with parameter "2":
    /// the paper falls after 2 seconds, the reading gesture starts at 2.3, and at 3.1 the newspaper
    /// prop is attached and the falling paper removed.
    /// </summary>
    IEnumerator PaperLandSequence(string parameter)
    {
        singlePaper = Instantiate(DataLibrary.Get().finaleSinglePaper);

        float delayTime = HelperMonkey.SafeFloatParse(parameter, 1.5f);

        singlePaper.GetComponent<FinaleSinglePaper>().StartFall(delayTime);

        yield return new WaitForSecondsRealtime(delayTime + 0.3f);

        Cutscene_PerformGesture("finale_gewne|readingNewspaper");

        yield return new WaitForSecondsRealtime(0.8f);

        NPCAttachProp("finale_gewne|newspaper");

        if (singlePaper != null) Destroy(singlePaper);
    }

    public void Finale_ReadPaper()
    {
        StartCoroutine(ReadPaperSequence());
    }
    /// <summary>
    /// Plays the choose gesture, then after 1.6 seconds moves the newspaper prop from one finale
    /// NPC to the other.
    /// </summary>
    IEnumerator ReadPaperSequence()
    {
        Cutscene_PerformGesture("finale_starche|chooseItem");

        yield return new WaitForSecondsRealtime(1.6f);

        NPCAttachProp("finale_starche|newspaper");
        NPCRemoveProp("finale_gewne|newspaper");

        yield return new WaitForSecondsRealtime(0.3f);
    }

    /// <summary>
    /// Unlocks the game, dims the lighting, spawns the statue and fades the music to none.
    /// Finale_ReplaceStatue destroys that statue, so the two must run in this order.
    /// </summary>
    public void Finale_FadedLighting()
    {
        EventChain_AfterHq.UnlockGame();
        EventChain_StoryFinale.SetLighting(EventChain_StoryFinale.LightingState.dim);

        statueObject = Instantiate(EventLibrary.Get().finaleStatuePrefab);
        ServiceSingleton<AudioManager>.I().PlaySequence(EventLibrary.Get().finaleStatueDestroySound);

        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(MusicTag.none, 0.5f, 1f);
    }

    public void Finale_ReplaceStatue()
    {
        EventChain_StoryFinale.SetLighting(EventChain_StoryFinale.LightingState.bright);
        Destroy(statueObject);
        Instantiate(EventLibrary.Get().finalePedastalPrefab);
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(MusicTag.cocoa, 0.5f, 1f);
    }

    #endregion

    #region NewIntroStuff
    public void Tutorial_ShowHose()
    {
        // Runs only when the event chain exists; otherwise the dialogue is not advanced.
        if(EventChain_Cola_B.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(EventChain_Cola_B.instance.ShowHose(), false));
            return;
        }
    }

    public void NewIntro_OobChallenge()
    {
    }

    public void Cutscene_TinstleRunIn()
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.TinstleRunIn(), false));
            return;
        }
    }

    public void OpenDoorPermanently(string parameter)
    {
        // The scene tag is parsed ignoring case, and an unknown name makes Enum.Parse throw. The
        // as cast yields null when the entrance is not a DoorToScene.
        SceneTag tag = (SceneTag)Enum.Parse(typeof(SceneTag), parameter, ignoreCase: true);
        DoorToScene door = SceneEntrance.Door(tag) as DoorToScene;
        door.OpenDoors(100000);
    }
    #endregion

    #region New Cutscene System
    public void Cutscene_RunToHook_Wait(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            // The parameter is passed through unchanged; Oobnet_VideonServerBuilding uses the same
            // call with "videon|videonServerHook|0".
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.RunOrWalkToHook_WaitForDestination(parameter, run: true), false));
            return;
        }
    }
    public void Cutscene_WalkToHook_Wait(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.RunOrWalkToHook_WaitForDestination(parameter, run: false), false));
            return;
        }
    }
    /// <summary>
    /// The parameter is "npc|hook". Missing either part throws IndexOutOfRangeException. It is not
    /// wrapped and does not advance the dialogue.
    /// </summary>
    public void Cutscene_Teleport(string parameter)
    {
        Debug.Log("Teleporting");
        string whomStr = parameter.Split('|')[0];
        string hookStr = parameter.Split('|')[1];

        NPCName whom = (NPCName)Enum.Parse(typeof(NPCName), whomStr, ignoreCase: true);
        Transform hook = NewCutsceneSystem.instance.GetTransformHook(hookStr);
        NPCController.Get(whom).Teleport(hook);
    }
    public void PlayerLookAt(string parameter)
    {
        var target = GameObject.Find(parameter).transform;
        // The static override target stays in place until ReleasePlayerLookAt clears it.
        PlayerAnimator.overrideTarget = target;
    }
    public void ReleasePlayerLookAt()
    {
        PlayerAnimator.overrideTarget = null;
    }
    /// <summary>
    /// The parameter is "npc|target|ignoreDistance". A name that fails to parse or an NPC that is
    /// absent throws inside the try, and the catch turns any of these into one logged error.
    /// </summary>
    public void NPCLookAtNPC(string parameter)
    {
        string[] p = parameter.Split('|');
        string person = p.Length >= 1 ? p[0] : "";
        string target = p.Length >= 2 ? p[1] : "";
        string ignoreDistString = p.Length >= 3 ? p[2] : "";
        bool ignoreDistBool = false;
        bool.TryParse(ignoreDistString, out ignoreDistBool);

        try
        {
            NPCName whoParsed = (NPCName)Enum.Parse(typeof(NPCName), person, ignoreCase: true);
            NPCName targParsed = (NPCName)Enum.Parse(typeof(NPCName), target, ignoreCase: true);

            NPCController.Get(whoParsed).overrideHeadTarget = NPCController.Get(targParsed).neck;
            NPCController.Get(whoParsed).ignoreHeadDistance = ignoreDistBool;
            // Head look is enabled here, while ReleaseNPCLookAt resets only the target and the
            // distance flag.
            NPCController.Get(whoParsed).disallowHeadLook = false;
        }
        catch
        {
            Debug.LogError("Couldn't find npcs: " + parameter);
        }
    }
    public void ReleaseNPCLookAt(string parameter)
    {
        try
        {
            NPCName whoParsed = (NPCName)Enum.Parse(typeof(NPCName), parameter, ignoreCase: true);
            NPCController.Get(whoParsed).overrideHeadTarget = null;
            NPCController.Get(whoParsed).ignoreHeadDistance = false;
        }
        catch
        {
            Debug.LogError("Couldn't find npc: " + parameter);
        }
    }

    /// <summary>
    /// The parameter is "duration|mode"; a duration that does not parse falls back to 1.5. A
    /// missing mode part throws IndexOutOfRangeException and an unknown mode makes Enum.Parse
    /// throw. Nothing runs without a NewCutsceneSystem.
    /// </summary>
    public void Cutscene_FadeOut(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            string durStr = parameter.Split('|')[0];
            string fadeModeStr = parameter.Split('|')[1];

            float dur = HelperMonkey.SafeFloatParse(durStr,1.5f);

            FadeInFadeOut.fademode fadeMode = (FadeInFadeOut.fademode)Enum.Parse(typeof(FadeInFadeOut.fademode), fadeModeStr, ignoreCase: true);
            StartCoroutine(DialogueYieldWhileRoutine(FadeInFadeOut.I().BeginFadeToBlack(dur, 0, fadeMode), false));
            return;
        }
    }
    /// <summary>
    /// The reverse of Cutscene_FadeOut, with the same parameter format and fallback.
    /// </summary>
    public void Cutscene_FadeIn(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            string durStr = parameter.Split('|')[0];
            string fadeModeStr = parameter.Split('|')[1];

            float dur = HelperMonkey.SafeFloatParse(durStr, 1.5f);

            FadeInFadeOut.fademode fadeMode = (FadeInFadeOut.fademode)Enum.Parse(typeof(FadeInFadeOut.fademode), fadeModeStr, ignoreCase: true);



            StartCoroutine(DialogueYieldWhileRoutine(FadeInFadeOut.I().BeginFadeToNotBlack(dur, 0, fadeMode), false));
            return;
        }
    }


    public void Cutscene_ClubhouseLeadersRunAway()
    {
        if (NewCutsceneSystem.instance != null)
        {
            // These four NPCs run away together with the "Run" setting.
            NPCName[] people = new NPCName[] { NPCName.melda, NPCName.bazil, NPCName.videon, NPCName.outgrid };
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.NpcsRunAway(people,"Run"), false));
        }
    }

    /// <summary>
    /// Unlike Cutscene_RunToHook_Wait, this uses the ShortWait routine, which does not wait for
    /// arrival in the same way.
    /// </summary>
    public void Cutscene_RunToHook(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.RunOrWalkToHook_ShortWait(parameter, run:true), false));
            return;
        }
    }
    public void Cutscene_WalkToHook(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.RunOrWalkToHook_ShortWait(parameter, run:false), false));
            return;
        }
    }
    public void Cutscene_PlayerRunToHook(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.PlayerRunToHook_ShortWait(parameter), false));
            return;
        }
    }
    /// <summary>
    /// Focus and SwapTo share CamLookAt and differ only in instant: false moves the camera, true
    /// cuts to the view.
    /// </summary>
    public void Cutscene_CameraFocusOn(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.CamLookAt(parameter, instant: false),false));
            return;
        }
    }
    public void Cutscene_CameraSwapTo(string parameter)
    {
        if (NewCutsceneSystem.instance != null)
        {
            StartCoroutine(DialogueYieldWhileRoutine(NewCutsceneSystem.instance.CamLookAt(parameter, instant: true),false));
            return;
        }
    }
    #endregion
    #region Old Cutscene dialogue bits
    public void Tutorial_MeedReturn()
    {
        if (EventChain_Cola_B.instance != null)
        {
            // Not wrapped, so the dialogue does not wait for the return routine and is not
            // advanced by it.
            StartCoroutine(EventChain_Cola_B.instance.ReturnMeed_Routine());
            return;
        }
    }
    public void NewIntro_GetOoblet()
    {
        StartCoroutine(DialogueYieldWhileRoutine(EventChain_Cola_A.instance.GetOobletRoutine(), false));
    }
    #endregion
    #endregion

    #region City Upgrades
    public void ActivateStickers()
    {
        // Marks the project done and then refreshes the world's town projects so the change shows
        // in the scene.
        TownProjectState.Get(TownProjectTag.printyPress, true).BeDone();
        ManagerSingleton<WorldManager>.I().TownProjectsRefresh();
    }

    public void ActivateBalloon()
    {
        TownProjectState.Get(TownProjectTag.balloon, true).BeDone();
        ManagerSingleton<WorldManager>.I().TownProjectsRefresh();
    }
    #endregion

    #region Dev Menu
    public void Portforward_New_Plunt()
    {
        // The two dev quest starters use fixed indices 0 and 1 of the portforward quest list, each
        // tied to its own NPC.
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.plunt, QuestLibrary.Get().portforward_quests[0]);
    }
    public void Portforward_New_Plubbard()
    {
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.fubfree, QuestLibrary.Get().portforward_quests[1]);
    }

    public void TriggerSignalUpdate()
    {
        // Each call adds one bar to the scene's OobnetSignal, passing false.
        FindObjectOfType<OobnetSignal>().AddBar(false);
    }
    public void TriggerOobnetBoot()
    {
        FindObjectOfType<OobnetSignal>().BootOobnet();
    }
    #endregion
}
