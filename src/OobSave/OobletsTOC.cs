/*
 * Keeps the table of save games: one SaveGame entry per game name, holding the latest save number,
 * money, day, player name, version, save date and flags for the release types the game was played
 * on. The instance lives in OobletsTOCHolder and is reached through Get. LoadIfNull reads the TOC
 * file through the platform ServiceManager and parses it, or starts an empty table; on failure it
 * shows an error popup with a retry. LogSave updates a game's entry after a save, and
 * SaveWasDeleted removes one.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using OobSave;

namespace OobSave
{
    [Serializable]
    public class OobletsTOC
    {
        public List<SaveGame> saveGames;

        public bool eulaAgreed;

        /// <summary>
        /// Set on the first LoadIfNull call, which then logs a one-off message.
        /// </summary>
        public static bool everAttempted;

        public static OobletsTOC Get()
        {
            return OobletsTOCHolder.I().Get();
        }

        public static bool HasSaves()
        {
            if(!OobletsTOCHolder.Loaded()) { return false; }
            if(Get().saveGames == null || Get().saveGames.Count == 0) { return false; }
            return true;
        }

        /// <summary>
        /// Names match ignoring case, so "gamefromMonday" finds an entry stored as
        /// "GameFromMonday". When nothing matches and createIfAbsent is true, a new SaveGame with
        /// only gameName set is appended and returned; when it is false, the result is null. A null
        /// list is first replaced by an empty one.
        /// </summary>
        public SaveGame GetSave(string gameName, bool createIfAbsent = true)
        {

            if(saveGames == null) 
            {
                saveGames = new List<SaveGame>();
            }

            for (int i = 0; i < saveGames.Count; i++)
            {
                if (saveGames[i].gameName.ToLower() == gameName.ToLower()) { return saveGames[i]; }
            }

            if (!createIfAbsent) { return null; }
            saveGames.Add(new SaveGame());
            saveGames[saveGames.Count - 1].gameName = gameName;
            return saveGames[saveGames.Count - 1];
        }

        public static void LogSave(string gameName, MetaManager mm, InventoryManager inv, GameManager gm)
        {
            // Does nothing when Get returns null; otherwise the entry is created if needed and its
            // metadata is overwritten from the managers.
            if(Get() == null) { return; }

            SaveGame sg = Get().GetSave(gameName);

            sg.latestSave = mm.saveIndex_capped;
            sg.gummies = inv.money;
            sg.saveFileDate = mm.saveFileDate;
            sg.gameDay = gm.day;
            sg.playerName = inv.playerName;
            sg.version = mm.versionSavedOn;

            // The ever flags only move from false to true; once set, they stay set even if the
            // managers later report false.
            if (!sg.everEarlyAccess) { sg.everEarlyAccess = mm.everEarlyAccess_ifKnown; }
            if (!sg.everExperimental) { sg.everExperimental = mm.everExperimental_ifKnown; }
            if (!sg.everFullRelease) { sg.everFullRelease = mm.everFullRelease_ifKnown; }
        }



        [Serializable]
        public class SaveGame
        {
            public string gameName;
            public int latestSave;
            public int gummies;
            public long saveFileDate;
            public int gameDay;
            public string playerName;
            public string version;

            public bool everEarlyAccess;
            public bool everFullRelease;
            public bool everExperimental;
            /// <summary>
            /// True unless full release is known and early access never was. For example,
            /// everEarlyAccess false with everFullRelease true gives false, and both false gives
            /// true.
            /// </summary>
            public bool loadingEarlyAccessGame
            {
                get
                {
                    if(everEarlyAccess) { return true; }
                    if (!everFullRelease) { return true; }

                    return false;
                }
            }

            internal string GetDirectory()
            {
                return NewSaveManager.FOLDER_SAVEDATA + "/" + GameNameCorrected();
            }

            /// <summary>
            /// With MetaManager.correctSaves on, fixes capitalisation in the stored name, so
            /// "gamefrommonday" becomes "gameFromMonday"; otherwise the name comes back as stored.
            /// The directory and the latest-save path are built from this corrected form.
            /// </summary>
            public string GameNameCorrected()
            {
                string s = gameName;

                if(MetaManager.correctSaves) 
                {
                    s = s.Replace("gamefrom", "gameFrom");
                    s = s.Replace("monday", "Monday").Replace("tuesday", "Tuesday").Replace("wednesday", "Wednesday").Replace("thursday", "Thursday")
                        .Replace("friday", "Friday").Replace("saturday", "Saturday").Replace("sunday", "Sunday");
                }

                return s;
            }

            internal string GetPathToLatest()
            {
                // For latestSave 7, the path is the game's directory followed by "/7.sav".
                return GetDirectory() + "/" + latestSave.ToString()+".sav";
            }

            internal DateTime GetSaveDate()
            {
                // saveFileDate is read as DateTime ticks.
                return new DateTime(saveFileDate);
            }
        }

        public static void SaveWasDeleted(string gameName)
        {
            // Looks up without creating an entry, so deleting an unknown game changes nothing.
            SaveGame sg = Get().GetSave(gameName, false);
            if (sg == null) { return; }

            Get().saveGames.Remove(sg);
        }

        public static void LoadIfNull(System.Action onComplete )
        {
            LoadIfNull(onComplete, false);
        }

        /// <summary>
        /// onComplete runs right away when the TOC is already loaded and forceReload is false.
        /// Otherwise it runs from the storage callback, after a successful parse or when no file
        /// exists (in which case an empty TOC is created). Other results show the error popup,
        /// whose retry action repeats this call with the same arguments.
        /// </summary>
        public static void LoadIfNull(System.Action onComplete, bool forceReload)
        {
            if(!everAttempted) { Debug.Log("attempting first time here!!"); everAttempted = true; }

            Debug.Log("trying to load");
            System.Action retryAction = () => 
            {
                OobletsTOC.LoadIfNull(onComplete, forceReload);
            };

            System.Action continueAction = () => 
            {                
                OobletsTOCHolder.I().New();
                onComplete();
            };

            if(forceReload || !OobletsTOCHolder.Loaded())
            {
                LaundryBear.ServiceLocator.GetService<ServiceManager>().LoadFileAsync(NewSaveManager.oobletsTocPath, (LaundryBear.PlatformServices.StorageResult success, string json) =>
                {                
                    if(success == LaundryBear.PlatformServices.StorageResult.Success)
                    {
                        OobletsTOCHolder.LoadFromJSON(json);

                        // The file was read but the JSON did not produce a TOC, so the popup also
                        // offers the repair button.
                        if(!OobletsTOCHolder.Loaded()) { Debug.Log("Loaded the toc but couldn't load from json."); ShowLoadErrorPopup(retryAction, continueAction, "json", true); return; }

                        onComplete();

                    }
                    else if(success == LaundryBear.PlatformServices.StorageResult.FailureDoesNotExist || success == LaundryBear.PlatformServices.StorageResult.NoFilePathSpecified)
                    {
                        OobletsTOCHolder.I().New();
                        onComplete();
                    }
                    else
                    {
                        Debug.Log("Couldn't load the toc.");

                        ShowLoadErrorPopup(retryAction, continueAction, "fail", false);
                    }

                });
            }
            else
            {
                onComplete();
            }
           
        }

        private static void ShowLoadErrorPopup(System.Action retryAction, System.Action continueAction, string cause, bool displayRepairBtn)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>().SetLoadError(retryAction, null, "error: " + cause);
            if(displayRepairBtn)
            { UI_PlatformSaveError.instance.DisplayRepair(); }
        }

        public string[] GetAllDirectories()
        {
            string[] dir = new string[saveGames == null ? 0 : saveGames.Count];
            for (int i = 0; i < dir.Length; i++) { dir[i] = saveGames[i].GetDirectory(); }
            return dir;
        }

        public string[] GetAllGameNames()
        {
            string[] s = new string[saveGames == null ? 0 : saveGames.Count];
            for (int i = 0; i < s.Length; i++) { s[i] = saveGames[i].gameName;  }
            return s;
        }

        public static bool ReachedGameCap()
        {
            
            // A missing TOC or list counts as zero games, so with three slots the cap is reached
            // once three entries exist.
            return (Get() == null ? 0 : Get().saveGames == null ? 0 : Get().saveGames.Count) >= LaundryBear.ServiceLocator.GetService<ServiceManager>().GetNumberOfSaveSlots();
        }
    }
}
