/*
 * A two-step picker panel over the player's inventory. Init stores an item filter, hooks the
 * list's render, select, deselect and submit callbacks, and fills the list with the matching
 * cells. Submitting a cell either commits a quantity of 1 at once or slides to a quantity screen,
 * where plus and minus step the amount between 1 and the cell's stock. Commit then hands the cell
 * and amount to the action event and closes the panel. An optional disable filter greys cells out
 * and sends their submits to disabledAction. The state field decides what Refresh redraws and what
 * the cancel button does.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class UI_FilteredInventoryList : UI_Panel, IRecordInstance {
	public static UI_FilteredInventoryList instance;
	public void RecordInstance()   {	instance = this;	}

	/// <summary>
	/// chooseItem shows the list of cells and chooseQuantity shows the amount editor; EnterState
	/// slides between the two.
	/// </summary>
	public enum State {chooseItem,chooseQuantity}
	public State state;

	public delegate void DoThis (InventoryCell cell,int amount);
	/// <summary>
	/// Raised by Commit with the chosen cell and the final quantity.
	/// </summary>
	public event DoThis action;
	/// <summary>
	/// Raised with an amount of -1 when a greyed-out cell is submitted; nothing is chosen in that
	/// case.
	/// </summary>
	public event DoThis disabledAction;
	/// <summary>
	/// Items for which this returns true are drawn greyed out, get no cost readout on select or
	/// deselect, and cannot be chosen.
	/// </summary>
	public event ItemFilterDelegate disableFilter;
	/// <summary>
	/// Selects which inventory cells are listed; Refresh reads it in the chooseItem state, so it
	/// must be set before the first Refresh.
	/// </summary>
	[NonSerialized] ItemFilterDelegate filter;
	public bool singleItemsOnly;

	/// <summary>
	/// Indices passed to the list callbacks point into this list; Refresh rebuilds it from the
	/// inventory in the chooseItem state.
	/// </summary>
	List<InventoryCell> foundCells;

	public ListBehaviourHandler renderedItems;
	public RectTransform quantityGrp,cellsGrp,costGrp;
	public RectTransform onScreen_quantity,onScreen_cells,onScreen_cost,offScreen_cost,offScreen;
	public AltButtonJuice2 plusButton,minusButton;
	public TMP_Text quantityText;
	public UI_LinearMeter quantityMeter;
	public Image chosenItemSprite;
	public TMP_Text chosenItemText;
	public ContainedText commitBtnText2;
	public ContainedText instructions;
	public GameObject costWarning;

	public RectTransform listRoot;
	bool costIsVisible = false;

	InventoryCell chosenCell;
	int quantity;
	bool showGummyTooltip = false;


	/// <summary>
	/// verticalPosition only changes the list root's y coordinate. showGummyValue turns on the cost
	/// readout and the energy charge in SubmitCell. The cost group always starts off-screen.
	/// </summary>
	public void Init (ItemFilterDelegate f,string _instructions,string _commitBtnText,bool showGummyValue=false,float verticalPosition=-631.96f) {
		filter = f;
		renderedItems.renderDelegate += RenderCell;
		renderedItems.submitDelegate += SubmitCell;
		renderedItems.selectDelegate += SelectCell;
		renderedItems.deselectDelegate += DeselectCell;
		listRoot.anchoredPosition = new Vector2(listRoot.anchoredPosition.x,verticalPosition);
		showGummyTooltip = showGummyValue;
		costGrp.position = offScreen_cost.position;

		commitBtnText2.text = _commitBtnText;

		instructions.SetText(_instructions);

		// Refresh redraws according to the current state, so the list is only rebuilt here when
		// the panel is in chooseItem.
		Refresh();
		plusButton.SetRepeatAction(PlusBtn);
		minusButton.SetRepeatAction(MinusBtn);
		// The cost warning appears only when gummy values are shown and the shop is open; its text
		// fills the cost prefix with the energy string for 1.
		if (showGummyValue && ManagerSingleton<PlayerShopManager>.I().shopIsOpen) {
			costWarning.SetActive(true);
			costWarning.GetComponent<ContainedText>().text = TextObject.Create("UI_Oobnet/costPrefix","Cost: {0}").ToString(JobLibrary.GetEnergyString(1));
		} else {
			costWarning.SetActive(false);
		}
	}

	public void Commit () {
		action(chosenCell,quantity);
		BeginClose();
	}



	void SelectCell (int index,Transform root) {
		bool disabled = disableFilter != null && disableFilter(foundCells[index].template);
		if (showGummyTooltip && !disabled) {
			GummyTooltipUpdate(index,root);
		}
	}
	void DeselectCell (int index,Transform root) {
		bool disabled = disableFilter != null && disableFilter(foundCells[index].template);
		if (showGummyTooltip && !disabled) {
			costGrp.position = offScreen_cost.position;
		}
	}
	void RenderCell (int index,Transform root) {
		InventoryCell c = foundCells[index];
		root.GetComponentInChildren<ToolTipper>().submit0 = UI_Processor.addTooltip.ToString();

		// The greyed-out state set here is what SubmitCell later reads back from the button,
		// instead of running disableFilter again.
		if (disableFilter != null && disableFilter(c.template)) {
			root.GetComponentInChildren<AltButtonJuice2>().Disable(greyout: true);
		} else {
			root.GetComponentInChildren<AltButtonJuice2>().UnDisable(greyOut: true);
		}
		root.Find("btn/img").GetComponent<Image>().sprite = c.template.Sprite;
		root.Find("quant/txt").GetComponent<TMP_Text>().text = c.amt.ToString();
	}
	void SubmitCell (int index,Transform root) {
		if (root.GetComponentInChildren<AltButtonJuice2>().IsDisabled()) {
			if (disabledAction != null) disabledAction(foundCells[index],-1);
			return;
		}
		// While the shop is open in gummy mode, a submit first checks that energy covers the
		// restock cost. If it does not, an error tip is shown and nothing is chosen. Otherwise the
		// cost is deducted before the selection goes on, and a failure to show the energy display
		// is only logged.
		if (showGummyTooltip && ManagerSingleton<PlayerShopManager>.I().shopIsOpen) {
			if (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < PlayerShopLibrary.Get().restockEnergy) {
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.notEnoughEnergy.ToString());
				return;
			}
			try {
				UI_PlacerDoodad.instance.ShowEnergy();
			} catch {Debug.LogError("couldn't display energy");}
			ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(-PlayerShopLibrary.Get().restockEnergy);
			
		}

		chosenCell = foundCells[index];
		// With singleItemsOnly set, the quantity screen is skipped and the cell is committed with
		// quantity 1.
		if (!singleItemsOnly)	EnterState(State.chooseQuantity);
		else {
			quantity = 1;
			Commit();
		}
	}


	/// <summary>
	/// Update ignores cancel input for 0.5 seconds after this time, so the press that caused a
	/// slide cannot also undo it.
	/// </summary>
	float lastUISlideTime;
	/// <summary>
	/// Does nothing when s is already the current state. Entering chooseItem queries the inventory
	/// again, and entering chooseQuantity resets the amount to 1 for the chosen cell.
	/// </summary>
	void EnterState (State s) {
		if (state==s)
			return;

		state = s;
		lastUISlideTime = Time.unscaledTime;
		switch (state) {
			case State.chooseItem:
			ManagerSingleton<UIManager>.I().SlideSection(cellsGrp,offScreen,onScreen_cells,true,1,false);
			ManagerSingleton<UIManager>.I().SlideSection(quantityGrp,quantityGrp,offScreen,false,1,false);
			Refresh();
			break;
			case State.chooseQuantity:
			ManagerSingleton<UIManager>.I().SlideSection(cellsGrp,cellsGrp,offScreen,false,1,false);
			ManagerSingleton<UIManager>.I().SlideSection(quantityGrp,offScreen,onScreen_quantity,true,1,false);
			// Reset before Refresh so the readout and the plus and minus buttons start from 1.
			quantity = 1;
			chosenItemSprite.sprite = chosenCell.template.sprite;
			chosenItemText.text = chosenCell.template.DisplayName(false);
			Refresh();
			break;
		}
		
	}
	void Refresh () {
		switch (state) {
			case State.chooseItem:
				foundCells = ManagerSingleton<InventoryManager>.I().playerInventory.GetFilteredCells(filter);
				renderedItems.FillList(foundCells.Count);
			break;
			case State.chooseQuantity:
				RenderQuantity();
				UpdatePlusMinusButtons();
			break;
		}
	}

	/// <summary>
	/// For example, choosing 3 from a stock of 10 shows "3 / 10" and fills the meter to 3 of 10.
	/// </summary>
	void RenderQuantity () {
		int chosen = quantity;
		int stockAmount = chosenCell.amt;
		quantityText.text = "[x] / [y]".Replace("[x]",chosen.ToString()).Replace("[y]",stockAmount.ToString());

		quantityMeter.SetValues(chosen,stockAmount);
	}

	/// <summary>
	/// Keeps the quantity within 1 to the cell's stock. With a stock of 1, both buttons are
	/// disabled.
	/// </summary>
	void UpdatePlusMinusButtons () {
		bool canPlus = quantity < chosenCell.amt;
		bool canMinus = quantity > 1;
		if (canPlus)	plusButton.UnDisable();
		else			plusButton.Disable();
		if (canMinus)	minusButton.UnDisable();
		else			minusButton.Disable();
	}

	/// <summary>
	/// Opens the panel only when the filter matches at least one cell, using Init's defaults: no
	/// gummy values and the default vertical position.
	/// </summary>
	public static bool LaunchIfFilterHasResults (ItemFilterDelegate f,string _instructions,string _commitBtnText) {
		bool canLaunch = FilterHasResults(f);
		if (!canLaunch)	return false;

		ManagerSingleton<UIManager>.I().GetPanel<UI_FilteredInventoryList>().Init(f,_instructions,_commitBtnText);
		return true;
	}

	/// <summary>
	/// Returns false when the filtered list is null or empty.
	/// </summary>
	public static bool FilterHasResults (ItemFilterDelegate f) {
		List<InventoryCell> c = ManagerSingleton<InventoryManager>.I().playerInventory.GetFilteredCells(f);
		if (c==null || c.Count==0)	return false;
		return true;
	}

	/// <summary>
	/// Both step methods return early while their button is disabled, and each Refresh recomputes
	/// the buttons, so the quantity cannot leave its range.
	/// </summary>
	public void PlusBtn () {
		if (plusButton.IsDisabled())	return;
		quantity++;
		Refresh();
	}
	public void MinusBtn () {
		if (minusButton.IsDisabled())	return;
		quantity--;
		Refresh();
	}


	StayOnScreenElement mSos;
	void Awake () {
		mSos = GetComponent<StayOnScreenElement>();
	}

	/// <summary>
	/// Moves the floating cost group beside the selected cell, writes the item's shop base price
	/// into it, and turns the connector line to point from the cell toward that group.
	/// </summary>
	void GummyTooltipUpdate (int index,Transform root) {
		mSos.UpdatePositionUICam(root.position);
		costGrp.Find("gummyCost/txt").GetComponent<TMP_Text>().text = ManagerSingleton<PlayerShopManager>.I().ShopBasePrice(foundCells[index].template).ToString();
		
		
		RectTransform line = costGrp.Find("line").GetComponent<RectTransform>();
		line.position = root.position;
		// z is cleared so that LookRotation, with Vector3.forward as the up vector, aims the line
		// only within the UI plane.
		Vector3 lineDir = line.anchoredPosition - mSos.sizeRectTr.anchoredPosition;
		lineDir.z = 0;
		Quaternion rot = Quaternion.LookRotation(lineDir.normalized,Vector3.forward);
		line.localRotation = rot;
		
	}

	/// <summary>
	/// Input is ignored while the panel is opening or closing. Cancel closes the panel from the
	/// item list, and from the quantity screen it steps back to the list.
	/// </summary>
	void Update () {
		if (closing || opening)	return;
		if (Time.unscaledTime - lastUISlideTime <= 0.5f)	return;

		InputController inputCtrl;
		Rewired.Player rPlayer;
		InputController.GetInputObjects(out inputCtrl,out rPlayer);
		if (inputCtrl.CancelBtn(rPlayer)) {
			switch (state) {
				case State.chooseItem:
					BeginClose();
				break;
				case State.chooseQuantity:
					EnterState(State.chooseItem);
				break;
			}
		}
	}
}
