/*
 * On Start spawns a random number of wandering creatures for a biome. Each gets cloned stats with
 * randomized accessories, filtered by banned types and topped up with forced types. It also gets
 * an OobWanderController aimed at this spawner's child waypoints and goes into a static list that
 * disabling any spawner clears. CanAlert is a static check on game state timing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class OobWander : MonoBehaviour
{
	[SerializeField] private int amountToSpawnMin = 10;
	[SerializeField] private int amountToSpawnMax = 15;
	[SerializeField] [FormerlySerializedAs("accessories")] private OobletAccessory[] forcedAccessories;
	[SerializeField] private OobletAccessory.AccessoryType[] bannedAccessoryTypes;
	[SerializeField] private OobletAccessory.AccessoryType[] forcedAccessoryTypes;
	[SerializeField] private float idleMin = 5f;
	[SerializeField] private float idleMax = 8f;
	[SerializeField] private Biome biome;

	public static List<Transform> allWanderers = new List<Transform>();

	private OobWanderWaypoint[] waypoints;
	NavMeshHit hit;

	public void FindWaypoints()
	{
		waypoints = GetComponentsInChildren<OobWanderWaypoint>();
	}

	public OobWanderWaypoint GetRandomWaypoint()
	{
		// Needs at least one child waypoint, since an empty array makes the index invalid.
		return waypoints[Random.Range(0, waypoints.Length)];
	}

	private void OnDisable()
	{
		allWanderers.Clear();
	}

	private void Start()
	{
		FindWaypoints();
		// Integer Random.Range excludes the max, so the +1 makes the default range 10 to 15
		// inclusive.
		float spawnAmount = Random.Range(amountToSpawnMin, amountToSpawnMax + 1);
		for (int i = 0; i < spawnAmount; i++)
		{
			OobWanderController ctrl;
			OobletSpecies species = OobletLibrary.RandomOobletForBiome(biome);
			OobletStats stats = OobletLibrary.Get().GetOobletType(species).defaultStats[0];
			// A rejected species decrements i so the loop retries and the spawned count still
			// matches spawnAmount.
			if (species == OobletSpecies.xanaboo || species == OobletSpecies.taterflop)
			{
				//that's as much as we can fit within our existing budget of render time for this many oobs
				i--;
			}
			else
			{
				stats = stats.Clone();
				if (stats.accessories == null)
				{
					stats.accessories = new List<OobletAccessory>();
				}
				if (EventChain_HalloweenEvent.Running())
				{
                    EventChain_HalloweenEvent.ApplyRandomHalloweenAccessory(stats);
				}
				else if (GameManager.FestiveDate())
				{
					stats.RandomizeAccessories(EventLibrary.Get().festiveHerdAccessories, 15);
				}
				else
				{
					stats.RandomizeAccessories();
				}
				// Walking backwards keeps RemoveAt from skipping the next element, and break stops
				// checking an index already removed.
				for (int j = stats.accessories.Count - 1; j >= 0; j--)
				{
					for (int k = 0; k < bannedAccessoryTypes.Length; k++)
					{
						if (stats.accessories[j].type == bannedAccessoryTypes[k])
						{
							stats.accessories.RemoveAt(j);
							break;
						}
					}
				}
				// Each forced type adds one random accessory of that type, but only when none is
				// present.
				for (int l = 0; l < forcedAccessoryTypes.Length; l++)
				{
					bool hasForcedType = false;
					for (int m = 0; m < stats.accessories.Count; m++)
					{
						if (stats.accessories[m].type == forcedAccessoryTypes[l])
						{
							hasForcedType = true;
							break;
						}
					}
					if (!hasForcedType)
					{
						stats.accessories.Add(OobletLibrary.Get().RandomAccessoryOfType(forcedAccessoryTypes[l]));
					}
				}
				ctrl = null;
				// ctrl is set only when the callback runs during SpawnOoblet on an object with an
				// OobletController, and the Init call after the spawn depends on that.
				System.Action<GameObject> callback = delegate(GameObject go)
				{
					OobletController component;
					if (go.TryGetComponent<OobletController>(out component))
					{
                        ctrl = go.AddComponent<OobWanderController>();
                    }
				};
				GameObject wanderer = stats.oobletType.SpawnOoblet(stats, Vector3.zero, Quaternion.identity, callback);
				ctrl.Init(this, idleMin, idleMax);
				wanderer.name = "wandering_" + wanderer.name;
				allWanderers.Add(wanderer.transform);
			}
		}
	}

	internal static bool CanAlert()
	{
		// All three must hold: normal state, and at least 3 s since the last state change and
		// since a modal opened.
		float minTime = 3;
		return ServiceSingleton<GameManager>.I().InNormalState() &&
			ServiceSingleton<GameManager>.I().GetTimeSinceLastStateChange() >= minTime &&
			ServiceSingleton<GameManager>.I().GetTimeSinceModalOpen() >= minTime;
	}                              
}
