/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
    public class ArcadeLegsyRunnerPlayerCollider : MonoBehaviour {
    
    }
}
