/*
 * Spawns battle visual effects described as data. The asset holds a list of particle entries and
 * one delay shared by all of them. Each entry's Play calls Play_CalculatePosAndOr, which picks a
 * spawn position and rotation from the source and target transforms according to the entry's
 * enums. It then instantiates the prefab, scales it and can recolour it. Play can also register
 * the spawned object with a BattleEffect. PlayWithDelay waits for the entry's delay plus the
 * global delay before playing, and the static particles_optimiz flag swaps every entry to one
 * simple prefab.
 */
using System.Collections;
using UnityEngine;

public class BattleParticles : ScriptableObject
{
	[System.Serializable]
	public class ParticleHelper
	{
		public enum ParticlePosition
		{
			inFrontOfTarget,
			aboveTargetFeet,
			fromSourceInFrontOfTarget,
			inFrontOfSource,
			aboveSourceFeet
		}

		public enum ParticleRotation
		{
			prefabRotation,
			random,
			lookAtTarget,
			identity,
			lookAtSource
		}

		public GameObject prefab;

		public ParticlePosition position;

		public float positionMultiplier = 1f;

		public ParticleRotation rotation;

		public Vector3 rotationOffset;

		public float scaleMultiplier = 1f;

		public float delay;

		public bool doRecolor;

		public Color recolor = Color.white;

		/// <summary>
		/// Static, so setting it switches the prefab for every ParticleHelper at once, not just one
		/// entry.
		/// </summary>
		public static bool particles_optimiz;

		/// <summary>
		/// Both the spawn and the prefabRotation case read through this property, so turning on the
		/// optimisation changes the base rotation as well as the mesh.
		/// </summary>
		public GameObject getPrefab
		{
			get
			{
				if (!particles_optimiz)
				{
					return prefab;
				}
				return BattleLibrary.Get().simplePrefab;
			}
		}

		/// <summary>
		/// Coroutine: it only runs when started with StartCoroutine. For example, a delay of 0.2
		/// and a globalDelay of 0.5 wait 0.7 seconds before spawning.
		/// </summary>
		public IEnumerator PlayWithDelay(Transform source, Transform target, float globalDelay)
		{
			yield return new WaitForSeconds(delay + globalDelay);
			Play(source, target);
		}

		public void Play(Transform source, Transform target, BattleEffect pbe = null)
		{
			GameObject vfx = Play_CalculatePosAndOr(source, target);
			// Registration is skipped when no BattleEffect is passed, so the spawned object is
			// then left unmanaged by any effect.
			if (pbe != null && vfx != null)
			{
				pbe.RegisterVfx(vfx, target);
			}
		}

		public GameObject Play_CalculatePosAndOr(Transform source, Transform target)
		{
			Vector3 position = GetPosition(source, target);
			Quaternion rotation = GetRotation(source, target);
			GameObject spawned = Object.Instantiate(getPrefab, position, rotation);
			// Multiplies the prefab's own scale instead of replacing it, so a prefab scaled
			// (2,2,2) with a multiplier of 0.5 ends up at (1,1,1).
			spawned.transform.localScale *= scaleMultiplier;
			if (doRecolor)
			{
				GraphicsLibrary.RecolourParticles(spawned.transform, recolor);
			}
			return spawned;
		}

		private Vector3 GetPosition(Transform source, Transform target)
		{
			if (position == ParticlePosition.inFrontOfTarget)
			{
				// Subtracting the negated forward vector adds forward. With a target facing
				// (0,0,1) and a multiplier of 2, the effect spawns at target + (0,0,2).
				Vector3 backOffset = target.forward * -1f;
				backOffset *= positionMultiplier;
				return target.position - backOffset;
			}
			if (position == ParticlePosition.aboveTargetFeet)
			{
				return target.position + Vector3.up * positionMultiplier;
			}
			if (position == ParticlePosition.aboveSourceFeet)
			{
				return source.position + Vector3.up * positionMultiplier;
			}
			if (position == ParticlePosition.inFrontOfSource)
			{
				Vector3 backOffset = source.forward * -1f;
				backOffset *= positionMultiplier;
				return source.position - backOffset;
			}
			// fromSourceInFrontOfTarget has no branch of its own and lands here, so it uses the
			// bare source position and ignores positionMultiplier.
			return source.position;
		}

		private Quaternion GetRotation(Transform source, Transform target)
		{
			if (rotation == ParticleRotation.prefabRotation)
			{
				return getPrefab.transform.rotation * Quaternion.Euler(rotationOffset);
			}
			if (rotation == ParticleRotation.lookAtTarget)
			{
				// Points from the source toward the target, so the result depends on both
				// positions and not on either transform's facing.
				return Quaternion.LookRotation(target.position - source.position) * Quaternion.Euler(rotationOffset);
			}
			if (rotation == ParticleRotation.lookAtSource)
			{
				// Only the source is read here: the effect faces opposite the source's forward,
				// and the target plays no part.
				return Quaternion.LookRotation(-source.forward) * Quaternion.Euler(rotationOffset);
			}
			if (rotation == ParticleRotation.random)
			{
				return Random.rotation * Quaternion.Euler(rotationOffset);
			}
			// Identity ends here, and rotationOffset is not applied.
			return Quaternion.identity;
		}

		public Transform FindCenter(Transform of)
		{
			// Looks for a child at the path root/myCenter. If it is absent, the warning is logged
			// and the transform itself is used as the centre.
			Transform center = of.Find("root/myCenter");
			if (center == null)
			{
				Debug.LogWarning(of.gameObject.name + " has no center point defined!");
				return of;
			}
			return center;
		}
	}

	public ParticleHelper[] particles;

	public float globalDelay;
}
