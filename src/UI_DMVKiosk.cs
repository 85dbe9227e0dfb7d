/*
 * Sells the kiosk's vehicle of the day for gummies. Init copies the vehicle's name into every name
 * label and writes its gummy price. BuyBtn can be reached from the button or from the confirm
 * input in Update. It either shows a can't-afford dialog or opens a confirmation whose action
 * calls ConfirmedBuy, which closes the panel and has the interactor deliver the car.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_DMVKiosk : UI_Panel, IRecordInstance
{
	public static UI_DMVKiosk instance;

	public void Init(DMVKiosk interactor)
	{
		this.interactor = interactor;
		for (int i = 0; i < this.nameOfOobmobile.Length; i++)
		{
			this.nameOfOobmobile[i].text = interactor.TodaysOobmobile().DisplayName(false);
		}
		this.price.text = interactor.TodaysOobmobile().BuyPrice(false, PurchaseHook.Currency.gummies).ToString();
	}

	private bool CanBuy()
	{
		// The check uses at least, so money exactly equal to the price is enough.
		return ManagerSingleton<InventoryManager>.I().money >= this.interactor.TodaysOobmobile().BuyPrice(false, PurchaseHook.Currency.gummies);
	}

	public void BuyBtn()
	{
		if (!this.CanBuy())
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 0, -1).ShowText(UI_Purchase_New2.cantAfford.ToString(), true, 700f);
			return;
		}
		ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(TextObject.Create("UI_Misc/DMVKioskConfirm", "Buy {0} for {1} gummies?", "").ToString(new string[]{interactor.TodaysOobmobile().DisplayName(false), interactor.TodaysOobmobile().BuyPrice(false, PurchaseHook.Currency.gummies).ToString()}), 0f, false);
		// The purchase only happens when the confirmation dialog fires this action.
		UI_ConfirmationDialog.instance.action += delegate()
		{
			this.ConfirmedBuy();
		};
	}

	public void ConfirmedBuy()
	{
		OobletAccessory oob = this.interactor.TodaysOobmobile() as OobletAccessory;
		base.BeginClose();
		this.interactor.DeliverCar(oob as OobletAccessory);
	}

	public void RecordInstance()
	{
		instance = this;
	}

	private void Update()
	{
		// Input is skipped on frames the UI manager flags as changed. When the default modal
		// handling returns true, the confirm check is skipped as well; the callback passed to it
		// exits the kiosk interactor.
		if (ManagerSingleton<UIManager>.I().somethingChanged)
		{
			return;
		}
		if (ManagerSingleton<UIManager>.I().DefaultModalBehav(this, delegate
		{
			this.interactor.Exit();
		}))
		{
			return;
		}
		InputController inputController; Rewired.Player player;
		InputController.GetInputObjects(out inputController, out player);
		if (inputController.ConfirmButton(player, false))
		{
			this.BuyBtn();
		}
	}


	DMVKiosk interactor;
	public TMP_Text[] nameOfOobmobile;
	public TMP_Text price;
}
