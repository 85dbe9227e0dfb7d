/*
 * Quest board page. Init sets the address bar and initialises the quest component. Update reacts
 * to input only while this page is the highest modal and not closing: Cancel closes the page and
 * the menu action cancels the selected quest.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;

public class UI_OobnetPlennys : UI_OobnetPage, IRecordInstance
{
    public static UI_OobnetPlennys instance;

    public ListBehaviourHandler questsLbh;
    public TMP_Text maxNumberText;
    
    public QuestBoardQuestsComponent questBoardComponent;

    public void RecordInstance()
    {
        instance = this;
    }

    public override void Init()
    {
        UpdateAddressBar(UI_Oobnet_Purchase.plennysAddress.ToString());
        base.Init();
        questBoardComponent.Init();
    }

    public void Update()
    {
        // we are blocked / another panel is on top
        if (ManagerSingleton<UIManager>.I().highestModal != this)
            return;

        // guard against closable
        if (closing)
        {
            return;
        }

        InputController inputController;
        Rewired.Player inputPlayer;
        InputController.GetInputObjects(out inputController, out inputPlayer);

        if (inputController.CancelBtn(inputPlayer))
        {
            // This closes only this page directly, rather than going through the modal's
            // TryBackOobnet.
            BeginClose();
        }

        if (inputController.MenuActionBtn(inputPlayer))
        {
            questBoardComponent.CancelSelectedQuest();
        }
    }
}
