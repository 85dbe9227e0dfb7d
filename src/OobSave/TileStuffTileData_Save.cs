/*
 * Stores a tile's status, position, scene, weediness and the furniture resting on it. Save turns
 * the furniture array into an int array through sm.GetSavedObjects_FromArray, and Load rebuilds it
 * from listOfTileStuffTileObject_Furniture with sm.GetLoadedObjects_ToArray; status and scene
 * travel as enum ints.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class TileStuffTileData_Save : SaveyDavey
	{
		public int   status;
		public Vector3 position;
		/// <summary>
		/// Numbers standing for furniture entries, resolved against
		/// listOfTileStuffTileObject_Furniture on load.
		/// </summary>
		public int[]   furnitureOnMe;
		public int     scene;
		public int     weediness;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			TileStuff.TileData sc = source as TileStuff.TileData;
			this.status       = (int)sc.status;
			this.position     =   sc.position;
			this.furnitureOnMe = sm.GetSavedObjects_FromArray<TileStuff.TileObject_Furniture>(sc.furnitureOnMe);
			this.scene        = (int)sc.scene;
			this.weediness    =   sc.weediness;
 
			sc.savedIndex =
			sm.SaveThis<TileStuffTileData_Save>(SD().listOfTileStuffTileData, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			TileStuff.TileData sc = d as TileStuff.TileData;
				if (sc == null) sc = new TileStuff.TileData();
			// The manager and data store are fetched once and reused for the furniture lookup
			// below.
			NewSaveManager                       sm = SM();
			NewSaveManager.AllSaveableData sbsaved  = SD();

			sc.status         = (TileStuff.TileStatus)this.status;
			sc.position       =                       this.position;
			sc.furnitureOnMe  = sm.GetLoadedObjects_ToArray<TileStuff.TileObject_Furniture,TileStuffTileObject_Furniture_Save>(this.furnitureOnMe, sbsaved.listOfTileStuffTileObject_Furniture);
			sc.scene          = (SceneTag)this.scene;
			sc.weediness      =                       this.weediness;

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
