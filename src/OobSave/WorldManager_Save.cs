/*
 * Converts the world manager's state to and from a serializable record. Save copies each field of
 * a WorldManager: plain values and flag arrays directly, object references as integers from the
 * save manager, enums as their integer values, and item references as strings. It then registers
 * the record in the save data's world manager list. Load applies the reverse of each conversion to
 * a given or newly created WorldManager, resolving integers through the matching loaded lists,
 * then marks itself loaded and calls OnLoad. Save and Load must cover the same fields with
 * matching conversions.
 */
using System.Collections.Generic;
using UnityEngine;
using Badges;
using Minigames;

namespace OobSave
{
    [System.Serializable]
    public class WorldManager_Save : SaveyDavey
    {

        /// <summary>
        /// Int fields filled by sm.GetSaved... calls hold handles from the save manager, not the
        /// objects themselves; Load resolves each one through the save-data list of the same type.
        /// </summary>
        public int[] currentClubhouseQuests;
        public int[] currentClubhouseQuestIndices;
        public bool photoWallEverLookedAt;
        public int[] npcStatuses;
        /// <summary>
        /// Objects from both list fields (FromList) and array fields (FromArray) become int arrays
        /// here; Load uses ToList or ToArray to match the runtime field.
        /// </summary>
        public int[] playerPlacedProps;

        public int[] discoveryItems;
        public int wildlandsLevel;
        public int wildlandsPoints;
        public int hwnOrd;

        public int[] regionLogs;

        /// <summary>
        /// Copied as the same array reference the world manager holds, with no conversion, as are
        /// currentClubhouseQuestIndices and oobletTiers.
        /// </summary>
        public bool[] scenesWeveBeenIn;

        public int lastBattleTrack;

        public int[] questBoardQuests;

        public int[] plentysPlusQuests;

        public int questBoardTier;

        public int reconstitooterLvl;

        public bool[] oobletTiers;

        public int questBoardPresetNum;

        /// <summary>
        /// Scene tags are stored as integers and cast back to SceneTag on load, so reordering that
        /// enum changes what existing saves mean.
        /// </summary>
        public int[] blockedScenes;

        public int[] townProjects;

        public int[] figurineGroups;

        public int currentTownProjectBundle;

        public bool currentBundleComplete;

        public int todaysTournament;

        public int[] tournamentPlayStyles;

        /// <summary>
        /// Both prize fields hold item references as strings, written by GetRefs_FromArray and
        /// GetRefs_FromList.
        /// </summary>
        public string[] tournamentPrizes;

        public string[] tournamentPrizes_New;

        public int[] danceBarnPracticeMatches;

        public int[] slidingPuzzleMinigame;

        public int typeSettingMinigameTimesPlayed;

        public int typeSettingMinigameLastPlayedDay;

        public int nextOobletIslandBottleDay;

        public int oobletIslandAvailableTillDay;

        /// <summary>
        /// This field and OobletIslandScene are enum values stored as their integers.
        /// </summary>
        public int OobletIslandSpecies;

        public int OobletIslandScene;

        public int[] rugnoliasResearch;

        public int reactionaryDialogueLog;

        public int[] reconstitooters;

        public int[] hankerNPCs;

        public bool figurinesExplained;

        public int figurineMailSent;

        /// <summary>
        /// Fills this record from a WorldManager source unless the source is already marked saved.
        /// </summary>
        public override void Save(NewSaveManager sm, SaveableClass source)
        {

            try
            {
                // If reading the flag throws, for example on a null source, the error is logged
                // and saving continues into the next block.
                if (source.isSaved) { return; }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Save error (source): " + e.ToString());
            }

            try
            {
                // The cast gives null for a source that is not a WorldManager. The first field
                // read then throws, the outer catch logs it, and no fields are filled.
                WorldManager s = source as WorldManager;
                currentClubhouseQuests = sm.GetSavedObjects_FromArray(s.currentClubhouseQuests);
                currentClubhouseQuestIndices = s.currentClubhouseQuestIndices;
                photoWallEverLookedAt = s.photoWallEverLookedAt;
                npcStatuses = sm.GetSavedObjects_FromArray(s.npcStatuses);
                playerPlacedProps = sm.GetSavedObjects_FromList(s.playerPlacedProps);
                discoveryItems = sm.GetSavedObjects_FromList(s.discoveryItems);
                wildlandsLevel = s.wildlandsLevel;
                wildlandsPoints = s.wildlandsPoints;
                hwnOrd = s.hwnOrd;
                regionLogs = sm.GetSavedObjects_FromArray(s.regionLogs);
                scenesWeveBeenIn = s.scenesWeveBeenIn;
                lastBattleTrack = s.lastBattleTrack;
                questBoardQuests = sm.GetSavedObjects_FromList(s.questBoardQuests);
                plentysPlusQuests = sm.GetSavedObjects_FromList(s.plentysPlusQuests);
                questBoardTier = s.questBoardTier;
                reconstitooterLvl = s.reconstitooterLvl;
                oobletTiers = s.oobletTiers;
                questBoardPresetNum = s.questBoardPresetNum;
                // A null scene list becomes an empty array; otherwise each SceneTag becomes its
                // integer, so a list of two tags gives an int array of length two.
                blockedScenes = s.blockedScenes == null ? new int[0] : new int[s.blockedScenes.Count];
                for (int i = 0; i < blockedScenes.Length; i++)
                {
                    blockedScenes[i] = (int)s.blockedScenes[i];
                }

                townProjects = sm.GetSavedObjects_FromArray(s.townProjects);
                figurineGroups = sm.GetSavedObjects_FromArray(s.figurineGroups);
                currentTownProjectBundle = s.currentTownProjectBundle;
                currentBundleComplete = s.currentBundleComplete;
                // Single objects go through GetSaved as one integer and are read back with
                // GetLoadedObject.
                todaysTournament = sm.GetSaved(s.todaysTournament);
                tournamentPlayStyles = s.tournamentPlayStyles == null ? new int[0] : new int[s.tournamentPlayStyles.Length];
                for (int i = 0; i < tournamentPlayStyles.Length; i++)
                {
                    tournamentPlayStyles[i] = (int)s.tournamentPlayStyles[i];
                }

                tournamentPrizes = GetRefs_FromArray(s.tournamentPrizes);
                tournamentPrizes_New = GetRefs_FromList(s.tournamentPrizes_New);
                danceBarnPracticeMatches = sm.GetSavedObjects_FromArray(s.danceBarnPracticeMatches);
                slidingPuzzleMinigame = sm.GetSavedObjects_FromList(s.slidingPuzzleMinigame);
                typeSettingMinigameTimesPlayed = s.typeSettingMinigameTimesPlayed;
                typeSettingMinigameLastPlayedDay = s.typeSettingMinigameLastPlayedDay;
                nextOobletIslandBottleDay = s.nextOobletIslandBottleDay;
                oobletIslandAvailableTillDay = s.oobletIslandAvailableTillDay;
                OobletIslandSpecies = (int)s.OobletIslandSpecies;
                OobletIslandScene = (int)s.OobletIslandScene;
                rugnoliasResearch = sm.GetSavedObjects_FromList(s.rugnoliasResearch);
                reactionaryDialogueLog = sm.GetSaved(s.reactionaryDialogueLog);
                reconstitooters = sm.GetSavedObjects_FromList(s.reconstitooters);
                // Uses the same null-to-empty conversion as blockedScenes, here for NPC names.
                hankerNPCs = s.hankerNPCs == null ? new int[0] : new int[s.hankerNPCs.Count];
                for (int i = 0; i < hankerNPCs.Length; i++)
                {
                    hankerNPCs[i] = (int)s.hankerNPCs[i];
                }

                figurinesExplained = s.figurinesExplained;
                figurineMailSent = s.figurineMailSent;


                // A separate try, so a failure while registering is logged as an "end" error after
                // all fields are already filled.
                try
                {
                    // SaveThis stores this record in the save data's world manager list, and its
                    // result is kept on the source as savedIndex.
                    s.savedIndex = sm.SaveThis(SD().listOfWorldManager, this);
                    sm.LogSavedFile(source);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Save error (end): " + e.ToString());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Save error: " + e.ToString());
            }

        }

        /// <summary>
        /// Rebuilds a WorldManager from this record; once isLoaded is set, later calls return
        /// immediately.
        /// </summary>
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            try
            {
                WorldManager loader = d as WorldManager;
                if (loader == null)
                {
                    // Without a WorldManager argument, a fresh one is created on a new GameObject,
                    // so the code below has a target to fill.
                    loader = new GameObject().AddComponent<WorldManager>();
                }
                NewSaveManager sm = SM();
                var psd = SD();
                try

                {
                    // The generic pair names the runtime class and its save record, and the list
                    // passed must be the one of that record type.
                    loader.currentClubhouseQuests = sm.GetLoadedObjects_ToArray<QuestStatus, QuestStatus_Save>(currentClubhouseQuests, psd.listOfQuestStatus);

                    loader.currentClubhouseQuestIndices = currentClubhouseQuestIndices;
                    loader.photoWallEverLookedAt = photoWallEverLookedAt;
                    loader.npcStatuses = sm.GetLoadedObjects_ToArray<NPCStatus, NPCStatus_Save>(npcStatuses, psd.listOfNPCStatus);
                    loader.playerPlacedProps = sm.GetLoadedObjects_ToList<RegionLog.InWorldPropData, RegionLogInWorldPropData_Save>(playerPlacedProps, psd.listOfRegionLogInWorldPropData);
                    loader.discoveryItems = sm.GetLoadedObjects_ToList<RegionData.DiscoveryItem_Data, RegionDataDiscoveryItem_Data_Save>(discoveryItems, psd.listOfRegionDataDiscoveryItem_Data);
                    loader.wildlandsLevel = wildlandsLevel;
                    loader.wildlandsPoints = wildlandsPoints;
                    loader.hwnOrd = hwnOrd;
                    loader.regionLogs = sm.GetLoadedObjects_ToArray<RegionLog, RegionLog_Save>(regionLogs, psd.listOfRegionLog);
                    loader.scenesWeveBeenIn = scenesWeveBeenIn;
                    loader.lastBattleTrack = lastBattleTrack;
                    // Both quest board lists resolve against the same QuestBoardQuest list.
                    loader.questBoardQuests = sm.GetLoadedObjects_ToList<QuestBoardQuest, QuestBoardQuest_Save>(questBoardQuests, psd.listOfQuestBoardQuest);
                    loader.plentysPlusQuests = sm.GetLoadedObjects_ToList<QuestBoardQuest, QuestBoardQuest_Save>(plentysPlusQuests, psd.listOfQuestBoardQuest);
                    loader.questBoardTier = questBoardTier;
                    loader.reconstitooterLvl = reconstitooterLvl;
                    loader.oobletTiers = oobletTiers;
                    loader.questBoardPresetNum = questBoardPresetNum;
                    loader.blockedScenes = new List<SceneTag>();
                    // When blockedScenes is null, i < null is false, so the loop is skipped and
                    // the list stays empty.
                    for (var i = 0; i < blockedScenes?.Length; i++)
                    {
                        loader.blockedScenes.Add((SceneTag)blockedScenes[i]);
                    }

                    loader.townProjects = sm.GetLoadedObjects_ToArray<TownProjectState, TownProjectState_Save>(townProjects, psd.listOfTownProjectState);
                    loader.figurineGroups = sm.GetLoadedObjects_ToArray<WorldManager.FigurineGroupStatus, WorldManagerFigurineGroupStatus_Save>(figurineGroups, psd.listOfWorldManagerFigurineGroupStatus);
                    loader.currentTownProjectBundle = currentTownProjectBundle;
                    loader.currentBundleComplete = currentBundleComplete;
                    loader.todaysTournament = sm.GetLoadedObject<Tournament, Tournament_Save>(todaysTournament, psd.listOfTournament);
                    // Null stored play styles give an empty array.
                    loader.tournamentPlayStyles = new Tournament.PlayStyle[tournamentPlayStyles == null ? 0 : tournamentPlayStyles.Length];
                    for (int i = 0; i < loader.tournamentPlayStyles.Length; i++)
                    {
                        loader.tournamentPlayStyles[i] = (Tournament.PlayStyle)tournamentPlayStyles[i];
                    }

                    // Item references come back from their strings, typed as CollectableItem for
                    // the array and OobletsItem for the list.
                    loader.tournamentPrizes = LoadRefs_ToArray<CollectableItem>(tournamentPrizes);
                    loader.tournamentPrizes_New = LoadRefs_ToList<OobletsItem>(tournamentPrizes_New);
                    loader.danceBarnPracticeMatches = sm.GetLoadedObjects_ToArray<DanceBarnPracticeMatch, DanceBarnPracticeMatch_Save>(danceBarnPracticeMatches, psd.listOfDanceBarnPracticeMatch);
                    loader.slidingPuzzleMinigame = sm.GetLoadedObjects_ToList<Minigames.MinigameTypesetting.SlidingPuzzleMinigame, MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save>(slidingPuzzleMinigame, psd.listOfMinigamesMinigameTypesettingSlidingPuzzleMinigame);
                    loader.typeSettingMinigameTimesPlayed = typeSettingMinigameTimesPlayed;
                    loader.typeSettingMinigameLastPlayedDay = typeSettingMinigameLastPlayedDay;
                    loader.nextOobletIslandBottleDay = nextOobletIslandBottleDay;
                    loader.oobletIslandAvailableTillDay = oobletIslandAvailableTillDay;
                    loader.OobletIslandSpecies = (OobletSpecies)OobletIslandSpecies;
                    loader.OobletIslandScene = (SceneTag)OobletIslandScene;
                    loader.rugnoliasResearch = sm.GetLoadedObjects_ToList<WorldManager.ResearchOoblet, WorldManagerResearchOoblet_Save>(rugnoliasResearch, psd.listOfWorldManagerResearchOoblet);
                    loader.reactionaryDialogueLog = sm.GetLoadedObject<ReactionaryDialogueLog, ReactionaryDialogueLog_Save>(reactionaryDialogueLog, psd.listOfReactionaryDialogueLog);
                    loader.reconstitooters = sm.GetLoadedObjects_ToList<RegionData.ReconstitooterData, RegionDataReconstitooterData_Save>(reconstitooters, psd.listOfRegionDataReconstitooterData);
                    loader.hankerNPCs = new List<NPCName>();
                    for (var i = 0; i < hankerNPCs?.Length; i++)
                    {
                        loader.hankerNPCs.Add((NPCName)hankerNPCs[i]);
                    }

                    loader.figurinesExplained = figurinesExplained;
                    loader.figurineMailSent = figurineMailSent;
                }
                catch (System.Exception e)
                {
                    // A failure here leaves the remaining fields as the target already held them,
                    // yet the next block still marks this record loaded and runs OnLoad.
                    Debug.LogError("Load error (2): " + e.ToString());
                }

                try
                {
                    // loaded and isLoaded are set before OnLoad runs, so a Load reached again from
                    // inside OnLoad returns at the guard.
                    loaded = loader;
                    isLoaded = true;
                    loader.OnLoad();
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Load error (3): " + e.ToString());
                }
            }
            catch (System.Exception e)
            {
                // Errors before the field copy end up here, such as creating the fallback object
                // or getting the save manager, and the record is not marked loaded.
                Debug.LogError("Load error (1): " + e.ToString());
            }

        }
    }
}
