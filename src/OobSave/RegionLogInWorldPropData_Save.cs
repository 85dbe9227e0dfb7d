/*
 * Saves a placed prop's item reference, position, rotation and scene, and restores them onto an
 * existing or new InWorldPropData.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class RegionLogInWorldPropData_Save : SaveyDavey
	{
		public String item;
		public Vector3 pos;
		/// <summary>
		/// The rotation is kept as a Vector3, copied as is in both directions.
		/// </summary>
		public Vector3 rot;
		public Int32 scene;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			RegionLog.InWorldPropData d = source as RegionLog.InWorldPropData;
			item = GetRef( d.item );
			pos = d.pos;
			rot = d.rot;
			// The scene is stored as the integer value of SceneTag and cast back to SceneTag on
			// load.
			scene = (Int32)d.scene;
			
			// Registers the record in listOfRegionLogInWorldPropData.
			d.savedIndex = sm.SaveThis<RegionLogInWorldPropData_Save>( SD().listOfRegionLogInWorldPropData, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			RegionLog.InWorldPropData g = d as RegionLog.InWorldPropData;
			if( g == null ) g = new RegionLog.InWorldPropData();
			
			g.item = (CollectableItem)LoadRef( item );
			g.pos = pos;
			g.rot = rot;
			g.scene = (SceneTag)scene;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
