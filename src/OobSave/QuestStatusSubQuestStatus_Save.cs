/*
 * Saves and restores a sub-quest's done flag, its initial amount and its manual number as plain
 * values, with no references to resolve.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class QuestStatusSubQuestStatus_Save : SaveyDavey
	{
		public Boolean done;
		public Int32 initialAmt;
		public Int32 manualNum;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			// Skips sources that are already marked as saved.
			if( source.isSaved ) return;
			
			QuestStatus.SubQuestStatus d = source as QuestStatus.SubQuestStatus;
			done = d.done;
			initialAmt = d.initialAmt;
			manualNum = d.manualNum;
			
			// Appends to listOfQuestStatusSubQuestStatus and keeps the returned index on the
			// source.
			d.savedIndex = sm.SaveThis<QuestStatusSubQuestStatus_Save>( SD().listOfQuestStatusSubQuestStatus, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			QuestStatus.SubQuestStatus g = d as QuestStatus.SubQuestStatus;
			// Creates a new SubQuestStatus when d is not one.
			if( g == null ) g = new QuestStatus.SubQuestStatus();
			
			g.done = done;
			g.initialAmt = initialAmt;
			g.manualNum = manualNum;

			loaded = g;
			isLoaded = true;
		}
	}
}
