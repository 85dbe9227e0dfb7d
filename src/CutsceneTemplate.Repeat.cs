/*
 * Asset describing one cutscene. It holds the dialogue to play, the actors and camera settings it
 * uses, up to two routines named by string to run before the dialogue, and flags for what to do at
 * its start and end. InvolvedNPCs reads only the actors array, so an NPC that is not listed there
 * is not reported as involved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class CutsceneTemplate : ScriptableObject
{
    public DialogueGroup dialogueGroup;
    public GameObject hooks;
    public CameraSetting camA;
    public CameraSetting camIfPlayerTalking;
    public Actor[] actors;
    public CameraSetting[] cameras;
    public string preDialogueRoutine = "";
    public string[] preDialogueRoutine_parameters;
    public string preDialogueRoutine2 = "";
    public string[] preDialogueRoutine2_parameters;

    public float header_beginning;
    public bool preWarmCam;
    [Tooltip("Will use this camera setting instead of the first dialog node")]
    public CameraSetting preWarmCamOverride;
    [Tooltip("Will focus the camera on this target instead of the first dialog node")]
    public string preWarmCamOverrideTarget;
    public bool fo_beginning;
    public bool fi_beginning;
    public MusicTag music;
    public bool clearScene;
    public bool clearCans;
    public bool clearWildOoblets;
    public NPCName firstPersonToTalk;

    public float header_end;
    public bool fo_end;
    public bool fi_end;
    public bool resetEveryoneAtEnd;
    public bool transitionToNormalState;
    public CutsceneTemplate chainedCutscene;
    public float endWaits_0 = 1f;
    public float endWaits_1 = 1f;

    /// <summary>
    /// Returns one entry per actor in array order, so an NPC listed twice appears twice.
    /// </summary>
    public List<NPCName> InvolvedNPCs()
    {
        var involved = new List<NPCName>();
        for (int i = 0; i < this.actors.Length; i++)
        {
            involved.Add(this.actors[i].npc);
        }
        return involved;
    }

    /// <summary>
    /// Serializable so the actor list is stored inside the cutscene asset. startAtHook is kept as a
    /// plain string.
    /// </summary>
    [Serializable]
    public class Actor
    {
        public NPCName npc;
        public string startAtHook;
        public bool noOoblets;
    }
}
