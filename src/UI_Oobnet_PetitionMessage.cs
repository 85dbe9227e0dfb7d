/*
 * Runs the base setup, then fills the first message slot and the address bar.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The petition message page
/// </summary>
public class UI_Oobnet_PetitionMessage : UI_OobnetMessage, IRecordInstance {
	public static UI_Oobnet_PetitionMessage instance;
	public void RecordInstance() {
		instance = this;
	}
	public override void Init() {
		base.Init();
		ohcMessages[0].text = UI_Oobnet_Purchase.petitionMessage.ToString();
		UpdateAddressBar(UI_Oobnet_Purchase.petitionMessageAddress.ToString());
	}
	public override void CloseOobnet() {
		BeginClose();
		// The modal is force-closed with true only when the event chain is already in the
		// oobnetMessage state.
		bool nextStep = (EventChain_Oobnet.GetES() == EventChain_Oobnet.EventState.oobnetMessage);
		if (UI_OobnetModal.instance) {
			UI_OobnetModal.instance.ForceCloseOobnet(nextStep);
		}
	}
}
