/*
 * Base behaviour for doors that lead to a scene, giving subclasses NPC hooks to override and
 * access to the entry and exit points. The accessors cast this instance to DoorToScene, so the
 * component must be one.
 */
using UnityEngine;

public class DoorHelper : MonoBehaviour
{
    public SceneTag leadsToScene;

    public virtual void EndJourneySegmentForNPC(NPCJourney journey, NPCController npc)
    {
    }

    public virtual void NPCIsExiting() { }

    public Transform GoIntoHere()
    {
        return ((DoorToScene)this).goIntoHere;
    }
    public Transform EnterFromHere()
    {
        return ((DoorToScene)this).enterFromHere;
    }

    Transform behindEnterFromHere;

    /// <summary>
    /// For any scene but laboratory, this builds a copy of the entry point on first call, moves it
    /// 2 units back along its forward axis, and caches it for later calls.
    /// </summary>
    public Transform BehindEnterFromHere()
    {
        if (leadsToScene == SceneTag.laboratory)
        {
            return EnterFromHere();
        }
        if (behindEnterFromHere == null)
        {
            behindEnterFromHere = HelperMonkey.CopyTransform(EnterFromHere(), true, true, false);
            behindEnterFromHere.position -= behindEnterFromHere.forward * 2f;
        }

        return behindEnterFromHere;
    }
}
