/*
 * Saves the world item manager's next rotation, the player house template, the list of mail ever
 * sent and the farm size. The house is stored as a number and reloaded from
 * listOfWorldItemManagerPlayerBuildingTemplate, and the mail list as reference strings through
 * GetRefs_FromList and LoadRefs_ToList.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class WorldItemManager_Save : SaveyDavey
	{
		public int    nextPlacedItemRotation;
		public int       playerHouse            ;
		public string[]  everSentMail;
		public int farmSize;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			WorldItemManager sc = source as WorldItemManager;
			this.nextPlacedItemRotation = sc.nextPlacedItemRotation;
			// Number that Load passes to GetLoadedObject to rebuild the house template.
			this.playerHouse            = sm.GetSaved(sc.playerHouse);
			this.everSentMail 			= this.GetRefs_FromList<SendableMailData>(sc.everSentMail);
			this.farmSize               = sc.farmSize;
 
			sc.savedIndex =
			sm.SaveThis<WorldItemManager_Save>(SD().listOfWorldItemManager, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			WorldItemManager sc = d as WorldItemManager;
			// WorldItemManager is a component, so a missing target is created by adding it to a
			// new GameObject.
			if (sc == null) sc = (new GameObject()).AddComponent<WorldItemManager>();
			NewSaveManager                 sm = SM();
			NewSaveManager.AllSaveableData sbsaved  = SD();
			sc.nextPlacedItemRotation = this.nextPlacedItemRotation;					 
			sc.playerHouse            =sm.GetLoadedObject<WorldItemManager.PlayerBuildingTemplate, WorldItemManagerPlayerBuildingTemplate_Save>(this.playerHouse, SD().listOfWorldItemManagerPlayerBuildingTemplate);
			sc.everSentMail = this.LoadRefs_ToList<SendableMailData>(everSentMail);
			sc.farmSize               = this.farmSize;

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
