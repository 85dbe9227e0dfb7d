/*
 * A Unity asset that bundles what one event needs: NPC schedule overrides, assignable dialogue,
 * camera settings, prefabs, cutscenes, triggers, quest templates and items. It also provides
 * lookups into that content. Schedule overrides go through OverrideNPCLocation, which moves an NPC
 * to the scene of its new schedule's current block and records that schedule on its NPCStatus.
 * UnOverrideNPCLocations clears those records again. Lookups by name scan their array in order and
 * return the first match, or null.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Timeline;
using OobSave;
using static OobSave.EventTemplateAssignableDialogue_Save;
[CreateAssetMenu(fileName = "EventTemplate", menuName = "OotInventory/Dialogue/EventTemplate", order = 1)]
public class EventTemplate : ScriptableObject
{
    /// <summary>
    /// One entry pairs an NPC with the schedule to impose on it. An entry with a null schedule is
    /// skipped when overriding but is still cleared when reverting.
    /// </summary>
    [Serializable]
    public class NPCScheduleOverride
    {
        public NPCSchedule schedule;
        public NPCName whom;
    }
    public NPCScheduleOverride[] npcSchedules;
    /// <summary>
    /// Saveable pairing of a dialogue group with an NPC. isImportantInstance is fixed to true, and
    /// saving is handed to EventTemplateAssignableDialogue_Save.
    /// </summary>
    [Serializable]
    public class AssignableDialogue : SaveableClass
    {
        public DialogueGroup dg;
        public NPCName whose;
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance { get { return true; } }
        public void Save(NewSaveManager saveManager)
        {
            (new EventTemplateAssignableDialogue_Save()).Save(saveManager, this);
        }
    }
    public AssignableDialogue[] dialogueGroups2;
    public NPCSchedule[] nonDefaultSchedules;
    public DialogueGroup[] nonDefaultDialogues;
    public CameraSetting[] cameraSettings;
    public GameObject[] prefabs;
    public CutsceneTemplate[] cutscenes;

    public TriggerList triggerList;
    public QuestStatus[] questTemplates;
    public InventoryCell[] items;
    /// <summary>
    /// Assigns the NPCs to a different schedule temporarily
    /// </summary>
    public void OverrideNPCLocations()
    {
        for (int i = 0; i < npcSchedules.Length; i++)
        {
            NPCScheduleOverride modi = npcSchedules[i];
            // Null schedules are skipped here, so those NPCs keep whatever schedule they already
            // had.
            if (modi.schedule != null)
            {
                OverrideNPCLocation(modi.whom, modi.schedule);
            }            
        }
    }
    public static void OverrideNPCLocation(NPCName whom, NPCSchedule sched)
    {        
        NPCStatus ns = NPCStatus.Get(whom);
        // Without a status record the NPC is neither moved nor given the schedule. The error is
        // logged and nothing else changes.
        if (ns == null) { Debug.LogError("Could not get npc status for " + whom.ToString()); return; }
        // Picks the schedule block covering the current time of day and uses its scene, so the NPC
        // is relocated immediately.
        SceneTag scene = sched.GetCurrentBlock(ServiceSingleton<GameManager>.I().timeOfDayInTicks, -111).scene;
        DialogueHandler.I().SetNPCScene(whom, scene);
        ns.currentSchedule = sched;
    }

    /// <summary>
    /// Reverts temporary assign of schedules to NPCs
    /// </summary>

    public NPCStatus[] UnOverrideNPCLocations()
    {
        // Clears the schedule on every listed NPC, including entries whose schedule was null, and
        // returns the statuses it touched. NPCs with no status are logged and left out of the
        // result.
        List<NPCStatus> overrdNpcStatuses = new List<NPCStatus>();
        for (int i = 0; i < npcSchedules.Length; i++)
        {
            NPCStatus ns = NPCStatus.Get(npcSchedules[i].whom);
            if (ns == null) { Debug.LogError("Could not get npc status for " + npcSchedules[i].whom.ToString()); continue; }
            overrdNpcStatuses.Add(ns);
            ns.currentSchedule = null;
        }
        return overrdNpcStatuses.ToArray();
    }
    public void OverrideNonDefault(int index, NPCName whom)
    {
        OverrideNPCLocation(whom, nonDefaultSchedules[index]);
    }

    /// <summary>
    /// Returns null without logging when nothing matches, unlike Cutscene and CameraSetting, which
    /// log an error first.
    /// </summary>
    public DialogueGroup NonDefaultDialogue(string searchFor)
    {
        foreach (DialogueGroup dg in nonDefaultDialogues)
        {
            if (dg.name == searchFor) { return dg; }
        }
        return null;
    }
    public QuestStatus QuestTemplate(string searchFor)
    {
        foreach (QuestStatus dg in questTemplates)
        {
            if (dg.name == searchFor) { return dg; }
        }
        return null;
    }
    public CutsceneTemplate Cutscene(string searchFor)
    {
        foreach (CutsceneTemplate dg in cutscenes)
        {
            if (dg.name == searchFor) { return dg; }
        }
        Debug.LogError($"Failed to find cutscene: {searchFor} in EventTemplate: {this.name}");
        return null;
    }
    public CameraSetting CameraSetting(string searchFor)
    {
        for (int i = 0; i < cameraSettings.Length; i++)
        {
            if (cameraSettings[i].name == searchFor)
            {
                return cameraSettings[i];
            }
        }
        Debug.LogError($"Failed to find CameraSetting: {searchFor} in EventTemplate: {this.name}");
        return null;
    }
}
