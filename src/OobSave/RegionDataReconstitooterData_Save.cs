/*
 * Saves a reconstitooter's identifier, the queue of items it is processing, its current progress,
 * its slurry buffer and its slurry count, and restores them. The items travel as reference
 * strings, while the other values are copied directly.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionDataReconstitooterData_Save : SaveyDavey
	{
		public String identifier;
		public String[] processingItems;
		public Single currentItem_progress;
		public Single slurryBuffer;
		public Int32 slurry;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionData.ReconstitooterData d = source as RegionData.ReconstitooterData;
			identifier = d.identifier;
			// Each processing item becomes a reference string, with list order kept so the queue
			// comes back in the same order.
			processingItems = GetRefs_FromList<CollectableItem>( d.processingItems );
			currentItem_progress = d.currentItem_progress;
			// The float buffer and the integer slurry count are kept as separate fields.
			slurryBuffer = d.slurryBuffer;
			slurry = d.slurry;
			
			d.savedIndex = sm.SaveThis<RegionDataReconstitooterData_Save>( SD().listOfRegionDataReconstitooterData, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionData.ReconstitooterData g = d as RegionData.ReconstitooterData;
			if( g == null ) g = new RegionData.ReconstitooterData();
			
			g.identifier = identifier;
			// Rebuilds the item list from the reference strings.
			g.processingItems = LoadRefs_ToList<CollectableItem>( processingItems );
			g.currentItem_progress = currentItem_progress;
			g.slurryBuffer = slurryBuffer;
			g.slurry = slurry;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
