/*
 * Walks an NPC up to a door's entry point, opens the door for 4 seconds, walks it to the inside
 * point and then removes it. A watchdog coroutine runs alongside, ending the routine early if 10
 * unscaled seconds pass without the shared start time being reset; each step resets that time.
 * Completion destroys the NPC with its ooblets, ends the journey segment when one is set, and
 * destroys this component. The shop variant walks the same path but never calls completion itself,
 * so only the watchdog ends it.
 */
using UnityEngine;
using System.Collections;

public class DoorOpener_NPC : MonoBehaviour
{
    float routineTimer_timeBegan;

    public static DoorOpener_Player lastDoorInteractedWith;

    NPCController npc;
    NPCJourney journey;

    public SceneTag leadsToScene => GetComponent<DoorToScene>().leadsToScene;
    public Transform goIntoHere => GetComponent<DoorToScene>().goIntoHere;
    public Transform enterFromHere => GetComponent<DoorToScene>().enterFromHere;

    public IEnumerator FullOpenRoutine_NPC(NPCController npc, NPCJourney journey)
    {
        this.npc = npc;
        this.journey = journey;

        StartCoroutine(TimeOutCheck());

        yield return StartCoroutine(TimeoutRoutine(MoveToEnterFromHere()));
        GetComponent<DoorToScene>().OpenDoors(4f);
        yield return StartCoroutine(TimeoutRoutine(MoveInside()));
        RoutineComplete();
    }

    public IEnumerator FullOpenRoutine_ShopNPC(NPCController npc)
    {
        this.npc = npc;

        StartCoroutine(TimeOutCheck());

        yield return StartCoroutine(TimeoutRoutine(MoveToEnterFromHere()));
        GetComponent<DoorToScene>().OpenDoors(4f);
        yield return StartCoroutine(TimeoutRoutine(MoveInside()));
    }

    IEnumerator TimeOutCheck()
    {
        // Unscaled time keeps the timeout running even when the game's time scale is slowed or
        // zero.
        routineTimer_timeBegan = Time.unscaledTime;
        while (true)
        {
            if ((Time.unscaledTime - routineTimer_timeBegan) > 10f)
            {
                RoutineComplete();
                yield break;
            }
            yield return null;
        }
    }


    void RoutineComplete()
    {
        // Stops the watchdog and any walk still in progress before the NPC is destroyed.
        StopAllCoroutines();
        npc.DestroySelfAndOoblets();
        if (journey != null)
        {
            journey.EndSegment(npc);
        }
        Destroy(this);
    }

    IEnumerator TimeoutRoutine(IEnumerator Routine)
    {
        // Resetting the start time here gives each step its own 10-second budget instead of one
        // budget for the whole routine.
        routineTimer_timeBegan = Time.unscaledTime;
        yield return StartCoroutine(Routine);
    }

    IEnumerator MoveToEnterFromHere()
    {
        npc.DontAllowInteraction();
        npc.agentDriver.NoAvoidance();
        if (npc != null)
        {
            npc.agentDriver.CancelDestination();
        }
        npc.WalkToHere(enterFromHere, false, true);
        while (!npc.agentDriver.ReachedTarget())
        {

            yield return null;
        }
    }

    IEnumerator MoveInside()
    {
        // WaitForSeconds runs on scaled time, unlike the watchdog's unscaled clock.
        yield return new WaitForSeconds(0.25f);
        npc.WalkToHere(goIntoHere, false, true);
        while (!npc.agentDriver.ReachedTarget())
        {
            yield return null;
        }
    }
}
