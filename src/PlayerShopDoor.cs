/// <summary>
/// A door to the player's shop scene whose behaviour follows the status of the playerShop town
/// project. While the project is hidden, locked or available, pressing the first button runs
/// Describe, which shows either a player thought or the project's initiation panel; from active
/// onward the same press opens the door. Interaction is refused while EventChain_AfterHq reports a
/// limited game state.
/// </summary>
public class PlayerShopDoor : DoorToScene
{
    public override string[] FetchHeaders()
    {
        var p = SceneInfo.Get(leadsToScene);
        // No header is shown when the scene has no info or the project is hidden or available, so
        // a locked shop still shows its scene name.
        if(p == null || GetShopProgression() == TownProjects.TownProjectStatus.hidden || GetShopProgression() == TownProjects.TownProjectStatus.available)
        return new string[0];
        return new string[]{"simple", p.sceneVisualName_forDoor};

    }
    public TownProjects.TownProjectStatus GetShopProgression()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.playerShop).Status;
    }
        
    public override bool CanBeInteractedWith()
    {
        if(EventChain_AfterHq.InLimitedGameState()) return false;
        return true;
    }
    public override void DetermineAction(PlayerInteraction i)
    {
        // Only the first button is handled; other presses add no action.
        if(i.btnPress == 0)
        {
            switch(GetShopProgression())
            {
                case TownProjects.TownProjectStatus.hidden:
                case TownProjects.TownProjectStatus.locked:
                    i.completeAction += Describe;
                    break;
                case TownProjects.TownProjectStatus.available:
                    i.completeAction += Describe;
                    break;
                case TownProjects.TownProjectStatus.active:
                case TownProjects.TownProjectStatus.activeSeen:

                    i.completeAction += playerOpener.OpenDoor;
                    break;
                case TownProjects.TownProjectStatus.doneTimer:

                    i.completeAction += playerOpener.OpenDoor;
                    break;
                case TownProjects.TownProjectStatus.done:
                case TownProjects.TownProjectStatus.custom:

                    i.completeAction += playerOpener.OpenDoor;
                    break;
            }
        }
    }

    public void Describe(PlayerInteraction i)
    {
        // Hidden and locked get a player thought. Available, the only other status that reaches
        // here, opens the UI_TinstleTaskInitiate panel, and its action starts the project through
        // BeginPlayerShopTP.
        if(GetShopProgression() == TownProjects.TownProjectStatus.hidden || GetShopProgression() == TownProjects.TownProjectStatus.locked)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextObject.Create("miscDialogue/iWonderWhat", "I wonder what this empty shop is going to be.", "player shop"), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.playerShop, this.transform);
        UI_TinstleTaskInitiate.instance.action += BeginPlayerShopTP;
    }
    public void BeginPlayerShopTP()
    {
        TownProjectState.Get(TownProjects.TownProjectTag.playerShop).Begin();
    }
}
