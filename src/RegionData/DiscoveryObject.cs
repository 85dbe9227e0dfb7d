/*
 * Describes one discovery as authored in the discovery library: its texts, its mesh and material,
 * when it activates and what it yields. Its methods find definitions by id and push timing changes
 * into the matching DiscoveryItem_Data record. A record can be armed by a self-trigger day, by
 * another discovery being seen, or by re-arming a repeatable discovery.
 */
using System;
using UnityEngine;

namespace RegionData
{
	[Serializable]
	public class DiscoveryObject
	{
		public string[] texts_obj
		{
			get
			{
				// Text keys are built from the id, so renaming an id changes which texts are
				// looked up.
				return TextObject.CreateArray("Discoveries/" + this.id + "_texts", this.texts, null).ToStrings();
			}
		}

		public bool DayOne()
		{
			return this.selfTriggerDay == 0;
		}

		public static DiscoveryObject Get(string _id)
		{
			return DiscoveryObject.Get(DiscoveryLibrary.Get(), _id);
		}

		public static DiscoveryObject Get(DiscoveryLibrary lib, string _id)
		{
			for (int i = 0; i < lib.discoveries.Length; i++)
			{
				if (lib.discoveries[i].id == _id)
				{
					return lib.discoveries[i];
				}
			}
			return null;
		}

		public void OtherItemSeen(string otherID)
		{
			// Only the discovery named in triggeredBy can arm this one. A record that is already
			// active is left alone, so its activation is not pushed back to a later time.
			if (this.triggeredBy != otherID)
			{
				return;
			}
			DiscoveryItem_Data discoveryItem_Data = DiscoveryItem_Data.Get(this.id);
			if (discoveryItem_Data.state == DiscoveryItem_Data.ActiveState.active)
			{
				return;
			}
			discoveryItem_Data.DelayActive(Mathf.RoundToInt(this.triggerHours_range.Get()));
		}

		public void Repeat()
		{
			if (!this.repeat)
			{
				return;
			}
			DiscoveryItem_Data discoveryItem_Data = DiscoveryItem_Data.Get(this.id);
			// Clears seen and the rolled resource, so the next activation behaves like a fresh one
			// with a new resource roll.
			discoveryItem_Data.seen = false;
			discoveryItem_Data.DelayActive(Mathf.RoundToInt(this.triggerHours_range.Get()));
			discoveryItem_Data.resourceIfApplicable = null;
		}

		public int LikelyTriggerHour(DiscoveryLibrary src)
		{
			// A day of -1 means another discovery activates this one. The estimate chains through
			// that discovery and adds 24 plus the trigger range at 0.5: a parent at day 2 with a
			// range value of 10 gives 48 + 24 + 10 = 82. Any other day returns day * 24.
			if (this.selfTriggerDay == -1)
			{
				if (this.triggeredBy != "")
				{
					return DiscoveryObject.Get(src, this.triggeredBy).LikelyTriggerHour(src) + 24 + Mathf.RoundToInt(this.triggerHours_range.Lerped(0.5f));
				}
				Debug.LogError("I don't know when this will be triggered");
				return -1000;
			}
			else
			{
				return this.selfTriggerDay * 24;
			}
		}

		public float meshSize = 4f;

		public int renderTextMode = -1;

		public string id;

		[TextArea]
		public string[] texts;

		public Mesh meshIfApplicable;

		public bool useDataMesh;

		public bool permanent;

		[HideInInspector]
		public bool offset;

		public int selfTriggerDay;

		public bool repeat;

		public bool readOnlyOnce;

		public string triggeredBy;

		public bool mesh_vertical;

		public NumberLibrary.MinMax triggerHours_range;

		public DiscoveryObject.DiscoveryType discoveryType;

		public CollectableItem[] resources;

		public Material materialIfApplicable;

		public enum DiscoveryType
		{
			discovery,
			resource,
			container,
			comment
		}
	}
}
