/*
 * Lists every patoot group in the library, with one row per entry in patootGroups. Each row is
 * drawn and submitted through its own UI_PatootGroup component. Right-clicking a row opens that
 * group's detail screen, and cancel closes the list.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using UnityEngine.EventSystems;
using Patoots;
using static UI_PatootGroup;
using static Patoots.PatootLibrary;

public class UI_PatootGroups : UI_Panel, IRecordInstance
{
	public static UI_PatootGroups instance;
	public ListBehaviourHandler lbh;

	public void RecordInstance()
	{
		UI_PatootGroups.instance = this;
	}

	public void Init()
	{
		// The row index is used directly as the index into patootGroups for rendering, submitting
		// and right-clicking.
		this.lbh.renderDelegate += new ListBehaviourHandler.ItemDelegate(this.RenderGrp);
		this.lbh.submitDelegate += new ListBehaviourHandler.ItemDelegate(this.SubmitGrp);
		this.lbh.rightClickDelegate += new ListBehaviourHandler.ItemDelegate(this.RightClickGrp);
		this.lbh.FillList(PatootLibrary.Get().patootGroups.Length);
	}

	/// <summary>
	/// A panel that is already closing is skipped so that BeginClose is not started a second time.
	/// </summary>
	internal static void CloseIfInstanced()
	{
		if (instance != null && instance.closing is false)
		{
			instance.BeginClose();
		}
	}

	private void RightClickGrp(int index, Transform root)
	{
        // The detail screen's Init calls CloseIfInstanced on this panel, so opening a group also
        // closes the list.
        ManagerSingleton<UIManager>.I().GetPanel<UI_PatootGroupScreen>().Init(PatootLibrary.Get().patootGroups[index]);
	}

	private void SubmitGrp(int index, Transform root)
	{
		root.GetComponentInChildren<UI_PatootGroup>().Submit();
	}
	void RenderGrp(int index, Transform root)
	{
		PatootGroup grp = PatootLibrary.Get().patootGroups[index];
        root.GetComponentInChildren<UI_PatootGroup>().Render(grp);
	}

	public float fadeSpeed = 3f;
	public void Update()
	{

		
		// Input is ignored during open and close animations, while a newer modal is on top, and on
		// frames where the UI manager reports a change.
		if (this.closing||this.opening)
		{
			return;
		}
		if (ManagerSingleton<UIManager>.I().NewerModalsExist(this)){
			return;
		}
		if (ManagerSingleton<UIManager>.I().somethingChanged)
		{
			return;
		}
		InputController inputController;
		Rewired.Player p;
		InputController.GetInputObjects(out inputController,out p);
		if (inputController.CancelBtn(p)){
			this.BeginClose();
		}
	}

}
