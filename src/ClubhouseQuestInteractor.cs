/*
 * Lets the player open a clubhouse's quest panel, and on wake spawns a deposit box if that
 * clubhouse's current quest is a deposit quest. DetermineAction subscribes LookAtClubhouseQuests
 * to the interaction's completion event on button 0. LookAtClubhouseQuests reads the quest from
 * WorldManager and starts OpenUI, which enters the cutscene state, moves the camera, waits, and
 * fills the panel. Return restores the normal state and the default camera.
 */
using UnityEngine;

public class ClubhouseQuestInteractor : MonoBehaviour , IInteractable, IStandHelper
{
    public Clubhouse clubhouse;
    public CameraSetting cs;

    void Awake() { RefreshWorld(); }
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += LookAtClubhouseQuests;
        }
    }

    void LookAtClubhouseQuests(PlayerInteraction i)
    {
        QuestStatus qu = ManagerSingleton<WorldManager>.I().GetClubhouseQuest(clubhouse);
        StartCoroutine(OpenUI(qu));
    }

    /// <summary>
    /// The one-second wait gives the camera time to move before the panel opens.
    /// </summary>
    System.Collections.IEnumerator OpenUI(QuestStatus qu)
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene,0);
        CameraLerp.instance.ChangeTarget(transform);
        CameraLerp.instance.SwitchState(cs);
        yield return new WaitForSeconds(1);
        ManagerSingleton<UIManager>.I().GetPanel<UI_ClubhouseQuest>(null).Init(qu,clubhouse);
    }

    public void Return()
    {
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(0, 3);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.range;
    }

    public void RefreshWorld(bool newQuest = false)
    {
        QuestStatus qu = ManagerSingleton<WorldManager>.I().GetClubhouseQuest(clubhouse);
        // A clubhouse with no current quest spawns nothing.
        if(qu == null) { return; }
        if(qu.IsDepositQuest())
        {
            // The clubhouse enum value is used as an index into depositBoxes, so the array order
            // must match the enum order.
            GameObject obj = Instantiate(QuestLibrary.Get().depositBoxes[(int)clubhouse]);
            obj.GetComponent<DepositTest>().Init_JustQuest(qu,"kmbaadoozie".Replace("k",clubhouse.ToString()));
            if(newQuest)
            {
                obj.GetComponent<DepositTest>().PoofInit();
            }
        }
    }
}
