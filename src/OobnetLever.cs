/*
 * Handles a signal-tower lever. Each tower value in leverTag2 maps to the event chain or town
 * project that decides whether the lever can be pulled and that receives the pull. Awake sets the
 * handle's angle from the saved tower states, AnimateOn tweens it to the on angle, and isFlipped
 * reads the angle back.
 */
using UnityEngine;
using Prime31.ZestKit;

public class OobnetLever : MonoBehaviour, IInteractable
{
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
            i.completeAction += PullLever;
    }

    public OobnetSignal.Tower leverTag2;
    public Transform handle;
    public string[] FetchHeaders()
    {
        return new string[0];
    }

    /// <summary>
    /// For every tower except badgetown, the lever is usable only while that chain's instance
    /// exists and is in its turn-on state. A tower value with no case is always usable.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        switch (leverTag2)
        {
            case OobnetSignal.Tower.mamoonia:
                return EventChain_Mamoonia.instance != null && EventChain_Mamoonia.GetES() == EventChain_Mamoonia.EventState.inTower_afterCutscene;
            case OobnetSignal.Tower.badgetown:
                return TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsActive();
            case OobnetSignal.Tower.nullwhere:
                return EventChain_NullwhereTrail3.instance != null && EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.defeatedPezboot;
            case OobnetSignal.Tower.portforward:
                return EventChain_PortForward.instance != null && EventChain_PortForward.GetES() == EventChain_PortForward.EventState.turnOn;
            case OobnetSignal.Tower.pantsabearHill:
                return EventChain_PantsabearHill.instance != null && EventChain_PantsabearHill.GetES() == EventChain_PantsabearHill.EventState.turnOn;
            case OobnetSignal.Tower.tippyTop:
                return EventChain_TippyTop.instance != null && EventChain_TippyTop.GetES() == EventChain_TippyTop.EventState.turnOn;
            default: return true;
        }
    }

    public void PullLever(PlayerInteraction i)
    {
        // The switch sound plays before the per-tower dispatch, so it also plays when the
        // badgetown branch returns early.
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().towerFlipSwitch);
        switch (leverTag2)
        {
            case OobnetSignal.Tower.mamoonia:
                // These calls use the chain's instance directly. CanBeInteractedWith checks that
                // this instance is not null for these towers.
                EventChain_Mamoonia.instance.LeverPulled();
                break;
            case OobnetSignal.Tower.badgetown:
                if (!WorldEventChain.GetBool(0)) //dont do anything until scanner done
                    return;

                // The lever passes itself to the town-project chain, which handles the rest of the
                // badgetown sequence.
                EventChain_TownProjects.instance.LeverPulled_Badgetown(this);
                break;
            case OobnetSignal.Tower.nullwhere:
                EventChain_NullwhereTrail3.instance.LeverPulled();
                break;
            case OobnetSignal.Tower.portforward:
                EventChain_PortForward.instance.LeverPulled();
                break;
            case OobnetSignal.Tower.pantsabearHill:
                EventChain_PantsabearHill.instance.LeverPulled();
                break;
            case OobnetSignal.Tower.tippyTop:
                EventChain_TippyTop.instance.LeverPulled();
                break;
        }
    }

    /// <summary>
    /// DeltaAngle folds the stored 0 to 360 angle into the range -180 to 180. For example, -50 is
    /// stored as 310, which folds back to -50 and reads as not flipped, while 50 reads as flipped.
    /// </summary>
    internal bool isFlipped()
    {
        return Mathf.DeltaAngle(0f, handle.localEulerAngles.x) > 0;
    }

    public void AnimateOn()
    {
        //Flip lever
        handle.ZKlocalEulersTo(new Vector3(50, 0f, 0f), 0.5f).setEaseType(EaseType.BackOut).start();
    }

    private void RenderAsOnOrOff(OobnetSignal.Tower t)
    {
        // The saved tower states are indexed by the integer value of the tower enum. The on state
        // shows the handle at 50 degrees and the off state at -50.
        bool state = OobnetSignal.GetTowerStates()[(int)t];
        handle.localEulerAngles = new Vector3(state ? 50 : -50, 0, 0);
    }
    void Awake()
    {
        RenderAsOnOrOff(leverTag2);
    }
}
