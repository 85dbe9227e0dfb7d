/*
 * Overrides DoorAction for the wilds project so that it returns false for every door, including
 * the one into badgetownWilds.
 */
using UnityEngine;

public class TP_EventHandler_Wilds : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.badgetownWilds)
            return false;

        var status = Status();

        return false;
    }
}
