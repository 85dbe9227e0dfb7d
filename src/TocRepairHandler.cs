using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LaundryBear.PlatformServices;
using OobSave;
using UnityEngine;

/// <summary>
/// Rebuilds the save index from every save file found on disk, then restarts the app.
/// </summary>
public class TocRepairHandler : MonoBehaviour
{
	private static TocRepairHandler instance;
	private TocRepairer tocRepairer;
	private bool repairToc_collectionDone;
	
	internal static TocRepairHandler I()
	{
		if(instance == null)
		{
			// Created on demand on a fresh GameObject so the coroutine has a host even when no
			// instance is in the scene.
			instance = new GameObject().AddComponent<TocRepairHandler>();
		}
		return instance;
	}

	// The Coroutine that actually starts all the processes.
	public IEnumerator RepairToc()
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_Saving>(null, 0, -1).Go_Generic(UI_Saving.repairingMsg);
		yield return new WaitForSecondsRealtime(1);

		tocRepairer = new TocRepairer();
		MetaManager.GetExistingSaves(RepairToc_ProcessDirectories, true);

		// Waits on a flag set by the asynchronous load callbacks; if no load callback ever fires,
		// this loop never ends.
		while (repairToc_collectionDone == false)
		{
			yield return null;
		}
		
		yield return new WaitForSecondsRealtime(1);
		// The rebuilt index must be in the holder before WriteFile_TOC, which writes the holder's
		// index.
		RebuildToc();

		NewSaveManager.WriteFile_TOC(null);
		
		yield return new WaitForSecondsRealtime(0.5f);
		UI_Saving.instance.BeginClose();

		ManagerSingleton<UIManager>.I().GetPanel<UI_Saving>(null, 0, -1).Go_Generic(UI_Saving.repairedMsg);
		yield return new WaitForSecondsRealtime(1);
		
		// Restarts so everything reloads from the repaired index.
		DebugGUI.RestartApp();
	}

    void RebuildToc()
    {
	    OobletsTOC newToc = new OobletsTOC();
	    newToc.saveGames = new List<OobletsTOC.SaveGame>();
	    for (int i = 0; i < tocRepairer.saveFiles.Count; i++)
	    {
		    tocRepairer.saveFiles[i].GetNewest();
		    if (tocRepairer.saveFiles[i].newestData != null)
		    {
			    newToc.saveGames.Add(tocRepairer.saveFiles[i].GenerateTocEntry());
		    }
	    }

	    OobletsTOCHolder.I().toc = newToc;
	    OobletsTOCHolder.I().loaded = true;
    }

	public void RepairToc_ProcessDirectories(string[] directories)
	{
		repairToc_collectionDone = false;
		
		for (int i = 0; i < directories.Length; i++)
		{
			string directory = directories[i];
			int dirIndex = i;
			Services.ServiceManager.GetFiles(directory, pathsToIndividualAutoSaves =>
				{
					for (int j = 0; j < pathsToIndividualAutoSaves.Length; j++)
					{
						string pathToIndividualAutoSave = pathsToIndividualAutoSaves[j];
						int fileIndex = j;
						Services.ServiceManager.LoadFileAsync(pathToIndividualAutoSave, (result, content) =>
							{
								if (result == StorageResult.Success)
								{
									string capturedPath = pathToIndividualAutoSave;
									string capturedJson = content;
									RepairPaths_ProcessThisSaveFile(capturedPath, capturedJson);
								}
								else
								{
									Debug.LogError("could not load" + pathToIndividualAutoSave);
								}

								// Completion is marked by the callback for the last file of the
								// last directory, so it assumes callbacks run in order; dirIndex and
								// fileIndex are per-iteration copies of the loop variables.
								if (dirIndex == directories.Length - 1 && fileIndex == pathsToIndividualAutoSaves.Length - 1)
								{
									repairToc_collectionDone = true;
								}
							}
						);
					}
				}
			);
		}
	}

	void RepairPaths_ProcessThisSaveFile(string srcPath, string json)
	{
		//At this point, we have an autosave, with a path, and a json string. Typically, this would lead us to deserialize the
		//json into a NewSaveManager.AllSaveableData object, and then do something with the data. For our use-case here, we
		//want to collect those deserialised objects into SaveableFile chunks, so we can later determine which one is the newest.

		//procure a safe save file name
		string fullPath = Path.GetFullPath(srcPath);
		var parentDir = Directory.GetParent(fullPath);
		string parentDirName = parentDir.Name;
		string fileName = Path.GetFileName(fullPath).ToLower();
		// Files in a "photos" folder are skipped; the parent folder name becomes the game name
		// grouping its autosaves.
		if (parentDirName.ToLower() == "photos")
		{
			return;
		}

		if (fileName.Contains(".sav"))
		{
			fileName = fileName.Replace(".sav", "");
		}
		else
		{
			//we only wanna repair saves, not photos
			return;
		}

		NewSaveManager.AllSaveableData deserializedData = null;
		bool jsonValid = true;
		if (string.IsNullOrEmpty(json))
		{
			jsonValid = false;
		}
		if (jsonValid)
		{
			try
			{
				deserializedData = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(json);
			}
			catch (Exception)
			{
				jsonValid = false;
			}
		}

		if (jsonValid == false)
		{
			Debug.LogError("json for " + fullPath + " is invalid, skipping");
			return;
		}
		
		// Several autosaves of one game collect under one entry; GetNewest later picks among them.
		tocRepairer.Get(parentDirName).datas.Add(deserializedData);
	}
	
	public static void Begin()
	{
		if(UI_PlatformSaveError.instance != null)
		{
			UI_PlatformSaveError.instance.BeginClose();
		}
		
		I().StartCoroutine(I().RepairToc());
	}
	
	public static void AskRepair(int msgIndex)
	{
		string conf1 = (string) UI_PlatformSaveError.msg_error_repairConf_1;
		string conf0 = (string) UI_PlatformSaveError.msg_error_repairConf_0;
		string msg = msgIndex == 0 ? conf0 : conf1;
		msg += "\n\n" + (string) UI_PlatformSaveError.msg_error_repairConfWarn;

		ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(msg, 0, false);
		UI_ConfirmationDialog.instance.action += Begin;
		UI_ConfirmationDialog.instance.cancelAction += CanceledAsk;
	}

	static void CanceledAsk()
	{
		if(UI_MultisaveLoadGame.instance != null)
		{
			UI_MultisaveLoadGame.instance.CloseImmediate ();
			ManagerSingleton<UIManager>.I ().GetPanel<UI_MultisaveLoadGame> (null, 0, -1).Init ();
		}
	}

	[Serializable]
	public class TocRepairer
	{
		//A hierarchy of objects to hold the data necessary to reconstruct the OobletsTOC
		//per save-file there are a number of autosaves, which can be behind in serialisation.
		public List<TocRepairer_SaveFile> saveFiles;
		public TocRepairer()
		{
			saveFiles = new List<TocRepairer_SaveFile>();
		}
		
		public TocRepairer_SaveFile Get(string gameName)
		{
			//if already instanced, return
			for (int i = 0; i < saveFiles.Count; i++)
			{
				if (saveFiles[i].gameName == gameName)
				{
					return saveFiles[i];
				}
			}
			var result = new TocRepairer_SaveFile();
			result.gameName = gameName;
			saveFiles.Add(result);
			return result;
		}
	}
	
	[Serializable]
	public class TocRepairer_SaveFile
	{
		public List<NewSaveManager.AllSaveableData> datas;
		public string gameName;

		public TocRepairer_SaveFile()
		{
			datas = new List<NewSaveManager.AllSaveableData>();
		}

		public OobletsTOC.SaveGame GenerateTocEntry()
		{
			OobletsTOC.SaveGame result = new OobletsTOC.SaveGame();
			result.gameName = gameName;
			result.latestSave = newest;
			try
			{
				// Index 1 of each manager list holds the data; each field is read alone so one bad
				// field leaves the rest filled.
				result.gameDay = newestData.listOfGameManager[1].day;
			}catch (Exception e){Debug.LogError(e);}

			try
			{
				result.gummies = newestData.listOfInventoryManager[1].money;
			}catch (Exception e){Debug.LogError(e);}

			try
			{
				result.playerName = newestData.listOfInventoryManager[1].playerName;
			}catch (Exception e){Debug.LogError(e);}

			try
			{
				result.saveFileDate = newestData.listOfMetaManager[1].saveFileDate;
			}catch (Exception e){Debug.LogError(e);}

			return result;
		}

		public int newest;
		public NewSaveManager.AllSaveableData newestData;		//instanced newest AllSaveableData (it's a deserialised item)
		public void GetNewest()
		{
			// Picks the data with the highest saveIndex; if no data has a readable meta save,
			// selectedIndex stays -1 and newestData is left null.
			int selectedIndex = -1;
			int newestSaveIndex = -1;
			for (int i = 0; i < datas.Count; i++)
			{
				MetaManager_Save save = HelperMonkey.SafeFetch_List<MetaManager_Save>(1, datas[i].listOfMetaManager);
				if (save != null && save.saveIndex > newestSaveIndex)
				{
					newestSaveIndex = save.saveIndex;
					selectedIndex = i;
				}
			}

			// saveIndex counts up without wrapping; modulo gives the slot, e.g. 17 with 5 saves
			// per slot is slot 2.
			newest = newestSaveIndex % Services.ServiceManager.GetNumberOfSavesPerSlot();
			newestData = selectedIndex >= 0 ? datas[selectedIndex] : null;
		}
	}
}
