/*
 * This panel moves items between the player's inventory and a DepositTest's slots, where slot i is
 * checked against requirement i. Init binds the deposit and hooks the list delegates. Clicks on
 * inventory cells pour items into slots up to each slot's limit, and clicks on slots send items
 * back to the player. ReadyButton checks the requirements and asks for confirmation before
 * DoUnlock completes a quest or a town project. Static held-cell state backs the pick-up, drop,
 * swap and merge helpers. After each change, Refresh re-renders both lists, the duplicate tile and
 * the submit button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class UI_DepositTest : UI_Panel, IRecordInstance
{
	public static UI_DepositTest instance;//init
	
	/// <summary>
	/// This is the cell a held stack was lifted from. CancelItemMove merges back into it, and the
	/// heldCell setter clears it whenever the held cell becomes null.
	/// </summary>
	public static InventoryCell startCell {get; set;}
	
	public Canvas canvas;
	public static CollectableItem chosenItem;
	
	public NewInventoryRenderer inventoryRenderer;
	public MyContentSizeFitter fitter;
	public ListBehaviourHandler deposit_lbh;
	
	/// <summary>
	/// Set only by Init. Almost every instance method reads it, so Init must run before any
	/// refresh, render or click.
	/// </summary>
	DepositTest deposit;
	private static InventoryCell mHeldCell;
	/// <summary>
	/// Holds the frame count from the moment heldCell was last cleared. IsHeld uses it to keep
	/// reporting a hold for the rest of that frame.
	/// </summary>
	private static int mLastHeldFrame;
	
	public static InventoryCell heldCell {
		get {
			return mHeldCell;
		}

		// Clearing the held cell stamps the frame and drops startCell. Setting a non-null value
		// leaves startCell alone, so callers assign startCell themselves after it.
		set {
			mHeldCell = value;
			if (mHeldCell == null) {
				mLastHeldFrame = Time.frameCount;
				startCell = null;
			}
		}
	}
	
	public GameObject duplicateTile;
	public ContainedText depositName;
	public ContainedText depositMessage;
	public AltButtonJuice2 submitBtn;
	
	public static TextObject take_tt;
	public static TextObject condenseErr;
	public static TextObject add_tt;
	
	public static TextObject reallyConf;
	public static TextObject dontHaveRequiredItemsErr;
	public static TextObject itemCantBeMoved;
	public static TextObject noSpace;
	public static TextObject transfer_tt;
	
	public static TextObject deposit_tt;
	public void RecordInstance() {
		instance = this;
	}
	/// <summary>
	/// Refresh(true) also calls RefreshStack on the deposit after everything is pulled in.
	/// </summary>
	public void DepositAllButton() {
		deposit.PullAllFromPlayerInventory();
		Refresh(true);
	}
	public void ReadyButton() {
		// The button is enabled by Refresh only when RequirementsHaveBeenDeposited is true, so
		// pressing it while disabled does nothing.
		if (submitBtn.IsDisabled()) return;
		bool requirementsMet = false;
		// Plain deposits check their requirements against the items deposited. Town-project
		// deposits leave the decision to the project's CanBeActivated.
		if (deposit.isNotTownProjectDeposit) {
			InventoryContainer i = deposit.depositedItems;
			requirementsMet = deposit.depositRequirements.PlayerHas(i);
		}
		else {
			requirementsMet = deposit.tp.CanBeActivated();
		}
		if (requirementsMet) {
			// Confirming the dialog runs DoUnlock; cancelling runs the empty Cancel.
			UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(reallyConf.ToString(), 0, false);
			UI_ConfirmationDialog.instance.action += DoUnlock;
			UI_ConfirmationDialog.instance.cancelAction += Cancel;
		}
		else {
			UIManager.I().GetPanel<UI_InfoDialog>().ShowText(dontHaveRequiredItemsErr.ToString(), true, 700);
		}
	}
	/// <summary>
	/// The quest is completed and the panel starts closing before the deposit object is removed
	/// with PoofDestroy.
	/// </summary>
	void DoUnlock_JustQuest() {
		QuestManager.I().CompleteQuest(deposit.associatedQuest);
		BeginClose();
		deposit.PoofDestroy();
	}
	/// <summary>
	/// Plain deposits branch off to the quest-only path. Town projects are marked done, refreshed,
	/// closed, and the house fix-up step is reported last.
	/// </summary>
	void DoUnlock() {
		if (deposit.isNotTownProjectDeposit) {
			DoUnlock_JustQuest();
			return;
		}
		TownProjectState projectYouAreDepositingInto = deposit.tp;
		projectYouAreDepositingInto.BeDone();
		
		//hide items we added for the very first tp deposit
		if (projectYouAreDepositingInto.id == TownProjects.TownProjectTag.houseFixUp0) {
			deposit.renderAsEmpty = true;
		}
		// renderAsEmpty is set before this refresh, so RefreshStack already sees it.
		Refresh(true);
		BeginClose();
		
		if (projectYouAreDepositingInto.id == TownProjects.TownProjectTag.houseFixUp0) {
			EventChain_TownProjects.instance.HouseFixupDone();
		}
	}
	void Cancel() {}
	/// <summary>
	/// Takes the first DepositTest in the scene whose project id matches the tag. If none matches,
	/// the panel is left uninitialised.
	/// </summary>
	public void Init(TownProjects.TownProjectTag tptag) {
		foreach (DepositTest d in UIManager.FindObjectsOfType<DepositTest>()) {
			if (d.tp.id == tptag) {
				Init(d);
				return;
			}
		}
	}
	/// <summary>
	/// For plain deposits, the name and message are first tried as keys in the UI_Quests table and
	/// are replaced only when a localized entry exists. Otherwise the raw text is shown.
	/// </summary>
	public void Init(DepositTest d) {
		deposit = d;
		//customizeable sm
		if (d.isNotTownProjectDeposit) {
			TextObject name = TextObject.QuickObj(d.depositName, "UI_Quests", -1, "depositName", "");
			TextObject message = TextObject.QuickObj(d.depositMessage, "UI_Quests", -1, "depositMessage", "");
			if (name.ExistsInLocDatabase()) d.depositName = name;
			if (message.ExistsInLocDatabase()) d.depositMessage = message;
		}
		
		depositName.SetText(d.depositName);
		depositMessage.SetText(d.depositMessage);
		inventoryRenderer.standardTooltip = add_tt;
		inventoryRenderer.lbh.submitDelegate += ClickedOnInventoryCell;
		inventoryRenderer.Init();
		inventoryRenderer.lbh.renderDelegate += SecondaryRenderInventoryCell;
		deposit_lbh.renderDelegate += RenderDepositCell;
		deposit_lbh.submitDelegate += ClickedOnDepositCell;
		deposit_lbh.selectDelegate += SelectedDepositCell;
		deposit_lbh.deselectDelegate += DeselectedDepositCell;
		Refresh(false);
		// The grid is laid out only after Refresh has filled the deposit list. The inner fitter is
		// then resized before the outer one.
		deposit_lbh.GetComponent<CustomGridLayoutGroup>().UpdateGrid();
		deposit_lbh.GetComponent<MyContentSizeFitter>().Resize();
		fitter.Resize(false);
	}
	/// <summary>
	/// Runs for each player-inventory cell; null contents stand for the gummy cell. A cell looks
	/// disabled, with no add tooltip, when it is empty, not required, or already fully deposited.
	/// For example, with 5 wood required, 5 deposited disables the wood cell and 3 deposited keeps
	/// it enabled. The button itself stays interactable in every case.
	/// </summary>
	void SecondaryRenderInventoryCell(int index, Transform root) {
		InventoryCell c = InventoryManager.PlayerInv().GetContents(index);
		if (c == null) {
			c = GummyCell();
		}
		bool r1 = false;
		if (!c.IsEmpty()) {
			if ((!deposit.depositRequirements.IncludesThis(c.template)) || deposit.depositRequirements.NumberOfThisItem(c.template) <= deposit.depositedItems.NumberOfThisItem(c.template)) {
				r1 = true;
			}
		}
		if (c.IsEmpty()) r1 = true;
		root.GetComponentInChildren<Button>().interactable = true;
		if (r1) {	
			root.GetComponentInChildren<AltButtonJuice2>().Disable(true);
		}
		else {
			root.GetComponentInChildren<AltButtonJuice2>().UnDisable(true);
		}
		root.GetComponentInChildren<ToolTippableUI>().aButton = r1 ? "" : add_tt.ToString();
	}
	public void Refresh(bool itemsChanged) {
		GummyCell();
		// The deposit list gets one entry per deposited slot.
		deposit_lbh.FillList(deposit.depositedItems.itms.Count);
		RenderDuplicateCell();
		inventoryRenderer.Refresh(deposit.RequiresGummies());
		if (deposit.RequirementsHaveBeenDeposited()) {
			submitBtn.UnDisable();
		}
		else {
			submitBtn.Disable();
		}
		// Only item changes trigger RefreshStack; a plain redraw passes false.
		if (itemsChanged) deposit.RefreshStack();
	}
	
	/// <summary>
	/// Looks at every pair of slots for a shared template. Templates are compared without checking
	/// IsEmpty.
	/// </summary>
	public static bool HasMeragableItems(InventoryContainer to) {
		for (int i = 0; i < to.itms.Count; i++) {
			CollectableItem thisItem = to.itms[i].template;
			for (int n = 0; n < to.itms.Count; n++) {
				if (n != i) {
					if (thisItem == to.itms[n].template) return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Gummies sent to the player's inventory are added to the gummy cell's count, and the source
	/// is emptied with no capacity check. Any other non-empty cell moves whole: it returns false
	/// with an error when the item cannot be transferred or the target lacks room. An empty cell
	/// returns false.
	/// </summary>
	public static bool TryTransfer(InventoryCell cell, InventoryContainer to) {
		if (cell.template == FullItemLibrary.Get().GetItem("gummiesitem")) {
			Debug.Log("<color=green>GUMMIES</color>");
			if (to.isPlayerInventory) {
				NewInventoryRenderer.GummyCell().amt += cell.amt;
				NewInventoryRenderer.GummyCell();
				cell.FullyDeplete();
				return true;
			}
		}
		
		if (!cell.IsEmpty()) {
			CollectableItem item = cell.template;
			int amt = cell.amt;
			if (!item.canBeTransferedToOtherInventory) {
				UIManager.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(itemCantBeMoved.ToString());
				return false;
			}
			else if (to.CanAcceptItem(item, amt)) {
				cell.FullyDeplete();
				to.Add(item, amt);
				UI_FloatingItemDescriber.CloseIfInstanced(true);
				return true;
			}
			else {
				UIManager.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(noSpace.ToString());
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Pours the cell into the target's slots in order, each taking what
	/// GetMaximumOfItemICanDropOnThis allows. A slot that takes items gets its quickLimitItem as
	/// its template. For example, 7 wood over a wood slot limited to 5 that holds 2 moves 3,
	/// leaving 4 for the later slots.
	/// </summary>
	public static void TryTransfer_Limited(InventoryCell cell, InventoryContainer to) {
		for (int i = 0; i < to.itms.Count; i++) {
			if (!cell.IsEmpty()) {
				int max = GetMaximumOfItemICanDropOnThis(cell, to.itms[i]);
				Debug.Log(max);
				if (max != 0) {
					cell.ConsumeAmt(max);
					to.itms[i].amt += max;
					to.itms[i].template = to.itms[i].quickLimitItem;
				}
			}
		}
	}

	/// <summary>
	/// Builds a new cell of the given template that collects the amounts from every matching
	/// non-empty slot and empties those slots. The passed cell's own amount is not included, and
	/// the result is not placed into the container.
	/// </summary>
	public static InventoryCell CondenceToCell(InventoryCell cell, InventoryContainer to) {
		InventoryCell ret = new InventoryCell();
		ret.template = cell.template;
		for (int i = 0; i < to.itms.Count; i++) {
			if (!to.itms[i].IsEmpty() && to.itms[i].template == ret.template) {
				ret.AddAmount(to.itms[i].amt);
				to.itms[i].FullyDeplete();
			}
		}
		return ret;
	}
	/// <summary>
	/// The deposit slot index doubles as the requirement index, and the slot's limit is applied
	/// before its items go back to the player.
	/// </summary>
	public void ClickedOnDepositCell(int index, Transform root) {
		InventoryCell transferCell = deposit.depositedItems.itms[index];
		transferCell.Limit(deposit.depositRequirements.items[index]);
		TryTransfer(transferCell, InventoryManager.PlayerInv());
		Refresh(true);
	}
	/// <summary>
	/// Describes the required item rather than the slot's contents, so hovering over an empty slot
	/// still shows what belongs there.
	/// </summary>
	public void SelectedDepositCell(int index, Transform root) {
		CollectableItem hoveredCellItem = deposit.depositRequirements.items[index].itm;
		UIManager.I().GetPanel<UI_FloatingItemDescriber>().Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(hoveredCellItem);
	}
	public void DeselectedDepositCell(int index, Transform root) {
		UI_FloatingItemDescriber.CloseIfInstanced(true);
	}
	public override void OnPanelIsClosing() {
		UI_FloatingItemDescriber.CloseIfInstanced(true);
	}
	public void OnDestroy() {
		heldCell = null;
	}
	/// <summary>
	/// Reapplies each slot's limit from the requirement at the same index. There must be a
	/// requirement for every deposited slot.
	/// </summary>
	void LimitDepositItems() {
		for (int i = 0; i < deposit.depositedItems.itms.Count; i++) {
			deposit.depositedItems.itms[i].Limit(deposit.depositRequirements.items[i]);
		}
	}
	public void ClickedOnInventoryCell(int index, Transform root) {
		InventoryCell c = InventoryManager.PlayerInv().GetContents(index);
		if (c == null) {
			c = NewInventoryRenderer.GummyCell();
		}
		// The limits are refreshed before pouring, so the maximum for each slot uses the current
		// quickLimit values.
		LimitDepositItems();
		TryTransfer_Limited(c, deposit.depositedItems);
		Refresh(true);
	}
	
	/// <summary>
	/// A full pick-up holds the cell object itself, so the held cell and the start cell are the
	/// same object.
	/// </summary>
	public static void ClickedOnCell_Pickup(InventoryCell c) {
		if (!c.IsEmpty()) {
			heldCell = c;
			startCell = c;
			UI_FloatingItemDescriber.CloseIfInstanced(true);
		}
	}
	public static void ClickedOnCell_PickupHalf(InventoryCell c) {
		if (!c.IsEmpty()) {
			heldCell = c.SplitInHalf();
			startCell = c;
			UI_FloatingItemDescriber.CloseIfInstanced(true);
		}
	}
	/// <summary>
	/// Moves as much as the target allows. For example, holding 8 over a cell limited to 10 that
	/// holds 6 moves 4, and 4 stay held. A cell restricted to another item takes 0.
	/// </summary>
	public static void ClickedOnCell_Merge(InventoryCell c) {
		int max = GetMaximumOfItemICanDropOnThis(c);
		c.amt += max;
		heldCell.amt -= max;
		if (heldCell.amt <= 0) {
			heldCell = null;
		}
	}
	/// <summary>
	/// Adds one with no limit check and clears the hold when the held stack runs out.
	/// </summary>
	public static void ClickedOnCell_MergeOne(InventoryCell c) {
		c.AddAmount(1);
		heldCell.amt--;
		if (heldCell.amt <= 0) {
			heldCell = null;
		}
	}
	/// <summary>
	/// Returns 0 when the slot is locked to a different item. Otherwise it returns the whole held
	/// amount, cut down to the room left under the slot's quantity limit.
	/// </summary>
	static int GetMaximumOfItemICanDropOnThis(InventoryCell dropThis, InventoryCell onThis) {
		if (onThis.quickLimitItem != null && onThis.quickLimitItem != dropThis.template) {
			return 0;
		}
		
		int max = dropThis.amt;
		if (onThis.HasQuantityLimit() && max + onThis.amt > onThis.quickLimitAmt) {
			max = onThis.quickLimitAmt - onThis.amt;
		}
		return max;
	}
	static int GetMaximumOfItemICanDropOnThis(InventoryCell c) {
		return GetMaximumOfItemICanDropOnThis(heldCell, c);
	}
	/// <summary>
	/// Clicking the held cell itself just releases it. A limited slot fills up to its maximum and
	/// the rest stays held. An occupied slot exchanges contents through TransferContents, and the
	/// held stack becomes a copy of what was there. The source's amount is zeroed when it was the
	/// start cell. An empty slot takes everything and the hold ends.
	/// </summary>
	public static void ClickedOnCell_Swap(InventoryCell c) {
		if (c == heldCell) {
			heldCell = null;
			return;
		}
		
		int max = GetMaximumOfItemICanDropOnThis(c);
		
		if (c.HasQuantityLimit()) {
			c.template = heldCell.template;
			c.amt += max;
			heldCell.amt -= max;
			if (heldCell.amt == 0) heldCell = null;
			return;
		}
		else if (c != null && !c.IsEmpty()) {
			InventoryCell temp = new InventoryCell(c);
			ManagerSingleton<InventoryManager>.I().TransferContents(heldCell, c);
			if (heldCell == startCell) {
				heldCell.amt = 0;
			}
			heldCell = temp;
		}
		else {
			ManagerSingleton<InventoryManager>.I().TransferContents(heldCell, c);
			heldCell = null;
		}
	}
	/// <summary>
	/// A limited slot gains one item. Any other slot receives a one-item cell split off the held
	/// stack through TransferContents.
	/// </summary>
	public static void ClickedOnCell_SwapOne(InventoryCell c) {
		if (c.HasQuantityLimit()) {
			c.template = heldCell.template;
			c.amt += 1;
			heldCell.amt -= 1;
			if (heldCell.amt == 0) heldCell = null;
			return;
		}
		InventoryCell holdOneItem = new InventoryCell();
		holdOneItem.amt = 1;
		holdOneItem.template = heldCell.template;
		heldCell.ConsumeOne();
		ManagerSingleton<InventoryManager>.I().TransferContents(holdOneItem, c);
	}
	public static void ClickedOnCell_Drop(InventoryCell c) {
		if (!c.CanContentsTransfer(heldCell)) {
			UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.wrongItem.ToString());
			return;
		}
		// A merge needs two distinct, non-empty cells of the same template; every other case
		// swaps.
		bool merge = c != heldCell && !c.IsEmpty() && !heldCell.IsEmpty() && c.template == heldCell.template;
		if(merge) {
			ClickedOnCell_Merge(c);
		}
		else {
			ClickedOnCell_Swap(c);
			if (UI_FloatingItemDescriber.instance != null) UI_FloatingItemDescriber.instance.DescribeThis(c.template);
		}
	}
	/// <summary>
	/// Dropping one onto the held cell itself first turns the hold into a copy and empties the
	/// cell, so one item goes back. For example, 5 held leaves 1 in the cell and 4 held. Single
	/// items go only into empty cells.
	/// </summary>
	public static void ClickedOnCell_DropOne(InventoryCell c) {
		if (!c.CanContentsTransfer(heldCell)) {
			UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.wrongItem.ToString());
			return;
		}
		bool merge = c != heldCell && !c.IsEmpty() && !heldCell.IsEmpty() && c.template == heldCell.template;
		if(merge) {
			ClickedOnCell_MergeOne(c);
		}
		else {
			if (c == heldCell) {
				heldCell = new InventoryCell(c);
				c.FullyDeplete();
			}
			
			if (c.IsEmpty()) {
				ClickedOnCell_SwapOne(c);
				if (UI_FloatingItemDescriber.instance != null) UI_FloatingItemDescriber.instance.DescribeThis(c.template);
			}
		}
	}
	/// <summary>
	/// Picks up when nothing is held and drops otherwise.
	/// </summary>
	public static void ClickedOnCell(InventoryCell c) {
		if (heldCell == null) {
			ClickedOnCell_Pickup(c);
		}
		else {
			ClickedOnCell_Drop(c);
		}
	}
	/// <summary>
	/// The stack variant picks up half when nothing is held. It drops one item when more than one
	/// is held and drops the last item normally.
	/// </summary>
	public static void CickedOnCell_Stack(InventoryCell c) {//c = cell
		if (heldCell == null) {
			ClickedOnCell_PickupHalf(c);
		}
		else {
			if (heldCell.amt > 1) {
				ClickedOnCell_DropOne(c);
			}
			else {
				ClickedOnCell_Drop(c);
			}
		}
	}
	InventoryCell GummyCell() {
		return NewInventoryRenderer.GummyCell();
	}
	/// <summary>
	/// The static text objects stay unset until this runs, and tooltips, errors and the
	/// confirmation text read them.
	/// </summary>
	public static void LocalizeStrings() {
		take_tt = TextObject.Create("UI_General/takett", "take");
		add_tt = TextObject.Create("UI_General/addtt", "add");
		condenseErr = TextObject.Create("UI_General/condense", "No room, condense items first!");
		reallyConf = TextObject.Create("UI_General/reallyConf", "Really?");
		dontHaveRequiredItemsErr = TextObject.Create("UI_General/dontHaveRequiredItemsErr", "You don't have all the required items!");
		itemCantBeMoved = TextObject.Create("UI_General/itemCantBeMoved", "Item can't be moved!");
		noSpace = TextObject.Create("UI_General/noSpaceInContainerErr", "No space!");
		transfer_tt = TextObject.Create("UI_General/transfer_tt", "Transfer");
		deposit_tt = TextObject.Create("UI_General/deposit_tt", "Deposit");
	}
	/// <summary>
	/// Slot i is shown against requirement i. The meter shows the deposited count against the
	/// required amount, and the required item's icon is greyed while the slot is empty. The label
	/// reads the required amount alone when the slot is empty, or for example "3/5" on a 100-wide
	/// background otherwise.
	/// </summary>
	public void RenderDepositCell(int index, Transform root) {
		InventoryCell c  = deposit.depositedItems.GetContents(index);
		NewInventoryRenderer.RenderCell(c, root, false, transfer_tt);
		ItemLibrary.ItemAndAmount itemIExpect = deposit.depositRequirements.items[index];
		root.GetComponentInChildren<UI_LinearMeter>().SetValues(c.IsEmpty() ? 0 : c.amt, itemIExpect.amount);
		
		Image depositIconImg = root.Find("btn/icon").GetComponent<Image>();
		depositIconImg.sprite = itemIExpect.itm.Sprite;
		GraphicsLibrary.GreyOut(depositIconImg.gameObject, c.IsEmpty(), true);
		depositIconImg.enabled = true;
		
		GameObject AmountBackground = root.Find("btn/amt_bg").gameObject;
		AmountBackground.SetActive(true);
		AmountBackground.GetComponentInChildren<TMP_Text>().text = c.IsEmpty() ? itemIExpect.amount.ToString() : c.amt.ToString() + "/" + itemIExpect.amount.ToString();
		((RectTransform)AmountBackground.transform).sizeDelta = new Vector2(c.IsEmpty() ? 40 : 100, 40);
		
		root.GetComponentInChildren<Button>().interactable = true;
		root.GetComponentInChildren<ToolTippableUI>().aButton = c.IsEmpty() ? "" : take_tt.ToString();
	}
	/// <summary>
	/// Mirrors the held stack's icon and count. The tile is hidden when nothing, or an empty cell,
	/// is held.
	/// </summary>
	public void RenderDuplicateCell() {
		if (duplicateTile == null) return;
		if (heldCell == null || heldCell.IsEmpty()) {
			duplicateTile.SetActive(false);
			return;
		}
		duplicateTile.SetActive(true);
		Image duplicateIconImg = duplicateTile.transform.Find("icon").GetComponent<Image>();
		TMP_Text dupMeter = duplicateTile.transform.Find("amt_bg/amt").GetComponent<TMP_Text>();
		duplicateIconImg.sprite = heldCell.template.Sprite;
		dupMeter.text = heldCell.amt.ToString() + "";
		HelperMonkey.I().SpriteSizeClamped(duplicateIconImg, 70);
	}
	/// <summary>
	/// A missing instance counts as closed.
	/// </summary>
	public static bool ClosedOrClosing() {
		if (instance == null) return true;
		return instance.closing;
	}
	/// <summary>
	/// With the frame check, a hold cleared earlier in this frame still counts. For example, a drop
	/// in frame N is reported as held until frame N ends.
	/// </summary>
	public static bool IsHeld(bool includeFrameCheck = true) {
		bool heldFromCache = !(heldCell == null);
		if (includeFrameCheck) {
			return heldFromCache || (!heldFromCache && mLastHeldFrame == Time.frameCount);
		} else {
			return heldFromCache;
		}
	}
	/// <summary>
	/// A stack of the start cell's template merges back into the start cell, and the hold ends.
	/// Anything else goes to the player's inventory. If that fails, the condense error is shown and
	/// the item stays held.
	/// </summary>
	public static void CancelItemMove() {
		if (startCell != null && startCell.template == heldCell.template) {
			ClickedOnCell_Merge(startCell);
			heldCell = null;
			return;
		}

		if (!TryTransfer(heldCell, InventoryManager.PlayerInv())) {
			UIManager.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(condenseErr.ToString(), false, 1);
		}
		else {
			heldCell = null;
		}
	}
	void Update() {
		if (opening || closing) return;
		InputController ic;
		Rewired.Player p;
		InputController.GetInputObjects(out ic, out p);
		// Cancel first returns a held item, redrawing without RefreshStack, and closes the panel
		// only when nothing is held.
		if (ic.CancelBtn(p)) {
			if (heldCell != null) {
				CancelItemMove();
				Refresh(false);
				return;
			}
			else {
				BeginClose();
			}
		}
		if (duplicateTile == null || !duplicateTile.activeSelf) return;
		bool mouse = ic.UsingMouse();
		bool cursorVisible = Cursor.visible;
		// With a visible mouse cursor the tile follows the cursor; otherwise it follows the
		// selected cell.
		if (mouse && cursorVisible) {
			UI_Inventory.MatchDuplicateItemToCursor(duplicateTile, canvas);
		}
		else {
			UI_Inventory.MatchDuplicateItemToSelectedCell(duplicateTile, false);
		}
	}
}
