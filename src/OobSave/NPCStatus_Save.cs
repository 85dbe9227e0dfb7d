/*
 * Saves and restores one NPC's status, including friendship, dialogue and story progress,
 * schedule, scene, stickers, items and head-swell values. Enums are stored as ints, times and
 * dialogue statuses as ints resolved against listOfOobletsTime and
 * listOfDialogueHandlerDialogueStatus, asset references as GetRef strings, and the story list as a
 * string array. Load fills a given NPCStatus or creates a ScriptableObject instance named from the
 * saved name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class NPCStatus_Save : SaveyDavey
    {
        //prim
        public int npc;//NPCName
        public int friendshipPoints;
        public bool met;
        //reference
        public string overridenPrimaryDialogue;//dg
        public bool canDanceBarn;
        public bool dailyoDoneToday;
        //references
        public int lastTimeSpokenTo_logged;//oob
        public int lastTimeSpokenTo;//oob

        public string[] storyProgress;//list string
        public string currentStoryUuid;
        public int[] dialogueStatuses;//dialogue status

        public int currentScene;

        public int dialogueRunningMode;//dialogue running mode

        public string currentSchedule;//ref
        public int[] stickers;//sticker list
        public bool[] disabledFollowBabies;
        public bool disableFollowBabies;
        public string hanker;//collec
        public bool hankerRecieved;
        public float headSwellFactor;
        public int headSwellTime;
        public int headSwellDay;
        public string heldItem;//collec
        public string name;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as NPCStatus;
            // npc, currentScene and dialogueRunningMode are stored as enum int values and cast
            // back to NPCName, SceneTag and NPCStatus.DialogueRunningMode, so the numbering of
            // those enums must not change for old saves to map correctly.
            npc = (int)_source.npc;
            friendshipPoints = _source.friendshipPoints;
            met = _source.met;
            // A null reference is stored as the literal string "null" without calling GetRef;
            // currentSchedule, hanker and heldItem get the same treatment. Load passes whatever
            // string is stored straight to LoadRef.
            overridenPrimaryDialogue = _source.overridenPrimaryDialogue == null ? "null" : GetRef(_source.overridenPrimaryDialogue);
            canDanceBarn = _source.canDanceBarn;
            dailyoDoneToday = _source.dailyoDoneToday;
            lastTimeSpokenTo_logged = sm.GetSaved(_source.lastTimeSpokenTo_logged);
            lastTimeSpokenTo = sm.GetSaved(_source.lastTimeSpokenTo);
            // ToArray copies the list, and a null list is saved as null.
            storyProgress = _source.storyProgress == null ? null : _source.storyProgress.ToArray();
            currentStoryUuid = _source.currentStoryUuid;
            dialogueStatuses = sm.GetSavedObjects_FromArray<DialogueHandler.DialogueStatus>(_source.dialogueStatuses);
            currentScene = (int)_source.currentScene;
            dialogueRunningMode = (int)_source.dialogueRunningMode;
            currentSchedule = _source.currentSchedule == null ? "null" : GetRef(_source.currentSchedule);
            // stickers and disabledFollowBabies are arrays assigned by reference, not copied, both
            // here and in Load.
            stickers = _source.stickers;
            disabledFollowBabies = _source.disabledFollowBabies;
            disableFollowBabies = _source.disableFollowBabies;
            hanker = _source.hanker == null ? "null" : GetRef(_source.hanker);
            hankerRecieved = _source.hankerRecieved;
            headSwellFactor = _source.headSwellFactor;
            headSwellTime = _source.headSwellTime;
            headSwellDay = _source.headSwellDay;
            heldItem = _source.heldItem == null ? "null" : GetRef(_source.heldItem);
            name = _source.name;
            _source.savedIndex = sm.SaveThis<NPCStatus_Save>(SD().listOfNPCStatus, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {

            if (isLoaded) { return; }
            var m = SM();
            var data = SD();
            var newObj = d as NPCStatus;
            // A new ScriptableObject instance gets its Unity object name right away; name is
            // assigned again near the end, which also covers an existing target.
            if (newObj == null) { newObj = ScriptableObject.CreateInstance<NPCStatus>(); newObj.name = name; }

            newObj.npc = (NPCName)npc;
            newObj.friendshipPoints = friendshipPoints;
            newObj.met = met;
            newObj.overridenPrimaryDialogue = (DialogueGroup)LoadRef(overridenPrimaryDialogue);
            newObj.canDanceBarn = canDanceBarn;
            newObj.dailyoDoneToday = dailyoDoneToday;
            // Both times are looked up in listOfOobletsTime using the ints that GetSaved produced
            // during Save.
            newObj.lastTimeSpokenTo_logged = m.GetLoadedObject<OobletsTime, OobletsTime_Save>(lastTimeSpokenTo_logged, data.listOfOobletsTime);
            newObj.lastTimeSpokenTo = m.GetLoadedObject<OobletsTime, OobletsTime_Save>(lastTimeSpokenTo, data.listOfOobletsTime);
            // With a null stored array, storyProgress on the target is left unchanged; otherwise
            // it is replaced by a new list. For example, an array of three entries yields a
            // List<string> of those three in the same order.
            if (storyProgress != null)
            {
                newObj.storyProgress = new List<string>();
                for (int i = 0; i < storyProgress.Length; i++)
                {
                    newObj.storyProgress.Add(storyProgress[i]);
                }
            }
            newObj.currentStoryUuid = currentStoryUuid;
            newObj.dialogueStatuses = m.GetLoadedObjects_ToArray<DialogueHandler.DialogueStatus, DialogueHandlerDialogueStatus_Save>(dialogueStatuses, data.listOfDialogueHandlerDialogueStatus);
            newObj.currentScene = (SceneTag)currentScene;
            newObj.dialogueRunningMode = (NPCStatus.DialogueRunningMode)dialogueRunningMode;
            newObj.currentSchedule = (NPCSchedule)LoadRef(currentSchedule);
            newObj.stickers = stickers;
            newObj.disabledFollowBabies = disabledFollowBabies;
            newObj.disableFollowBabies = disableFollowBabies;

            newObj.hanker = (CollectableItem)LoadRef(hanker);
            newObj.hankerRecieved = hankerRecieved;
            newObj.headSwellFactor = headSwellFactor;
            newObj.headSwellTime = headSwellTime;
            newObj.headSwellDay = headSwellDay;
            newObj.heldItem = (CollectableItem)LoadRef(heldItem);
            newObj.name = name;
            loaded = newObj;
            isLoaded = true;
        }
    }
}
