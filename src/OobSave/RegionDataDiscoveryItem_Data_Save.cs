/*
 * Saves a discovery item's id, its seen flag, its ActiveState as an integer, its active time and
 * an optional resource reference. The time object is saved separately and referred to by index,
 * and on load it is resolved against listOfOobletsTime.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionDataDiscoveryItem_Data_Save : SaveyDavey
	{
		public String id;
		public Boolean seen;
		public Int32 state;
		public Int32 activeTime;
		public String resourceIfApplicable;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionData.DiscoveryItem_Data d = source as RegionData.DiscoveryItem_Data;
			id = d.id;
			seen = d.seen;
			// The ActiveState is stored by numeric value and cast back on load.
			state = (Int32)d.state;
			// Saves the OobletsTime through the manager and keeps only the index it returns.
			activeTime = sm.GetSaved( d.activeTime );
			resourceIfApplicable = GetRef( d.resourceIfApplicable );
			
			d.savedIndex = sm.SaveThis<RegionDataDiscoveryItem_Data_Save>( SD().listOfRegionDataDiscoveryItem_Data, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionData.DiscoveryItem_Data g = d as RegionData.DiscoveryItem_Data;
			if( g == null ) g = new RegionData.DiscoveryItem_Data();
			
			g.id = id;
			g.seen = seen;
			g.state = (RegionData.DiscoveryItem_Data.ActiveState)state;
			// Resolves the saved index to an OobletsTime through the save manager.
			g.activeTime = SM().GetLoadedObject<OobletsTime, OobletsTime_Save>( activeTime, SD().listOfOobletsTime );
			g.resourceIfApplicable = (CollectableItem)LoadRef( resourceIfApplicable );

			loaded = g;
			isLoaded = true;
		}
	}
}
