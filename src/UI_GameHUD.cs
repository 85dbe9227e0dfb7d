/*
 * Runs the in-game HUD: the player-effect pills, the money readout in shop scenes, the quest and
 * daily section that slides on or off screen, and a queued purchase banner. Start opens the energy
 * and quest HUD panels when they apply, hides the money group until scene info exists, and places
 * the quest section instantly from the static show preference. Every frame, Update rebuilds the
 * pill texts, handles the quest toggle and open buttons, and fades the quest group out in
 * precision mode. Purchases are added to purchaseQueue and shown one at a time by a coroutine that
 * restarts itself until the queue is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using Prime31.ZestKit;
using Rewired;

public class UI_GameHUD : UI_Panel, IRecordInstance
{

	/// <summary>
	/// Set by RecordInstance. The static helpers TryToRefreshQuestHUD and CloseLatest do nothing
	/// while it is unset or destroyed.
	/// </summary>
	public static UI_GameHUD instance;

	public void RecordInstance()
	{
		instance = this;
	}

	public override float fontSizeScale => 1.15f;
	public override int panelSizeScale => 130;

	public GameObject[] pills;
	public GameObject pillsGrp;
	public RenderUIMesh gummiesIcon;

	public TMP_Text playerMoney;
	public GameObject moneyGrp;

	public QuestSection hudQuests;

	public UI_DailyChallengesSection dailies;

	public RectTransform offScreen_shop;
	public RectTransform onScreen_shop;
	public RectTransform shopGrp;

	public AudioSequence purchaseAudio;
	public AudioSequence purchaseFailedAudio;
	/// <summary>
	/// Non-null while a banner sequence runs. ShowShopPurchase starts a routine only when this is
	/// null, so one routine at a time consumes the queue.
	/// </summary>
	Coroutine purchaseLoopRoutine;

	/// <summary>
	/// Each entry pairs the bought item with its purchase type. The head entry is the one being
	/// shown, and it is removed only after its banner has slid off.
	/// </summary>
	public List<KeyValuePair<CollectableItem, PlayerShopManager.ShopPurchaseType>> purchaseQueue;


	void Start()
	{
		if (SystemToggle.Get().energyHUD) ManagerSingleton<UIManager>.I().GetPanel<UI_EnergyHUD>();
		if (ManagerSingleton<QuestManager>.I().GetFancyHUDQuest()) ManagerSingleton<UIManager>.I().GetPanel<UI_QuestHUD>();


		// Hidden first so it can't show before ActivateMoneyGrp knows whether this is a shop
		// scene.
		moneyGrp.SetActive(false);
		StartCoroutine(ActivateMoneyGrp());
		
		RefreshQuestHUD();

		Tooltips();

		// Placed without animation so the quest section starts where the current preference puts
		// it.
		ManagerSingleton<UIManager>.I().SlideSection_Instant(hudQuests.transform.parent, (CanShowQuests()) ? hudQuests_onScreen : hudQuests_offScreen, CanShowQuests());
	}

	public float timeOffset;

	void Tooltips()
	{
		hudQuests_tt.gameObject.SetActive(UI_QuestPanel.Applicable());
		// The second tooltip shows only when quests both apply and are currently shown.
		tt_2.gameObject.SetActive(UI_QuestPanel.Applicable() && CanShowQuests());

		hudQuests_tt.GetComponentInChildren<TMP_Text>().text = CanShowQuests() ?
			TextObject.Create("UI_General/questHideTooltip", "hide", "").ToString() :
			TextObject.Create("UI_General/questShowTooltip", "show", "").ToString();
	}

	/// <summary>
	/// Static, so the player's hide or show choice carries over to later HUD instances. The quest
	/// toggle button flips it.
	/// </summary>
	static bool questsShown_preference = true;

	bool CanShowQuests()
	{
		return UI_QuestPanel.Applicable() && questsShown_preference;
	}

	
	public static void TryToRefreshQuestHUD()
	{
		if (!instance) return;

		instance.RefreshQuestHUD();
	}

	public void RefreshQuestHUD()
	{

		hudQuests.Refresh();

		dailies.Refresh();
	}

	/// <summary>
	/// With type None, the item icon is shot from transferPos to itemPos, so itemPos must be given
	/// in that case. Any other type plays a gummies goods-exchange effect instead. In both cases
	/// the purchase is then queued for the banner.
	/// </summary>
	public void ShowShopPurchase(CollectableItem itemBought, PlayerShopManager.ShopPurchaseType type, Vector3 transferPos, Vector3? itemPos = null)
	{
		if (type == PlayerShopManager.ShopPurchaseType.None)
		{
			InventoryIconShooter p = HelperMonkey.ShootInventoryItem();
			
			p.SetPositions(transferPos, true, itemPos.Value, true);
			p.Go_New(itemBought.sprite, false);
		}
		else
		{
			HelperMonkey.GoodsExchange(itemBought, PurchaseHook.Currency.gummies, transferPos, true);
		}
		
		if (purchaseQueue == null) purchaseQueue = new List<KeyValuePair<CollectableItem, PlayerShopManager.ShopPurchaseType>>();

		purchaseQueue.Add(new KeyValuePair<CollectableItem, PlayerShopManager.ShopPurchaseType>(itemBought, type));

		// If a routine is already running, it reaches this new entry when the entries before it
		// finish.
		if (purchaseLoopRoutine == null) purchaseLoopRoutine = StartCoroutine(ShowPurchaseRoutine());
	}
	/// <summary>
	/// Shows the head entry. It sets the icon, then the stat colour and name from saleStats indexed
	/// by the purchase type's integer value. After 0.1s it plays the failure audio for None and the
	/// purchase audio otherwise. The banner stays on screen for 3s, slides out, and the entry is
	/// removed. Each purchase takes about 3.2s, so three queued purchases finish after roughly
	/// 9.6s.
	/// </summary>
	IEnumerator ShowPurchaseRoutine()
	{
		shopGrp.Find("iconBg/icon").GetComponent<Image>().sprite = purchaseQueue[0].Key.sprite;
		shopGrp.Find("bonus/stat").GetComponent<Image>().color = PlayerShopLibrary.Get().saleStats[(int)purchaseQueue[0].Value].bgColor;
		shopGrp.Find("bonus/stat/statTxt").GetComponent<TMP_Text>().text = PlayerShopLibrary.Get().saleStats[(int)purchaseQueue[0].Value].statName_obj;

		yield return new WaitForSeconds(0.1f);

		if (purchaseQueue[0].Value == PlayerShopManager.ShopPurchaseType.None) ServiceSingleton<AudioManager>.I().PlaySequence(purchaseFailedAudio);
		else ServiceSingleton<AudioManager>.I().PlaySequence(purchaseAudio);
		
		ManagerSingleton<UIManager>.I().SlideSection(shopGrp, offScreen_shop, onScreen_shop, true);
		yield return new WaitForSeconds(3);
		ManagerSingleton<UIManager>.I().SlideSection(shopGrp, onScreen_shop, offScreen_shop, false);
		yield return new WaitForSeconds(0.1f);
		purchaseQueue.RemoveAt(0);
		// Stores the chained coroutine so that purchases made during the chain don't start a
		// second routine.
		if (purchaseQueue.Count > 0) purchaseLoopRoutine = StartCoroutine(ShowPurchaseRoutine());
		else purchaseLoopRoutine = null;
	}

	IEnumerator ActivateMoneyGrp()
	{
		SceneInfo info = SceneInfo.Current(); // takes a little time on game's first frame

		// Polls once per frame until scene info becomes available.
		while (info == null)
		{
			yield return null;
			info = SceneInfo.Current();
		}
		// The money group appears only in shop scenes.
		if (info.isShop)
		{
			moneyGrp.SetActive(true);
			gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies);

			int money = ManagerSingleton<InventoryManager>.I().money;

			playerMoney.text = ManagerSingleton<InventoryManager>.I().quantifiedMoneyAsString;
		}
		else
		{
			moneyGrp.SetActive(false);
		}
	}

	void Update()
	{
		ShowEffectTimes();

		InputStuff();

		bool isInPercMode_now = ManagerSingleton<InputController>.I().inPrecisionMode;

		// Acts only when precision mode changes, so the alpha is set once per transition.
		if (isInPercMode_now != mWasInPrecisionMode)
			HideEntireQuestHud(isInPercMode_now);
	}

	private bool mWasInPrecisionMode;

	private void HideEntireQuestHud(bool inPercMode)
	{
		mWasInPrecisionMode = inPercMode;

		// Changes only the CanvasGroup alpha, so the quest layout stays in place while hidden.
		hudQuestsParent.alpha = (inPercMode) ? 0f : 1f;
	}

	void InputStuff()
	{
		// Input is ignored once closing has begun.
		if (closing) return;

		
		// If the game is paused or we're in a dialogue, we don't care about handling input here
		if (!ServiceSingleton<GameManager>.I().InNormalState()) return;

		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);

		// The quest buttons do nothing in precision mode.
		if (input.inPrecisionMode) return;

		if (input.QuestToggleBtn(player))
		{
			questsShown_preference = !questsShown_preference;
			QuestShown_Toggled();
		}

		if(input.OpenQuestBtn(player))
		{
			UI_QuestPanel.OpenIfApplicable();
		}
	}
	
	/// <summary>
	/// Slides between the two anchor transforms over 0.5s, in the direction that matches the new
	/// state. It then updates the tooltip text and refreshes the quest content.
	/// </summary>
	public void QuestShown_Toggled()
	{
		
		if (CanShowQuests())
			ManagerSingleton<UIManager>.I().SlideSection(hudQuests.transform.parent, hudQuests_offScreen, hudQuests_onScreen, CanShowQuests(), 0.5f);
		else
			ManagerSingleton<UIManager>.I().SlideSection(hudQuests.transform.parent, hudQuests_onScreen, hudQuests_offScreen, CanShowQuests(), 0.5f);
		
		Tooltips();
		
		TryToRefreshQuestHUD();
	}


	/// <summary>
	/// Closes the energy HUD and ends each child RenderUIMesh with a 0.05s delay.
	/// </summary>
	public override void OnPanelIsClosing()
	{
		UI_EnergyHUD.CloseInstance();
		
		RenderUIMesh[] rums = GetComponentsInChildren<RenderUIMesh>();
		foreach (RenderUIMesh rum in rums)
		{
			rum.End(0.05f);
		}
	}
	
	private void Awake()
	{
		// Sizes the pill group before the first Update.
		EffectsChanged();
	}

	public Transform hudQuests_offScreen;
	public Transform hudQuests_onScreen;
	public CanvasGroup hudQuestsParent;

	public CanvasGroup hudQuests_tt;
	public CanvasGroup tt_2;

	/// <summary>
	/// Runs every frame. EffectsChanged first resizes the group. Then each pill whose slot holds an
	/// effect gets its description, formatted with the effect value, plus the remaining time. Pills
	/// past the end of the slot array are hidden.
	/// </summary>
	public void ShowEffectTimes()
	{
		EffectsChanged();
		HarvestedItem.PlayerEffect[] playerEffectSlots = ManagerSingleton<InventoryManager>.I().playerEffectSlots;

		if (playerEffectSlots == null || playerEffectSlots.Length == 0) return;

		for (int i = 0; i < pills.Length; i++)
		{
			bool validPill = (!HelperMonkey.OutOfRange(i, playerEffectSlots.Length) && playerEffectSlots[i] != null && !playerEffectSlots[i].IsNull());
			
			if (pills[i] != null) pills[i].SetActive(validPill);

			if (!validPill) continue;

			int duration = ManagerSingleton<InventoryManager>.I().playerEffectSlots[i].duration;
			// Duration is read as minutes. For example, 90 becomes the TimeSpan 01:30:00, and its
			// first five characters give "01:30".
			TimeSpan timeSpan = new TimeSpan(0, duration, 0);
			string timeString = timeSpan.ToString().Substring(0, 5);
			timeString = "<color=#2b2639>([time])</color>".Replace("[time]", timeString);

			float val = playerEffectSlots[i].value;
			if (pills[i] != null)
			{
				// Only slots that have a description get new text; other valid pills stay visible
				// with their text unchanged.
				TextObject x = EffectDescription(i);
				if (x != null)
				{
					ContainedText.SetAndContainIfPossible(pills[i], (x == null) ? "" : x.ToString(val.ToString()) + timeString) ;
				}
			}
			
		}
	}

	/// <summary>
	/// Only slots 3 and 11 have descriptions. The {0} in the speed text is filled with the effect
	/// value.
	/// </summary>
	public TextObject EffectDescription(int index)
	{
		switch (index)
		{
			case 3: return TextObject.Create("UI_General/HudPlayerEffect_speedBoostDesc", "+{0}% speed", "");
			case 11: return TextObject.Create("UI_General/HudPlayerEffect_groggyStatusDesc", "groggy", "");
			default: return null;
		}
	}
	
	public float heightPerPill;
	public float padding;
	
	/// <summary>
	/// Toggles each pill that has a matching effect slot and counts the active ones. The group
	/// height is heightPerPill times that count plus padding, at a fixed width of 189. For example,
	/// 2 active pills with heightPerPill 30 and padding 10 give a height of 70. The group is hidden
	/// when no pill is active.
	/// </summary>
	public void EffectsChanged()
	{
		int numOfPills = 0;

		if (ManagerSingleton<InventoryManager>.I().playerEffectSlots != null && ManagerSingleton<InventoryManager>.I().playerEffectSlots.Length > 0)
		{
			for (int i = 0; i < ManagerSingleton<InventoryManager>.I().playerEffectSlots.Length; i++)
			{
				if (pills[i] == null) continue;

				HarvestedItem.PlayerEffect pe = ManagerSingleton<InventoryManager>.I().playerEffectSlots[i];

				bool okay = (pe != null && !pe.IsNull());

				if (okay) numOfPills++;

				pills[i].SetActive(okay);
			}
		}

		((RectTransform)pillsGrp.transform).sizeDelta = new Vector2(189, heightPerPill * numOfPills + padding);
		pillsGrp.SetActive(numOfPills > 0);
	}

	/// <summary>
	/// Begins closing the recorded HUD, if there is one.
	/// </summary>
	public static void CloseLatest()
	{
		if (!instance) return;
		
		instance.BeginClose();
	}
	
}
