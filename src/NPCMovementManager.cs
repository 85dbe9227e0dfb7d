/*
 * Runs scripted NPC movement as coroutines. Each NPC is sent to a hook resolved by name under
 * hookRoot, waited on until its controller reports arrival, then attached to that hook and
 * switched to standing. NpcsRunAway staggers the starts, while MultiCharactersRun starts all at
 * once and waits for every one to finish. The instance is created on a new GameObject the first
 * time I() finds none.
 */
using System.Collections;
using UnityEngine;

public class NPCMovementManager : MonoBehaviour
{
    private static NPCMovementManager instance;
    public static NPCMovementManager I()
    {
        if (instance == null)
        {
            instance = new GameObject().AddComponent<NPCMovementManager>();
        }
        return instance;
    }

    public IEnumerator NpcsRunAway(NPCName[] npcs, string hook, GameObject hookRoot)
    {
        for (int i = 0; i < npcs.Length; i++)
        {
            // Each run is started and not awaited, so three NPCs start at 0, 0.25 and 0.5 s, and
            // this coroutine ends 0.5 s after the last start whether or not they have arrived.
            StartCoroutine(NPCRunIn(npcs[i], hook, true, hookRoot));

            yield return new WaitForSeconds(0.25f);
        }

        yield return new WaitForSeconds(0.5f);
    }

    public IEnumerator MultiCharactersRun(NPCName[] npcs, string[] hooks, GameObject hookRoot)
    {
        IEnumerator[] helpers = new IEnumerator[npcs.Length];
        for (int i = 0; i < helpers.Length; i++)
        {
            // hooks[i] pairs with npcs[i], so hooks needs at least as many entries as npcs.
            helpers[i] = NPCRunIn(npcs[i], hooks[i], true, hookRoot);
        }
        CoroutineHelper[] huh = CoroutineHelper.InitArr(helpers, true);
        while (!CoroutineHelper.HelpersDone(huh))
        {
            yield return null;
        }
    }

    public IEnumerator NPCRunIn(NPCName npc, string hook, bool run, GameObject hookRoot = null)
    {
        InteractionHook hk = NewCutsceneSystem.HookFromPrefab(hook, hookRoot);
        NPCController npcc = NPCController.Get(npc);
        // With no controller the wait loop is skipped and the NPC is hooked straight away.
        NPCStatus.Get(npc).standPoint = null;
        if (npcc != null) npcc.WalkToHere(hk.transform, run);
        while (npcc != null && !npcc.ReachedTarget()) { yield return null; }

        HookUsingJustInteractionHook(hk, npc, false, false);
    }

    public static void HookUsingJustInteractionHook(InteractionHook hk, NPCName npc, bool snap = true, bool walk = false)
    {
        WorldEventChain.ManuallyHookNPC(new SceneInfo.StandPoint()
        {
            name = hk.gameObject.name,
            loggedHook_special = hk,
        }, npc, snap, walk);
        if (NPCController.Get(npc) != null)
            NPCController.Get(npc).SwitchState(NPCController.BehaviourType.standing);
    }
}
