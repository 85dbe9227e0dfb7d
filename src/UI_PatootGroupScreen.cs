/*
 * Shows the detail screen for one patoot group. Init closes the group list, stores the group and
 * calls Refresh. Refresh draws the group's first patoot into the fixed patoot0 slot and the rest
 * into the list, and sets the buy and unlock buttons, token count, name and owned count. Buying
 * and unlocking both call Refresh again when they finish. Each frame, Update advances the timer
 * display, shows a floating describer while the unlock button has focus, and on cancel reopens the
 * group list and closes this screen.
 */
using System.Collections.Generic;
using Patoots;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Patoots.PatootLibrary;
using static UI_PatootGroup;

public class UI_PatootGroupScreen : UI_Panel, IRecordInstance
{
    public static UI_PatootGroupScreen instance;
    public ListBehaviourHandler lbh;
    public Transform patoot0;
    /// <summary>
    /// Set only by Init; Refresh, the buy and unlock actions and Update all read it, so Init must
    /// run first.
    /// </summary>
    PatootGroup grp;
    public ContainedText tokenCount;
    public ContainedText packGottenNum;
    public ContainedText groupName;
    public Material solidShader;
    public GameObject buyGrp;
    public GameObject unlockGrp;
    public Transform positionForDescriber;
	public GameObject timer1;
	public GameObject timer2;
	public UI_LinearMeter timerMeter;
	public TMP_Text timerText;
	public TMP_Text timer2Text;

    public void RecordInstance()
    {
        instance = this;
    }
    public void Init(PatootGroup ptgrp)
    {
        UI_PatootGroups.CloseIfInstanced();
        grp = ptgrp;
        Refresh();
    }
    /// <summary>
    /// The group must hold at least one patoot, since index 0 is read directly. For a group of 5,
    /// patoot0 shows patoot 0 and the list gets 4 rows, with rows 0..3 showing patoots 1..4 through
    /// LBH_RenderToot.
    /// </summary>
    void Refresh()
    {

        RenderToot(0, patoot0);
        // Refresh runs again after every buy or unlock, so the delegates are cleared first to keep
        // LBH_RenderToot from being added more than once.
        lbh.ResetDelegates();
        lbh.renderDelegate += LBH_RenderToot;
        lbh.FillList(grp.patoots.Length - 1);
        // Buying is offered only once the set is unlocked, and the unlock button only for sets
        // of the unlockable type that are still locked.
        buyGrp.SetActive(grp.IsUnlocked());
        unlockGrp.SetActive(grp.unlockType == PatootGroup.UnlockType.unlockable && !grp.IsUnlocked());
        int tokens = InventoryManager.PlayerInv().NumberOfThisItem(patootToken);
        tokenCount.text = string.Format("{0} {1}", tokens, patootToken.QuantifiedName(tokens));
        groupName.text = grp.grpName;
        // For example, owning 3 of a 10-patoot group shows "3/10".
        packGottenNum.text = string.Format("{0}/{1}",grp.numberIOwn,grp.patoots.Length);
    }
    private void LBH_RenderToot(int index, Transform root)
    {
        RenderToot(index+1, root);
    }
    void RenderToot(int index, Transform root)
    {
        PatootTemplate pt = PatootTemplate.Get(grp.patoots[index]);
        root.Find("name").GetComponent<TMP_Text>().text = pt.name;
        root.Find("counter/countertxt").GetComponent<TMP_Text>().text = pt.NumOwned().ToString();
        root.Find("counter").gameObject.SetActive(pt.EverOwned());
        root.Find("rarity/txt").GetComponent<TMP_Text>().text = pt.rarity.ToString();
        // Index 0 reaches this method only through the patoot0 slot, because list rows are shifted
        // up by one, so the leading patoot is drawn at 0.75 scale and list rows at 0.4.
        RenderPatootSprite(root.Find("fg").GetComponent<Image>(), root.Find("bg").GetComponent<Image>(), solidShader, pt, index == 0 ? .75f : .4f, true);
    }

    public void BuyPod()
    {
        // Refresh is passed as the completion callback so the counts and buttons update after a
        // purchase.
        UI_PatootGroup.BuyPatootPod(grp, () => { Refresh(); });
    }

    public void UnlockGroup()
    {
        // The confirmation dialog opens only when the requirement can be met; otherwise an error
        // tip is shown and nothing changes.
        if (grp.unlockRequirement.CanDo())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init("unlock grp");
            UI_ConfirmationDialog.instance.action += () =>
            {

                // The unlocked list is created the first time it is needed.
                if (ManagerSingleton<PatootManager>.I().listOfGrpsUnlocked == null)
                {
                    ManagerSingleton<PatootManager>.I().listOfGrpsUnlocked = new List<string>();
                }
                // The group name is recorded, the requirement's cost is spent, and then the screen
                // is redrawn.
                ManagerSingleton<PatootManager>.I().listOfGrpsUnlocked.Add(grp.grpName);
                grp.unlockRequirement.SpendUnlock();
                Refresh();

            };
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("can't");
        }
    }
    /// <summary>
    /// The tilt comes from the template's position in the library, taken modulo 9. Position 12
    /// gives 12 % 9 = 3, which is -10 degrees. A template not found in the library keeps index 0
    /// and gets 0 degrees. Patoots never owned are drawn solid black with solidShader; owned ones
    /// are drawn white with the default material. The background image is always hidden.
    /// </summary>
    public static void RenderPatootSprite(Image fg, Image bg, Material solidShader, PatootTemplate pt, float scale, bool expandedView)
    {
        int index = 0;
        for (int i = 0; i < PatootLibrary.Get().patoots.Length; i++)
        {
            if (PatootLibrary.Get().patoots[i] == pt)
            {
                index = i;
                break;
            }
        }
        index = index % 9;
        float[] angs = new float[9] { 0, -5, 5, -10, 10, -15, 15, -20, 20 };
        float ang = angs[index];
        fg.transform.localEulerAngles = new Vector3(0, 0, ang);
        bool ge = pt.EverOwned();
        fg.sprite = pt.sprite;
        fg.SetNativeSize();
        fg.transform.localScale = Vector3.one * scale;
        fg.color = ge ? Color.white : Color.black;
        fg.material = ge ? null : solidShader;
        bg.gameObject.SetActive( false);
    }
	/// <summary>
	/// The timer is updated before the early returns, so it keeps running during open and close
	/// animations and while other modals sit on top.
	/// </summary>
	public void Update()
	{
		TimerUpdate_S(grp, timer1, timerMeter, timerText, timer2, timer2Text);
		if (this.closing || this.opening)
		{
			UI_FloatingGenericDescriber.CloseIfInstanced(false);
			return;
		}
		if (ManagerSingleton<UIManager>.I().NewerModalsExist(this))
		{
			return;
		}
		if (ManagerSingleton<UIManager>.I().somethingChanged)
		{
			return;
		}
		bool unlockSelected = false;
		// The describer stays open only while the selected object is inside unlockGrp; any other
		// selection closes it.
		if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(this.unlockGrp.transform))
		{
			unlockSelected = true;
		}
		if (unlockSelected)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingGenericDescriber>().Position(this.unlockGrp.transform.Find("btn/btn/hkForDesc"), this.positionForDescriber);
			UI_FloatingGenericDescriber.instance.SetText("Unlock!", this.grp.unlockRequirement.UnlockReqAsString(), true);
		}
		else
		{
			UI_FloatingGenericDescriber.CloseIfInstanced(false);
		}
		InputController inputController;
		Rewired.Player p;
		InputController.GetInputObjects(out inputController, out p);
		// The group list is reopened before this screen closes, so cancel steps back to the list.
		if (inputController.CancelBtn(p))
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_PatootGroups>().Init();
			this.BeginClose();
			UI_FloatingGenericDescriber.CloseIfInstanced(false);
		}
	}
}
