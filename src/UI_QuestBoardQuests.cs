/*
 * Quest board panel that hands its content to a QuestBoardQuestsComponent and maps controller
 * input onto it; Init optionally makes the board read-only before the component initializes.
 */
using Rewired;
using UnityEngine;

public class UI_QuestBoardQuests : UI_Panel, IRecordInstance
{
	public static UI_QuestBoardQuests instance;
    public QuestBoardQuestsComponent questBoardComponent;

	public static TextObject maxMessage;
	public static TextObject conf1;
	public static TextObject error1;
	public static TextObject error2;
	public static TextObject conf2;
	public static TextObject conf3;
	public static TextObject fromWhomPrefix;

	public void RecordInstance()
	{
		instance = this;
	}

    public override void OnPanelIsClosing()
    {
        foreach (RenderUIMesh m in GetComponentsInChildren<RenderUIMesh>())
        {
            m.End(.05f);
        }
    }

    public static new void LocalizeStrings()
	{
		maxMessage = TextObject.Create("UI_Quests/plennysMaxMessage", "You can currently accept <voffset=-0.15em><size=150%>{0}<size=100%><voffset=-0em> orders at a time", "6 is some quanity");
		conf1 = TextObject.Create("UI_Quests/plennysConfirmation1", "Deliver goods and receive payment?");
		error1 = TextObject.Create("UI_Quests/plennysError1", "You don't even have the items for this order...");
		error2 = TextObject.Create("UI_Quests/plennysError2", "You've already accepted {0} of these!");
		conf2 = TextObject.Create("UI_Quests/plennysConfirmation2", "Cancel order?");
		conf3 = TextObject.Create("UI_Quests/plennysConfirmation3", "Accept?");
        fromWhomPrefix = TextObject.Create("UI_Quests/plennysFromWhom", "FROM: {0}");
    }

	/// <summary>
	/// With allowInteractions false, BlockInteractions runs before the component is initialized.
	/// </summary>
	public void Init(bool allowInteractions = true)
	{
        if (!allowInteractions)
        {
            BlockInteractions();
        }


        questBoardComponent.Init();
		
	}

	/// <summary>
	/// Input is read only while this panel is the top modal and not closing. Cancel and the menu
	/// action are tested in the same frame, so the menu action still cancels the selected quest in
	/// a frame where a close has just begun.
	/// </summary>
	public void Update()
	{
		if (ManagerSingleton<UIManager>.I().highestModal != this)
		{
			return;
		}

        if (closing)
        {
            return;
        }

        InputController input;
		Rewired.Player player;

		InputController.GetInputObjects(out input, out player);

		if (input.CancelBtn(player))
		{
			BeginClose();
		}

		if (input.MenuActionBtn(player))
		{
			questBoardComponent.CancelSelectedQuest();
		}

	}
}
