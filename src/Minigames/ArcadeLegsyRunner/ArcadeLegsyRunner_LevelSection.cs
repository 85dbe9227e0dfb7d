/*
 * Scrolls a track section toward negative z at the manager's move speed every frame, and asks the
 * manager to remove the section once it has passed behind.
 */
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
	public class ArcadeLegsyRunner_LevelSection : MonoBehaviour 
	{
		private const float Z_SCREEN_OFFSET = -10f;
		
		[SerializeField]
		public float length;
		public Transform connectorTr;
		
		public float GetHalfLength()
		{
			return length * 0.5f;
		}

		/// <summary>
		/// Treats the transform position as the section's centre.
		/// </summary>
		public float GetEndZPos()
		{
			return (transform.position.z + GetHalfLength());
		}

		private void Update()
		{
			transform.Translate(Vector3.back * ArcadeLegsyRunnerManager.instance.GetMoveSpeed() * Time.deltaTime);
			// A section of length 20 is removed at z -31, because -31 + 20 = -11 is below -10.
			if (transform.position.z + length < Z_SCREEN_OFFSET)
			{
				ArcadeLegsyRunnerManager.instance.RemoveLevelSection(this);
			}
		}
	}
}
