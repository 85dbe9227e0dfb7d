/*
 * Handles the player clicking a door: it either blocks the walk with a spoken line, a lock sound
 * or a shop-closing prompt, or plays a short walk-in cutscene and loads the scene the door leads
 * to. OpenDoor checks the player-shop case first, then OverrideDoorInteraction tries each blocking
 * rule in a fixed order, and the first one that applies stops the entry. Only when none applies
 * does FullOpenRoutine_Player run. The closed-door messages come from the static helpers, which
 * share the static timeTilOpen field. LocalizeStrings must run before any message is shown,
 * because the TextObject fields stay null until then.
 */
using UnityEngine;
using System.Collections;

using Stats;

using Prime31.ZestKit;

using TMPro;

public class DoorOpener_Player : MonoBehaviour
{
    private float routineTimer_timeBegan;
    /// <summary>
    /// Static, so it holds the last door that got past the shop check in OpenDoor, across every
    /// door instance.
    /// </summary>
    public static DoorOpener_Player lastDoorInteractedWith;

    // -----------------------------------------
    #region TEXT
    private static TextObject cantLeaveWhileOpen;
    private static TextObject constructionInProgress;
    private static TextObject needOneOoblet;
    private static TextObject needXOoblets;
    private static TextObject itsLocked;
    private static TextObject notOpenYet;
    private static TextObject notOpenYetBut;
    private static TextObject justClosed;
    private static TextObject cantLeaveWhileCustomers;

    private static TextObject tinstleLater;

    /// <summary>
    /// Fills every static message field. Each message helper calls ToString on these fields, so
    /// showing a message before this runs fails on a null field.
    /// </summary>
    public static void LocalizeStrings()
    {
        cantLeaveWhileCustomers = TextObject.Create("PlayerCharSpeak/iCantLeaveTheShop_cust", "I can't leave the shop while there's still customers!", "");

        cantLeaveWhileOpen = TextObject.Create("PlayerCharSpeak/youCantLeaveTheShopWhi", "You can't leave while the shop is open! Close the shop first?", "");
        constructionInProgress = TextObject.Create("MiscDialogue/doorConstruction", "The sign says: \"Construction in progress. Come back tomorrow!\"", "");
        needOneOoblet = TextObject.Create("MiscDialogue/doorNeedOoblets", "I shouldn't go there without at least one ooblet ready to dance...", "");
        needXOoblets = TextObject.Create("MiscDialogue/doorNeedXOoblets", "I shouldn't go there without {0} or so ooblets ready to dance...", "");
        itsLocked = TextObject.QuickObj_Legacy("It's locked!", "UI_Misc", 20);
        notOpenYet = TextObject.Create("MiscDialogue/doorNotOpenYet", "They're not open right now...", "");
        notOpenYetBut = TextObject.Create("MiscDialogue/doorNotOpenYetBut", "They're not open yet, but they'll open in {0} seconds!", "");
        justClosed = TextObject.Create("MiscDialogue/doorJustClosed", "Oh boo, they just closed!", "");
        tinstleLater = TextObject.Create("UI_Errors/tinstleFetch", "Tinstle will fetch you later", "");
    }
    #endregion

    /// <summary>
    /// These three properties call GetComponent on each access, so the door's target and walk
    /// points always come from the DoorToScene on the same object.
    /// </summary>
    public SceneTag leadsToScene { get { return GetComponent<DoorToScene>().leadsToScene; } }
    public Transform goIntoHere { get { return GetComponent<DoorToScene>().goIntoHere; } }
    public Transform enterFromHere { get { return GetComponent<DoorToScene>().enterFromHere; } }

    // what happens when you click on a door when it's closed (ie, not
    // open right now)
    public void NotOpen(PlayerInteraction i)
    {
        SeemsClosed(leadsToScene);
    }

    /// <summary>
    /// The shop branch comes first and returns early, so inside the player's shop neither
    /// lastDoorInteractedWith nor the override rules are touched.
    /// </summary>
    public void OpenDoor(PlayerInteraction i)
    {
        // if the player is inside their own shop, clicking on the door
        // asks whether to close the shop first
        if(ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerShop && !ManagerSingleton<PlayerShopManager>.I().shopActuallyClosed)
        {
            // Reaching this line means the shop is not actually closed. If it is also not open,
            // the player gets the line about customers and no prompt is shown.
            if(!ManagerSingleton<PlayerShopManager>.I().shopIsOpen)
            {
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, cantLeaveWhileCustomers.ToString());
                return;
            }

            // Shows a confirmation prompt and wires its confirm and cancel actions to CloseShopYes
            // and CloseShopNo. The game state switches to dialogue while the prompt is up.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init(cantLeaveWhileOpen.ToString(), -300f, false);
            UI_ConfirmationDialog.instance.action += CloseShopYes;
            UI_ConfirmationDialog.instance.cancelAction += CloseShopNo;
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue, 0f);
            return;
        }

        // Set before the override check, so the door is recorded even when an override then blocks
        // the entry.
        lastDoorInteractedWith = this;

        // unique door opening interaction?
        if(OverrideDoorInteraction())
        {
            return;
        }

        StartCoroutine(FullOpenRoutine_Player());
    }

    /// <summary>
    /// Confirm path: restores normal state and then toggles the shop state.
    /// </summary>
    public void CloseShopYes()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
        ManagerSingleton<PlayerShopManager>.I().ToggleShopState();
    }
    public void CloseShopNo()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
    }

    public static bool OutsideOfOpeningHours(SceneTag scene)
    {
        return !SceneInfo.SceneIsOpen(scene);
    }
    
    /// <summary>
    /// A few target scenes always refuse entry. The wilds also refuse until their level-2 town
    /// project is doable or done, and the seed shop refuses while the special lock feature is on.
    /// </summary>
    public bool CanOpenDoor()
    {
        if (leadsToScene == SceneTag.badgetownWilds && !TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands).IsDoableOrDone())
            return false;

        if (leadsToScene == SceneTag.notApplicable)
            return false;

        if (leadsToScene == SceneTag.mamoonia_towerRoom)
            return false;
        if (leadsToScene == SceneTag.seedShop && ServiceSingleton<GameManager>.I().specialFeature_lockMeedsSeeds)
            return false;
        return true; 
    }

    /// <summary>
    /// Returns true when it has handled the click itself, which means the door must not open. The
    /// checks run in order and the first match wins. Locked doors come before opening hours, so a
    /// locked, closed building reports "locked" rather than "closed".
    /// </summary>
    private bool OverrideDoorInteraction()
    {
        if (!CanOpenDoor())
        {
            SeemsLocked();
            return true;
        }

        // tinstle fetch oobnet door
        if (leadsToScene == SceneTag.badgetownTowerRoom && EventChain_Oobnet.GetES() == EventChain_Oobnet.EventState.waitForSignatures)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(tinstleLater.ToString());
            return true;
        }

        if (leadsToScene == SceneTag.playerHouse && ManagerSingleton<QuestManager>.I().cola_B_state < EventChain_Cola_B.EventState.goSleep)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.tutorial_dontLeaveBadgetown);
            return true;
        }

        // if the building is closed right now, say so
        if (OutsideOfOpeningHours(leadsToScene))
        {
            SeemsClosed(leadsToScene);
            return true;
        }

        // Each listed town project gets a chance to claim this door through its DoorAction. The
        // first one that returns true blocks entry.
        foreach (TownProjects.TownProjectTag p in new TownProjects.TownProjectTag[]
        {
            TownProjects.TownProjectTag.mossprouts,
            TownProjects.TownProjectTag.peaksnubs,
            TownProjects.TownProjectTag.dancebarn,
            TownProjects.TownProjectTag.frunbuns,
            TownProjects.TownProjectTag.mimpins,
            TownProjects.TownProjectTag.openTownHall,
            TownProjects.TownProjectTag.badgetownOobnetTower,
            TownProjects.TownProjectTag.wildlands,
            TownProjects.TownProjectTag.openTheDmv,
            TownProjects.TownProjectTag.playerShop,
        })
        {
            if(TownProjectState.Get(p).EV().DoorAction(leadsToScene)) return true;
        }

        return false;
    }

    /// <summary>
    /// Puts the game into cutscene state and walks the player to enterFromHere, facing along that
    /// point's forward axis. It then opens the doors, waits 0.25 s and walks the player to
    /// goIntoHere. Each walk loop ends either when the target is reached or when the shared Timeout
    /// reports 3.5 s, so a blocked path cannot hang the cutscene.
    /// </summary>
    IEnumerator FullOpenRoutine_Player()
    {
        HelperMonkey.Timeout timeout = new HelperMonkey.Timeout();

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        Player.instance.SetPathTargetWithFixedOrientation(enterFromHere.position, enterFromHere.position + enterFromHere.forward);
        while(!Player.instance.ReachedTarget() && !timeout.TimedOut(3.5f))
        { yield return null;  }

        GetComponent<DoorToScene>().OpenDoors(4f);
        yield return new WaitForSeconds(0.25f);

        Player.instance.SetPathTarget(goIntoHere.position, false, 0f);
        while (!Player.instance.ReachedTarget() && !timeout.TimedOut(3.5f))
        { yield return null; }

        ManagerSingleton<Statistics>.I().LogAction(ActionType.openDoor);

        // The transition must be assigned before BeginLoadScene, because the load reads it from
        // the GameManager.
        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(leadsToScene, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
        ServiceSingleton<GameManager>.I().BeginLoadScene();
    }

    public static void ConstructionInProgress()
    {
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, constructionInProgress.ToString());
    }
    /// <summary>
    /// With n == 1 it uses the singular line. Any other n, including 0, fills the {0} slot of the
    /// plural line, so n = 3 reads "without 3 or so ooblets".
    /// </summary>
    public static void NotEnoughOoblets(int n)
    {
        if(n == 1)
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, needOneOoblet.ToString());
        else
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, needXOoblets.ToString(new string[] { n.ToString() }));
    }
    public static void SeemsLocked()
    {
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, itsLocked.ToString());
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().doorLocked);
    }

    /// <summary>
    /// A door with no target scene counts as locked. Otherwise the default is the "not open" line.
    /// OpeningSoon is tested before RecentlyClosed, so a building that is about to open never
    /// reports that it just closed.
    /// </summary>
    public static void SeemsClosed(SceneTag scene)
    {
        if (scene == SceneTag.notApplicable)
        {
            SeemsLocked();
            return;
        }

        string key;
        key = notOpenYet.ToString();
        // OpeningSoon also writes timeTilOpen as a side effect, and the next line reads it. These
        // two calls must stay in this order.
        if (OpeningSoon(scene))
        {
            key = notOpenYetBut.ToString(timeTilOpen.ToString());
        }
        else if(RecentlyClosed(scene))
        {
            key = justClosed.ToString();
        }

        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, key);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().doorLocked);
    }

    /// <summary>
    /// Example: opening min 480 and current time 420 give timeTilOpen = 60. That lies in 1..119, so
    /// the result is true and the message says 60 seconds. The difference is not wrapped, so a time
    /// just before a wrap-around never counts as "soon".
    /// </summary>
    private static bool OpeningSoon(SceneTag scene)
    {
        if (scene == SceneTag.notApplicable) return false;

        timeTilOpen = (SceneInfo.Get(scene).openingHours.min - ServiceSingleton<GameManager>.I().timeOfDayInTicks);
        return timeTilOpen > 0 && timeTilOpen < 120;
    }
    static int timeTilOpen;

    private static bool RecentlyClosed(SceneTag scene)
    {
        if (scene == SceneTag.notApplicable) return false;

        // Example: closing max 1200 and time 1250 give dif 50, which is under 120, so the result
        // is true. At time 60 the raw dif of -1140 is wrapped by adding 1440, giving 300, which is
        // not recent.
        int dif = ServiceSingleton<GameManager>.I().timeOfDayInTicks - SceneInfo.Get(scene).openingHours.max;
        if(dif < 0) dif += 1440;
        return dif < 120;
    }
}
