using UnityEngine;

using Zelo;
using static UnityEngine.Debug;
using TownProjects;
using PromptController;
using Prime31.ZestKit;

using LaundryBear.ServiceLocator;

/// <summary>
/// Chain with no behaviour of its own beyond the WorldEventChain base.
/// </summary>
public class EventChain_NullwhereTrail2 : WorldEventChain
{
    
}
