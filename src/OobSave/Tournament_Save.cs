/*
 * Saves a tournament's state array, opponent list, loss flag and ooblets. Opponents are enum
 * values stored as ints in a fresh array, and ooblets become numbers into listOfOobletStats.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class Tournament_Save : SaveyDavey
	{
		public bool isNotNull;
		public int[] state;
		public int[] battleWhom;
		public bool lostABattle;
		public int[] ooblets;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			Tournament sc = source as Tournament;
			this.isNotNull = sc.isNotNull;
			this.state = sc.state;
			// A null opponent array is saved as empty; two opponents give int[2] holding each
			// name's int value.
			this.battleWhom = sc.battleWhom == null ? new int[0] : new int[sc.battleWhom.Length];
				for (int i = 0; i < this.battleWhom.Length; ++i)
					this.battleWhom[i] = (int)sc.battleWhom[i];
			this.lostABattle = sc.lostABattle;
			this.ooblets = sm.GetSavedObjects_FromArray<OobletStats>(sc.ooblets);
 
			sc.savedIndex =
			sm.SaveThis<Tournament_Save>(SD().listOfTournament, this);
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			Tournament sc = d as Tournament;
				if (sc == null) sc = new Tournament();
			sc.isNotNull = this.isNotNull;
			// state is shared by reference between record and tournament rather than copied.
			sc.state = this.state;
			// Each stored int is cast back to NPCName in the order it was saved.
			sc.battleWhom = new NPCName[this.battleWhom.Length];
				for (int i = 0; i < sc.battleWhom.Length; ++i)
					sc.battleWhom[i] = (NPCName)this.battleWhom[i];
			sc.lostABattle = this.lostABattle;
			sc.ooblets = SM().GetLoadedObjects_ToArray<OobletStats, OobletStats_Save>(this.ooblets, SD().listOfOobletStats);

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
