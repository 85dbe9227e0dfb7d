/*
 * Spawns one ooblet from a template at this object's position and rotation, then forces one of
 * four idle animation sets on it. Before spawning, Go adds a random Halloween accessory while that
 * event runs, or festive accessories on a festive date. Start calls Go when autoGo is set, unless
 * the day filter excludes the current game day. After spawning, NMA removes the NavMeshAgent when
 * navMesh is false, and Go then parents the spawn under this transform with a zero local pose.
 * Generate builds such a spawner from code; its own Start then does the spawning.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System;
using Rewired;


public class JustAnOoblet : MonoBehaviour
{
    public BattleTestHelper.OobletTemplateHelper oob;
    public bool debug;
	public AnimationType animType;

	[ContextMenu("Go")]
	void DebugGo() {
		Go();
	}
    
	void Awake() {
		_transform = transform;
	}

    // Start is called before the first frame update
    void Start()
    {
        // Day filter: the game day modulo 3 must equal day. With day = 1, spawning happens only on
        // days 1, 4, 7 and so on. When day is -1, or there is no GameManager instance, the check
        // is skipped.
        if (ServiceSingleton<GameManager>.instance != null && day != -1 && ServiceSingleton<GameManager>.instance.day % 3 != day) {
			return;
		}
		if (autoGo) {
			Go();
		}
    }

	public void Go() {
		OobletStats o = oob.GetStats();
		// Halloween takes precedence, so at most one kind of seasonal accessory is applied.
		if (EventChain_HalloweenEvent.Running()) {
			EventChain_HalloweenEvent.ApplyRandomHalloweenAccessory(o);
		} else if (GameManager.FestiveDate()) {
			o.RandomizeAccessories(EventLibrary.Get().festiveHerdAccessories);
		}
		// sp holds the spawned object for NMA, for the reparenting below, and for the coroutines.
		sp = o.oobletType.SpawnOoblet(o, _transform.position, _transform.rotation, null);
		
		OobletAnimationGroup idleGrp = null;
		// Any non-negative legacy value overrides here, but only 0 changes anything: it forces
		// DanceIdle. Generate sets 1, which leaves animType at its default, DanceIdle.
		if (idleCollectionIndex >= 0) {
			// bw compatibility
			animType = idleCollectionIndex == 0 ? AnimationType.DanceIdle : animType;
		}

		// idleIndex indexes whichever library list the case selects, so it must be within that
		// list's length.
		switch(animType) {
			case AnimationType.DanceIdle:
			idleGrp = OobletLibrary.Get().danceIdles[idleIndex];
			break;
			case AnimationType.StandardIdle:
			idleGrp = OobletLibrary.Get().standardIdles[idleIndex];
			break;
			case AnimationType.Sitting:
			idleGrp = OobletLibrary.Get().sittingIdles[idleIndex];
			break;
			case AnimationType.LayingDown:
			idleGrp = OobletLibrary.Get().layingIdles[idleIndex];
			break;
		}
		sp.GetComponent<OobletController>().OverrideIdle(idleGrp, 2f); 
		NMA();
		 
		// Without navigation the spawn is pinned to this object, so it moves and turns with it.
		if (!navMesh) {
			sp.transform.parent = _transform;
			sp.transform.localPosition = Vector3.zero;
			sp.transform.localEulerAngles = Vector3.zero;
		}
	}

	public enum AnimationType {
		DanceIdle,
		StandardIdle,
		Sitting,
		LayingDown
	}

	IEnumerator ZoomOnMe () {
		yield return new WaitForSeconds(1);
		CameraLerp.instance.ChangeTarget(transform, false);
		CameraLerp.instance.SwitchState(CameraLibrary.Get().GetCameraSetting("debugZoom"));
	}

	IEnumerator SwitchIdle() {
		yield return new WaitForSeconds(20);
		sp.GetComponent<OobletController>().OverrideIdle(OobletLibrary.Get().danceIdles[4], 2);
		yield return new WaitForSeconds(5);
		sp.GetComponent<OobletController>().OverrideIdle(OobletLibrary.Get().danceIdles[5], 2);
		yield return new WaitForSeconds(5);
		sp.GetComponent<OobletController>().OverrideIdle(OobletLibrary.Get().danceIdles[6], 2);
	}

	void CreateRandom() {
		OobletStats stats = OobletLibrary.Get().GetRandomStarterMobletStats(true, false).RandomizeAccessories(0);
		stats.level = UnityEngine.Random.Range(0, 5);

		sp = stats.oobletType.SpawnOoblet(stats, _transform.position, _transform.rotation, null);
		NMA();
	}

	void NMA() {
		if (!navMesh) {
			NavMeshAgent n = sp.GetComponent<NavMeshAgent>();
			if (n != null) {
				Destroy(n);
			}
		}
	}

    /// <summary>
    /// When false, NMA strips the spawn's NavMeshAgent and Go parents the spawn under this object.
    /// </summary>
    public bool navMesh = true;
    public bool autoGo = true;
	public int day = -1;
	
	/// <summary>
	/// Go is the only reader; see the compatibility mapping there.
	/// </summary>
	[Obsolete("Use animType instead"), Tooltip("Use animType instead")]
	public int idleCollectionIndex = -1;
	public int idleIndex = 2;
	// 0 - dance
	// 1 - standard
	// 2 - sit
	// 3 - laydown

    GameObject sp;
	Transform _transform;

	/// <summary>
	/// Creates a new spawner object named species_rarity at (pos, 0, 0), with a level-1 template.
	/// It is set to spawn without navigation, using idle index 0 of the dance set. Nothing is
	/// spawned until its Start runs.
	/// </summary>
	public static GameObject Generate(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rar, float pos) {
		GameObject newObj = new GameObject();
		JustAnOoblet joa = newObj.AddComponent<JustAnOoblet>();
		joa.oob = new BattleTestHelper.OobletTemplateHelper();
		joa.oob.species = spec;
		joa.oob.level = 1;
		joa.oob.rarity = rar;
		newObj.transform.position = new Vector3(pos, 0, 0);
		joa.idleCollectionIndex = 1;
        joa.idleIndex = 0;
		joa.navMesh = false;
		newObj.gameObject.name = spec.ToString() + "_" + rar.ToString();
		return newObj;
	}
}
