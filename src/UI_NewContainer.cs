/*
 * Runs the two-grid screen for moving items between the player's inventory and a furniture
 * container's contents. Init binds the container, wires list callbacks for select, click, double
 * click, quick move and stack split, and picks the box or fridge visuals. Each handler passes the
 * clicked cell to UI_DepositTest, which holds the picked-up stack in its static heldCell. The
 * handler then calls Refresh and rebuilds that slot's button hints. Update handles cancel and
 * close input, re-hints when the split modifier changes, and moves the held-stack tile each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class UI_NewContainer : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Set by RecordInstance; the static RefreshIfInstanced and CloseIfInstanced do nothing while
	/// it is null.
	/// </summary>
	public static UI_NewContainer instance;
	/// <summary>
	/// Shows the stack held in UI_DepositTest.heldCell. DrawDuplicateTile fills it and Update moves
	/// it. When it is null, both skip the tile.
	/// </summary>
	public GameObject duplicateTile;
	public Canvas canvas;

	/// <summary>
	/// Null when the selected cell is empty, which makes ShowInfoBox close the describer instead of
	/// showing it.
	/// </summary>
	private CollectableItem hoverItem;
	private GameObject lastHoverBtn;

	public ContainedText invName;
	public ContainedText contName;
	public ListBehaviourHandler containerlbh;
	/// <summary>
	/// Assigned in Init; every container-side handler indexes into it, so Init must run before any
	/// of them.
	/// </summary>
	public InventoryContainer container;
	public NewInventoryRenderer invRend;
	public GameObject fridge, box;
	public Transform itemTooltipHook;

	public MyContentSizeFitter fitter1;

	//localization strings
	public static TextObject containerFull;
	public static TextObject nothingToTransfer;
	public static TextObject yourStuffHeader;
	public static TextObject dropTooltip;
	public static TextObject swapTooltip;
	public static TextObject moveTooltip;
	public static TextObject dropOneTooltip;
	public static TextObject moveHalfTooltip;
	public static TextObject cancelTooltip;
	public static TextObject quickMoveTooltip;
	public static TextObject modifierTooltip;
	public static TextObject placeTooltip;


	/// <summary>
	/// The last cell and tooltip given to UpdateSlotTooltip, kept so UpdatePrevTooltip can rebuild
	/// the hints when the modifier key state changes.
	/// </summary>
	private InventoryCell prevCell;
	private ToolTipper prevtt;
	/// <summary>
	/// Last frame's modifier state; Update compares against it so tooltips are rebuilt only on a
	/// change, not every frame.
	/// </summary>
	private bool prevHoldModifier;
	public void RecordInstance()
	{
		instance = this;
	}
	public override float fontSizeScale => 1.3f;
	public void ShowInfoBox()
	{
		if (hoverItem == null)
		{
			UI_FloatingItemDescriber.CloseIfInstanced(true);
			return;
		}

		// The describer is finally placed at itemTooltipHook in inventory mode, with its line
		// hidden and its rotation copied from the hook.
		UI_FloatingItemDescriber uIFID = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>();
		uIFID.Mode_Slurry().Position(lastHoverBtn.GetComponentInChildren<AltButtonJuice2>().transform).DescribeThis(hoverItem);
		uIFID = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>();
		uIFID.Mode_Slurry().Position(itemTooltipHook).Mode_Inventory().DescribeThis(hoverItem);
		uIFID.ToggleLine(false);
		uIFID.transform.rotation = itemTooltipHook.rotation;

	}
	//hide floating item describer when containers close
	public override void OnPanelIsDestroyed()
	{
		UI_FloatingItemDescriber.CloseIfInstanced(true);
	}

	public void TransferAllToPlayerInventory()
	{
		// Result codes from TransferAllBetween: -1 means nothing could be moved, 1 means the
		// source was empty, and 0 means at least one stack moved, which shows no message.
		int t = TransferAllBetween(container, Inv());
		if (t == -1)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_Processor.fullPockets.ToString(), -1, false, true, true);
		}
		if (t == 1)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(nothingToTransfer.ToString(), -1, false, true, true);
		}
	}
	public void TransferAllToContainer()
	{
		int t = TransferAllBetween(Inv(), container);
		if (t == -1)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(containerFull.ToString(), -1, false, true, true);
		}
		if (t == 1)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(nothingToTransfer.ToString(), -1, false, true, true);
		}

	}
	/// <summary>
	/// Returns 1 for an empty source, 0 if any stack moved, and otherwise -1.
	/// </summary>
	public int TransferAllBetween(InventoryContainer from, InventoryContainer to)
	{
		int code = -1;
		if (!from.HasStuffInside())
		{
			return 1;
		}
		// Each non-empty cell moves whole or not at all. With stacks of 5 and 3 and room for only
		// the 5, the 5 moves, the 3 stays, and the result is 0.
		for (int i = 0; i < from.itms.Count; i++)
		{
			if (!from.itms[i].IsEmpty())
			{
				if (to.CanAcceptItem(from.itms[i].template, from.itms[i].amt))
				{
					to.Add(from.itms[i].template, from.itms[i].amt, false);
					// The source cell is depleted only after Add, so a stack that was rejected is
					// never lost.
					from.itms[i].FullyDeplete();
					code = 0;
				}
			}
		}
		return code;
	}
	public void Init(TileStuff.TileObject_Furniture pwi)
	{
		invName.SetText(yourStuffHeader.ToString());
		contName.SetText(pwi.item.DisplayName(false) + ":");
		container = pwi.contents;
		// Column count comes from the container item; cells are fixed at 80 by 80.
		containerlbh.GetComponent<GridLayoutGroup>().constraintCount = pwi.item.ContainerColumns();
		containerlbh.GetComponent<GridLayoutGroup>().cellSize = new Vector2(80, 80);
		invRend.standardTooltip = UI_DepositTest.deposit_tt;
		invRend.lbh.submitDelegate += ClickedOnInventoryCell;
		invRend.lbh.doubleSubmitDelegate += DoubleClickedOnInventoryCell;
		invRend.Init();
		invRend.lbh.selectDelegate += SelectCell_Inventory;
		invRend.lbh.deselectDelegate += HideTooltip;
		invRend.Refresh(false);
		// Quick move is bound to right click for mouse users and to the X button otherwise; the
		// choice is made once, at Init.
		if (ManagerSingleton<InputController>.I().UsingMouse())
		{
			invRend.lbh.rightClickDelegate += QuickTransferFromInventory;
			containerlbh.rightClickDelegate += QuickTransferFromContainer;
		}
		else
		{
			invRend.lbh.xButtonDelegate += QuickTransferFromInventory;
			containerlbh.xButtonDelegate += QuickTransferFromContainer;
		}
		containerlbh.renderDelegate += DrawContainerCell;
		containerlbh.selectDelegate += SelectCell_Container;
		containerlbh.deselectDelegate += HideTooltip;
		containerlbh.submitDelegate += ClickedOnContainerCell;
		containerlbh.doubleSubmitDelegate += DoubleClickedOnContainerCell;
		// Builds one list entry per container slot, each drawn by DrawContainerCell.
		containerlbh.FillList(container.itms.Count);
		invRend.lbh.stackButtonDelegate += SplitInventoryStack;
		containerlbh.stackButtonDelegate += SplitContainerStack;

		FitFitters();
		string type = "default";
		box.SetActive(false);
		fridge.SetActive(false);
		// A single fixed referenceUUID selects the fridge visuals. Every other item falls to the
		// default case and shows the box.
		if (pwi.item.referenceUUID == "eaf739b7365bb314c98cec9f9001d0d6") // Fridge
		{
			type = "fridge";
		}
		switch (type)
		{
			case "fridge":
				fridge.SetActive(true);
				break;
			default:
				box.SetActive(true);
				break;
		}
	}
	/// <summary>
	/// Must run before the panel is used, since the tooltip and error code call ToString on these
	/// static fields.
	/// </summary>
	public static void LocalizeStrings()
	{
		containerFull = TextObject.QuickObj("The container is full!", "UI_Misc");
		nothingToTransfer = TextObject.QuickObj("Nothing to transfer...", "UI_Misc");
		yourStuffHeader = TextObject.QuickObj("your stuff:", "UI_Misc");

		dropTooltip = TextObject.Create("UI_General/droptt", "drop", "");
		swapTooltip = TextObject.Create("UI_General/swaptt", "swap", "");
		moveTooltip = TextObject.Create("UI_General/movett", "move", "");
		dropOneTooltip = TextObject.Create("UI_General/dropOnett", "drop one", "");
		moveHalfTooltip = TextObject.Create("UI_General/moveHalftt", "move half", "");
		cancelTooltip = TextObject.Create("UI_General/canceltt", "cancel", "");
		quickMoveTooltip = TextObject.Create("UI_General/quickMovett", "quick move", "");
		modifierTooltip = TextObject.Create("UI_General/modifiertt", "mode", "");
		placeTooltip = TextObject.Create("UI_General/placeTooltip", "place", "");
	}
	private void UpdateSlotTooltip(InventoryCell cell, ToolTipper tt)
	{
		prevCell = cell;
		prevtt = tt;
		bool hookIsHoldingStuff = UI_DepositTest.heldCell != null;
		bool cellIsEmpty = cell.IsEmpty();
		// The split modifier only counts under the keyboard-and-mouse scheme, matching the click
		// handlers that split on it.
		bool holdModifier = ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse;
		// Holding a stack over an empty cell or one of the same template gives "drop", or "drop
		// one" with the modifier; over another template it gives "swap". With nothing held, an
		// empty cell gives no hint and a filled one gives "move", or "move half".
		tt.submit0 = hookIsHoldingStuff
			? (cellIsEmpty || UI_DepositTest.heldCell.template == cell.template
			  ? (holdModifier ? dropOneTooltip.ToString() : dropTooltip.ToString())
			  : swapTooltip.ToString())
			: (cellIsEmpty ? "" : (holdModifier ? moveHalfTooltip.ToString() : moveTooltip.ToString()));
		// Quick move is offered only when nothing is held and the cell has contents.
		tt.submit1 = hookIsHoldingStuff || cellIsEmpty
			? ""
			: quickMoveTooltip.ToString();

		// Keyboard-only players get drop one or move half on btn2; other schemes instead show the
		// modifier hint beside the submit button.
		if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.justKeyboard)
		{
			tt.btn2 = hookIsHoldingStuff
			? (cellIsEmpty || UI_DepositTest.heldCell.template == cell.template
			  ? dropOneTooltip.ToString()
			  : "")
			: (cellIsEmpty ? "" : moveHalfTooltip.ToString());
		}
		else
		{
			tt.stackModifier = hookIsHoldingStuff
			  ? (cellIsEmpty || UI_DepositTest.heldCell.template == cell.template
				? modifierTooltip.ToString()
				: "")
			  : (cellIsEmpty ? "" : modifierTooltip.ToString());
		}
		if (hookIsHoldingStuff)
		{
			// Hovering the cell the held stack came from overrides the earlier hint with drop or
			// drop one, and no cancel hint is set.
			if (cell == UI_DepositTest.heldCell)
			{
				tt.submit0 = holdModifier
					? dropOneTooltip.ToString()
					: dropTooltip.ToString();
			}
			else
			{
				tt.btn3 = cancelTooltip.ToString();
			}
		}
		else
		{
			tt.btn3 = "";
		}
		// Forces the tooltip UI to redraw with the new texts at once.
		UI_Tooltipper.ForceRefresh_S();
	}
	private void UpdatePrevTooltip()
	{
		if (prevCell == null || prevtt == null)
		{
			return;
		}
		UpdateSlotTooltip(prevCell, prevtt);
		UI_Tooltipper.RefreshTextSize();
	}
	void FitFitters()
	{
		MyContentSizeFitter.RefitThese(new MyContentSizeFitter[] { fitter1 });
	}

	public void HideTooltip(int index, Transform root)
	{
		UI_FloatingItemDescriber.CloseIfInstanced(true);
	}

	public void SelectCell_Container(int index, Transform root)
	{
		SelectCell(container.GetContents(index), root);
	}
	public void SelectCell_Inventory(int index, Transform root)
	{
		SelectCell(InventoryManager.PlayerInv().GetContents(index), root);
	}
	public void SelectCell(InventoryCell cell, Transform root)
	{
		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(cell, t);

		// A null or empty cell clears hoverItem so ShowInfoBox closes the describer.
		hoverItem = cell == null || cell.IsEmpty() ? null : cell.template;
		lastHoverBtn = root.gameObject;
		ShowInfoBox();
	}


	public void QuickTransferFromInventory(int index, Transform root)
	{
		InventoryCell c = InventoryManager.PlayerInv().GetContents(index);
		// After the move, the same slot's hints are rebuilt, because its contents may now be
		// empty.
		QuickTransfer(c, container);
		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(c, t);
	}
	public void QuickTransferFromContainer(int index, Transform root)
	{
		InventoryCell c = container.GetContents(index);
		QuickTransfer(c, InventoryManager.PlayerInv());
		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(c, t);
	}
	public void QuickTransfer(InventoryCell c, InventoryContainer otherContainer)
	{
		// Quick move is ignored while a stack is held, so it cannot disturb an ongoing pick-up.
		if (UI_DepositTest.heldCell == null)
		{
			//tries a transfer; if it fails, shows a message that the container's full
			if (!UI_DepositTest.TryTransfer(c, otherContainer) && !c.IsEmpty() && c.template.canBeTransferedToOtherInventory)
			{
				// Items flagged as not transferable fail silently here; only a failed move of a
				// transferable, non-empty stack reports a full container.
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(containerFull.ToString(), -1, false, true, true);
			}
			Refresh();
		}
	}
	public void DrawContainerCell(int index, Transform root)
	{
		// Container cells are drawn with the "take" tooltip.
		NewInventoryRenderer.RenderCell(container.GetContents(index), root, false, UI_DepositTest.take_tt.ToString());
	}
	public static void RefreshIfInstanced()
	{
		if (instance != null)
		{
			instance.Refresh();
		}
	}
	public static void CloseIfInstanced()
	{
		if (instance != null)
		{
			// Skips BeginClose when a close is already running.
			if (!instance.closing)
			{
				instance.BeginClose();
			}
		}
	}
	/// <summary>
	/// Redraws the held tile, rebuilds the container list, redraws the inventory and refits the
	/// layout, so both grids reflect the latest move.
	/// </summary>
	private void Refresh()
	{
		DrawDuplicateTile();
		containerlbh.FillList(container.itms.Count);
		invRend.Refresh(false);
		FitFitters();
	}
	private void DrawDuplicateTile()
	{
		if (duplicateTile == null)
		{
			return;
		}
		// An empty held cell hides the tile just as a missing one does.
		if (UI_DepositTest.heldCell == null || UI_DepositTest.heldCell.IsEmpty())
		{
			duplicateTile.SetActive(false);
			return;
		}
		duplicateTile.SetActive(true);

		Image icon = duplicateTile.transform.Find("icon").GetComponent<Image>();
		TMP_Text amtTxt = duplicateTile.transform.Find("amt_bg/amt").GetComponent<TMP_Text>();

		icon.sprite = UI_DepositTest.heldCell.template.Sprite;
		amtTxt.text = UI_DepositTest.heldCell.amt.ToString();
		// Keeps the icon within 70 units so it fits the tile.
		HelperMonkey.I().SpriteSizeClamped(icon, 70);
	}
	InventoryContainer Inv()
	{
		return InventoryManager.PlayerInv();
	}

	//click on a cell in inventory
	public void ClickedOnInventoryCell(int index, Transform root)
	{
		// A modifier click splits the stack instead of picking it up.
		if (ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
		{
			SplitInventoryStack(index, root);
			return;
		}
		InventoryCell cell = InventoryManager.PlayerInv().GetContents(index);
		UI_DepositTest.ClickedOnCell(cell);
		Refresh();

		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(cell, t);
	}
	//click on a cell in container
	public void ClickedOnContainerCell(int index, Transform root)
	{
		InventoryCell cell = container.GetContents(index);
		if (ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
		{
			SplitContainerStack(index, root);
			return;
		}
		else
		{
			// A held stack that cannot leave the player's inventory is refused in any container
			// cell, with a centered error.
			if (UI_DepositTest.heldCell != null && !UI_DepositTest.heldCell.IsEmpty() && !UI_DepositTest.heldCell.template.canBeTransferedToOtherInventory)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen("Item cannot be moved!", false, -1);
			}
			else
			{
				UI_DepositTest.ClickedOnCell(cell);
			}
		}
		Refresh();

		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(cell, t);
	}
	//split cell stacks
	public void SplitInventoryStack(int index, Transform root)
	{
		InventoryCell cell = InventoryManager.PlayerInv().GetContents(index);
		SplitStack(cell);
		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(cell, t);
	}
	//split cell stacks
	public void SplitContainerStack(int index, Transform root)
	{
		InventoryCell cell = container.GetContents(index);
		// The same restriction applies to splitting onto a container cell.
		if (UI_DepositTest.heldCell != null && !UI_DepositTest.heldCell.IsEmpty() && !UI_DepositTest.heldCell.template.canBeTransferedToOtherInventory)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen("Item cannot be moved!", false, -1);
		}
		else
		{
			SplitStack(cell);
		}

		ToolTipper t = root.transform.GetComponentInChildren<ToolTipper>();
		UpdateSlotTooltip(cell, t);
	}
	//split cell stacks
	public void SplitStack(InventoryCell c)
	{
		UI_DepositTest.CickedOnCell_Stack(c);
		Refresh();
	}
	//double click
	public void DoubleClickedOnInventoryCell(int index, Transform root)
	{
		InventoryCell cell = InventoryManager.PlayerInv().GetContents(index);
		DoubleClickOnCell(cell);
	}
	//double click
	public void DoubleClickedOnContainerCell(int index, Transform root)
	{
		InventoryCell cell = container.GetContents(index);
		DoubleClickOnCell(cell);
	}
	public void DoubleClickOnCell(InventoryCell c)
	{
		if (UI_DepositTest.heldCell != null && !UI_DepositTest.heldCell.IsEmpty())
		{
			// A double click only gathers when the cell's template matches the held one; otherwise
			// nothing happens.
			if (UI_DepositTest.heldCell.template != c.template)
			{
				return;
			}
			InventoryCell cellInQuestion = new InventoryCell(c);
			InventoryCell cellInContainer = UI_DepositTest.CondenceToCell(new InventoryCell(c), container);
			InventoryCell cellInPlayerInventory = UI_DepositTest.CondenceToCell(new InventoryCell(c), InventoryManager.PlayerInv());
			// The held stack becomes the total gathered from both inventories. For example, 3
			// returned from the container plus 5 from the player's inventory gives a held amount
			// of 8.
			cellInQuestion.amt = cellInContainer.amt + cellInPlayerInventory.amt;
			UI_DepositTest.heldCell = cellInQuestion;
			Refresh();
		}
	}
	void Update()
	{
		// No input is handled while the open animation runs; during closing, only the describer is
		// shut.
		if (opening)
		{
			return;
		}
		if (closing)
		{
			UI_FloatingItemDescriber.CloseIfInstanced(true);
			return;
		}

		bool holdModifier = ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse;
		if (prevHoldModifier != holdModifier)
		{
			prevHoldModifier = holdModifier;
			UpdatePrevTooltip();
		}
		InputController inputController;
		Rewired.Player playerInput;
		InputController.GetInputObjects(out inputController, out playerInput);

		// Cancel with a held stack returns it, unless the item cannot be transferred; that case
		// shows an error and keeps the stack held.
		if (UI_DepositTest.heldCell != null && inputController.CancelBtn(playerInput))
		{
			if (!UI_DepositTest.heldCell.IsEmpty() && !UI_DepositTest.heldCell.template.canBeTransferedToOtherInventory)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen("This item has to be placed in your inventory!", false, -1);
				return;
			}
			UI_DepositTest.CancelItemMove();
			Refresh();
			return;
		}
		else if (inputController.CancelBtn(playerInput))
		{
			BeginClose();
		}


		if (duplicateTile == null)
		{
			return;
		}
		if (!duplicateTile.activeSelf)
		{
			return;
		}
		// With the mouse and a visible cursor, the tile follows the cursor; otherwise it snaps to
		// the selected cell.
		if (inputController.UsingMouse())
		{
			if (Cursor.visible)
			{
				UI_Inventory.MatchDuplicateItemToCursor(duplicateTile, canvas);
			}
			else
			{
				UI_Inventory.MatchDuplicateItemToSelectedCell(duplicateTile, false);
			}
		}
		else
		{
			UI_Inventory.MatchDuplicateItemToSelectedCell(duplicateTile, false);
		}
	}

	/// <summary>
	/// A change in inventory size needs a full Refresh, so the grids match the new slot counts.
	/// </summary>
	public void InventorySizeMayHaveChanged()
	{
		Refresh();
	}
}
