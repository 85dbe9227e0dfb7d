/*
 * A marker component: balls bounce off its object, and crate previews are blocked by it.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
	public class ArcadeHerderBouncyCollider : MonoBehaviour, IArcadeHerderBounce { }
}
