/*
 * Drives the management panel of one oobcoop furniture tile: the ooblets housed in it, the seeds
 * feeding its planter and its upgrade level. Init takes the coop, wires render and submit
 * callbacks onto the list handlers and calls Refresh. Refresh resizes the coop's ooblet slots to
 * its level and redraws every list and the stats. Submitting a slot either opens a picker whose
 * callback fills the slot, or gives the occupant or seeds back to the player. An upgrade request
 * opens a confirm panel whose action swaps the coop's item for the next level, and each frame
 * Update draws ooblet portraits and rotates speech comments.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_OobCoopUI : UI_Panel, IRecordInstance {
	public static UI_OobCoopUI instance;

	public ListBehaviourHandler oobletList;
	public ListBehaviourHandler upgradeList;
	public ListBehaviourHandler seedsList;
	public ListBehaviourHandler commentList;
	public GameObject seedsLst_rt;
	public Color upgrade_default;
	public Color upgrade_available;
	public Color spriteShadow_upgrade;
	public Color spriteShadow_unavailable;


	static TextObject noSeeds;
	static TextObject addSeedsHeader;
	static TextObject selectOobletHeader;
	static TextObject oobcoopFullyUpgraded;
	static TextObject youHaventDiscoveredBlueprintYet;

	static TextObject selectOobletTooltip;
	static TextObject removeOobletTooltip;

	public static TextObject bonusHeader;
	public static TextObject housesXOobletsHeader;
	public static TextObject youDontHaveIngredients;
	public static TextObject upgradeConfirmation;



	/// <summary>
	/// After Refresh this is the coop's own assigned-ooblet array, so writing a slot here changes
	/// the coop.
	/// </summary>
	OobletStats[] ooblets;
	/// <summary>
	/// Coop items in level order; index i holds level i+1.
	/// </summary>
	CollectableItem[] upgrades;
	TileStuff.TileObject_Furniture coop;
	public UI_OobcoopStats stats;
	public Material shadowShader;

	public override float fontSizeScale {
		get{
			return 1.15f;
		}
	}

	public override int panelSizeScale {
		get{
			return 110;
		}
	}
	
	public void RecordInstance () {
		instance = this;
	}
	public static void LocalizeStrings () {
		noSeeds = TextObject.QuickObj("You don't have any seeds!","UI_Misc");
		addSeedsHeader = TextObject.QuickObj("Add some seeds to your oobcoop auto-planter:","UI_Misc");
		selectOobletHeader = TextObject.QuickObj("select ooblet","UI_Misc");
		oobcoopFullyUpgraded = TextObject.QuickObj("This oobcoop is fully upgraded!","UI_Misc");
		youHaventDiscoveredBlueprintYet = TextObject.QuickObj("You haven't discovered this blueprint yet!","UI_Misc");

		selectOobletTooltip = TextObject.QuickObj("select ooblet","UI_Misc");
		removeOobletTooltip = TextObject.QuickObj("remove ooblet","UI_Misc");

		bonusHeader = TextObject.Create("UI_misc/bonusPrefix", "bonus: <voffset=-2.5><size=150%><color=white>{0}</color></size></voffset>");
		housesXOobletsHeader = TextObject.Create("UI_misc/oobcoop_housesXOoblets", "houses <voffset=-2.5><size=150%><color=white>{0}</color></size></voffset> ooblets");
		youDontHaveIngredients = TextObject.QuickObj("You don't have the necessary ingredients!","UI_Misc");
		upgradeConfirmation = TextObject.QuickObj("upgrade oobcoop to <color=#50fff5>level {0}</color>?","UI_Misc");
	}
	public void Init (TileStuff.TileObject_Furniture currentCoop) {
		// Upgrade items are read before Refresh, which sizes the upgrade list from them.
		upgrades = ItemLibrary.Get().oobcoops;
		coop = currentCoop;
		oobletList.renderDelegate += RenderOoblet;
		oobletList.submitDelegate += SubmitOoblet;
		seedsList.renderDelegate += RenderSeedGrp;
		seedsList.submitDelegate += SubmitSeed;
		upgradeList.renderDelegate += RenderUpgrade;
		Refresh();
		OobCoopInteriorSystem interiorSys = FindObjectOfType<OobCoopInteriorSystem>();
		if(interiorSys != null){
			interiorSys.Refresh();
		}
	}

	/// <summary>
	/// Returns -1 for no coop or no item; otherwise the item's oobcoopLevel, which also sets the
	/// number of ooblet slots.
	/// </summary>
	int GetCurrentCoopLevel(){
		if(coop != null){
			if(coop.item == null){
				return -1;
			}
			return coop.item.oobcoopLevel;
		}
		return -1;
	}
	void Refresh () {
		coop.RefreshOobcoopBonus(false);
		int currentCoopLevel = GetCurrentCoopLevel();
		// Resizing runs only when the array is null or the wrong length, so a level-3 coop ends
		// with exactly three slots.
		if(coop.oobcoop_assignedOoblets == null || coop.oobcoop_assignedOoblets.Length != currentCoopLevel){
			coop.oobcoop_assignedOoblets = HelperMonkey.ResizeArray<OobletStats>(coop.oobcoop_assignedOoblets, currentCoopLevel);
		}
		ooblets = coop.oobcoop_assignedOoblets;
		oobletList.FillList(ooblets.Length);
		commentList.FillList(ooblets.Length);
		upgradeList.FillList(upgrades.Length);
		// Three seed slots are always built, but the seed section is shown only from level 4.
		seedsList.FillList(3);
		seedsLst_rt.transform.parent.gameObject.SetActive((GetCurrentCoopLevel() >= 4));
		RenderStats();
	}
	void RenderStats () {
		stats.RenderStats(GetCurrentCoopLevel(),coop);
	}
	void RenderOoblet (int index, Transform root) {
		OobletStats oobStat = ooblets[index];
		bool empty = (oobStat == null);
		root.Find("btn/content").gameObject.SetActive(!empty);

		// The A-button tooltip reads select on an empty slot and remove on an occupied one.
		root.GetComponentInChildren<ToolTippableUI>().aButton = (empty ? selectOobletTooltip.ToString() : removeOobletTooltip.ToString());

		if (empty) {
			return;
		}
		root.Find("btn/content/oobletName").GetComponent<TMP_Text>().text = oobStat.NickName;
	}
	void RenderSeedGrp(int index, Transform root){
		// A missing group or one with an amount of zero or less renders as an empty slot.
		ItemLibrary.ItemAndAmount seedGrp = HelperMonkey.SafeFetch(index, coop.oobcoop_assignedSeeds);
		bool empty = (seedGrp == null) || !(seedGrp.amount > 0);
		root.Find("btn/content/seedSprite").gameObject.SetActive(!empty);
		root.Find("btn/content/seedName").gameObject.SetActive(!empty);
		root.Find("btn/content/amtbg").gameObject.SetActive(!empty);
		if(!empty){
			root.Find("btn/content/seedSprite").GetComponent<Image>().sprite = seedGrp.itm.sprite;
			root.Find("btn/content/amtbg/amt").GetComponent<TMP_Text>().text = seedGrp.amount.ToString();
			root.Find("btn/content/seedName").GetComponent<TMP_Text>().text = seedGrp.itm.DisplayName(false);
		}
	}
	void SubmitSeed(int index, Transform root){
		ItemLibrary.ItemAndAmount seedGrp = HelperMonkey.SafeFetch(index, coop.oobcoop_assignedSeeds);
		bool empty = (seedGrp == null) || !(seedGrp.amount > 0);
		// The slot index is stored before the picker opens, because SubmitThisSeed receives only
		// the cell and amount.
		selectedSeedSlot = index;
		if(!empty){
			TryToRemoveSeeds(index);
		} else {
			if(UI_FilteredInventoryList.LaunchIfFilterHasResults(ItemLibrary.ItemIsSeed, addSeedsHeader.ToString(), UI_Processor.addTooltip.ToString())){
				UI_FilteredInventoryList.instance.action += SubmitThisSeed;
			} else {
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(noSeeds.ToString(), -1);
			}
			Refresh();
		}
	}
	void TryToRemoveSeeds(int index){
		ItemLibrary.ItemAndAmount seedGrp = HelperMonkey.SafeFetch(index, coop.oobcoop_assignedSeeds);
		// Seeds come back only if the whole amount fits; otherwise nothing moves and a
		// full-pockets tip shows. Emptying sets the amount to 0 instead of removing the entry,
		// which renders as empty.
		if(!InventoryManager.PlayerInv().CanAcceptItem(seedGrp.itm, seedGrp.amount)){
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(UI_Processor.fullPockets.ToString());
			return;
		}
		InventoryManager.PlayerInv().Add(seedGrp.itm, seedGrp.amount);
		seedGrp.amount = 0;
		Refresh();
	}
	void SubmitThisSeed(InventoryCell cell, int amount){
		// The seed array is forced to three entries before the chosen slot is written.
		if(coop.oobcoop_assignedSeeds == null || coop.oobcoop_assignedSeeds.Length != 3){
			coop.oobcoop_assignedSeeds = HelperMonkey.ResizeArray<ItemLibrary.ItemAndAmount>(coop.oobcoop_assignedSeeds, 3);
		}
		// The coop gets a new group for the chosen amount, and that same amount is taken from the
		// inventory cell.
		coop.oobcoop_assignedSeeds[selectedSeedSlot] = new ItemLibrary.ItemAndAmount(cell.template, amount);
		cell.ConsumeAmt(amount);
		Refresh();
	}	
	void RenderUpgrade(int index, Transform root){
		// Upgrade indices start at 0 and levels at 1: for a level-2 coop currentCoopLevel is 1, so
		// index 0 is already upgraded, 1 is current, 2 is the next upgrade and 3 onward are out of
		// reach.
		int currentCoopLevel = GetCurrentCoopLevel() - 1;
		Image rt = root.Find("rt").GetComponent<Image>();
		Image img = root.Find("rt/sprite").GetComponent<Image>();
		img.sprite = upgrades[index].sprite;
		GameObject border = root.Find("rt/border").gameObject;

		bool _isBlueprintLocked = !BlueprintUnlocked(index);

		bool _isCurrentCoopLevel = index == currentCoopLevel;
		bool _isAvailableToUpgrade = index == currentCoopLevel + 1;
		bool _isAlreadyUpgraded = index < currentCoopLevel;
		bool _isInaccessibleToUpgrade = index > (currentCoopLevel + 1);

		// A next level whose blueprint is still locked is drawn like an unreachable one.
		if (_isAvailableToUpgrade && _isBlueprintLocked) {
			_isAvailableToUpgrade = false;
			_isInaccessibleToUpgrade = true;
		}
		
		// Reached levels show their plain sprite; the rest get the shadow material, tinted for the
		// next upgrade or for unreachable levels.
		img.material = (_isAlreadyUpgraded || _isCurrentCoopLevel) ? null : shadowShader;
		img.color = _isAvailableToUpgrade ? spriteShadow_upgrade : _isInaccessibleToUpgrade ? spriteShadow_unavailable : Color.white;
		rt.color = _isAvailableToUpgrade ? upgrade_available : _isCurrentCoopLevel ? Color.white : upgrade_default;
		root.Find("rt/lvl").GetComponent<TMP_Text>().text = (index+1).ToString();
		// The arrow to the next level is hidden on the last entry.
		root.Find("arrow").gameObject.SetActive(index != upgrades.Length-1);
		border.gameObject.SetActive(_isCurrentCoopLevel);
	}

	bool BlueprintUnlocked(int index) {
		return ItemLibrary.Get().oobCoops_recipes[index].IsUnlocked();
	}

	void Update () {
		if(closing || opening){
			return;
		}
		// Input is ignored while another modal sits above this panel.
		if(ManagerSingleton<UIManager>.I().modalOpen && ManagerSingleton<UIManager>.I().highestModal != this){
			return;
		}
		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);
		if(input.CancelBtn(player)){
			BeginClose();
		}
		DrawOoblets();
		if(input.MenuActionBtn(player)){
			int currentCoopLevel = GetCurrentCoopLevel() - 1;
			// Fully upgraded means the zero-based current level equals the last index of the coop
			// items.
			if(currentCoopLevel == ItemLibrary.Get().oobcoops.Length-1){
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init_CenterOfScreen(oobcoopFullyUpgraded.ToString());
				return;
			}
			if (!BlueprintUnlocked(currentCoopLevel + 1)) {
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init_CenterOfScreen(youHaventDiscoveredBlueprintYet.ToString());
				return;
			}
			// UpgradeCoop runs only when the upgrade panel fires its action.
			ManagerSingleton<UIManager>.I().GetPanel<UI_OobCoopUpgrade>(null,0,-1).Init(currentCoopLevel);
			UI_OobCoopUpgrade.instance.action += UpgradeCoop;
		}
	}
	public override void OnPanelIsDestroyed () {
        // Ends the interior scene view, if one exists, when the panel is destroyed.
        OobCoopInteriorSystem interiorSys = FindObjectOfType<OobCoopInteriorSystem>();
        if(interiorSys != null){
            interiorSys.EndOobCoop();
        }
	}
	void UpgradeCoop () {
		// Minus 1 plus 1 gives the current level, which as a zero-based index is the next level's
		// item: a level-2 coop becomes oobcoops[2], level 3.
		int currentCoopLevel = GetCurrentCoopLevel() - 1 + 1;
		coop.item = ItemLibrary.Get().oobcoops[currentCoopLevel] as PlaceableItem;
		Refresh();
	}

	int selectedSeedSlot = -1;
	int selectedOobletSlot;
	void DrawOoblets () {
		if(ooblets == null){
			return;
		}
		if(oobletList.uiList.items == null){
			return;
		}
		// Portraits are drawn only once the list has exactly one row per slot; until then the
		// frame is skipped.
		if(ooblets.Length != oobletList.uiList.items.Length){
			return;
		}
		int selectCommentIndex = -1;
		// Every 1.5 to 4 seconds of unscaled time one random row is picked to speak; on other
		// frames selectCommentIndex stays -1 and occupied rows keep their bubbles.
		if(UnityEngine.Time.unscaledTime > refreshCommentTimer){
			selectCommentIndex = Random.Range(0,oobletList.uiList.items.Length);
			refreshCommentTimer = UnityEngine.Time.unscaledTime + Random.Range(1.5f, 4f);
		}
		for(int i = 0; i < oobletList.uiList.items.Length; i++){
			// Empty slots have their comment hidden on every frame.
			if(ooblets[i] == null){
				RefreshComment(i, false);
				continue;
			}
			Transform portraitAnchor = oobletList.uiList.items[i].transform;
			portraitAnchor = portraitAnchor.Find("btn/content/oobletHook");
			OobletStats oob = ooblets[i];
			UIOoblet oc = oob.UIOoblet();
			oc.BeDrawn(portraitAnchor);

			if(selectCommentIndex != -1){
				if(selectCommentIndex == i){
					RefreshComment(i, true);
				} else {
					RefreshComment(i, false);
				}
			}
		}
	}
	private float refreshCommentTimer;
	void RefreshComment (int i, bool enable) {
		Transform commentTarg = oobletList.uiList.items[i].transform.Find("btn/content/comment_anchor");
		ContainedText cont = commentList.uiList.items[i].transform.Find("comment").GetComponent<ContainedText>();
		// The bubble lives in a separate list and is moved onto the ooblet row's anchor each time.
		cont.transform.position = commentTarg.transform.position;
		string txt = "";
		if(enable){
			// A random line is taken from the ooblet's work comments; an empty result hides the
			// bubble.
			TextObject[] txtsO = ooblets[i].GetWorkComment();
			txt = txtsO[Random.Range(0,txtsO.Length)].ToString();
		}
		cont.gameObject.SetActive(txt != "");
		if(txt != ""){
			cont.SetText(txt);
		}
	}
	void SubmitOoblet (int index, Transform root) {
		if(ooblets[index] == null){
			selectedOobletSlot = index;
			ManagerSingleton<UIManager>.I().GetPanel<UI_GenericOobletList>(null,0,-1).Init(selectOobletHeader.ToString(),OobCoop_SubmitThisOoblet, null, false, true);
		} else {
			TakeOobletOutOfCoopOrProcessor(index, ItemTag.oobcoop, coop);
		}
		Refresh();
	}



	/// <summary>
	/// Shared with processors: a processor tag clears the whole assigned array, an oobcoop tag
	/// empties only the given slot. The ooblet's job, work scene and coop cache are reset first,
	/// and with an interior scene open its in-scene controller is removed and the interior rebuilt.
	/// </summary>
	public static void TakeOobletOutOfCoopOrProcessor (int index, ItemTag tag, TileStuff.TileObject_Furniture furn) {
		bool notFull = ManagerSingleton<OobletManager>.I().Followbabies_SpaceInEntourage();
		OobletStats oobletStats = furn.oobcoop_assignedOoblets[index];
		ClearJobsForThisOoblet(oobletStats);
		// The creature follows the player, or goes home if the entourage is full.
		oobletStats.status = notFull ? OobletStats.Status.following : OobletStats.Status.atHome;
		oobletStats.workScene = SceneTag.notApplicable;
		oobletStats.cached_coop = null;
		if(tag == ItemTag.processor){
			furn.oobcoop_assignedOoblets = null;
		}
		if(tag == ItemTag.oobcoop){
			// A failed unassignment is reported through the exception displayer instead of
			// stopping, so the behaviour refresh below still runs.
			try {
				furn.oobcoop_assignedOoblets[index] = null;
			}
			catch (System.Exception _e) {
				OobletsExceptionDisplayer.OobletsException("couldn't un-assign ooblet from oobcoop", _e, false, false, "coop");
			}
		}
		oobletStats.RefreshBehaviour();
		OobCoopInteriorSystem interior = FindObjectOfType<OobCoopInteriorSystem>();
		if(interior != null){
			OobletController ooblet = oobletStats.OC();
			if(ooblet != null){
				ooblet.PoofDestroy();
			}
			interior.Refresh();
		}
	}

	private static void ClearJobsForThisOoblet (OobletStats oobletStats) {
		// The job's tile marker is cleared along with the ooblet's own job, so the tile no longer
		// holds the job.
		PlayerOoblet.OobletJob j = oobletStats.job;
		if (j != null) {
			if (j.jobLocation_tile != null) {
				j.jobLocation_tile.oobletJobOnThisTile = null;
			}
		}
		oobletStats.job = null;
	}

	void OobCoop_SubmitThisOoblet (OobletStats oob) {
		// Ooblets busy elsewhere are refused and the slot stays empty.
		if(UI_Processor.BusyOoblet(oob)){
			return;
		}
		for(int i = 0; i < oob.accessories.Count; i++){
			OobletAccessory accessory = oob.accessories[i];
			// A car accessory found here is removed, given back to the player inventory and
			// announced with an info dialog.
			if(accessory.type == OobletAccessory.AccessoryType.car){
				ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null,1,-1).ShowText((string)UI_Processor.cantUseOobmobile,true,700);
				oob.accessories.RemoveAt(i);
				ManagerSingleton<InventoryManager>.I().playerInventory.Add(accessory);
			}
		}
		// The new occupant gets the oobcoop_new status and goes into the slot stored by
		// SubmitOoblet before the picker closes.
		oob.status = OobletStats.Status.oobcoop_new;
		ooblets[selectedOobletSlot] = oob;
		OobCoopInteriorSystem interiorSys = FindObjectOfType<OobCoopInteriorSystem>();
		if(interiorSys != null){
			interiorSys.Refresh();
		}
		Refresh();
		UI_GenericOobletList.instance.BeginClose();
	}
}
