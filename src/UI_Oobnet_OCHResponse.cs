/*
 * Shows the OHC response message. Init fills the address bar and four message slots from
 * UI_Oobnet_Purchase's localized strings. Closing also force-closes the Oobnet modal, if one
 * exists, and sets the event chain state to oobnetMessage.
 */
using TMPro;
using UnityEngine;

public class UI_Oobnet_OCHResponse : UI_OobnetMessage, IRecordInstance {
	public static UI_Oobnet_OCHResponse instance;
	public void RecordInstance() {
		instance = this;
	}
	public void Init() {
		UpdateAddressBar(UI_Oobnet_Purchase.ohcMessageAddress.ToString());
		ohcMessages[0].text = UI_Oobnet_Purchase.ohcMessage0.ToString();
		ohcMessages[1].text = UI_Oobnet_Purchase.ohcMessage1.ToString();
		ohcMessages[2].text = UI_Oobnet_Purchase.ohcMessage2.ToString();
		ohcMessages[3].text = UI_Oobnet_Purchase.ohcMessage3.ToString();
	}
	public override void CloseOobnet() {
		BeginClose();
		if (UI_OobnetModal.instance) {
			UI_OobnetModal.instance.ForceCloseOobnet(true);
		}
		EventChain_Oobnet.instance.SetES(EventChain_Oobnet.EventState.oobnetMessage);
	}
}
