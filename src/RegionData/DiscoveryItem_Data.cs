/*
 * Keeps per-save runtime state for each discovery: whether it is active, inactive or waiting for a
 * time, whether it was seen, and which resource it rolled. Records live in the world manager's
 * discoveryItems list. DayOne rebuilds that list from the discovery library, and Get finds a
 * record by id, creating it from the library entry when it is absent. Each record looks up its
 * static DiscoveryObject definition once and caches it.
 */
using System;
using System.Collections.Generic;
using OobSave;
using UnityEngine;

namespace RegionData
{
	[Serializable]
	public class DiscoveryItem_Data : SaveableClass
	{
		/// <summary>
		/// Linear search by id. If no record exists but the library has a definition, Init adds one
		/// and the search repeats, so a definition that exists always yields a record.
		/// </summary>
		public static DiscoveryItem_Data Get(string id)
		{
			for (int i = 0; i < ManagerSingleton<WorldManager>.I().discoveryItems.Count; i++)
			{
				if (ManagerSingleton<WorldManager>.I().discoveryItems[i].id == id)
				{
					return ManagerSingleton<WorldManager>.I().discoveryItems[i];
				}
			}
			if (DiscoveryObject.Get(id) != null)
			{
				Init(DiscoveryObject.Get(id));
				Debug.LogError("couldn't find, but can create" + id);
				return Get(id);
			}
			Debug.LogError("couldn't find " + id);
			return null;
		}

		public DiscoveryObject GetDiscoveryObject()
		{
			// Once a lookup has failed, this flag short-circuits later calls, so a missing
			// definition is searched for only once per loaded record. The flag is not serialized.
			if (this.discoveryObjectIsMissing)
			{
				return null;
			}
			if (this.discoveryObject_cached == null)
			{
				this.discoveryObject_cached = DiscoveryObject.Get(this.id);
				if (this.discoveryObject_cached == null)
				{
					this.discoveryObjectIsMissing = true;
				}
			}
			return this.discoveryObject_cached;
		}

		public static void DayOne()
		{
			ManagerSingleton<WorldManager>.I().discoveryItems = new List<DiscoveryItem_Data>();
			for (int i = 0; i < DiscoveryLibrary.Get().discoveries.Length; i++)
			{
				Init(DiscoveryLibrary.Get().discoveries[i]);
			}
		}

		/// <summary>
		/// State starts active when selfTriggerDay is 0. A day of 1 or more switches it to
		/// activeIfDate that many days from now, so day 3 gives DelayActive(72). Negative days
		/// leave it inactive until something else arms it.
		/// </summary>
		public static DiscoveryItem_Data Init(DiscoveryObject source)
		{
			DiscoveryItem_Data item_Data = new DiscoveryItem_Data
			{
				id = source.id,
				state = (source.DayOne() ? DiscoveryItem_Data.ActiveState.active : DiscoveryItem_Data.ActiveState.inactive)
			};
			if (source.selfTriggerDay >= 1)
			{
				item_Data.DelayActive(24 * source.selfTriggerDay);
			}
			item_Data.seen = false;
			ManagerSingleton<WorldManager>.I().discoveryItems.Add(item_Data);
			return item_Data;
		}

		public void DelayActive(int triggerHours)
		{
			this.state = DiscoveryItem_Data.ActiveState.activeIfDate;
			// The offset is 60 per hour, so 72 hours becomes an offset of 4320.
			this.activeTime = OobletsTime.OffsetFromNow(60 * triggerHours);
		}

		public CollectableItem Resource()
		{
			// The resource is rolled once and kept in the saved field, so a record returns the
			// same pick until the field is reset to null. An empty resources array leaves it null.
			if (this.resourceIfApplicable == null)
			{
				CollectableItem[] resources = this.GetDiscoveryObject().resources;
				if (resources.Length != 0)
				{
					this.resourceIfApplicable = resources[UnityEngine.Random.Range(0, resources.Length)];
				}
			}
			// For this one item, nothing is offered while the inventory manager reports no
			// unlearned partial recipe; the stored roll is kept.
			if (this.resourceIfApplicable != null && this.resourceIfApplicable.referenceUUID == "1095dad8cf820c24a8ecaf76a7295f1a" && ManagerSingleton<InventoryManager>.I().GetUnlearnedPartialRecipe() == null)
			{
				return null;
			}
			return this.resourceIfApplicable;
		}

		public int savedIndex { get; set; }

		public bool isSaved { get; set; }

		public bool isImportantInstance
		{
			get
			{
				return true;
			}
		}

		public void Save(NewSaveManager saveManager)
		{
			new RegionDataDiscoveryItem_Data_Save().Save(saveManager, this);
		}

		public string id;

		public bool seen;

		public DiscoveryItem_Data.ActiveState state;

		public OobletsTime activeTime;

		public CollectableItem resourceIfApplicable;

		[NonSerialized]
		private DiscoveryObject discoveryObject_cached;

		[NonSerialized]
		private bool discoveryObjectIsMissing;

		public enum ActiveState
		{
			inactive,
			active,
			activeIfDate
		}
	}
}
