/*
 * Mirrors a DanceBarnPracticeMatch to and from a save record. The npc enum becomes an int, and the
 * day, time and barn index are copied as they are. Save registers the record in
 * listOfDanceBarnPracticeMatch and keeps the returned index on the source. Load fills the given
 * match or a new one.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class DanceBarnPracticeMatch_Save : SaveyDavey
    {
        public int npc;
        public int untilDay;
        public int untilTime;
        public int barnIndex;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            DanceBarnPracticeMatch se = source as DanceBarnPracticeMatch;

            npc = (int)se.npc;
            untilDay = se.untilDay;
            untilTime = se.untilTime;
            barnIndex = se.barnIndex;

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfDanceBarnPracticeMatch, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            DanceBarnPracticeMatch item = d as DanceBarnPracticeMatch;

            // A null or non-matching argument makes the as-cast yield null, which leads to a
            // freshly constructed match.
            if(item == null) { item = new DanceBarnPracticeMatch(); }

            item.npc = (NPCName)npc;
            item.untilDay = untilDay;
            item.untilTime = untilTime;
            item.barnIndex = barnIndex;

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
