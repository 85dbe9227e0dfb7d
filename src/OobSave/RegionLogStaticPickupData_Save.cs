/*
 * Saves a static pickup's type, its item reference, its hook flag and value, its position and its
 * rotation, and restores them onto an existing or new StaticPickupData.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionLogStaticPickupData_Save : SaveyDavey
	{
		public Int32 pickupType;
		public String item;
		/// <summary>
		/// The useHook flag and the hook integer are saved independently. Both are kept whatever
		/// the flag's value.
		/// </summary>
		public Boolean useHook;
		public Int32 hook;
		public Vector3 pos;
		public Vector3 rot;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionLog.StaticPickupData d = source as RegionLog.StaticPickupData;
			// PickupType is stored by numeric value and cast back to
			// RegionLog.StaticPickupData.PickupType on load.
			pickupType = (Int32)d.pickupType;
			item = GetRef( d.item );
			useHook = d.useHook;
			hook = d.hook;
			pos = d.pos;
			rot = d.rot;
			
			// Registers the record in listOfRegionLogStaticPickupData and keeps the returned index
			// on the source.
			d.savedIndex = sm.SaveThis<RegionLogStaticPickupData_Save>( SD().listOfRegionLogStaticPickupData, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionLog.StaticPickupData g = d as RegionLog.StaticPickupData;
			if( g == null ) g = new RegionLog.StaticPickupData();
			
			g.pickupType = (RegionLog.StaticPickupData.PickupType)pickupType;
			g.item = (CollectableItem)LoadRef( item );
			g.useHook = useHook;
			g.hook = hook;
			g.pos = pos;
			g.rot = rot;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
