/*
 * Saves a mystery can group's prefab index and its presence flags, then registers the record in
 * listOfRegionDataMysteryCanGroup. Load restores the same two members onto an existing or new
 * group.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionDataMysteryCanGroup_Save : SaveyDavey
	{
		public Int32 nextRespawn;
		public Int32 prefabIndex;
		public Boolean[] present;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionData.MysteryCanGroup d = source as RegionData.MysteryCanGroup;
			prefabIndex = d.prefabIndex;
			// The bool array is assigned, not copied, so the live group and this record share one
			// array until serialization.
			present = d.present;

			d.savedIndex = sm.SaveThis<RegionDataMysteryCanGroup_Save>( SD().listOfRegionDataMysteryCanGroup, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionData.MysteryCanGroup g = d as RegionData.MysteryCanGroup;
			if( g == null ) g = new RegionData.MysteryCanGroup();
			
			g.prefabIndex = prefabIndex;
			// Load likewise shares the array with the group.
			g.present = present;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
