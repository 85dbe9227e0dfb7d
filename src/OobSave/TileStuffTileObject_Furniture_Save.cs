/*
 * Serializes a placed furniture object with its position, rotation, scene, item and the state used
 * by lamps, coops, shopping stands and processors. Object members are stored as numbers from
 * sm.GetSaved or sm.GetSavedObjects_FromArray and reloaded through the matching lists in the saved
 * data, while the placeable item travels as a GetRef string. Load fills a passed or new
 * TileObject_Furniture, marks the record loaded and only then calls OnLoad.
 */
using UnityEngine;

namespace OobSave 
{
	[System.Serializable]
	public class TileStuffTileObject_Furniture_Save : SaveyDavey 
	{
		public bool   isAssignedTo;
		/// <summary>
		/// This array and itemsUsed are shared with the furniture by reference in both directions,
		/// not copied.
		/// </summary>
		public int[]  surfaceItemRotations;
		public string item;
		public int    scene;
		public Vector3  position;
		public int    rot;
		/// <summary>
		/// Number for the InventoryContainer in listOfInventoryContainer.
		/// </summary>
		public int contents;
		public bool[] itemsUsed;
		public bool       lampTurnedOn;
		/// <summary>
		/// Each entry stands for one OobletStats in listOfOobletStats.
		/// </summary>
		public int[]  oobcoop_assignedOoblets;
		/// <summary>
		/// Each entry stands for one ItemAndAmount in listOfItemLibraryItemAndAmount.
		/// </summary>
		public int[]  oobcoop_assignedSeeds;
		public int shoppingStand_priceMultiplier;
		/// <summary>
		/// Processor input and output resolve through listOfItemLibraryItemAndAmount, the same list
		/// as the coop seeds, so all three must be loaded against that list.
		/// </summary>
		public int processor_inputItems;
		public int processor_outputItems;
        public float processor_progress;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			TileStuff.TileObject_Furniture sc = source as TileStuff.TileObject_Furniture;
			this.isAssignedTo        = sc.isAssignedTo;
			this.surfaceItemRotations= sc.surfaceItemRotations;
			this.item                = GetRef(sc.item);
			this.scene               =(int)sc.scene;
			this.position            =      sc.position;
			this.rot                 =      sc.rot;
			this.contents            =sm.GetSaved(sc.contents);
			this.itemsUsed           =      sc.itemsUsed;
			this.lampTurnedOn        =      sc.lampTurnedOn;
			this.oobcoop_assignedOoblets=sm.GetSavedObjects_FromArray<OobletStats>(sc.oobcoop_assignedOoblets);
			this.oobcoop_assignedSeeds  =sm.GetSavedObjects_FromArray<ItemLibrary.ItemAndAmount>(sc.oobcoop_assignedSeeds);
            this.shoppingStand_priceMultiplier = sc.shoppingStand_priceMultiplier;
            this.processor_inputItems = sm.GetSaved(sc.processor_inputItems);
			this.processor_outputItems = sm.GetSaved(sc.processor_outputItems);
			this.processor_progress = sc.processor_progress;

			sc.savedIndex =
			sm.SaveThis<TileStuffTileObject_Furniture_Save>(SD().listOfTileStuffTileObject_Furniture, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			TileStuff.TileObject_Furniture sc = d as TileStuff.TileObject_Furniture;
			if (sc == null) sc = new TileStuff.TileObject_Furniture();
			
			NewSaveManager                 sm = SM();
			NewSaveManager.AllSaveableData sbsaved  = SD();
			sc.isAssignedTo         = this.isAssignedTo;
			sc.surfaceItemRotations = this.surfaceItemRotations;
			// The item comes back through LoadRef and must be a PlaceableItem or null for the cast
			// to succeed.
			sc.item                 = (PlaceableItem)LoadRef(this.item);
			sc.scene                = (SceneTag)this.scene;
			sc.position             =           this.position;
			sc.rot                  =           this.rot;
			sc.contents             =sm.GetLoadedObject<InventoryContainer, InventoryContainer_Save>(this.contents, sbsaved.listOfInventoryContainer);
			sc.itemsUsed            =           this.itemsUsed;
			sc.lampTurnedOn         =           this.lampTurnedOn;
			sc.oobcoop_assignedOoblets=sm.GetLoadedObjects_ToArray<OobletStats, OobletStats_Save>(this.oobcoop_assignedOoblets, sbsaved.listOfOobletStats);
			sc.oobcoop_assignedSeeds  =sm.GetLoadedObjects_ToArray<ItemLibrary.ItemAndAmount,ItemLibraryItemAndAmount_Save>(this.oobcoop_assignedSeeds, sbsaved.listOfItemLibraryItemAndAmount);
            sc.shoppingStand_priceMultiplier = this.shoppingStand_priceMultiplier;
            sc.processor_inputItems = sm.GetLoadedObject<ItemLibrary.ItemAndAmount, ItemLibraryItemAndAmount_Save>(this.processor_inputItems,sbsaved.listOfItemLibraryItemAndAmount);
            sc.processor_outputItems = sm.GetLoadedObject<ItemLibrary.ItemAndAmount, ItemLibraryItemAndAmount_Save>(this.processor_outputItems, sbsaved.listOfItemLibraryItemAndAmount);
            sc.processor_progress = this.processor_progress;

			// Marked loaded before OnLoad so the record counts as loaded even if OnLoad fails.
			this.loaded = sc;
			this.isLoaded = true;
			// Any exception from OnLoad is caught and dropped without logging, so Load returns
			// normally after this point.
			try
			{
				sc.OnLoad();
			}
			catch
			{
			}
		}
	}
}
