/*
 * Saves a background pickup group's item reference, position and quantity, and restores them onto
 * an existing or new BackgroundPickupGroup.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionDataBackgroundPickupGroup_Save : SaveyDavey
	{
		public String itm;
		public Vector3 position;
		public Int32 quantity;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionData.BackgroundPickupGroup d = source as RegionData.BackgroundPickupGroup;
			// The item is kept as a reference string rather than as the object itself.
			itm = GetRef( d.itm );
			position = d.position;
			quantity = d.quantity;
			
			// Adds the record to listOfRegionDataBackgroundPickupGroup and stores the index on the
			// source.
			d.savedIndex = sm.SaveThis<RegionDataBackgroundPickupGroup_Save>( SD().listOfRegionDataBackgroundPickupGroup, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			// Returns at once once this record has been loaded.
			if( isLoaded ) return;
			
			RegionData.BackgroundPickupGroup g = d as RegionData.BackgroundPickupGroup;
			if( g == null ) g = new RegionData.BackgroundPickupGroup();
			
			g.itm = (CollectableItem)LoadRef( itm );
			g.position = position;
			g.quantity = quantity;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
