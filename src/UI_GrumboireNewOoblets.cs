/*
 * Runs the ooblets page of the grumboire, a list of the player's ooblets beside an info panel.
 * Hovering a row renders that ooblet in the info panel, and submitting one focuses the panel.
 * Alt-submit sends the ooblet home and refreshes the lists. While the panel is focused, Update
 * uses cancel only to step the panel back. Otherwise it closes the book or pages through
 * UI_GrumboireModal.
 */
using Rewired;
using UnityEngine;

public class UI_GrumboireNewOoblets : UI_Panel, IRecordInstance, IGrumboirePage
{
	public static UI_GrumboireNewOoblets instance;
	public void RecordInstance() { instance = this;}

	public UI_GenericOobletListModule oobletList;
	public UI_OobletInfoNew oobletInfo;

	public override float fontSizeScale { get { return 1.3f; } }

	public void Init()
	{
        // Passes the list its button labels, with "manage" twice and an empty fourth label, then
        // wires the submit, hover and alt-submit actions.
        oobletList.Init(new string[]{ TextObject.Quick("manage", "UI_Misc", 20),TextObject.Quick("send home", "UI_Misc", 20), TextObject.Quick("manage", "UI_Misc", 20), ""},false);
        oobletList.SetSubmitAction(ChooseOoblet);
        oobletList.SetHoverAction(HoverOoblet);
        oobletList.SetAltSubmitAction(SendOobletHome);
        oobletList.SelectFirstOoblet();
	}

    void SendOobletHome(OobletStats ooblet)
    {
        ManagerSingleton<OobletManager>.I().OobletGoToHomeLocation(ooblet, OobletStats.Status.atHome);
        // Refreshing unfocuses the info panel and rebuilds the lists, so the ooblet that was sent
        // home is redrawn.
        Refresh();
    }

	public void ChooseOoblet(OobletStats ooblet)
	{
		Debug.Log("did cluck submit 2");
		// The panel is unfocused first because HoverOoblet will not render while it is focused,
		// and the new ooblet has to be drawn before focus is entered.
		if (oobletInfo.state != UI_OobletInfoNew.State.unfocus)
		{
			oobletInfo.EnterState(UI_OobletInfoNew.State.unfocus, true);
		}
		HoverOoblet(ooblet);
		oobletInfo.EnterState(UI_OobletInfoNew.State.focus);
	}

    void HoverOoblet(OobletStats ooblet)
    {
		// While focused, hovering leaves the focused ooblet's details on screen.
		if (oobletInfo.IsFocussed()) return;
		oobletInfo.Render(ooblet);
    }

	void Update()
	{
		if (closing) return;
		if (UIManager.I().highestModal != this) return;

		InputController I;
		Rewired.Player player;
		InputController.GetInputObjects(out I, out player);


		// While the info panel is focused, cancel steps it back instead of closing the book, and
		// paging is skipped.
		if (oobletInfo.IsFocussed())
		{
			if (I.CancelBtn(player))
			{
				oobletInfo.BackState();
			}
			return;
		}

		// cancel or open the almanac
		if ( I.CancelBtn(player) || 
			(I.GrumboireBtn(player) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse))
		{
				CloseGrumboire();
		}

		// switch pages
		if (I.TabRightBtn(player) || I.HotItemUp(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.ooblets, 1);
		}
		if (I.TabLeftBtn(player) || I.HotItemDown(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.ooblets, -1);
		}
	}

    public override void OnPanelIsClosing()
    {
        base.OnPanelIsClosing();
    }

    public void CloseGrumboire()
	{
		UI_GrumboireModal.Close();
		BeginClose();
	}

	public UILibrary.GrumboirePage PageOfGrumboire()
	{
		return UILibrary.GrumboirePage.ooblets;
	}

	internal void Refresh()
	{
		oobletInfo.EnterState(UI_OobletInfoNew.State.unfocus);
		oobletList.RefreshLists();
	}

	/// <summary>
	/// If the ooblet has no row, nothing is selected.
	/// </summary>
	internal void ScrollToOoblet(OobletStats ooblet)
	{
		Transform t = oobletList.TransformOfOoblet(ooblet);
		if (t != null) UIManager.I().SelectAButton(t);
	}
}
