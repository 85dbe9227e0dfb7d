/*
 * Town-project handlers for the three wildlands levels and the balloon repair, each overriding
 * TP_EventHandler hooks. The wildlands handlers finish by calling BeDoneIfSubquestsComplete
 * whenever Refresh runs, and once done ask WorldManager to refresh linked town projects. The
 * balloon handler is a timer project. Activation plays a cutscene, the town scene gets a repair
 * deposit while the project is active, and when the timer ends the state is forced done and linked
 * projects refresh.
 */
using UnityEngine;

public class TP_EventHandler_WildlandsLvl2 : TP_EventHandler
{
    public override void OnDone()
    {
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().depositOobletsCutscene);

        // EverSent guards the send, so activating level 2 again does not mail the player a second
        // time.
        if (!QuestLibrary.Get().wildlandsMail.EverSent())
        {
            QuestLibrary.Get().wildlandsMail.Send(NPCName.outgrid);
        }
    }

    public override void Refresh()
    {
        BeDoneIfSubquestsComplete(this);
    }
}
public class TP_EventHandler_WildlandsLvl6 : TP_EventHandler
{
    public override void OnDone()
    {
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }

    public override void Refresh()
    {
        BeDoneIfSubquestsComplete(this);
    }
}
public class TP_EventHandler_WildlandsLvl10 : TP_EventHandler
{
    public override void OnDone()
    {
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }

    public override void Refresh()
    {
        BeDoneIfSubquestsComplete(this);
    }
}
public class TP_EventHandler_Balloon : TP_EventHandler
{
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().tp_balloon1);
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().tp_balloon2);
    }

    public override bool IsTimerProject()
    {
        return true;
    }

    public override DialogueGroup GetTalky(NPCName npc)
    {
        return null;
    }

    /// <summary>
    /// The timer's end, not the deposit, finishes the balloon: AbsolutelyDone is called, then
    /// linked projects refresh, the same refresh the wildlands handlers do in OnDone.
    /// </summary>
    public override void OnTimerDone()
    {
        state.AbsolutelyDone();
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }

    public override void SceneLoaded(SceneTag scene)
    {
        // While active, each load of newBadgetown_whitebox creates a repair-kit deposit bound to
        // this state.
        if(state.IsActive() && scene == SceneTag.newBadgetown_whitebox)
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().balloon_repairKit);
            go.GetComponent<DepositTest>().Init(state);
        }

        // Once done, any HotAirBalloonCaller in the loaded scene is given the current travel mode
        // from the scene transition; scenes without one are skipped.
        if (state.IsDone())
        {
            HotAirBalloonCaller hb = GameObject.FindObjectOfType<HotAirBalloonCaller>();
            if (hb != null)
            {
                hb.SceneLoaded(ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel);
            }
        }

        // This check is independent of the active check above, so the broken balloon appears
        // alongside the repair kit while active and also in any other not-done status.
        if(state.IsDone() == false && scene == SceneTag.newBadgetown_whitebox)
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().brokenBalloon);
        }
    }
    public override bool CanInteractWithWorldUnlock()
    {
        // Needs both IsActive and HasBegun, so an active project that has not yet begun cannot use
        // its world unlock.
        return state.IsActive() && state.HasBegun();
    }
}
