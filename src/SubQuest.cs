using System;
using UnityEngine;

/// <summary>
/// One requirement of a quest. Authored ones live in QuestData.subQuests; runtime ones are built in
/// code (daily challenges, quest-board orders, random clubhouse quests) and flagged
/// amRuntimeSubquest. Progress that must outlive a check (starting count, manual number, done) is
/// kept in the quest's matching QuestStatus.SubQuestStatus.
/// </summary>
[Serializable]
public class SubQuest : SaveableClass
{
	/// <summary>
	/// Stored as an int in saves and data, so new values go at the end.
	/// </summary>
	public enum SubQuestType
	{
		fetch,
		stat,
		findOoblet,
		custom,
		manual,
		completionTask,
		fetchNew,
		fetchRandomItem
	}

	public SubQuestType type;

	public Stats.ActionType statActionIfApplicable;
	public Stats.Statistics.StatValue statValueIfApplicable;

	public WorldItemManager.CropTag cropTag;
	public WorldItemManager.CropTag[] randomCropTags;

	public NPCName npcTag;
	public OobletSpecies oobletTag;

	public CollectableItem item;

	public bool useRandomNumber;
	public int desiredNumber;
	public int[] randomDesiredNumbers;

	public bool amRuntimeSubquest;

	public string customRequirement;
	public string customDescription;
	public string customCompletedDescription;

	public ItemLibrary.ItemAndAmountGroup itemGroup;

	public bool useDeposit;
	public string depositID;

	public bool randomSpot;
	public string randomSpotName;

	public bool useIntelligentDescription;

	/// <summary>
	/// Set at run time by QuestData.LocalizeEverything; not saved.
	/// </summary>
	[NonSerialized]
	public QuestData questIBelongToIfApplicable;

	// Marker texts that runtime sub-quests put in customDescription.
	private const string ITEM_GROUP_MARKER = "[itemGrp]";
	private const string EMPTY_MARKER = "emptyString";

	public SubQuest()
	{
	}

	public SubQuest(bool amRuntime)
	{
		amRuntimeSubquest = amRuntime;
	}

	/// <summary>
	/// Authored text is localized under "UI_Quests"; runtime text is already final.
	/// </summary>
	public string customDescription_obj
	{
		get { return Localize(customDescription); }
	}

	public string customCompletedDescription_obj
	{
		get { return Localize(customCompletedDescription); }
	}

	private string Localize(string s)
	{
		if (string.IsNullOrEmpty(s) || amRuntimeSubquest)
			return s;
		return TextObject.QuickObj(s, "UI_Quests", -1, "", questIBelongToIfApplicable == null ? "" : questIBelongToIfApplicable.name);
	}

	#region progress

	private InventoryContainer FetchSource()
	{
		if (useDeposit)
			return InventoryManager.I().GetDeposit(depositID);
		return InventoryManager.PlayerInv();
	}

	/// <summary>
	/// The specific stat actions are logged with an item or with details (crop, NPC or species);
	/// every other action is logged with neither.
	/// </summary>
	private void StatKey(out int details, out CollectableItem itm)
	{
		details = -1;
		itm = null;
		switch (statActionIfApplicable)
		{
			case Stats.ActionType.plantedSeed_specific:
				details = (int)cropTag;
				break;
			case Stats.ActionType.talkedToNPC_specific:
			case Stats.ActionType.friendshipPointsEarned_specific:
				details = (int)npcTag;
				break;
			case Stats.ActionType.raiseOoblet_specific:
				details = (int)oobletTag;
				break;
			case Stats.ActionType.craftItem_specific:
			case Stats.ActionType.harvestCrop_specific:
			case Stats.ActionType.sellItem_specific:
			case Stats.ActionType.forageableCollected_specific:
				itm = item;
				break;
		}
	}

	private int StatCountNow()
	{
		Stats.Statistics st = ManagerSingleton<Stats.Statistics>.I();
		// A stat value (no action) is absolute; an action is a running count.
		if (statActionIfApplicable == Stats.ActionType.notApplicable)
			return st.GetStatValue(statValueIfApplicable);
		int details;
		CollectableItem itm;
		StatKey(out details, out itm);
		return st.GetCountOfAction(statActionIfApplicable, details, itm);
	}

	/// <summary>
	/// The count this sub-quest starts from, recorded in SubQuestStatus.initialAmt when the quest
	/// begins: only action counts start from their current value, so earlier actions do not count.
	/// </summary>
	public int GetInitialNumber()
	{
		if (type == SubQuestType.stat && statActionIfApplicable != Stats.ActionType.notApplicable)
			return StatCountNow();
		return 0;
	}

	private int Needed()
	{
		if (type == SubQuestType.fetchNew || type == SubQuestType.fetchRandomItem)
		{
			int n = 0;
			for (int i = 0; i < (itemGroup == null || itemGroup.items == null ? 0 : itemGroup.items.Length); i++)
				n += itemGroup.items[i].amount;
			return n;
		}
		return Mathf.Max(1, desiredNumber);
	}

	/// <summary>
	/// How far along the requirement is, capped at what is needed. A null status counts as a fresh
	/// one.
	/// </summary>
	public int FulfilledAmt(QuestStatus.SubQuestStatus status)
	{
		int amt = 0;
		switch (type)
		{
			case SubQuestType.fetch:
				amt = InventoryManager.PlayerInv().NumberOfThisItem(item);
				break;
			case SubQuestType.fetchNew:
			case SubQuestType.fetchRandomItem:
				if (itemGroup != null && itemGroup.items != null)
				{
					InventoryContainer inv = FetchSource();
					for (int i = 0; i < itemGroup.items.Length; i++)
					{
						ItemLibrary.ItemAndAmount ia = itemGroup.items[i];
						if (ia == null || ia.itm == null)
							continue;
						int have = ia.DoHave(useDeposit ? inv : null) ? ia.amount : inv.NumberOfThisItem(ia.itm);
						amt += Mathf.Min(have, ia.amount);
					}
				}
				break;
			case SubQuestType.stat:
				amt = StatCountNow() - (status == null ? 0 : status.initialAmt);
				break;
			case SubQuestType.findOoblet:
				amt = (status != null && status.manualNum > 0) || ManagerSingleton<OobletManager>.I().PlayerHasOwnersGuestOoblet(npcTag.ToString()) ? 1 : 0;
				break;
			case SubQuestType.custom:
				amt = desiredNumber > 1 ? ManagerSingleton<QuestManager>.I().CustomEventOccured_Quantity(customRequirement) : (ManagerSingleton<QuestManager>.I().CustomEventOccured(customRequirement) ? 1 : 0);
				break;
			case SubQuestType.manual:
				amt = status == null ? 0 : status.manualNum;
				break;
			case SubQuestType.completionTask:
				amt = status != null && status.done ? 1 : 0;
				break;
		}
		return Mathf.Clamp(amt, 0, Needed());
	}

	/// <summary>
	/// True once the requirement is met right now. A completion task is always met: it only waits
	/// for the quest to be handed in.
	/// </summary>
	public bool Fulfilled(QuestStatus.SubQuestStatus status)
	{
		switch (type)
		{
			case SubQuestType.completionTask:
				return true;
			case SubQuestType.fetch:
				return item != null && InventoryManager.PlayerInv().HasItem(item, Mathf.Max(1, desiredNumber));
			case SubQuestType.fetchNew:
			case SubQuestType.fetchRandomItem:
				return itemGroup != null && itemGroup.PlayerHas(useDeposit ? FetchSource() : null);
		}
		return FulfilledAmt(status) >= Needed();
	}

	/// <summary>
	/// Done for good (marked when the quest completed) or met now; a completion task only counts
	/// once the quest is done.
	/// </summary>
	public bool Completed(QuestStatus.SubQuestStatus status)
	{
		if (status != null && status.done)
			return true;
		if (type == SubQuestType.completionTask)
			return false;
		return Fulfilled(status);
	}

	/// <summary>
	/// Takes the item group out of the deposit (when one is used) or the player's inventory.
	/// </summary>
	public void ConsumeFetchItems(QuestStatus.SubQuestStatus status)
	{
		if (itemGroup == null || itemGroup.items == null)
			return;
		if (!useDeposit)
		{
			itemGroup.Consume();
			return;
		}
		InventoryContainer deposit = FetchSource();
		for (int i = 0; i < itemGroup.items.Length; i++)
		{
			if (itemGroup.items[i] != null && itemGroup.items[i].itm != null)
				deposit.ConsumeThis(itemGroup.items[i].itm, itemGroup.items[i].amount);
		}
	}

	#endregion

	#region description

	private static TextObject t_fetch, t_stat, t_findOob, t_completion;

	private string NPCDisplayName()
	{
		StaticNPCData d = StaticNPCData.Get(npcTag);
		return d == null ? npcTag.ToString() : d.npcName_obj;
	}

	private string CropDisplayName()
	{
		HarvestedItem c = FullItemLibrary.Get() == null ? null : FullItemLibrary.Get().GetCropItem(cropTag);
		return c == null ? cropTag.ToString() : c.DisplayName(false);
	}

	private string FillTokens(string s, QuestStatus.SubQuestStatus status, bool asListEntry)
	{
		if (s.Contains(ITEM_GROUP_MARKER))
			s = s.Replace(ITEM_GROUP_MARKER, itemGroup == null || itemGroup.items == null ? "" : itemGroup.GetItemList(!asListEntry, useDeposit ? FetchSource() : null));
		if (s.Contains("[n]"))
			s = s.Replace("[n]", desiredNumber.ToString());
		if (s.Contains("[item]") && item != null)
			s = s.Replace("[item]", item.DisplayName(desiredNumber > 1));
		if (s.Contains("[npc]") && npcTag != NPCName.nobody)
			s = s.Replace("[npc]", NPCDisplayName());
		if (s.Contains("[crop]"))
			s = s.Replace("[crop]", CropDisplayName());
		return s;
	}

	/// <summary>
	/// The text for this requirement. The custom description wins (its completed form once done);
	/// otherwise, or with useIntelligentDescription, it is built from the type. asListEntry gives
	/// the bare text used inside an item list (no counts, no colour).
	/// </summary>
	public string SubQuestDescription(QuestStatus qs, QuestStatus.SubQuestStatus status, bool asListEntry)
	{
		if (customDescription == EMPTY_MARKER)
			return "";

		if (!useIntelligentDescription && !string.IsNullOrEmpty(customDescription))
		{
			string custom = customDescription_obj;
			if (!string.IsNullOrEmpty(customCompletedDescription) && status != null && Completed(status))
				custom = customCompletedDescription_obj;
			return FillTokens(custom, status, asListEntry);
		}

		if (t_fetch == null)
		{
			t_fetch = TextObject.Create("UI_Quests/subquest_fetch", "Bring [items]");
			t_stat = TextObject.Create("UI_Quests/subquest_stat", "[action]");
			t_findOob = TextObject.Create("UI_Quests/subquest_findOob", "Find [npc]'s [QuestOobName]");
			t_completion = TextObject.Create("UI_Quests/subquest_completionTask", "Talk to [npc]");
		}

		string s;
		switch (type)
		{
			case SubQuestType.fetch:
				s = (item == null) ? "" : new ItemLibrary.ItemAndAmount(item, Mathf.Max(1, desiredNumber)).Description(!asListEntry);
				return asListEntry ? s : t_fetch.ToString().Replace("[items]", s);
			case SubQuestType.fetchNew:
			case SubQuestType.fetchRandomItem:
				s = FillTokens(ITEM_GROUP_MARKER, status, asListEntry);
				return asListEntry ? s : t_fetch.ToString().Replace("[items]", s);
			case SubQuestType.stat:
				string action = statActionIfApplicable == Stats.ActionType.notApplicable ? statValueIfApplicable.ToString() : statActionIfApplicable.ToString();
				s = t_stat.ToString().Replace("[action]", FillTokens(action, status, asListEntry));
				if (!asListEntry && desiredNumber > 1)
					s += " (" + FulfilledAmt(status) + "/" + desiredNumber + ")";
				return s;
			case SubQuestType.findOoblet:
				s = t_findOob.ToString().Replace("[npc]", NPCDisplayName());
				if (!randomSpot)
					s = s.Replace("[QuestOobName]", OobletSpeciesData.Get(oobletTag).visualName_obj);
				return s;
			case SubQuestType.completionTask:
				return t_completion.ToString().Replace("[npc]", NPCDisplayName());
			case SubQuestType.custom:
			case SubQuestType.manual:
				return FillTokens(customRequirement ?? "", status, asListEntry);
		}
		return "";
	}

	#endregion

	#region generation

	/// <summary>
	/// Copies every field of source, keeping this sub-quest's runtime flag. The item group is
	/// cloned so the copy can be changed alone.
	/// </summary>
	public void Copy(SubQuest source)
	{
		type = source.type;
		statActionIfApplicable = source.statActionIfApplicable;
		statValueIfApplicable = source.statValueIfApplicable;
		cropTag = source.cropTag;
		randomCropTags = source.randomCropTags == null ? null : (WorldItemManager.CropTag[])source.randomCropTags.Clone();
		npcTag = source.npcTag;
		oobletTag = source.oobletTag;
		item = source.item;
		useRandomNumber = source.useRandomNumber;
		desiredNumber = source.desiredNumber;
		randomDesiredNumbers = source.randomDesiredNumbers == null ? null : (int[])source.randomDesiredNumbers.Clone();
		customRequirement = source.customRequirement;
		customDescription = source.customDescription;
		customCompletedDescription = source.customCompletedDescription;
		itemGroup = source.itemGroup == null || source.itemGroup.items == null ? source.itemGroup : source.itemGroup.Clone();
		useDeposit = source.useDeposit;
		depositID = source.depositID;
		randomSpot = source.randomSpot;
		randomSpotName = source.randomSpotName;
		useIntelligentDescription = source.useIntelligentDescription;
		questIBelongToIfApplicable = source.questIBelongToIfApplicable;
	}

	/// <summary>
	/// Picks one entry of the source's item group (the pool) at random, with its amount.
	/// </summary>
	public static ItemLibrary.ItemAndAmountGroup GenerateRandomItems(SubQuest source)
	{
		ItemLibrary.ItemAndAmountGroup result = new ItemLibrary.ItemAndAmountGroup();
		if (source.itemGroup == null || source.itemGroup.items == null || source.itemGroup.items.Length == 0)
		{
			result.items = new ItemLibrary.ItemAndAmount[0];
			return result;
		}
		ItemLibrary.ItemAndAmount pick = source.itemGroup.items[UnityEngine.Random.Range(0, source.itemGroup.items.Length)];
		result.items = new ItemLibrary.ItemAndAmount[] { new ItemLibrary.ItemAndAmount(pick == null ? null : pick.itm, pick == null ? 1 : Mathf.Max(1, pick.amount)) };
		return result;
	}

	/// <summary>
	/// One of randomDesiredNumbers, or desiredNumber when none are listed.
	/// </summary>
	public static int GenerateRandomDesiredNumber(SubQuest source)
	{
		if (source.randomDesiredNumbers == null || source.randomDesiredNumbers.Length == 0)
			return source.desiredNumber;
		return source.randomDesiredNumbers[UnityEngine.Random.Range(0, source.randomDesiredNumbers.Length)];
	}

	/// <summary>
	/// One of randomCropTags, or cropTag when none are listed.
	/// </summary>
	public static WorldItemManager.CropTag GenerateCropTag(SubQuest source)
	{
		if (source.randomCropTags == null || source.randomCropTags.Length == 0)
			return source.cropTag;
		return source.randomCropTags[UnityEngine.Random.Range(0, source.randomCropTags.Length)];
	}

	#endregion

	/// <summary>
	/// Runs after a save record was read back: arrays the record may leave out become empty.
	/// </summary>
	public void OnLoad()
	{
		if (randomCropTags == null)
			randomCropTags = new WorldItemManager.CropTag[0];
		if (randomDesiredNumbers == null)
			randomDesiredNumbers = new int[0];
		if (itemGroup != null && itemGroup.items == null)
			itemGroup.items = new ItemLibrary.ItemAndAmount[0];
	}

	#region SaveableClass

	public int savedIndex { get; set; }

	public bool isSaved { get; set; }

	public bool isImportantInstance
	{
		get { return true; }
	}

	public void Save(OobSave.NewSaveManager saveManager)
	{
		new OobSave.SubQuest_Save().Save(saveManager, this);
	}

	#endregion
}
