/*
 * Runs a quest board the player can use. While a particular town project is available, the board
 * makes the player stand one unit away and offers to start that project. Otherwise it opens the
 * quest list, or only shows a "not yet" thought when the system toggle is off.
 */
using UnityEngine;

public class Temp_QuestBoard : MonoBehaviour, IInteractable, IStandHelper
{
	private TextObject iDontThink;

	public string[] FetchHeaders()
	{
		return new string[0];
	}

	public bool CanBeInteractedWith()
	{
		return true;
	}

	private void Awake()
	{
		// Built in Awake so the thought text exists before any interaction can use it.
		iDontThink = TextObject.Create("PlayerCharSpeak/IDontThink", "I don't think I can use this just yet...");
	}

	public NumberLibrary.MinMax GetStandDistance()
	{
			// A minimum and maximum of 1 pins the stand distance to exactly one unit.
			return new NumberLibrary.MinMax(1, 1);
	}

	public PlayerInteraction.StandRequirement GetStandRequirement()
	{
		// A set stand distance is required only when the project is not available; when it is
		// available there is no stand requirement.
		if (!OpenTTInitiate())
		{
            return PlayerInteraction.StandRequirement.specifyDistance;
        }
        return PlayerInteraction.StandRequirement.none;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			// While the toggle is off the board only produces the player's thought, whatever the
			// project state.
			if (!SystemToggle.PlennysIsActive())
			{
				i.completeAction += Inspectypoo;
			}
			else
			{
				i.completeAction += OpenQuestBoard;
			}
		}
	}

	void Inspectypoo(PlayerInteraction i)
	{
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, iDontThink.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
    }

    bool OpenTTInitiate()
	{
        return TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders).Status == TownProjects.TownProjectStatus.available;
    }

    void OpenQuestBoard(PlayerInteraction i = null)
	{
        if (OpenTTInitiate())
		{
            // The panel calls BeginTP when its action fires.
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.threePlennysOrders, transform);
            UI_TinstleTaskInitiate.instance.action += BeginTP;
        }
        else
		{
            ManagerSingleton<UIManager>.I().GetPanel<UI_QuestBoardQuests>().Init(true); //true for show keys
        }
    }

    /// <summary>
    /// Starts the project, plays its cutscene, then marks the project as seen.
    /// </summary>
    public void BeginTP()
	{
        TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders).Begin();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().gotsaplopCutscene);
        TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders).MarkAsSeen();
    }
}
