/*
 * Stores which ooblet species and items have been commented on, and today's reactions, for a
 * ReactionaryDialogueLog. Save turns the enum lists into integer arrays and the item list into
 * reference strings. Load always builds fresh lists from them, treating a null array as empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class ReactionaryDialogueLog_Save : SaveyDavey
	{
		public Int32[] commentedOn_oobletSpecies;
		public String[] commentedOn_items;
		public Int32[] reactionsToday;
		
		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if( source.isSaved ) return;
			
			ReactionaryDialogueLog d = source as ReactionaryDialogueLog;
			// A null list becomes an empty array. Otherwise each OobletSpecies is stored as its
			// integer value, for example a list of two species gives an array of length 2.
			commentedOn_oobletSpecies = d.commentedOn_oobletSpecies == null ? new Int32[0] : new Int32[d.commentedOn_oobletSpecies.Count];
			for( Int32 i = 0; i < commentedOn_oobletSpecies.Length; i++ )
				commentedOn_oobletSpecies[i] = (Int32)d.commentedOn_oobletSpecies[i];
			// Items are saved as reference strings through GetRefs_FromList.
			commentedOn_items = GetRefs_FromList<CollectableItem>( d.commentedOn_items );
			// ReactionType values are stored the same way, with null becoming an empty array.
			reactionsToday = d.reactionsToday == null ? new Int32[0] : new Int32[d.reactionsToday.Count];
			for( Int32 i = 0; i < reactionsToday.Length; i++ )
				reactionsToday[i] = (Int32)d.reactionsToday[i];
			
			d.savedIndex = sm.SaveThis<ReactionaryDialogueLog_Save>( SD().listOfReactionaryDialogueLog, this );
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if( isLoaded ) return;
			
			ReactionaryDialogueLog g = d as ReactionaryDialogueLog;
			if( g == null ) g = new ReactionaryDialogueLog();
			
			g.commentedOn_oobletSpecies = new List<OobletSpecies>();
			// The lists are replaced rather than appended to, so any entries already on g are
			// discarded.
			for( Int32 i = 0; i < (commentedOn_oobletSpecies == null ? 0 : commentedOn_oobletSpecies.Length); i++ ) g.commentedOn_oobletSpecies.Add( (OobletSpecies)commentedOn_oobletSpecies[i] );
			g.commentedOn_items = LoadRefs_ToList<CollectableItem>( commentedOn_items );
			g.reactionsToday = new List<DialogueCollection.ReactionType>();
			for( Int32 i = 0; i < (reactionsToday == null ? 0 : reactionsToday.Length); i++ ) g.reactionsToday.Add( (DialogueCollection.ReactionType)reactionsToday[i] );

			loaded = g;
			isLoaded = true;
		}
	}
}
