/*
 * Wraps UI_GenericOobletListModule as a modal picker. Init passes in the tooltip, the choose
 * callback and the sort option, shows a notice when the player has no follow babies, and can hide
 * home buddies. Cancel input, handled only while this panel is the topmost modal, calls the cancel
 * callback with null and then closes the panel.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class UI_GenericOobletList : UI_Panel, IRecordInstance {
	public static UI_GenericOobletList instance;
	public void RecordInstance()   {	instance = this;	}

	public UI_GenericOobletListModule oobletList;
	public Action<OobletStats> cancel; 
	public GameObject noFollowbabies,cancelButton,instructions;
	
	public void Init (string tooltip,Action<OobletStats> chooseAction,Action<OobletStats> cancelAction,bool hideHomebuddies=false,bool sortHomeByStatus=false) {
		oobletList.Init(new string[]{tooltip,"","",""},true,sortHomeByStatus);
		oobletList.SetSubmitAction(chooseAction);
		cancel = cancelAction;
		noFollowbabies.SetActive(!ManagerSingleton<OobletManager>.I().PlayerHasFollowBabies(false));
		
		if (hideHomebuddies) {
			// With home buddies hidden, the follow-baby list is moved to the origin.
			oobletList.HideHomeBuddies();
			((RectTransform)oobletList.followBabyList2.transform).anchoredPosition = Vector2.zero;
		}
	}

	/// <summary>
	/// Sets every child's local z to -v, moving the children in front by v.
	/// </summary>
	public void ModalLayerMoveForward (int v) {
		for (int i=0;i<transform.childCount;i++) {
			transform.GetChild(i).localPosition = new Vector3(transform.GetChild(i).localPosition.x,transform.GetChild(i).localPosition.y,-v);
		}
	}

	public void EnableCancelButton() {
		cancelButton.SetActive(true);
	}


	void Update () {
		if (opening || closing)	return;
		if (ManagerSingleton<UIManager>.I().highestModal != this)	return;

		InputController inputCtrl;
		Rewired.Player rPlayer;
		InputController.GetInputObjects(out inputCtrl,out rPlayer);
		if (inputCtrl.CancelBtn(rPlayer)) {
			cancel?.Invoke(null);
			BeginClose();
		}
	}

	internal void ShowHeader (string v) {
		instructions.SetActive(true);
		instructions.GetComponent<TMP_Text>().text = v;
	}
}
