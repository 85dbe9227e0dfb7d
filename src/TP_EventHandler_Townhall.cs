/*
 * Runs the town hall project. Tinstle, or a cardboard desk in town, offers the initiate panel
 * while the project is available. Becoming active plays the town hall cutscene, marks the project
 * seen and completes the remindPlayer quest if it exists. The townhall door stays locked while
 * available and defers to DefaultOobletOccupy afterwards until done. Scene loads place the desk in
 * town until done, and put one of two presentation boards inside the hall.
 */
using UnityEngine;

public class TP_EventHandler_Townhall : TP_EventHandler
{
    public override bool SceneTransitionWillCauseCutscene(SceneTag s)
    {
        return Status() == TownProjects.TownProjectStatus.activeSeen && s == SceneTag.townhall;
    }

    public bool InteractedWithDesk(Transform desk)
    {
        var status = Status();

        if (status == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, desk);
            UI_TinstleTaskInitiate.instance.action += state.Begin;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when Tinstle is spoken to in available status and the panel opens; other NPCs and
    /// statuses return false.
    /// </summary>
    public override bool OverrideTalkAction(NPCName whom)
    {
        if(whom == NPCName.tinstle)
        {
            var status = Status();

            if (status == TownProjects.TownProjectStatus.available)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, NPCController.Get(NPCName.tinstle).transform);
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                return true;
            }
            return false;
        }
        return false;
    }

    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.townhall)
            return false;

        var status = Status();

        // Unlike the other door handlers, available shows the locked message here, because
        // starting happens at the desk or through Tinstle.
        switch (status)
        {
            case TownProjects.TownProjectStatus.available:
                DoorOpener_Player.SeemsLocked();
                return true;
            case TownProjects.TownProjectStatus.done:
                return false;
        }

        return DefaultOobletOccupy(1);
    }

    public void DoorCutscene()
    {        
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().townHallCutscene1);
        state.MarkAsSeen(false);

        // GetQuestByData may find nothing, so completion is skipped when the reminder quest is
        // absent.
        QuestStatus q = ManagerSingleton<QuestManager>.I().GetQuestByData(UnlockLibrary.Get().remindPlayer.questData);
        if (q != null)
        {
            ManagerSingleton<QuestManager>.I().CompleteQuest(q);
        }
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        DoorCutscene();
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox && Status() != TownProjects.TownProjectStatus.done)
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().tinstlesCardboardDesk);
        }

        if(scene == SceneTag.townhall)
        {
            // Done gets the interactable board; any earlier status gets the plain one.
            if (Status() == TownProjects.TownProjectStatus.done)
            {
                GameObject go = GameObject.Instantiate(UnlockLibrary.Get().presentationBoard_interactable);
            }
            else
            {
                GameObject go = GameObject.Instantiate(UnlockLibrary.Get().presentationBoard);
            }
        }
    }
}
