/*
 * Each frame places the foam under the player's x and z at its own fixed height, and scales it by
 * how far the player is below that height.
 */
using UnityEngine;

public class PlayerFoam : MonoBehaviour
{
	[SerializeField]
	private float minScale = 0.1f, maxScale = 1f;

	void Update ()
	{
		if (!Player.HasInstance)
			return;
		var p = Player.instance.transform;
		var other = p.position;
		other.y = transform.position.y;
		transform.position = other;
		float distanceY = other.y - p.position.y;
		// Lerp clamps to 0..1. A player 0.5 below the foam gives the midpoint between the scales;
		// at or above the foam it gives minScale.
		float calculatedScale = Mathf.Lerp (minScale, maxScale, distanceY);
		transform.localScale = Vector3.one * Mathf.Abs (calculatedScale);
	}
}
