/*
 * Stores the progress of one town project: its status and tag as ints, the completion time array,
 * an optional linked quest, a custom status text and a pending trigger time. The quest and the
 * trigger time are stored as numbers from sm.GetSaved and resolved on load through
 * listOfQuestStatus and listOfOobletsTime.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class TownProjectState_Save : SaveyDavey
	{
		public int             status;
		public int             id;
		/// <summary>
		/// Copied by reference in both Save and Load, so the record and the project share one
		/// array.
		/// </summary>
		public int[]         willBeDoneAt;
		public int   associatedQuestIfApplicable;
		public string customStatus;
		public bool waitingToTrigger;
		public int triggerAt;


		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			TownProjectState sc = source as TownProjectState;
			this.status                   = (int)sc.status;
			this.id                       = (int)sc.id;
			this.willBeDoneAt             =      sc.willBeDoneAt;
			// GetSaved turns the QuestStatus reference into the number that Load looks up in
			// listOfQuestStatus.
			this.associatedQuestIfApplicable=sm.GetSaved(sc.associatedQuestIfApplicable);
			this.customStatus             =      sc.customStatus;
			this.waitingToTrigger =          sc.waitingToTrigger;
			// triggerAt is an OobletsTime object, saved as a number like the quest above and
			// resolved through listOfOobletsTime.
			this.triggerAt = sm.GetSaved(sc.triggerAt);

			sc.savedIndex =
			sm.SaveThis<TownProjectState_Save>(SD().listOfTownProjectState, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			TownProjectState sc = d as TownProjectState;
				if (sc == null) sc = new TownProjectState();
			
			NewSaveManager                 sm = SM();
			NewSaveManager.AllSaveableData s  = SD();
			sc.status                    = (TownProjects.TownProjectStatus)this.status;
			sc.id                        = (TownProjects.TownProjectTag)this.id;
			sc.willBeDoneAt              =                                this.willBeDoneAt;
			sc.associatedQuestIfApplicable =sm.GetLoadedObject<QuestStatus, QuestStatus_Save>(this.associatedQuestIfApplicable,s.listOfQuestStatus);
			sc.customStatus              =                                this.customStatus;
			sc.waitingToTrigger =     this.waitingToTrigger;
			sc.triggerAt = sm.GetLoadedObject<OobletsTime, OobletsTime_Save>(this.triggerAt, s.listOfOobletsTime);

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
