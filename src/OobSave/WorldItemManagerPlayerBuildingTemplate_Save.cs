/*
 * Saves the look of a player building: wall coverings, three wallpapers, three floors, decor
 * lists, the outer wall base and the building size. Every decorative item is stored as a reference
 * string through GetRef or GetRefs_FromArray and restored with LoadRef or LoadRefs_ToArray as
 * DecorativeItem. Save and Load use layered try blocks that log through Debug.LogError and swallow
 * the error, and Load calls OnLoad after marking the record loaded.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class WorldItemManagerPlayerBuildingTemplate_Save : SaveyDavey
	{
		public string outerWalls_covering;
		/// <summary>
		/// Holds the template's wallpaper_legacy item; the record field name differs from the
		/// member it stores.
		/// </summary>
		public string innerWalls_covering;
		public string wallpaperA;
		public string wallpaperB;
		public string wallpaperC;
		/// <summary>
		/// Holds floor_legacy, paired the same way as innerWalls_covering.
		/// </summary>
		public string innerFloor;
		public string floorA;
		public string floorB;
		public string floorC;
		public string[] innerDecor;
		public string[] outerDecor;
		public string outerWalls_base;
		public int   buildingSize;


		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			// A null source is logged here, and the next block then fails on the null cast result
			// and is logged again.
			try{if (source.isSaved) return;}catch(System.Exception ex){Debug.LogError("Save error (source): "+ex);}
			try
			{

				// If source is another type, sc is null, the first member read throws and nothing
				// is stored.
				WorldItemManager.PlayerBuildingTemplate sc = source as WorldItemManager.PlayerBuildingTemplate;
				this.outerWalls_covering                     = GetRef(sc.outerWalls_covering);
				this.innerWalls_covering                     = GetRef(sc.wallpaper_legacy);
				this.wallpaperA                              = GetRef(sc.wallpaperA);
				this.wallpaperB                              = GetRef(sc.wallpaperB);
				this.wallpaperC                              = GetRef(sc.wallpaperC);
				this.innerFloor                              = GetRef(sc.floor_legacy);
				this.floorA                                  = GetRef(sc.floorA);
				this.floorB                                  = GetRef(sc.floorB);
				this.floorC                                  = GetRef(sc.floorC);
				// Decor arrays become string arrays of reference strings made by
				// GetRefs_FromArray.
				this.innerDecor                              = GetRefs_FromArray(sc.innerDecor);
				this.outerDecor                              = GetRefs_FromArray(sc.outerDecor);
				this.outerWalls_base                         = GetRef(sc.outerWalls_base);
				this.buildingSize                            = sc.buildingSize;
				try
				{
					// Reached only after every field has been copied, so an earlier failure leaves
					// savedIndex as it was.
					sc.savedIndex =
						sm.SaveThis<WorldItemManagerPlayerBuildingTemplate_Save>(SD().listOfWorldItemManagerPlayerBuildingTemplate, this);
					sm.LogSavedFile(source);
				}
				catch (System.Exception ex2)
				{
					Debug.LogError("Save error (end): "+ex2);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Save error: "+ex);
			}
		}

		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;
			try
			{

			WorldItemManager.PlayerBuildingTemplate sc = d as WorldItemManager.PlayerBuildingTemplate;
				if (sc == null) sc = new WorldItemManager.PlayerBuildingTemplate();
				// A failure partway leaves later members unset but still falls through to marking
				// loaded and calling OnLoad.
				try
				{
					sc.outerWalls_covering                     = (DecorativeItem)LoadRef(outerWalls_covering);
					sc.wallpaper_legacy                        = (DecorativeItem)LoadRef(innerWalls_covering);
					sc.wallpaperA                              = (DecorativeItem)LoadRef(wallpaperA);
					sc.wallpaperB                              = (DecorativeItem)LoadRef(wallpaperB);
					sc.wallpaperC                              = (DecorativeItem)LoadRef(wallpaperC);
					sc.floor_legacy                            = (DecorativeItem)LoadRef(innerFloor);
					sc.floorA                                  = (DecorativeItem)LoadRef(floorA);
					sc.floorB                                  = (DecorativeItem)LoadRef(floorB);
					sc.floorC                                  = (DecorativeItem)LoadRef(floorC);
					sc.innerDecor                              = LoadRefs_ToArray<DecorativeItem>(innerDecor);
					sc.outerDecor                              = LoadRefs_ToArray<DecorativeItem>(outerDecor);
					sc.outerWalls_base                         = (DecorativeItem)LoadRef(outerWalls_base);
					sc.buildingSize                            = this.buildingSize;
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Load error (2): "+ex);
				}
				try
				{
					// Marked loaded before OnLoad, so an OnLoad failure still leaves the record
					// loaded.
					this.loaded = sc;
					this.isLoaded = true;
					sc.OnLoad();
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Load error (3): "+ex);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Load error (1): "+ex);
			}
		}
	}
}
