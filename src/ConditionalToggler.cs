/*
 * Shows or hides one GameObject according to a single selected condition, each of which is
 * answered by querying another game system. Awake runs Toggle once. Update runs it again every
 * frame, but only for itemIsForSale and rehomingBegan. Toggle first sends a null target to the
 * component's own GameObject. It then forces four seasonal or purchase conditions off during the
 * limited game state or Badgetown Day, and finally sets the active state from the switch. The none
 * condition matches no case and leaves the object as it was.
 */
using UnityEngine;
using TMPro;

public class ConditionalToggler : MonoBehaviour
{
    public Condition condition;
    /// <summary>
    /// Read only by itemIsForSale, which casts it to PurchaseHook, so any other component type
    /// assigned here fails that cast.
    /// </summary>
    public MonoBehaviour objectIfApplicable;

    /// <summary>
    /// When this is left empty it becomes this GameObject, and deactivating it also stops this
    /// component's Update, so the per-frame conditions cannot turn it back on.
    /// </summary>
    public GameObject toggleThis;
    /// <summary>
    /// Unity stores the chosen value by its position, so inserting or reordering members shifts
    /// what existing objects have selected; add new ones at the end.
    /// </summary>
    public enum Condition
    {
        none,
        dubblesSign,
        grumboireUnlocked,
        rehomingEnabled,
        debugBuild,
        halloweenEventRunning,
        halloweenPailNotPurchased,
        desktopBuild,
        usingController,
        notUsingController,
        festiveDateAndTutorialOver,
        oobnetEviction,
        prePostScript,
        postScript,
        bulldozers,
        badgetownDayActive,
        itemIsForSale,
        mamooniaKeycapsGotten,
        switchBuild,
        xboxBuild,
        rehomingBegan,
        lightningAllowed,
        twizzlersEverPurchased,
        consoleBuild,
        inEnglish,
        notInEnglish,
        houseUpgraded
    }

    void Awake()
    {
        Toggle();
    }

    void Toggle()
    {
        if (toggleThis == null) { toggleThis = this.gameObject; }
        // In these states the four conditions below hide the target and return before the switch,
        // whatever their own check would say.
        if (EventChain_AfterHq.InLimitedGameState() || EventChain_BadgetownDay.IsBadgetownDayActive())
        {
            if (condition == Condition.halloweenEventRunning || condition == Condition.halloweenPailNotPurchased || condition == Condition.festiveDateAndTutorialOver || condition == Condition.twizzlersEverPurchased)
            {
                toggleThis.SetActive(false);
                return;
            }
        }
        switch (condition)
        {
            case Condition.dubblesSign:
                toggleThis.SetActive(SystemToggle.Get().dubblesSign);
                break;
            case Condition.grumboireUnlocked:
                toggleThis.SetActive(SystemToggle.Get().grumboire);
                break;
            case Condition.rehomingEnabled:
                toggleThis.SetActive(SystemToggle.RehomingEnabled());
                break;
            case Condition.debugBuild:
                toggleThis.SetActive(DeveloperSettings.DebugBuild());
                break;
            case Condition.halloweenEventRunning:
                toggleThis.SetActive(EventChain_HalloweenEvent.Running());
                break;
            case Condition.halloweenPailNotPurchased:
                // Visible only while the player has never owned the pail.
                toggleThis.SetActive(!ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(EventChain_HalloweenEvent.HalloweenPail()));
                break;
            case Condition.twizzlersEverPurchased:
                // Visible only while the player has never owned the item looked up by this fixed
                // UUID.
                toggleThis.SetActive(!ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(FullItemLibrary.Get().GetItemByUUID("ef8e04dded9e4834eac25059aeea146b")));
                break;
            case Condition.desktopBuild:
                toggleThis.SetActive(BuildProperties.pc);
                break;
            case Condition.inEnglish:
                toggleThis.SetActive(MetaManager.lang == LocalizedGroup.Language.en);
                break;
            case Condition.notInEnglish:
                toggleThis.SetActive(MetaManager.lang != LocalizedGroup.Language.en);
                break;
            case Condition.consoleBuild:
                toggleThis.SetActive(BuildProperties.console);
                break;
            case Condition.usingController:
                toggleThis.SetActive(MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller);
                break;
            case Condition.notUsingController:
                toggleThis.SetActive(MetaManager.I().ControlScheme() != DeveloperSettings.ControlScheme.controller);
                break;
            case Condition.festiveDateAndTutorialOver:
                // Needs both the festive date and the openTownHall project to be done.
                toggleThis.SetActive(GameManager.FestiveDate() && TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsDone());
                break;
            case Condition.oobnetEviction:
                toggleThis.SetActive(EventChain_Oobnet.EvictionSignsVisible());
                break;
            case Condition.prePostScript:
                // Relies on the order of the EventState enum: every stage declared before celebration
                // counts as before it.
                toggleThis.SetActive(EventChain_StoryFinale.GetES() < EventChain_StoryFinale.EventState.celebration);
                break;
            case Condition.postScript:
                toggleThis.SetActive(EventChain_StoryFinale.GetES() >= EventChain_StoryFinale.EventState.celebration);
                break;
            case Condition.bulldozers:
                // Shows only in the stages strictly between the first one and celebration.
                toggleThis.SetActive(EventChain_StoryFinale.GetES() > 0 && EventChain_StoryFinale.GetES() < EventChain_StoryFinale.EventState.celebration);
                break;
            case Condition.badgetownDayActive:
                toggleThis.SetActive(EventChain_BadgetownDay.IsBadgetownDayActive());
                break;
            case Condition.itemIsForSale:
                // A missing reference hides the target. Since Update reruns this case, the target
                // follows hook.occupied frame by frame.
                PurchaseHook hook = objectIfApplicable == null ? null : (PurchaseHook)objectIfApplicable;
                toggleThis.SetActive(hook != null && hook.occupied);
                break;
            case Condition.switchBuild:
                toggleThis.SetActive(DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.Switch);
                break;
            case Condition.xboxBuild:
                // Both Xbox build types count.
                toggleThis.SetActive(DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.xboxOne || DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.xboxSeries);
                break;
            case Condition.mamooniaKeycapsGotten:
                // Like the finale cases, this relies on enum order: finishedCollect and every
                // stage declared after it show the target.
                toggleThis.SetActive(EventChain_Mamoonia.GetES() >= EventChain_Mamoonia.EventState.finishedCollect);
                break;
            case Condition.rehomingBegan:
                // Rechecked every frame by Update, so the target appears as soon as the
                // level2Wildlands project becomes doable.
                toggleThis.SetActive(TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands).IsDoableOrDone());
                break;
            case Condition.lightningAllowed:
                toggleThis.SetActive(LightningEffect.LightningAllowed());
                break;
            case Condition.houseUpgraded:
                // Visible only while the houseFixUp0 project is not done.
                toggleThis.SetActive(!TownProjectState.Get(TownProjects.TownProjectTag.houseFixUp0).IsDone());
                break;
        }
    }

    /// <summary>
    /// Every other condition is settled once in Awake and does not react to later changes.
    /// </summary>
    void Update()
    {
        switch (condition)
        {
            case Condition.itemIsForSale:
                Toggle();
                break;
            case Condition.rehomingBegan:
                Toggle();
                break;
        }
    }
}
