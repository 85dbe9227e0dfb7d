/*
 * Converts an EventTemplate.AssignableDialogue to a save record and back. The dialogue group
 * travels as a string reference through GetRef and LoadRef, and whose travels as the int value of
 * its NPCName. Save skips sources already saved and keeps the index from SaveThis on the source;
 * Load fills the given object or a new one.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class EventTemplateAssignableDialogue_Save : SaveyDavey
    {
        public string dg;
        public int whose;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            EventTemplate.AssignableDialogue se = source as EventTemplate.AssignableDialogue;

            //lists
            #region Lists
            dg = GetRef(se.dg);
            //o
            #endregion


            //vars 
            #region Vars
            whose = (int)se.whose;
            //o
            #endregion

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfEventTemplateAssignableDialogue, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            EventTemplate.AssignableDialogue item = d as EventTemplate.AssignableDialogue;

            if(item == null) { item = new EventTemplate.AssignableDialogue(); }


            //Lists
            #region Lists
            item.dg = (DialogueGroup)LoadRef(dg);
            //o
            #endregion

            //Vars
            #region Vars
            item.whose = (NPCName)whose;
            //o
            #endregion

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
