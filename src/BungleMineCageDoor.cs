/*
 * Drives a cage door's open animation and its interaction from the Bungle Mine event chain's
 * state. Awake replays the open trigger once the chain is done. DetermineAction queues Look or
 * Open on the interaction's completeAction for button 0. Open either animates the door and
 * notifies the chain, or speaks a need-key line.
 */
using UnityEngine;

public class BungleMineCageDoor : MonoBehaviour, IInteractable
{
    private void Awake()
    {
        mAnim = GetComponent<Animator>();
        // This restores the opened look on load, since the door does not keep the trigger across
        // scenes.
        if (EventChain_BungleMine.GetES() == EventChain_BungleMine.EventState.done)
        {
            mAnim.SetTrigger(openHash);
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            var es = EventChain_BungleMine.GetES();
            // Before openCageDoor, an unmet Drinsley routes to Look. Otherwise Open is queued
            // until the chain reaches done, after which nothing is queued.
            if (es < EventChain_BungleMine.EventState.openCageDoor && !EventChain_BungleMine.instance.HaveMetDrinsley())
            {
                i.completeAction += Look;
            }
            else if (es < EventChain_BungleMine.EventState.done)
            {
                i.completeAction += Open;
            }
        }
    }
    public void Look(PlayerInteraction i)
    {
        EventChain_BungleMine.instance.DrinsleyMeet();
    }
    public void Open(PlayerInteraction i)
    {
        // On failure the door stays shut and the chain state is unchanged, so the next press tries
        // again.
        if (EventChain_BungleMine.CageDoorCanOpen())
        {
            mAnim.SetTrigger(openHash);
            EventChain_BungleMine.instance.OnCageDoorOpenFirstTime();
        }
        else
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.bungleMineNeedKey, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }
    }


    private int openHash = Animator.StringToHash("open");
    private Animator mAnim;

}
