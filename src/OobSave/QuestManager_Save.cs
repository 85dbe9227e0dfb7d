/*
 * Copies a QuestManager's quest lists, event-chain states, daily challenges and clubhouse and
 * calendar bookkeeping into plain serializable fields, and back again. Save reads each live
 * member, turns lists into arrays and enum states into Int32, has the NewSaveManager save the
 * objects it references and return their indices, then adds this record to listOfQuestManager.
 * Load does the reverse: it resolves those indices against the matching lists in the loaded data,
 * rebuilds the lists, casts integers back to each chain's EventState, and then calls OnLoad on the
 * restored manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class QuestManager_Save : SaveyDavey
	{
		public int wildlandsChallenge;
		/// <summary>
		/// Indices returned by the save manager for each QuestStatus, in list order. Load resolves
		/// them against listOfQuestStatus, as it does for initializedQuests and
		/// unacceptedClubhouseQuests.
		/// </summary>
		public Int32[] quests;
		public Int32[] initializedQuests;
		public String[] customQuestEventLog;
		/// <summary>
		/// The dialogue bool arrays are assigned in both directions without copying, so this record
		/// and the live manager share the same array instances.
		/// </summary>
		public Boolean[] halloweenDialogues;
		public Boolean[] badgetownDayDialogues;
		/// <summary>
		/// Each *_state field holds an event chain's EventState as its underlying integer, and Load
		/// casts it back by value. Reordering an enum's members therefore changes what an existing
		/// save means.
		/// </summary>
		public Int32 portforward_state;
		public Int32 portforward2_state;
		public Int32 dirigible_state;
		public Int32 pantsabearHill_state;
		public Int32 tippyTop_state;
		public Int32 oobnet_state;
		public Int32 bungleMine_state;
		public Int32 bungleFactory_state;
		public Int32 bungleHQ_state;
		public Int32 afterHq_state;
		public Int32 storyFinale_state;
		/// <summary>
		/// The four newIntro states are copied without a cast in either direction, unlike the other
		/// chain states.
		/// </summary>
		public Int32 newIntroA_state;
		public Int32 newIntroB_state;
		public Int32 newIntroC_state;
		public Int32 newIntroD_state;
		public Int32 mamoonia_state;
		public Int32 nullwhere_state;
		public Int32 cola_A_state;
		public Int32 cola_B_state;
		public Int32 cola_C_state;
		public Int32 cola_D_state;
		public Int32 halloween_state;
		public Int32 townProjects_state;
		public Int32 oobletIslands_state;
		public Int32 badgetownDay_state;
		public Single paxDemo_timer;
		/// <summary>
		/// NPCName values stored as integers. A live list [3, 7] is saved as {3, 7}.
		/// </summary>
		public Int32[] paxDemo_talkedTo;
		public Boolean[] eventChain_customBools;
		public Int32[] dailyChallenges;
		/// <summary>
		/// Index into listOfWildlandsChallenge; wildlandsBoxCell is likewise an index into
		/// listOfInventoryCell.
		/// </summary>
		public Int32 wildlandsC;
		public Int32 wildlandsBoxCell;
		public Int32 lastColor;
		public Int32[] unacceptedClubhouseQuests;
		public Int32[] clubhouseQuestGeneratedDays;
		public String[] usedFindSpots;
		public Int32 graveSecretFound_whatYear;
		public Int32 tippytopBecomeActiveAfterSleepCount;
		public Int32 oobnetPetitionCompleteAfterSleepCount;
		public Int32 badgetownDayEndDay;
		public Int32 badgetownDayStartDay;
		public Boolean badgetownDayHasCompletedOnce;
		/// <summary>
		/// Saved from and loaded into licensesAvailableOnDay.
		/// </summary>
		public Int32 l_avail;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			// An exception from this check is only logged, and the copy below still runs.
			try
			{	
				// Returns without writing anything when the source is already marked as saved.
				if( source.isSaved ) return;
			}
			catch(Exception e)
			{
				Debug.LogError("Save error (source): "+e.ToString());
			}
			
			try
			{
				QuestManager d = source as QuestManager;
				// Saves each referenced QuestStatus through the manager and keeps the indices it
				// returns, rather than embedding the objects.
				quests = sm.GetSavedObjects_FromList<QuestStatus>( d.quests );
				initializedQuests = sm.GetSavedObjects_FromList<QuestStatus>( d.initializedQuests );
				// A null list stays null here, so on load the manager's existing log is left as it
				// is rather than being replaced by an empty one.
				customQuestEventLog = d.customQuestEventLog == null ? null : d.customQuestEventLog.ToArray();
				halloweenDialogues = d.halloweenDialogues;
				badgetownDayDialogues = d.badgetownDayDialogues;
				portforward_state = (Int32)d.portforward_state;
				portforward2_state = (Int32)d.portforward2_state;
				dirigible_state = (Int32)d.dirigible_state;
				pantsabearHill_state = (Int32)d.pantsabearHill_state;
				tippyTop_state = (Int32)d.tippyTop_state;
				oobnet_state = (Int32)d.oobnet_state;
				bungleMine_state = (Int32)d.bungleMine_state;
				bungleFactory_state = (Int32)d.bungleFactory_state;
				bungleHQ_state = (Int32)d.bungleHQ_state;
				afterHq_state = (Int32)d.afterHq_state;
				storyFinale_state = (Int32)d.storyFinale_state;
				newIntroA_state = d.newIntroA_state;
				newIntroB_state = d.newIntroB_state;
				newIntroC_state = d.newIntroC_state;
				newIntroD_state = d.newIntroD_state;
				mamoonia_state = (Int32)d.mamoonia_state;
				nullwhere_state = (Int32)d.nullwhere_state;
				cola_A_state = (Int32)d.cola_A_state;
				cola_B_state = (Int32)d.cola_B_state;
				cola_C_state = (Int32)d.cola_C_state;
				cola_D_state = (Int32)d.cola_D_state;
				halloween_state = (Int32)d.halloween_state;
				townProjects_state = (Int32)d.townProjects_state;
				oobletIslands_state = (Int32)d.oobletIslands_state;
				badgetownDay_state = (Int32)d.badgetownDay_state;
				paxDemo_timer = d.paxDemo_timer;
				// A null list is saved as an empty array, not as null, so Load always rebuilds it
				// as a list.
				paxDemo_talkedTo = d.paxDemo_talkedTo == null ? new Int32[0] : new Int32[d.paxDemo_talkedTo.Count];
				for( Int32 i = 0; i < paxDemo_talkedTo.Length; i++ )
					paxDemo_talkedTo[i] = (Int32)d.paxDemo_talkedTo[i];
				eventChain_customBools = d.eventChain_customBools;
				dailyChallenges = sm.GetSavedObjects_FromArray<QuestManager.DailyChallenge>( d.dailyChallenges );
				wildlandsC = sm.GetSaved( d.wildlandsC );
				wildlandsBoxCell = sm.GetSaved( d.wildlandsBoxCell );
				lastColor = d.lastColor;
				unacceptedClubhouseQuests = sm.GetSavedObjects_FromList<QuestStatus>( d.unacceptedClubhouseQuests );
				clubhouseQuestGeneratedDays = d.clubhouseQuestGeneratedDays == null ? null : d.clubhouseQuestGeneratedDays.ToArray();
				usedFindSpots = d.usedFindSpots == null ? null : d.usedFindSpots.ToArray();
				graveSecretFound_whatYear = d.graveSecretFound_whatYear;
				tippytopBecomeActiveAfterSleepCount = d.tippytopBecomeActiveAfterSleepCount;
				oobnetPetitionCompleteAfterSleepCount = d.oobnetPetitionCompleteAfterSleepCount;
				badgetownDayEndDay = d.badgetownDayEndDay;
				badgetownDayStartDay = d.badgetownDayStartDay;
				badgetownDayHasCompletedOnce = d.badgetownDayHasCompletedOnce;
				l_avail = d.licensesAvailableOnDay;

				// Registration has its own try, so a failure here is logged as the end step and is
				// kept apart from a failure while copying fields.
				try
				{
					// SaveThis appends this record to listOfQuestManager, and the index it returns
					// is stored on the source so other records can refer to it.
					d.savedIndex = sm.SaveThis<QuestManager_Save>( SD().listOfQuestManager, this );
					sm.LogSavedFile(source);
				}
				catch(Exception e)
				{
					Debug.LogError("Save error (end): "+e.ToString());
				}
			}
			catch(Exception e)
			{
				Debug.LogError("Save error: "+e.ToString());
			}
		}

		/// <summary>
		/// Restores into the given QuestManager, or into a new one when d is not a QuestManager.
		/// </summary>
		public override void Load(SaveableClass d = null)
		{
			// Makes repeated calls after a successful load do nothing.
			if( isLoaded ) return;
			
			try
			{
				QuestManager g = d as QuestManager;
				if( g == null )
				{
					// QuestManager is a component, so a new GameObject is created to host it
					// rather than constructing the manager directly.
					g = new GameObject().AddComponent<QuestManager>();
				}
				
				NewSaveManager sm = SM();
				NewSaveManager.AllSaveableData saveData = SD();
				
				// Field copying has its own try. If it fails partway, the error is logged and the
				// manager is still registered and given OnLoad with whatever was copied.
				try
				{
					g.quests = sm.GetLoadedObjects_ToList<QuestStatus, QuestStatus_Save>( quests, saveData.listOfQuestStatus );
					g.initializedQuests = sm.GetLoadedObjects_ToList<QuestStatus, QuestStatus_Save>( initializedQuests, saveData.listOfQuestStatus );
					// When the saved array is null, the manager keeps its current list.
					if( customQuestEventLog != null )
					{
						g.customQuestEventLog = new List<String>();
						for( Int32 i = 0; i < customQuestEventLog.Length; i++ )
							g.customQuestEventLog.Add( customQuestEventLog[i] );
					}
					g.halloweenDialogues = halloweenDialogues;
					g.badgetownDayDialogues = badgetownDayDialogues;
					g.portforward_state = (EventChain_PortForward_Legacy.EventState)portforward_state;
					g.portforward2_state = (EventChain_PortForward.EventState)portforward2_state;
					g.dirigible_state = (EventChain_Dirigible.EventState)dirigible_state;
					g.pantsabearHill_state = (EventChain_PantsabearHill.EventState)pantsabearHill_state;
					g.tippyTop_state = (EventChain_TippyTop.EventState)tippyTop_state;
					g.oobnet_state = (EventChain_Oobnet.EventState)oobnet_state;
					g.bungleMine_state = (EventChain_BungleMine.EventState)bungleMine_state;
					g.bungleFactory_state = (EventChain_BungleFactory.EventState)bungleFactory_state;
					g.bungleHQ_state = (EventChain_BungleHQ.EventState)bungleHQ_state;
					g.afterHq_state = (EventChain_AfterHq.EventState)afterHq_state;
					g.storyFinale_state = (EventChain_StoryFinale.EventState)storyFinale_state;
					g.newIntroA_state = newIntroA_state;
					g.newIntroB_state = newIntroB_state;
					g.newIntroC_state = newIntroC_state;
					g.newIntroD_state = newIntroD_state;
					g.mamoonia_state = (EventChain_Mamoonia.EventState)mamoonia_state;
					g.nullwhere_state = (EventChain_NullwhereTrail3.EventState)nullwhere_state;
					g.cola_A_state = (EventChain_Cola_A.EventState)cola_A_state;
					g.cola_B_state = (EventChain_Cola_B.EventState)cola_B_state;
					g.cola_C_state = (EventChain_Cola_C.EventState)cola_C_state;
					g.cola_D_state = (EventChain_Cola_D.EventState)cola_D_state;
					g.halloween_state = (EventChain_HalloweenEvent.EventState)halloween_state;
					g.townProjects_state = (EventChain_TownProjects.EventState)townProjects_state;
					g.oobletIslands_state = (EventChain_OobletIslands.EventState)oobletIslands_state;
					g.badgetownDay_state = (EventChain_BadgetownDay.EventState)badgetownDay_state;
					g.paxDemo_timer = paxDemo_timer;
					// Always replaces the list, producing an empty one when the array is null.
					g.paxDemo_talkedTo = new List<NPCName>();
					for( Int32 i = 0; i < (paxDemo_talkedTo == null ? 0 : paxDemo_talkedTo.Length); i++ )
						g.paxDemo_talkedTo.Add( (NPCName)paxDemo_talkedTo[i] );
					g.eventChain_customBools = eventChain_customBools;
					// The daily challenges come back as an array, which matches how they were
					// saved from an array.
					g.dailyChallenges = sm.GetLoadedObjects_ToArray<QuestManager.DailyChallenge, QuestManagerDailyChallenge_Save>( dailyChallenges, saveData.listOfQuestManagerDailyChallenge );
					g.wildlandsC = sm.GetLoadedObject<WildlandsChallenge, WildlandsChallenge_Save>( wildlandsC, saveData.listOfWildlandsChallenge );
					g.wildlandsBoxCell = sm.GetLoadedObject<InventoryCell, InventoryCell_Save>( wildlandsBoxCell, saveData.listOfInventoryCell );
					g.lastColor = lastColor;
					g.unacceptedClubhouseQuests = sm.GetLoadedObjects_ToList<QuestStatus, QuestStatus_Save>( unacceptedClubhouseQuests, saveData.listOfQuestStatus );
					if( clubhouseQuestGeneratedDays != null )
					{
						g.clubhouseQuestGeneratedDays = new List<Int32>();
						for( Int32 i = 0; i < clubhouseQuestGeneratedDays.Length; i++ )
							g.clubhouseQuestGeneratedDays.Add( clubhouseQuestGeneratedDays[i] );
					}
					if( usedFindSpots != null )
					{
						g.usedFindSpots = new List<String>();
						for( Int32 i = 0; i < usedFindSpots.Length; i++ )
							g.usedFindSpots.Add( usedFindSpots[i] );
					}
					g.graveSecretFound_whatYear = graveSecretFound_whatYear;
					g.tippytopBecomeActiveAfterSleepCount = tippytopBecomeActiveAfterSleepCount;
					g.oobnetPetitionCompleteAfterSleepCount = oobnetPetitionCompleteAfterSleepCount;
					g.badgetownDayEndDay = badgetownDayEndDay;
					g.badgetownDayStartDay = badgetownDayStartDay;
					g.badgetownDayHasCompletedOnce = badgetownDayHasCompletedOnce;
					g.licensesAvailableOnDay = l_avail;
				}
				catch(Exception e)
				{
					Debug.LogError("Load error (2): "+e.ToString());
				}
				
				try
				{
					// loaded and isLoaded are set before OnLoad, so a nested Load on this record
					// during OnLoad returns at the guard.
					loaded = g;
					isLoaded = true;
					
					g.OnLoad();
				}
				catch(Exception e)
				{
					Debug.LogError("Load error (3): "+e.ToString());
				}
			}
			catch(Exception e)
			{
				Debug.LogError("Load error (1): "+e.ToString());
			}
		}
	}
}
