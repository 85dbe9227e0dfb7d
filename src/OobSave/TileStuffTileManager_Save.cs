/*
 * Saves the tile manager as three int arrays standing for its tiles, furniture and farm objects,
 * each produced by sm.GetSavedObjects_FromList. Load turns each array back into a list through
 * sm.GetLoadedObjects_ToList and the matching list in the saved data.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class TileStuffTileManager_Save : SaveyDavey
	{
		public int[] tiles;
		public int[] furniture;
		public int[] farm;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			TileStuff.TileManager sc = source as TileStuff.TileManager;
			this.tiles=sm.GetSavedObjects_FromList<TileStuff.TileData>(sc.tiles);
			this.furniture=sm.GetSavedObjects_FromList<TileStuff.TileObject_Furniture>(sc.furniture);
			this.farm=sm.GetSavedObjects_FromList<TileStuff.TileObject_Farm>(sc.farm);
 
			sc.savedIndex =
			sm.SaveThis<TileStuffTileManager_Save>(SD().listOfTileStuffTileManager, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			TileStuff.TileManager sc = d as TileStuff.TileManager;
			// TileManager is added as a component to a new GameObject rather than built with new,
			// since AddComponent only accepts component types.
			if (sc == null) sc = (new GameObject()).AddComponent<TileStuff.TileManager>();
			NewSaveManager                       sm = SM();
			NewSaveManager.AllSaveableData sbsaved  = SD();
			// Each list is loaded from its own saved list, so the three arrays must keep pointing
			// into listOfTileStuffTileData, listOfTileStuffTileObject_Furniture and
			// listOfTileStuffTileObject_Farm respectively.
			sc.tiles=sm.GetLoadedObjects_ToList<TileStuff.TileData,TileStuffTileData_Save>(this.tiles, sbsaved.listOfTileStuffTileData);
			sc.furniture=sm.GetLoadedObjects_ToList<TileStuff.TileObject_Furniture,TileStuffTileObject_Furniture_Save>(this.furniture, sbsaved.listOfTileStuffTileObject_Furniture);
			sc.farm=sm.GetLoadedObjects_ToList<TileStuff.TileObject_Farm,TileStuffTileObject_Farm_Save>(this.farm, sbsaved.listOfTileStuffTileObject_Farm);

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
