/*
 * Holds two spawn weights: the first is returned in the default game mode and the second
 * otherwise.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Minigames.ArcadeLegsyRunner
{
	public class ArcadeLegsyRunner_SpawnableObj : MonoBehaviour 
	{
		[FormerlySerializedAs("probability")] 
		public int probabilityA = 1;
		public int probabilityB = 1;
		public int GetSpawnProbability()
		{
			if (ArcadeLegsyRunnerManager.IsDefaultGameMode())
			{
				return probabilityA;
			}
			return probabilityB;
		}
	}
}
