/*
 * Runs the Oobnet tower project, gated at the door to badgetownTowerRoom. When available, the
 * initiate panel's action plays the tower cutscene, begins the project and marks it seen. When
 * done, the door is left alone, and any other status defers to DefaultOobletOccupy. Saving is
 * blocked inside the tower room while the project is under way.
 */
using UnityEngine;

public class TP_EventHandler_OobnetTower : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.badgetownTowerRoom)
            return false;

        var status = Status();

        switch (status)
        {
            case TownProjects.TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                UI_TinstleTaskInitiate.instance.action += DoorCutscene;
                return true;
            case TownProjects.TownProjectStatus.done:
                return false;
        }

        // Every status besides available and done reaches here, passing the number of entries in
        // badgetownTowerBattle.
        return DefaultOobletOccupy(EventLibrary.Get().badgetownTowerBattle.Length);
    }

    public override bool SafeToSave()
    {
        TownProjects.TownProjectStatus status = Status();

        // Saving is refused only when the project is neither hidden nor done and the player is in
        // badgetownTowerRoom; every other case goes to the base check.
        if (status == TownProjects.TownProjectStatus.hidden || status == TownProjects.TownProjectStatus.done)
            return base.SafeToSave();

        SceneTag scene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();

        if (scene == SceneTag.badgetownTowerRoom)
        {
            return false;
        }

        return base.SafeToSave();
    }

    void DoorCutscene()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().towerCutscene1);
        state.Begin();
        state.MarkAsSeen(false);
    }

    public override void OnDone()
    {
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }
}
