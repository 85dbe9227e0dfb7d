/*
 * Saves and restores a DialogueHandler.DialogueStatus, copying its node and keeping its dialogue
 * group as a string reference. Each stage sits in a try/catch that logs through Debug.LogError
 * with a label ("source", "end", "1" to "3") instead of throwing. A failure therefore leaves a
 * partly filled record or object behind rather than stopping the surrounding save or load.
 */
using UnityEngine;
using static DialogueHandler;

namespace OobSave
{
    [System.Serializable]
    public class DialogueHandlerDialogueStatus_Save : SaveyDavey
    {
        public int node;
        public string dg;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            try {if (source.isSaved) { return; }}
            catch(System.Exception E){Debug.LogError("Save error (source): " + E);}

            try 
			{
                DialogueHandler.DialogueStatus se = source as DialogueHandler.DialogueStatus;

                //vars 
                node = se.node;
                dg = GetRef(se.dg);

                //o
                try {se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfDialogueHandlerDialogueStatus, this);
                    sm.LogSavedFile(source);}
                catch(System.Exception E){Debug.LogError("Save error (end): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Save error: " + E);}
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            try {DialogueHandler.DialogueStatus item = d as DialogueHandler.DialogueStatus;

			if(item == null) { item = new DialogueHandler.DialogueStatus(); }


            try {//Vars
                item.node = node;
                item.dg = (DialogueGroup)LoadRef(dg);
            }
            catch(System.Exception E){Debug.LogError("Load error (2): " + E);}

            try {
                //MUST BE AT END
                loaded = item;
                isLoaded = true;

                // Runs after loaded and isLoaded are set, even when the field copy above threw and
                // was logged, so OnLoad may see an object with only some fields restored.
                item.OnLoad();}
            catch(System.Exception E){Debug.LogError("Load error (3): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Load error (1): " + E);}
        }
    }
}
