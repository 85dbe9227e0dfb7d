/*
 * Gives the intro event chain's trigger list through a static accessor.
 */
using UnityEngine;
using static UnityEngine.Debug;

public class EventChain_NewIntroB : WorldEventChain
{
    public static TriggerList TL()
    {
        return EventLibrary.Get().newIntro_triggers;
    }
}
