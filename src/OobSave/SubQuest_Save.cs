/*
 * Converts a SubQuest to a serializable record and back. Save turns enum members into ints, the
 * collectable item into a string through GetRef and the item group into a number through
 * sm.GetSaved, then passes the record to sm.SaveThis and keeps the returned value as the quest's
 * savedIndex. Load reverses each conversion into a passed or newly built SubQuest, marks the
 * record loaded and then calls OnLoad. Both methods wrap their steps in try blocks that log
 * failures through Debug.LogError instead of throwing, so a failed step leaves a partly filled
 * quest or an unsaved one rather than stopping the caller.
 */
using UnityEngine;

namespace OobSave
{
	/// <summary>
	/// Enum members are held as their int values and object references as ints or strings, so the
	/// record stays plain serializable data.
	/// </summary>
	[System.Serializable]
	public class SubQuest_Save : SaveyDavey
	{
		public int          type;
		public int          statActionIfApplicable;
		public int          statValueIfApplicable;
		public int          cropTag;
		/// <summary>
		/// Holds each crop tag as an int; Save writes an empty array, never null, when the quest
		/// has none.
		/// </summary>
		public int[]        randomCropTags;
		public int          npcTag;
		public int          oobletTag;
		public string       item;
		public bool         useRandomNumber;
		public int          desiredNumber;
		/// <summary>
		/// Holds the same array object as the quest's, not a copy, since assigning an array shares
		/// the reference.
		/// </summary>
		public int[]        randomDesiredNumbers;
		public bool         amRuntimeSubquest;
		public string       customRequirement;
		public string       customDescription;
		public string       customCompletedDescription;
		public int          itemGroup;
		public bool         useDeposit;
		public string       depositID;
		public bool         randomSpot;
		public string       randomSpotName;
		public bool         useIntelligentDescription;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			// The isSaved check has its own try, so a null source is logged here; execution then
			// goes on, the cast below yields null and the first field read throws into the outer
			// catch.
			try{if (source.isSaved) return;}catch(System.Exception ex){Debug.LogError("Save error (source): "+ex);}
			try
			{

			// If source is not a SubQuest, sc is null and the first field access throws, which is
			// logged and leaves nothing saved.
			SubQuest sc = source as SubQuest;
			this.type                      = (int)sc.type;
			this.statActionIfApplicable    = (int)sc.statActionIfApplicable;
			this.statValueIfApplicable     = (int)sc.statValueIfApplicable;
			this.cropTag                   = (int)sc.cropTag;
			// Example: three tags give a new int[3] that the loop fills with each tag's int value;
			// a null array gives int[0], so the loop does nothing.
			this.randomCropTags            = sc.randomCropTags == null ? new int[0] : new int[sc.randomCropTags.Length];
				for (int i = 0; i < this.randomCropTags.Length; ++i)
					this.randomCropTags[i] = (int)sc.randomCropTags[i];
			this.npcTag                    = (int)sc.npcTag;
			this.oobletTag                 = (int)sc.oobletTag;
			this.item                      = GetRef(sc.item);
			this.useRandomNumber           = sc.useRandomNumber;
			this.desiredNumber             = sc.desiredNumber;
			this.randomDesiredNumbers      = sc.randomDesiredNumbers;
			this.amRuntimeSubquest         = sc.amRuntimeSubquest;
			this.customRequirement         = sc.customRequirement;
			this.customDescription         = sc.customDescription;
			this.customCompletedDescription= sc.customCompletedDescription;
			// The item group is stored as the number sm.GetSaved returns, and Load resolves that
			// number back through listOfItemLibraryItemAndAmountGroup.
			this.itemGroup                 = sm.GetSaved(sc.itemGroup);
			this.useDeposit                = sc.useDeposit;
			this.depositID                 = sc.depositID;
			this.randomSpot                = sc.randomSpot;
			this.randomSpotName            = sc.randomSpotName;
			this.useIntelligentDescription = sc.useIntelligentDescription;

				try
				{
					// Runs only after every field is copied, so a failure above leaves savedIndex
					// unchanged.
					sc.savedIndex = sm.SaveThis<SubQuest_Save>(SD().listOfSubQuest, this);
					sm.LogSavedFile(source);
				}
				catch (System.Exception ex2)
				{
					Debug.LogError("Save error (end): "+ex2);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Save error: "+ex);
			}
		}

		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;
			try
			{

			// With no target passed, a fresh SubQuest(false) is filled instead.
			SubQuest sc = d as SubQuest;
				if (sc == null) sc = new SubQuest(false);

				try
				{
					// Int-to-enum casts do not check range, so a stored number with no named
					// member loads as an unnamed enum value.
					sc.type                      = (SubQuest.SubQuestType)this.type;
					sc.statActionIfApplicable    = (Stats.ActionType)this.statActionIfApplicable;
					sc.statValueIfApplicable     = (Stats.Statistics.StatValue)this.statValueIfApplicable;
					sc.cropTag                   = (WorldItemManager.CropTag)this.cropTag;
					// A null saved array becomes an empty CropTag array, matching what Save writes
					// for a quest without tags.
					sc.randomCropTags            = new WorldItemManager.CropTag[this.randomCropTags == null ? 0 : this.randomCropTags.Length];
					for (int i = 0; i < sc.randomCropTags.Length; ++i)
						sc.randomCropTags[i] = (WorldItemManager.CropTag)this.randomCropTags[i];
					sc.npcTag                    = (NPCName)this.npcTag;
					sc.oobletTag                 = (OobletSpecies)this.oobletTag;
					sc.item                      = (CollectableItem)LoadRef(this.item);
					sc.useRandomNumber           = this.useRandomNumber;
					sc.desiredNumber             = this.desiredNumber;
					sc.randomDesiredNumbers      = this.randomDesiredNumbers;
					sc.amRuntimeSubquest         = this.amRuntimeSubquest;
					sc.customRequirement         = this.customRequirement;
					sc.customDescription         = this.customDescription;
					sc.customCompletedDescription= this.customCompletedDescription;
					sc.itemGroup                 = SM().GetLoadedObject<ItemLibrary.ItemAndAmountGroup,ItemLibraryItemAndAmountGroup_Save>(this.itemGroup, SD().listOfItemLibraryItemAndAmountGroup);
					sc.useDeposit                = this.useDeposit;
					sc.depositID                 = this.depositID;
					sc.randomSpot                = this.randomSpot;
					sc.randomSpotName            = this.randomSpotName;
					sc.useIntelligentDescription = this.useIntelligentDescription;
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Load error (2): "+ex);
				}
				// This block runs even if copying failed above, so a partly filled quest is still
				// marked loaded and still gets OnLoad.
				try
				{
					// loaded and isLoaded are set before OnLoad, so an exception in OnLoad still
					// leaves the record marked loaded and a second Load returns early.
					this.loaded = sc;
					this.isLoaded = true;
					sc.OnLoad();
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Load error (3): "+ex);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Load error (1): "+ex);
			}
		}
	}
}
