/*
 * Declares a two-state event chain that has only a static instance slot and no behavior.
 */
using Minigames;
using UnityEngine;

#pragma warning disable CS0162

public class EventChain_PortForward_Legacy : WorldEventChain
{
    public enum EventState
    {
        arrive,
        collect,
    }

    
    public static EventChain_PortForward_Legacy instance;
}
