/*
 * Asset that describes one cutscene for NewCutsceneSystem to play. It lists the actors and the
 * hook each one starts at inside the hooks prefab, and the dialogue group to play. It also holds
 * flags for clearing the scene, fades and music, the names of coroutines to run before the
 * dialogue with their string parameters, and an optional cutscene to chain after this one.
 * InvolvedNPCs returns the NPCs of this cutscene together with those of its chained cutscene.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "cutscene", menuName = "MyAssets/cutscene", order = 1)]
public class CutsceneTemplate : ScriptableObject
{
    [System.NonSerialized]
    public DialogueGroup dialogueGroupi;

    [System.Serializable]
    public class Actor
    {
        public NPCName npc;
        /// <summary>
        /// Must match the name of an InteractionHook object inside the instantiated hooks prefab.
        /// </summary>
        public string startAtHook;
        public bool noOoblets;
    }

    public Actor[] actors;
    public DialogueGroup dialogueGroup;
    public float dialogueStart;
    [System.NonSerialized] public bool bypassDuplicateCheck;

    public GameObject hooks;

    public bool resetEveryoneAtEnd;
    public bool clearScene;
    public bool clearCans;
    public bool clearWildOoblets;
    public CutsceneTemplate chainedCutscene;

    public bool preWarmCam;
    public CameraSetting preWarmCamOverride;
    public string preWarmCamOverrideTarget;

    public MusicTag music;
    public bool fo_beginning;
    public bool fi_beginning;

    public float endWaits_0;
    public float endWaits_1;

    /// <summary>
    /// Ignored when chainedCutscene is set, because the game then stays in cutscene state when the
    /// dialogue ends.
    /// </summary>
    public bool transitionToNormalState = true;
    public bool fo_end;
    public bool fi_end;

    //what we do when a talk scenario begins -
    // fired because of npc dialogue interaction/utl and stateManager.TransitionState(GameManager.GameState.cutscene);
    public string preDialogueRoutine;
    /// <summary>
    /// The routine named above is started by method name on NewCutsceneSystem, which first copies
    /// these parameters into its routineParameters field; an empty name skips the step.
    /// </summary>
    public string[] preDialogueRoutine_parameters;

    public string preDialogueRoutine2;
    public string[] preDialogueRoutine2_parameters;

    public CameraSetting camA;

    [System.Serializable]
    public class DITAACommandV2
    {
        // || signifies the next command

        public int d;
        public int i;
        public string t;
        public string a;
        public string c;
    }

    public List<DITAACommandV2> commandsUtilityConversions;

    [Space]
    public NPCName firstPersonToTalk;

    /// <summary>
    /// Own actors are added as listed, repeats included, while chained actors are added only if
    /// absent: actors A, B with a chained cutscene of B, C give A, B, C.
    /// </summary>
    public List<NPCName> InvolvedNPCs()
    {
        List<NPCName> res = new List<NPCName>();
        if (actors == null)
        {
            Debug.Log("HONK");
        }
        foreach (var ac in actors)
        {
            res.Add(ac.npc);
        }
        if (chainedCutscene)
        {
            foreach (var ac in chainedCutscene.actors)
            {
                if (res.Contains(ac.npc) == false)
                {
                    res.Add(ac.npc);
                }
            }
        }

        return res;
    }

}
