/*
 * Saves one figurine group: the collectables placed in its slots as reference strings, whether the
 * reward was given, and the group name. Load turns the strings back into CollectableItem objects
 * through LoadRefs_ToArray.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class WorldManagerFigurineGroupStatus_Save : SaveyDavey
	{
		/// <summary>
		/// Reference strings for the slotted items, made by GetRefs_FromArray.
		/// </summary>
		public string[]       inSlots;
		public bool           rewardGiven;
		public string         name;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			WorldManager.FigurineGroupStatus sc = source as WorldManager.FigurineGroupStatus;
			this.inSlots                  = GetRefs_FromArray(sc.inSlots);
			this.rewardGiven              = sc.rewardGiven;
			this.name                     = sc.name;

			sc.savedIndex =
			sm.SaveThis<WorldManagerFigurineGroupStatus_Save>(SD().listOfWorldManagerFigurineGroupStatus, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			WorldManager.FigurineGroupStatus sc = d as WorldManager.FigurineGroupStatus;
			if (sc == null) sc = new WorldManager.FigurineGroupStatus();
			
			sc.inSlots                    = LoadRefs_ToArray<CollectableItem>(inSlots);
			sc.rewardGiven                = this.rewardGiven;
			sc.name                       = this.name;
			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
