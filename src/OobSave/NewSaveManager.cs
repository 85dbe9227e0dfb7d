/*
 * Saves and loads whole game sessions through an async platform storage service, plus the
 * table-of-contents (TOC) and image files that go with them. SaveGame first checks SafeToSave,
 * then asks each manager singleton to write itself into one AllSaveableData graph. While that pass
 * runs, the isSaved flag and the savedFiles list make sure each object is written once. The graph
 * is turned into JSON, written to a numbered .sav file, and the TOC is written once that write
 * succeeds. LoadGame reads the newest file back into the graph, and LoadGame_ASD loads each
 * singleton from it. It then applies version-based fixes and runs the callbacks queued through
 * OnGameLoadFullyComplete.
 */
using LaundryBear;
using LaundryBear.PlatformServices;
using UnityEngine;
using System.Collections.Generic;

namespace OobSave
{
    /// <summary>
    /// Holds the graph being built or read (asd) and the list of objects written during the current
    /// save pass, so saving and loading must go through this one instance.
    /// </summary>
    public class NewSaveManager : ManagerSingleton<NewSaveManager>
    {
        /// <summary>
        /// Root folder for game saves; experimental builds use their own subfolder, so their saves
        /// sit apart from normal ones.
        /// </summary>
        public static string FOLDER_SAVEDATA
        {
            get
            {
                if (BuildProperties.experimental)
                    return "Experimental/SaveData";
                
                return "SaveData";
            }
        }
        public static string oobletsPrefsPath => "ooblets_prefs.sav";
        /// <summary>
        /// TOC file location, split the same way as FOLDER_SAVEDATA for experimental builds.
        /// </summary>
        public static string oobletsTocPath
        {
            get
            {
                if (BuildProperties.experimental)
                    return "Experimental/ooblets_toc.sav";
                
                return "ooblets_toc.sav";
            }
        }

        /// <summary>
        /// Fetched in Awake and passed to MetaManager.MarkEarlyAcessOrExperimental on every save.
        /// </summary>
        private DeveloperSettings developerSettings = null;

        private void Awake()
        {
            developerSettings = DeveloperSettings.Get();
        }

        /// <summary>
        /// The graph for the current save or load. SaveGame replaces it with a fresh Init'd
        /// instance, and LoadGame replaces it with the parsed file.
        /// </summary>
        public AllSaveableData asd = null;
        /// <summary>
        /// Objects marked isSaved during the current SaveGame pass. It is null outside that pass,
        /// so LogSavedFile only works between SaveGame creating it and ClearSavedFiles.
        /// </summary>
        private List<SaveableClass> savedFiles = null;
        /// <summary>
        /// Static timestamp, in unscaled seconds, used by SafeToSave's 0.25 s throttle. It is set
        /// on every SaveGame that passes SafeToSave, even when that save then fails.
        /// </summary>
        private static float lastTimeSaveAttempted;

        /// <summary>
        /// Queues an action to run at the end of LoadGame_ASD. The list is created the first time
        /// an action is added.
        /// </summary>
        internal static void OnGameLoadFullyComplete(System.Action postLoadAction)
        {
            if (instance.onGameLoadFullyComplete == null)
                instance.onGameLoadFullyComplete = new List<System.Action>();
            
            instance.onGameLoadFullyComplete.Add(postLoadAction);
        }

        /// <summary>
        /// Marks the object so GetSaved will not serialize it a second time in the same pass, and
        /// records it so ClearSavedFiles can reset the flag afterwards.
        /// </summary>
        public void LogSavedFile(SaveableClass source)
        {
            source.isSaved = true;
            savedFiles.Add(source);
        }

        /// <summary>
        /// Resets isSaved on every object written in this pass, so the next SaveGame serializes
        /// them all again. Null entries are skipped. The list is then dropped.
        /// </summary>
        public void ClearSavedFiles()
        {
            for(int i=0; i<savedFiles.Count; i++)
            {
                if(savedFiles[i]!=null)
                    savedFiles[i].isSaved = false;
            }
            savedFiles = null;
        }


        public static void WriteFile_Game(string gameName, int index, string json, bool logSave = true, System.Action successAction = null)
        {
            // For example, gameName "abc" and index 3 give "SaveData/abc/3.sav", or
            // "Experimental/SaveData/abc/3.sav" in experimental builds.
            string path = FOLDER_SAVEDATA + "/"+gameName+"/"+index.ToString()+".sav";

            // A retry rewrites the same path and JSON and passes successAction on, so a retried
            // success still runs the follow-up, such as the TOC write from SaveGame.
            System.Action retryAction = () => WriteFile_Game(gameName, index, json, logSave, successAction);
            ServiceManager service = ServiceLocator.GetService<ServiceManager>();
            // The callback runs when the storage service finishes. successAction runs only on
            // Success. On a failure, the error panel is given retryAction so the player can
            // trigger the same write again.
            service.SaveFileAsync(path, json, (result) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        Debug.Log("saved to " + path);
                        successAction?.Invoke();
                        break;
                    
                    // A lack of storage space gets its own error type. Every other non-success
                    // result is shown as a generic error.
                    case StorageResult.NotEnoughSpace:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.OutOfQuota, retryAction);
                        break;

                    default:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.Generic, retryAction);
                        break;
                }
            });
        }

        /// <summary>
        /// Unlike WriteFile_Game, no folder is added here, so path must already be the full storage
        /// path.
        /// </summary>
        public static void WriteFile_Image(string path, byte[] bytes, System.Action successAction = null)
        {
            // As with game files, a retry passes successAction on (the thumb and adjusted photo
            // written after the full one).
            System.Action retryAction = () => WriteFile_Image(path, bytes, successAction);
            ServiceManager service = ServiceLocator.GetService<ServiceManager>();
            // Same result handling as WriteFile_Game: successAction runs only on Success, and
            // failures show the error panel with a retry.
            service.SaveFileAsync(path, bytes, (result) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        Debug.Log("saved to " + path);
                        successAction?.Invoke();
                        break;
                    
                    case StorageResult.NotEnoughSpace:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.OutOfQuota, retryAction);
                        break;

                    default:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.Generic, retryAction);
                        break;
                }
            });
        }

        /// <summary>
        /// Writes the TOC built by OobletsTOC.Get() as indented JSON. onComplete runs once per
        /// attempt whatever the result, so a retried write calls it again after the retry finishes.
        /// </summary>
        public static void WriteFile_TOC(System.Action onComplete)
        {
            string json = "";
            try
            {
                // If serialization throws, nothing is written, but onComplete still runs so the
                // caller is not left waiting.
                json = JsonUtility.ToJson(OobletsTOC.Get(), true);
            }
            catch(System.Exception x)
            {
                DebugGUI.OobletsException("could not produce json", x);
                onComplete?.Invoke();
                return;
            }
            
            string path = oobletsTocPath;
            System.Action retryAction = () => WriteFile_TOC(onComplete);
            // Here the TOC is captured into json before the async call, so later TOC changes do
            // not affect this write.
            ServiceLocator.GetService<ServiceManager>().SaveFileAsync(path, json, (result) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        Debug.Log("saved to " + path);
                        break;
                    
                    case StorageResult.NotEnoughSpace:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.OutOfQuota, retryAction);
                        break;

                    default:
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetErrorType(UI_PlatformSaveError.SaveErrorType.Generic, retryAction);
                        break;
                }
                // Placed after the switch so it runs for success, lack of space and other errors
                // alike.
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Builds a full save in memory and writes it out. A failure in any manager aborts the save
        /// and rolls back saveIndex, so the numbered file sequence does not skip.
        /// </summary>
        public void SaveGame()
        {
            if(!SafeToSave())
                return;
            
            MetaManager val = MetaManager.I();
            // Stamped before the work starts, so a repeat call within 0.25 s is refused even if
            // this save fails.
            lastTimeSaveAttempted = Time.unscaledTime;

            // at least once we must save
            if (val.gameName == "") 
                val.CreateNewSaveFile();
            
            // Each save gets the next index. The decrements below undo this step if building or
            // serializing the graph fails.
            val.saveIndex++;
            val.versionSavedOn = DeveloperSettings.VersionString(false, false, true);
            val.versionSavedOn_asArr = DeveloperSettings.VersionArr();
            MetaManager.MarkEarlyAcessOrExperimental(val, developerSettings);
            
            // A fresh graph each time, so nothing from a previous save or load carries over.
            asd = new AllSaveableData();
            asd.Init();
            // Must exist before the manager Save calls below, because saving objects adds them
            // here through LogSavedFile.
            savedFiles = new List<SaveableClass>();
        
            // Each manager runs in its own try block, so one failure is logged and the rest still
            // run, but any failure stops the file from being written.
            bool safeSaving = true;
            
            // save all unsaved objects
            try
            {
                // Each manager adds its own entry to the graph and pulls in the objects it
                // references through GetSaved. The number in each log message tells which manager
                // failed.
                WorldItemManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 0: ", x);
            }

            try
            {
                InventoryManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 1: ", x);
            }

            try
            {
                OobletManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 2: ", x);
            }

            try
            {
                WorldManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 3: ", x);
            }
             
            try
            {
                GameManager.I().Save(this);
            }
            catch(System.Exception x) 
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 4: ", x);
            }

            try
            {
                MetaManager.I().Save(this);
            }
            catch(System.Exception x) 
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 5: ", x);
            }

            try
            {
                QuestManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 6: ", x);
            }

            try
            {
                ShopManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 7: ", x);
            }

            try
            {
                Badges.BadgeManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 8: ", x);
            }
            
            try
            {
                Stats.Statistics.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 9: ", x);
            }

            try
            {
                TileStuff.TileManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 10: ", x);
            }

            try
            {
                Minigames.ArcadeMinigamesManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 11: ", x);
            }

            try
            {
                PlayerShopManager.I().Save(this);
            }
            catch(System.Exception x)
            {
                safeSaving = false;
                DebugGUI.OobletsException("save failed 12: ", x);
            }

            // Only the in-memory state is rolled back here; no file or TOC write has started yet.
            if(!safeSaving)
            {
                val.saveIndex--;
                ClearSavedFiles();
                return;
            }
            string str;
            try
            {
                // Serialization errors are not caught quietly: saveIndex and the saved flags are
                // restored, then the exception goes on to the caller.
                str = JsonUtility.ToJson(asd);
            }
            catch
            {
                val.saveIndex--;
                ClearSavedFiles();
                throw;
            }
            try
            {
                // The TOC is updated in memory now, but only written to storage by tocWrite after
                // the game file write reports Success.
                OobletsTOC.LogSave(val.gameName, val, InventoryManager.I(), GameManager.I());
                System.Action tocWrite = () => WriteFile_TOC(null);
                WriteFile_Game(val.gameName, val.saveIndex_capped, str, true, tocWrite);
                // The flags can be cleared at once because str already holds the finished JSON,
                // even though the write is still pending.
                ClearSavedFiles();
            }
            catch
            {
                // If the TOC update or write call throws, saveIndex is not rolled back, but the
                // saved flags are still reset.
                ClearSavedFiles();
                throw;
            }
        }

        /// <summary>
        /// Raw version string of the save being loaded, taken from its last MetaManager entry.
        /// </summary>
        public static string versionBeingLoaded = null;
        /// <summary>
        /// versionBeingLoaded with the text from the first '_' on removed and its first character
        /// dropped, leaving the dotted numeric part.
        /// </summary>
        public static string versionBeingLoaded_platformAgnostic = null;
        public static int[] versionBeingLoaded_asSortableArr = null; //3 values. ie[0, 2, 13]
        /// <summary>
        /// Set true only once ConvertVersionStringToSortableArr parses all three parts.
        /// BackwardsCompatability does nothing while it is false.
        /// </summary>
        public static bool versionKnown = false;

        /// <summary>
        /// Splits the dotted version into three ints. For example "1.2.3" gives [1,2,3]. A
        /// different part count or a non-numeric part logs an error and leaves versionKnown
        /// unchanged.
        /// </summary>
        private void ConvertVersionStringToSortableArr()
        {
            string[] arr = versionBeingLoaded_platformAgnostic.Split('.');
            if(arr.Length != 3)
            {
                Debug.LogError("version error");
                return;
            }
            try
            {
                // The new array replaces the old one before parsing, so a parse failure can leave
                // it partly filled.
                versionBeingLoaded_asSortableArr = new int[3];
                versionBeingLoaded_asSortableArr[0] = int.Parse(arr[0]);
                versionBeingLoaded_asSortableArr[1] = int.Parse(arr[1]);
                versionBeingLoaded_asSortableArr[2] = int.Parse(arr[2]);
            }
            catch
            {
                Debug.LogError("version error");
                return;
            }
            versionKnown = true;
        }

        public static TextAsset debugLoadingBakedSaveFile = null;
        /// <summary>
        /// Actions queued by OnGameLoadFullyComplete. LoadGame_ASD does not clear the list, so they
        /// run again on each later load.
        /// </summary>
        public List<System.Action> onGameLoadFullyComplete;

        /// <summary>
        /// Loads every manager singleton from asd, which must already be filled by LoadGame. The
        /// version is read first, so the GetLoadedObject checks and BackwardsCompatability can use
        /// it.
        /// </summary>
        public void LoadGame_ASD()
        {
            // this indicates where we are loading from, could be from a previous version
            versionBeingLoaded = asd.listOfMetaManager[asd.listOfMetaManager.Count-1].versionSavedOn;
            // For example "a1.2.3_b" becomes "a1.2.3" after the split and "1.2.3" after
            // Substring(1).
            versionBeingLoaded_platformAgnostic = versionBeingLoaded.Split('_')[0];
            versionBeingLoaded_platformAgnostic = versionBeingLoaded_platformAgnostic.Substring(1);
            ConvertVersionStringToSortableArr();

            // Each manager gets the last entry of its list. A missing or empty list is logged and
            // that manager keeps its current state.
            SingletonLoad(asd.listOfWorldItemManager,WorldItemManager.I());
            SingletonLoad(asd.listOfInventoryManager,InventoryManager.I());
            SingletonLoad(asd.listOfOobletManager,OobletManager.I());
            SingletonLoad(asd.listOfWorldManager,WorldManager.I());
            SingletonLoad(asd.listOfGameManager, GameManager.I());
            SingletonLoad(asd.listOfMetaManager,MetaManager.I());
            SingletonLoad(asd.listOfQuestManager,QuestManager.I());
            SingletonLoad(asd.listOfShopManager,ShopManager.I());
            SingletonLoad(asd.listOfBadgesBadgeManager, Badges.BadgeManager.I());
            SingletonLoad(asd.listOfStatsStatistics,Stats.Statistics.I());
            SingletonLoad(asd.listOfTileStuffTileManager,TileStuff.TileManager.I());
            SingletonLoad(asd.listOfMinigamesArcadeMinigamesManager,Minigames.ArcadeMinigamesManager.I());
            SingletonLoad(asd.listOfPlayerShopManager, PlayerShopManager.I());
            
            // Fixes run only after all managers are loaded, since some of them touch several
            // managers' state.
            BackwardsCompatability();

            // These run after the fixes, so they work on upgraded data. The queued callbacks run
            // last of all.
            QuestManager.I().ValidateDailyChallenges();

            WorldManager.I().GameLoaded();

            if(onGameLoadFullyComplete != null)
            {
                for(int i=0; i<onGameLoadFullyComplete.Count; i++)
                {
                    onGameLoadFullyComplete[i]?.Invoke();
                }
            }
        }

        /// <summary>
        /// Autosave adds one more rule: no autosave within 4 seconds of a game state change. The
        /// general checks in SafeToSave still apply.
        /// </summary>
        public static bool SafeToSave_ViaAutoSave()
        {
            if(GameManager.instance.GetTimeSinceLastStateChange() < 4f)
                return false;

            if(!SafeToSave())
                return false;

            return true;
        }

        /// FOR ALL SAVE ATTEMPTS
        public static bool SafeToSave()
        {
            // no save spam
            if(Time.unscaledTime <= lastTimeSaveAttempted + 0.25f)            
                return false;
            
            if(GameManager.instance==null)
                return false;
            
            if(GameManager.instance.temporarySaveDisable)
                return false;

            if(ServiceSingleton<GameManager>.instance.InNonGameScene())            
                return false;

            if(!ServiceSingleton<GameManager>.instance.InNormalState())
                return false;

            // Saving waits until the TOC has loaded, because SaveGame updates and writes it.
            if(!OobletsTOCHolder.Loaded())
                return false;

            // Set by LoadGame when a debug baked save file is loaded, so such a session never
            // writes over real saves.
            if(MetaManager.I().dontAllowSave)
                return false;

            if(!EventChain_TownProjects.SafeToSave())
                return false;

            return true;
        }

        /// <summary>
        /// Applies data fixes based on the version the save came from. Checks run in the order
        /// written, not in version order: the 0.7.0 fix runs before the 0.3.59 one. A save from
        /// 0.6.3 gets every fix from 0.6.6 upward but not 0.3.40, 0.3.59 or 0.6.0.
        /// </summary>
        private void BackwardsCompatability()
        {
            if(!versionKnown)
                return;
            
            // Any difference from the running version, older or newer, refills all shops.
            if(ANY_VERSION_MISMATCH(versionBeingLoaded_asSortableArr, DeveloperSettings.VersionArr()))
                ManagerSingleton<ShopManager>.I().ReplenishAllShops();

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,3,40}))
            {
                Debug.Log("backwards compatability 0.3.40");
                WorldManager.I().BackwardsCompatabilityIssue_0_3_40();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,7,0}))
            {
                Debug.Log("backwards compatability 0.7.0");
                WorldManager.I().BackwardsCompatabilityIssue_0_7_0();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,3,59}))
            {
                Debug.Log("backwards compatability 0.3.59");
                ShopManager.I().BackwardsCompatabilityIssue_0_3_59();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,6,0}))
            {
                Debug.Log("backwards compatability 0.6.0");
                WorldManager.I().BackwardsCompatabilityIssue_0_6_0();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,6,6}))
            {
                Debug.Log("backwards compatability 0.6.6");
                Stats.Statistics.I().BackwardsCompatabilityIssue_0_6_06();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,8,21}))
            {
                Debug.Log("backwards compatability 0.8.21");
                QuestManager.I().BackwardsCompatabilityIssue_0_8_21();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,9,0}))
            {
                Debug.Log("backwards compatability 0.9.0");
                WorldManager.I().BackwardsCompatabilityIssue_0_9_0_MissingPantsabears();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,99,0}))
            {
                Debug.Log("backwards compatability 0.99");
                GameManager.I().BackwardsCompatabilityIssue_0_99_0_ShopStarterDisplays();
            }

            if(VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,99,4}))
            {
                Debug.Log("<color=green>backwards compatability 0.99.4</color>");
                QuestManager.I().BackwardCompatabilityIssue_0_99_0();
            }

            // The third value -1 makes this bound admit every 0.99.x with x at least 0, so this
            // block runs only for 0.99.0 and 0.99.1.
            if( VersionIsGreaterThan(versionBeingLoaded_asSortableArr, new int[]{0,99,-1}) &&
                VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,99,2}))
            {
                Debug.Log("<color=green>fix for 0.99 to 0.99.2</color>");
                EventChain_PantsabearHill.FixBrokenEventState();
                EventChain_Dirigible.FixBrokenEventState();
            }

            if( VersionIsLessThan(versionBeingLoaded_asSortableArr, new int[]{0,303,3}))
            {
                Debug.Log("<color=green>backwards compatability 0.303.3</color>");
                WorldManager.I().BackwardsCompatabilityIssue_0_303_3();
            }
        }


        /// <summary>
        /// Compares the three parts in order and returns the first non-zero result. Both arrays
        /// need at least three entries. For example [0,6,3] against [0,6,6]: parts 0 and 1 are
        /// equal, then 3 vs 6 gives -1.
        /// </summary>
        public static int CompareVersions(int[] compareThis, int[] toThis)
        {
            for(int i=0; i<3; i++)
            {
                int c = compareThis[i].CompareTo(toThis[i]);
                if(c!=0)
                    return c;
            }
            return 0;
        }

        public static bool VersionIsLessThan(int[] compareThis, int[] toThis)
        {
            // Tests for exactly -1, which is what Int32.CompareTo returns for a smaller value,
            // passed on unchanged by CompareVersions.
            return CompareVersions(compareThis, toThis) == -1;
        }

        public static bool VersionIsGreaterThan(int[] compareThis, int[] toThis)
        {
            return CompareVersions(compareThis, toThis) == 1;
        }

        public static bool ANY_VERSION_MISMATCH(int[] compareThis, int[] toThis)
        {
            return CompareVersions(compareThis, toThis) != 0;
        }

        /// <summary>
        /// Loads one manager from its list. The last entry is used, since SaveThis appends and
        /// index 0 only holds a placeholder.
        /// </summary>
        private void SingletonLoad<T1,T2>(List<T1> listHoldingSingleton, T2 loadTo) where T1 : SaveyDavey where T2 : SaveableClass
        {
            if(listHoldingSingleton == null || listHoldingSingleton.Count==0)
            {
                Debug.LogError("zero! must ne new singleton never loaded before!");
                return;
            }
            listHoldingSingleton[listHoldingSingleton.Count-1].Load(loadTo);
        }

        /// <summary>
        /// Reads the newest file for the game in the TOC, parses it into asd and loads it.
        /// onComplete runs only on a valid load, and onDoesNotExist only when storage reports the
        /// file missing.
        /// </summary>
        public void LoadGame(OobletsTOC.SaveGame sg, System.Action onComplete, System.Action onDoesNotExist)
        {
            // Debug path: loads from the baked text at once, with no storage call. It is used a
            // single time, since the field is cleared after use.
            if(debugLoadingBakedSaveFile!=null)
            {
                asd = JsonUtility.FromJson<AllSaveableData>(debugLoadingBakedSaveFile.text);
                LoadGame_ASD();
                onComplete.Invoke();
                debugLoadingBakedSaveFile = null;

                MetaManager.I().dontAllowSave = true;
                return;
            }
            
            // Cleared on every normal load, so a previous debug load does not block saving.
            MetaManager.I().dontAllowSave = false;

            string filePath = sg.GetPathToLatest();
            Debug.Log("loading "+filePath);

            ServiceManager service = ServiceLocator.GetService<ServiceManager>();
            service.LoadFileAsync(filePath, (result, contents) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        bool isValid = true;
                        // Empty content counts the same as unparsable JSON: onComplete does not
                        // run, and the TOC repair prompt is shown.
                        if (string.IsNullOrEmpty(contents))
                            isValid = false;

                        if (isValid)
                        {
                            try
                            {
                                asd = JsonUtility.FromJson<AllSaveableData>(contents);
                            }
                            catch
                            {
                                isValid = false;
                            }
                        }

                        if (isValid)
                        {
                            LoadGame_ASD();
                            onComplete.Invoke();
                        }
                        else
                        {
                            Debug.LogError("json not valid "+ filePath);
                            TocRepairHandler.AskRepair(1);
                        }
                        break;
                    case StorageResult.DoesNotExist:
                    case StorageResult.NotFound:
                        DebugGUI.OobletsException("file does not exist "+ filePath, null, false, true);
                        onDoesNotExist.Invoke();
                        break;
                    // Other failures only log, so neither onComplete nor onDoesNotExist runs.
                    default:
                        Debug.LogError("could not read file "+ filePath);
                        break;
                }
            });
        }


        /// <summary>
        /// Loads raw bytes for any path, with the same missing-file handling as LoadGame. Other
        /// errors only log, and no callback runs.
        /// </summary>
        public void LoadFile_Generic(string path, System.Action<byte[]> onComplete, System.Action onDoesNotExist)
        {
            ServiceManager service = ServiceLocator.GetService<ServiceManager>();
            service.LoadFileAsync(path, (result, contents) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        onComplete(contents);
                        break;
                    case StorageResult.DoesNotExist:
                    case StorageResult.NotFound:
                        DebugGUI.OobletsException("file does not exist "+ path, null, false, true);
                        onDoesNotExist.Invoke();
                        break;
                    default:
                        Debug.LogError("could not read file "+ path);
                        break;
                }
            });
        }

        // every element in array, should start with index 1
        public int SaveThis<T>(List<T> list, T saveData) where T : SaveyDavey
        {
            // Index 0 is filled with a default placeholder, so real entries start at 1. For
            // example, the first call on an empty list returns 1 and the next returns 2. This
            // keeps 0 apart from the -1 that GetSaved uses for "no object".
            int i = list.Count;
            if (i == 0) 
            {
                list.Add(default(T));
                i++;
            }
            list.Add(saveData);
            return i;
        }

        /// <summary>
        /// A null list gives an empty array, not null.
        /// </summary>
        public int[] GetSavedObjects_FromList<T>(List<T> srcList) where T : SaveableClass
        {
            if(srcList == null)
                return new int[]{};
            return GetSavedObjects_FromArray<T>(srcList.ToArray());
        }

        /// <summary>
        /// Each element maps to its index in the graph, saving it first if needed. Null elements
        /// become -1.
        /// </summary>
        public int[] GetSavedObjects_FromArray<T>(T[] srcList) where T : SaveableClass
        {
            if (srcList == null)
                return new int[]{};

            int[] res = new int[srcList.Length];
            for (int i = 0; i < srcList.Length; i++)
            {
                res[i] = GetSaved(srcList[i]);                
            }

            return res;
        }

        /// <summary>
        /// Returns where obj sits in the graph, or -1 for null. It saves obj first if this pass has
        /// not written it yet. Objects not marked isImportantInstance still get saved but return
        /// -1, so loading gives them back as default.
        /// </summary>
        public int GetSaved(SaveableClass obj)
        {
            if (obj == null)
                return -1;
            
            if (!obj.isSaved)
                obj.Save(this);

            if (!obj.isImportantInstance)
                return -1;
            
            return obj.savedIndex;
        }

        /// <summary>
        /// A null id array or save list gives null, not an empty list. Each id is resolved through
        /// GetLoadedObject, so -1 entries become default elements.
        /// </summary>
        public List<TLoad> GetLoadedObjects_ToList<TLoad, TSave>(int[] ids, List<TSave> listOfSaves) where TLoad : SaveableClass where TSave : SaveyDavey
        {
            if (ids == null || listOfSaves == null)
                return null;
            
            List<TLoad> list = new List<TLoad>();
            for (int i = 0; i < ids.Length; i++)
            {
                int id = ids[i];
                list.Add(GetLoadedObject<TLoad, TSave>(id, listOfSaves));
            }
            return list;
        }

        public TLoad[] GetLoadedObjects_ToArray<TLoad, TSave>(int[] ids, List<TSave> listOfSaves) where TLoad : SaveableClass where TSave : SaveyDavey
        {
            if (ids == null)
                return null;
            
            return GetLoadedObjects_ToList<TLoad, TSave>(ids, listOfSaves).ToArray();
        }

        /// <summary>
        /// Turns a saved index back into a live object by loading the save entry and casting its
        /// loaded result.
        /// </summary>
        public TLoad GetLoadedObject<TLoad, TSave>(int id, List<TSave> listOfSaves) where TLoad : SaveableClass where TSave : SaveyDavey
        {
            // Only saves newer than 0.3.25 treat id 0 as an error, because in those saves 0 is the
            // SaveThis placeholder and no real entry can have it.
            if(CompareVersions(versionBeingLoaded_asSortableArr, new int[]{0,3,25}) == 1)
            {
                if(id == 0)
                {
                    Debug.LogError("new node must have been added to json, otherwise why is this 0?");
                    return default(TLoad);
                }
            }

            if(id == -1)
                return default(TLoad);
            
            TSave obj = listOfSaves[id];

            // Loads the entry, then returns its loaded object as TLoad. The cast throws if the
            // entry loaded a different type.
            obj.Load(null);
            return (TLoad)obj.loaded;
        }


        /// <summary>
        /// The whole save as one graph: one list per saved type, linked by list index. JsonUtility
        /// turns it into and out of the save file.
        /// </summary>
        [System.Serializable]
        public class AllSaveableData
        {           
            public List<WorldItemManager_Save> listOfWorldItemManager;
            public List<WorldItemManagerPlayerBuildingTemplate_Save> listOfWorldItemManagerPlayerBuildingTemplate;
            public List<TileStuffTileObject_Furniture_Save> listOfTileStuffTileObject_Furniture;
            public List<TileStuffTileManager_Save> listOfTileStuffTileManager;
            public List<TileStuffTileObject_Farm_Save> listOfTileStuffTileObject_Farm;
            public List<InventoryContainer_Save> listOfInventoryContainer;
            public List<OobletStats_Save> listOfOobletStats;
            public List<InventoryManager_Save> listOfInventoryManager;
            public List<InventoryCell_Save> listOfInventoryCell;
            public List<OobletManager_Save> listOfOobletManager;
            public List<PlayerOoblet_Save> listOfPlayerOoblet;
            public List<SentMail_Save> listOfSentMail;
            public List<GameManager_Save> listOfGameManager;
            public List<TileStuffTileData_Save> listOfTileStuffTileData;
            public List<WorldManager_Save> listOfWorldManager;
            public List<NPCStatus_Save> listOfNPCStatus;
            public List<DialogueHandlerDialogueStatus_Save> listOfDialogueHandlerDialogueStatus;
            public List<MetaManager_Save> listOfMetaManager;
            public List<QuestStatus_Save> listOfQuestStatus;
            public List<SubQuest_Save> listOfSubQuest;
            public List<QuestStatusQuestReward_Save> listOfQuestStatusQuestReward;
            public List<QuestManager_Save> listOfQuestManager;
            public List<EventTemplateAssignableDialogue_Save> listOfEventTemplateAssignableDialogue;
            public List<ShopManager_Save> listOfShopManager;
            public List<ShopInventory_Save> listOfShopInventory;
            public List<NumberLibraryPlayerCharacterProperties_Save> listOfNumberLibraryPlayerCharacterProperties;
            public List<TownProjectState_Save> listOfTownProjectState;
            public List<StatsStatistics_Save> listOfStatsStatistics;
            public List<StatsLoggedAction_Save> listOfStatsLoggedAction;
            public List<RegionLog_Save> listOfRegionLog;
            public List<HerdLog_Save> listOfHerdLog;
            public List<BattleMoveSet_Save> listOfBattleMoveSet;
            public List<BattleMoveSetSetMove_Save> listOfBattleMoveSetSetMove;
            public List<WorldManagerResearchOoblet_Save> listOfWorldManagerResearchOoblet;
            public List<RegionLogStaticPickupData_Save> listOfRegionLogStaticPickupData;
            public List<RegionLogPhysicsPickupData_Save> listOfRegionLogPhysicsPickupData;
            public List<StatsLoggedOoblet_Save> listOfStatsLoggedOoblet;
            public List<QuestStatusSubQuestStatus_Save> listOfQuestStatusSubQuestStatus;
            public List<ShopInventoryShopItem_Save> listOfShopInventoryShopItem;
            public List<Reward_Save> listOfReward;
            public List<QuestBoardQuest_Save> listOfQuestBoardQuest;
            public List<BadgesBadgeState_Save> listOfBadgesBadgeState;
            public List<BadgesBadgeManager_Save> listOfBadgesBadgeManager;
            public List<RegionLogFruitTreeData_Save> listOfRegionLogFruitTreeData;
            public List<RegionLogTippyTopBoulderData_Save> listOfRegionLogTippyTopBoulderData;
            public List<SystemToggle_Save> listOfSystemToggle;
            public List<Tournament_Save> listOfTournament;
            public List<DanceBarnPracticeMatch_Save> listOfDanceBarnPracticeMatch;
            public List<ItemLibraryItemAndAmountGroup_Save> listOfItemLibraryItemAndAmountGroup;
            public List<ItemLibraryItemAndAmount_Save> listOfItemLibraryItemAndAmount;
            public List<ReactionaryDialogueLog_Save> listOfReactionaryDialogueLog;
            public List<RegionDataBackgroundPickupGroup_Save> listOfRegionDataBackgroundPickupGroup;
            public List<OobletsTime_Save> listOfOobletsTime;
            public List<RegionDataMysteryCanGroup_Save> listOfRegionDataMysteryCanGroup;
            public List<RegionDataReconstitooterData_Save> listOfRegionDataReconstitooterData;
            public List<HarvestedItemPlayerEffect_Save> listOfHarvestedItemPlayerEffect;
            public List<RegionDataDiscoveryItem_Data_Save> listOfRegionDataDiscoveryItem_Data;
            public List<QuestManagerDailyChallenge_Save> listOfQuestManagerDailyChallenge;
            public List<WorldManagerFigurineGroupStatus_Save> listOfWorldManagerFigurineGroupStatus;
            public List<WildlandsChallenge_Save> listOfWildlandsChallenge;
            public List<MinigamesArcadeMinigamesManager_Save> listOfMinigamesArcadeMinigamesManager;
            public List<MinigamesArcadeHighScoreContext_Save> listOfMinigamesHighscores;
            public List<RegionLogInWorldPropData_Save> listOfRegionLogInWorldPropData;
            public List<InventoryManagerPhotoLibraryPhoto_Save> listOfInventoryManagerPhotoLibraryPhoto;
            public List<MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save> listOfMinigamesMinigameTypesettingSlidingPuzzleMinigame;
            public List<PlayerShopManager_Save> listOfPlayerShopManager;
            public List<CustomerState_Save> listOfCustomerState;
            public List<ShopDisplayPoints_Save> listOfShopDisplayPoints;
            public List<PlayerShopManagerShopPurchaseEntry_Save> listOfPlayerShopManagerShopPurchaseEntry;
            public List<PlayerShopManagerShopEventDay_Save> listOfPlayerShopManagerShopEventDay;            
            public List<PatootsPatootDat_Save> l_patootDat;            
            public List<PatootsPatootManager_Save> l_patootMgr;
            /// <summary>
            /// Used on the save path only, so SaveThis and the manager Save calls have lists to add
            /// to. A loaded graph gets its lists from the JSON instead.
            /// </summary>
            public void Init()
            {
                listOfWorldItemManager = new List<WorldItemManager_Save>();
                listOfWorldItemManagerPlayerBuildingTemplate = new List<WorldItemManagerPlayerBuildingTemplate_Save>();
                listOfTileStuffTileManager = new List<TileStuffTileManager_Save>();
                listOfTileStuffTileObject_Furniture = new List<TileStuffTileObject_Furniture_Save>();
                listOfTileStuffTileObject_Farm = new List<TileStuffTileObject_Farm_Save>();
                listOfInventoryContainer = new List<InventoryContainer_Save>();
                listOfOobletStats = new List<OobletStats_Save>();
                listOfInventoryManager = new List<InventoryManager_Save>();
                listOfInventoryCell = new List<InventoryCell_Save>();
                listOfOobletManager = new List<OobletManager_Save>();
                listOfPlayerOoblet = new List<PlayerOoblet_Save>();
                listOfSentMail = new List<SentMail_Save>();
                listOfGameManager = new List<GameManager_Save>();
                listOfTileStuffTileData = new List<TileStuffTileData_Save>();
                listOfWorldManager = new List<WorldManager_Save>();
                listOfNPCStatus = new List<NPCStatus_Save>();
                listOfDialogueHandlerDialogueStatus = new List<DialogueHandlerDialogueStatus_Save>();
                listOfMetaManager = new List<MetaManager_Save>();
                listOfQuestStatus = new List<QuestStatus_Save>();
                listOfSubQuest = new List<SubQuest_Save>();
                listOfQuestStatusQuestReward = new List<QuestStatusQuestReward_Save>();
                listOfQuestManager = new List<QuestManager_Save>();
                listOfEventTemplateAssignableDialogue = new List<EventTemplateAssignableDialogue_Save>();
                listOfShopManager = new List<ShopManager_Save>();
                listOfShopInventory = new List<ShopInventory_Save>();
                listOfNumberLibraryPlayerCharacterProperties = new List<NumberLibraryPlayerCharacterProperties_Save>();
                listOfTownProjectState = new List<TownProjectState_Save>();
                listOfStatsStatistics = new List<StatsStatistics_Save>();
                listOfStatsLoggedAction = new List<StatsLoggedAction_Save>();
                listOfRegionLog = new List<RegionLog_Save>();
                listOfHerdLog = new List<HerdLog_Save>();
                listOfBattleMoveSet = new List<BattleMoveSet_Save>();
                listOfBattleMoveSetSetMove = new List<BattleMoveSetSetMove_Save>();
                listOfWorldManagerResearchOoblet = new List<WorldManagerResearchOoblet_Save>();
                listOfRegionLogStaticPickupData = new List<RegionLogStaticPickupData_Save>();
                listOfRegionLogPhysicsPickupData = new List<RegionLogPhysicsPickupData_Save>();
                listOfStatsLoggedOoblet = new List<StatsLoggedOoblet_Save>();
                listOfQuestStatusSubQuestStatus = new List<QuestStatusSubQuestStatus_Save>();
                listOfShopInventoryShopItem = new List<ShopInventoryShopItem_Save>();
                listOfReward = new List<Reward_Save>();
                listOfQuestBoardQuest = new List<QuestBoardQuest_Save>();
                listOfBadgesBadgeState = new List<BadgesBadgeState_Save>();
                listOfBadgesBadgeManager = new List<BadgesBadgeManager_Save>();
                listOfRegionLogFruitTreeData  = new List<RegionLogFruitTreeData_Save>();
                listOfRegionLogTippyTopBoulderData = new List<RegionLogTippyTopBoulderData_Save>();
                listOfSystemToggle = new List<SystemToggle_Save>();
                listOfTournament = new List<Tournament_Save>();
                listOfDanceBarnPracticeMatch = new List<DanceBarnPracticeMatch_Save>();
                listOfItemLibraryItemAndAmountGroup = new List<ItemLibraryItemAndAmountGroup_Save>();
                listOfItemLibraryItemAndAmount = new List<ItemLibraryItemAndAmount_Save>();
                listOfReactionaryDialogueLog = new List<ReactionaryDialogueLog_Save>();
                listOfRegionDataBackgroundPickupGroup = new List<RegionDataBackgroundPickupGroup_Save>();
                listOfOobletsTime = new List<OobletsTime_Save>();
                listOfRegionDataMysteryCanGroup = new List<RegionDataMysteryCanGroup_Save>();
                listOfRegionDataReconstitooterData = new List<RegionDataReconstitooterData_Save>();
                listOfHarvestedItemPlayerEffect = new List<HarvestedItemPlayerEffect_Save>();
                listOfRegionDataDiscoveryItem_Data = new List<RegionDataDiscoveryItem_Data_Save>();
                listOfQuestManagerDailyChallenge = new List<QuestManagerDailyChallenge_Save>();
                listOfWorldManagerFigurineGroupStatus = new List<WorldManagerFigurineGroupStatus_Save>();
                listOfWildlandsChallenge = new List<WildlandsChallenge_Save>();
                listOfMinigamesArcadeMinigamesManager = new List<MinigamesArcadeMinigamesManager_Save>();
                listOfMinigamesHighscores = new List<MinigamesArcadeHighScoreContext_Save>();
                listOfRegionLogInWorldPropData = new List<RegionLogInWorldPropData_Save>();
                listOfInventoryManagerPhotoLibraryPhoto = new List<InventoryManagerPhotoLibraryPhoto_Save>();
                listOfMinigamesMinigameTypesettingSlidingPuzzleMinigame = new List<MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save>();
                listOfPlayerShopManager = new List<PlayerShopManager_Save>();
                listOfCustomerState = new List<CustomerState_Save>();
                listOfShopDisplayPoints = new List<ShopDisplayPoints_Save>();
                listOfPlayerShopManagerShopPurchaseEntry = new List<PlayerShopManagerShopPurchaseEntry_Save>();
                listOfPlayerShopManagerShopEventDay = new List<PlayerShopManagerShopEventDay_Save>();
                l_patootDat = new List<PatootsPatootDat_Save>();
                l_patootMgr = new List<PatootsPatootManager_Save>();
            }
        }

    }
}
