/*
 * Supplies the default per-project behaviour that TownProjectState builds through EV() and calls
 * into. Init binds the shared state, and hooks such as OnBecomeActive, OnSeen, OnDone,
 * OnTimerDone, StatusChanged, Refresh and TriggerOtherProjects run as that state changes. Most
 * hooks do nothing here; subclasses override door handling, scene-load reactions, indicators and
 * timer behaviour. The shared helpers cover the day-end timer cutoff, completion driven by
 * subquests, and blocking doors for ooblet battles.
 */
using Stats;
using TownProjects;
using UnityEngine;

public class TP_EventHandler
{
    public const bool usingDepositSystem = true;
    public TownProjectState state;

    /// <summary>
    /// Returns this so TownProjectState.EV() can construct, bind and store a handler in one
    /// expression.
    /// </summary>
    public virtual TP_EventHandler Init(TownProjectState s)
    {
        state = s;
        return this;
    }

    public TownProjectStatus Status() => state.Status;

    public virtual void OpenedIngredientUI(DepositTest dp)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_DepositTest>().Init(dp);

    }

    public virtual void SceneLoaded(SceneTag scene)
    {
    }

    public virtual void OnDayEnd()
    {
        TimerForceEndDueToDayEnd();
    }

    public virtual bool SafeToSave()
    {
        return true;
    }

    public void TimerForceEndDueToDayEnd()
    {
        // Only a project waiting on its timer is affected. Moving its completion back to day 0,
        // tick 0 lets the next TownProjectState.Tick reach OnTimerDone.
        if (Status() == TownProjectStatus.doneTimer)
        {
            state.willBeDoneAt = new int[]{0,0};
        }
    }

    /// <summary>
    /// Returns early when there is no quest or the project is already done, so BeDone, which
    /// consumes costs, runs at most once per completion.
    /// </summary>
    public static void BeDoneIfSubquestsComplete(TP_EventHandler ev)
    {
        var q = ev.state.GetAssociatedQuest();
        if (q == null)
            return;

        if (ev.state.IsDone())
            return;

        if (q.AllSubQuestsDone())
            ev.state.BeDone();
    }

    public virtual bool OverrideTalkAction(NPCName whom) => false;

    public virtual bool IsLocked()
    {
        return TownProject.Get(state.id).IsLocked();
    }

    public virtual bool CanInteractWithWorldUnlock()
    {
        return state.IsActive();
    }

    public virtual bool SceneTransitionWillCauseCutscene(SceneTag s)
    {
        return false;
    }

    public virtual void StatusChanged(TownProjectStatus newStatus)
    {

    }

    public virtual void OnTimerDone()
    {

    }

    public virtual GameObject CustomIndicator()
    {
        // Locked takes precedence. Active and activeSeen use the third indicator, and every other
        // status, including available and done, falls back to townProjectIndicator2.
        if (IsLocked())
            return QuestLibrary.Get().townProjectIndicator2_locked;

        if(state.Status == TownProjectStatus.active || state.Status == TownProjectStatus.activeSeen)
            return QuestLibrary.Get().townProjectIndicator3;

        return QuestLibrary.Get().townProjectIndicator2;
    }

    public virtual void SceneBeganLoad(SceneTag scene)
    {
        
    }

    // Intended for scenes with cutscenes right after the load
    public void OverrideSceneTransitionForCutscene()
    {
        // Edits the transition already set on the GameManager rather than replacing it. The target
        // scene is kept, while travel becomes a simplest walk with a one-second alpha fade.
        ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
        ServiceSingleton<GameManager>.I().sceneTransition._fifoTime = 1f;
        ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
        ServiceSingleton<GameManager>.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
    }

    public virtual bool DoorAction(SceneTag leadsToScene)
    {
        return false;
    }

    public virtual void OnBecomeActive()
    {
        state.BeginQuest();
    }

    public virtual void OnSeen()
    {
        
    }

    public virtual void OnDone()
    {
        
    }

    public virtual bool IsTimerProject() => false;


    /// <summary>
    /// Returns true when the player is stopped after being shown why, and false to let the
    /// interaction go on.
    /// </summary>
    public bool DefaultOobletOccupy(int numberOfOpponents)
    {
        // IsActive also counts available, so an available project passes this check and then
        // returns false below.
        if(!state.IsActive())
        {
            DoorOpener_Player.SeemsLocked();
            return true;
        }

        if(Status() == TownProjectStatus.activeSeen || Status() == TownProjectStatus.active)
        {
            // Example: with numberOfOpponents 3 and 2 follow babies, this shows
            // NotEnoughOoblets(3) and returns true.
            if(ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(true) < numberOfOpponents)
            {
                DoorOpener_Player.NotEnoughOoblets(numberOfOpponents);
                return true;
            }
            return false;
        }

        return false;
    }

    public virtual DialogueGroup GetTalky(NPCName npc)
    {
        return null;
    }

    public virtual void Refresh()
    { }

    public virtual void TriggerOtherProjects()
    { }
}
