/*
 * Declares an event chain type that adds nothing to WorldEventChain.
 */
using UnityEngine;

using static UnityEngine.Debug;
using TownProjects;
using Prime31.ZestKit;


public class EventChain_NullwhereTrail2 : WorldEventChain
{
    
}
