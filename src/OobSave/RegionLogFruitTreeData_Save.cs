/*
 * Saves a fruit tree's random id, fruit count, last grow value and crop tag, and restores them
 * onto an existing or new FruitTreeData.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionLogFruitTreeData_Save : SaveyDavey
	{
		public Int32 randID;
		public Int32 fruits;
		public Int32 lastGrow;
		public Int32 cropTag;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionLog.FruitTreeData d = source as RegionLog.FruitTreeData;
			randID = d.randID;
			fruits = d.fruits;
			lastGrow = d.lastGrow;
			// The CropTag is stored as its integer value, and Load casts it back to
			// WorldItemManager.CropTag.
			cropTag = (Int32)d.cropTag;
			
			// Registers the record in listOfRegionLogFruitTreeData and keeps the returned index on
			// the source.
			d.savedIndex = sm.SaveThis<RegionLogFruitTreeData_Save>( SD().listOfRegionLogFruitTreeData, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionLog.FruitTreeData g = d as RegionLog.FruitTreeData;
			// Creates a new FruitTreeData when d is not one.
			if( g == null ) g = new RegionLog.FruitTreeData();
			
			g.randID = randID;
			g.fruits = fruits;
			g.lastGrow = lastGrow;
			g.cropTag = (WorldItemManager.CropTag)cropTag;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
