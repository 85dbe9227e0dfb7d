/*
 * Saves a physics pickup's item reference, position and rotation, and restores them onto an
 * existing or new PhysicsPickupData.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionLogPhysicsPickupData_Save : SaveyDavey
	{
		public String item;
		public Vector3 position;
		public Vector3 rotation;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionLog.PhysicsPickupData d = source as RegionLog.PhysicsPickupData;
			// The item is converted to a reference string, and LoadRef reverses this.
			item = GetRef( d.item );
			position = d.position;
			rotation = d.rotation;

			// Registers the record in listOfRegionLogPhysicsPickupData and stores the returned
			// index on the source.
			d.savedIndex = sm.SaveThis<RegionLogPhysicsPickupData_Save>( SD().listOfRegionLogPhysicsPickupData, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			// Makes repeated calls after a load do nothing.
			if( isLoaded ) return;
			
			RegionLog.PhysicsPickupData g = d as RegionLog.PhysicsPickupData;
			if( g == null ) g = new RegionLog.PhysicsPickupData();
			
			g.item = (CollectableItem)LoadRef( item );
			g.position = position;
			g.rotation = rotation;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
