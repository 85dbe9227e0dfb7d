/*
 * Saves a quest reward's item as a reference string, along with its money flag, amount and
 * percent-of-requirements flag, and restores them. Load creates a fresh QuestReward when none is
 * passed in.
 */
using System;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class QuestStatusQuestReward_Save : SaveyDavey
	{
		public String item;
		public Boolean isMoney;
		public Int32 amt;
		public Boolean asPercentOfValueOfRequirements;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			QuestStatus.QuestReward d = source as QuestStatus.QuestReward;
			// GetRef stores the item as a string reference, and LoadRef turns it back into a
			// CollectableItem on load.
			item = GetRef( d.item );
			isMoney = d.isMoney;
			amt = d.amt;
			asPercentOfValueOfRequirements = d.asPercentOfValueOfRequirements;

			// Stores the record's position in listOfQuestStatusQuestReward on the source.
			d.savedIndex = sm.SaveThis<QuestStatusQuestReward_Save>( SD().listOfQuestStatusQuestReward, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			QuestStatus.QuestReward g = d as QuestStatus.QuestReward;
			if( g == null ) g = new QuestStatus.QuestReward();
			
			g.item = (CollectableItem)LoadRef( item );
			g.isMoney = isMoney;
			g.amt = amt;
			g.asPercentOfValueOfRequirements = asPercentOfValueOfRequirements;
			
			loaded = g;
			isLoaded = true;
		}
	}
}
