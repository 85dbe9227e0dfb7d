/*
 * Creates and drives pickups placed in a scene from RegionLog.StaticPickupData records. The static
 * Spawn works out position and rotation and builds a GameObject. The private Spawn then stores the
 * record and attaches a mesh child, optional sparkles and an Interactable that points back here.
 * On interaction, DetermineAction wires callbacks onto the PlayerInteraction by pickup type:
 * single-press pickups for items and trash, and three-tap repeat actions for branches, rocks and
 * bones. The collecting paths end in ConsumeItem, which drops the record from the current scene's
 * RegionLog and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Stats;

/// <summary> Pickups that are baked into the map, on spawn, at scene load. </summary>
public class StaticPickup : MonoBehaviour, IInteractable, IRepeatActionHelper {
	/// <summary>
	/// Unity does not serialize this field. Only the private Spawn assigns it, and GetMesh, Item
	/// and ConsumeItem read it afterwards.
	/// </summary>
	[System.NonSerialized]
	private RegionLog.StaticPickupData pickupData;
	public RegionLog.StaticPickupData Data { get { return pickupData; }}

    /// <summary>
    /// Repeat-action state for IRepeatActionHelper. The SetupAction methods set tapRequirement to 3
    /// through GetRepeatActionHelper, and RepeatActionLerpHelper.Lerp is handed this component
    /// every Update.
    /// </summary>
    public int timesTapped { get; set; }
    public int tapRequirement { get; set; }
    public float lastTap { get; set; }
    public float timesTapped_lerp { get; set; }

	/// <summary>
	/// The first child of this object, which is the mesh built in Spawn. ShakeyJakey_R caches it
	/// lazily and may reparent it to the player's hand.
	/// </summary>
	private Transform branch;

	public bool CanBeInteractedWith() { return true; }

	public string[] FetchHeaders() {
        return new string[] {};
    }

    public void Display() {
        GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Hooked records ignore the stored pos and rot. Their position comes from the scene's growth
    /// hook at index p.hook, and their yaw is a random whole degree from 0 to 359, except that one
    /// growth preset gets a fixed yaw.
    /// </summary>
    public static void Spawn(RegionLog.StaticPickupData p, SceneInfo si) {
		Vector3 pos = p.pos;
		Quaternion rot = Quaternion.Euler(p.rot);

		if(p.useHook) {
			pos = si.growthHooks[p.hook].position;
			rot = Quaternion.Euler(new Vector3(0f, (float)Random.Range(0, 360), 0f));
			if(si.growthHooks[p.hook].newType == SceneDataLibrary.GrowthPreset.mamooniaCactus) {
				rot = Quaternion.Euler(new Vector3(0f, -146.787f, 0f));
			}
		}
		// The component is added before the instance Spawn runs, because that method sets the
		// transform and fields of this new object.
		GameObject go = new GameObject("StaticPickup");
		StaticPickup sp = go.AddComponent<StaticPickup>();
		p.DebugSet(sp);
		sp.Spawn(p, pos, rot);
	}

    /// <summary>
    /// Gives go a sparkle prefab and a sparkle sound, both parented to go so they follow it. Items
    /// whose referenceUUID matches one of the listed values get the sparkle light disabled; a null
    /// item keeps the light.
    /// </summary>
    public static void SparkleItem(GameObject go, OobletsItem item) {
        bool noPointLight = false;
        if (item != null) {
            if (item.referenceUUID == "37591f8f8ce3ee0478be7184ce2ffc26")
            { noPointLight = true; }

            else if (item.referenceUUID == "0c83ade8f73779846a848d2f84bbc9c8"
                  || item.referenceUUID == "7333deb21c7dd4b43abcc8a06104ed22"
                  || item.referenceUUID == "e5ffd1ae959dcae4e8acedadada84b48")
            { noPointLight = true; }
        }

        var ae = Instantiate(AudioLibrary.Get().sparkleSound);
        GameObject sparkles = Instantiate(DataLibrary.Get().sparklePrefab, go.transform);
        DisablePointLightIfApplicable(noPointLight, sparkles);
        // The sound is placed at go's position before parenting, so it sits on the pickup.
        ae.transform.position = go.transform.position;
        ae.transform.parent = go.transform;
    }

    private void Spawn(RegionLog.StaticPickupData p, Vector3 pos, Quaternion rot) {
		transform.position = pos;
		transform.rotation = rot;

		bool sparkle = false;
		pickupData = p;
		// pickupData has to be assigned before GetMesh runs, because GetMesh's justItem case reads
		// pickupData.item.
		Mesh meshToUse = GetMesh(pickupData.pickupType);
		// Only plain item pickups can sparkle, and only when the item carries the preciousOrRare
		// tag; branches, rocks, trash and bones never do.
		if(p.pickupType == RegionLog.StaticPickupData.PickupType.justItem) {
			if(p.item.IsTaggedAs(ItemTag.preciousOrRare))
            { sparkle = true; }
		}

		GameObject m = HelperMonkey.MakeMesh(meshToUse, null);
		// Passing false keeps the mesh's local transform, so it sits at this object's origin with
		// its rotation. As the first child, it is what ShakeyJakey_R later finds with GetChild(0).
		m.transform.SetParent(transform, false);

        // A failure while sizing from the renderer is logged and swallowed, so the pickup still
        // gets its sparkles and Interactable.
        try {
            MeshRenderer mr;
            if (m.TryGetComponent(out mr))
            { p.SetSize(mr); }
        } catch (System.Exception e) { 
            Debug.LogError( "could not set size of p"); 
            Debug.LogError( e ); 
        }

        if(sparkle) {
            SparkleItem(m, pickupData.item);
        }

        // interactor is assigned before Init runs, pointing player interaction back at this
        // component. Layer 0 is set last.
        Interactable i = gameObject.AddComponent<Interactable>();
        i.interactor = this;
        i.Init();
        gameObject.layer = 0;
    }

    /// <summary> Default sparkle prefab has a light. Some things need to not have light. </summary>
    private static void DisablePointLightIfApplicable(bool noPointLight, GameObject sparkles) {
        // GetComponentInChildren searches the whole sparkle hierarchy but disables only the first
        // active Light it finds.
        if (noPointLight) {
            Light light = sparkles.GetComponentInChildren<Light>();
            if (light != null) {
                light.enabled = false;
            }
        }
    }
	
	/// <summary>
	/// Per-tap feedback for rocks: a rock prop render, a ground puff half a unit above tr and the
	/// shared repeat-action sound. The final tap then plays the B sound, and earlier taps play the
	/// A sound.
	/// </summary>
	public static void SmashRockSoundAndEffects(bool finalTap, Transform tr) {
		PropJoint.Get().RenderThis( GraphicsLibrary.Get().rock,
									GraphicsLibrary.Get().rockTime, 
									GraphicsLibrary.Get().rockScale, true );

        GameObject groundPuff = GameObject.Instantiate(GraphicsLibrary.Get().groundPuff_forRock, tr.position + Vector3.up * .5f, Quaternion.identity);

        ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().repeatActionSound );	
		if( finalTap ) ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().rockB );	
		else           ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().rockA );	
	}

	/// <summary>
	/// Same pattern as SmashRockSoundAndEffects, but without the prop render and with the puff at
	/// tr's exact position. Bone taps use it too.
	/// </summary>
	internal static void SnapBranchSoundAndEffects(bool finalTap, Transform tr) {
		GameObject groundPuff = GameObject.Instantiate(GraphicsLibrary.Get().groundPuff_forRock, tr.position, Quaternion.identity);
		
		ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().repeatActionSound );	
		if( finalTap ) ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().snapBranchB );	
		else           ServiceSingleton<AudioManager>.I().PlaySequence( AudioLibrary.Get().snapBranchA );	
	}

	/// <summary>
	/// Trash, branches and rocks pick a random mesh from their library array; Random.Range with an
	/// int maximum excludes that maximum, so every index can be chosen. justItem uses the item's
	/// wild mesh, halloweenBone gets null, and any other type falls back to a random trash mesh.
	/// </summary>
	public Mesh GetMesh(RegionLog.StaticPickupData.PickupType pickUpType) {
		switch(pickUpType) {
			case RegionLog.StaticPickupData.PickupType.trash:
				return ItemLibrary.Get().trashMeshes[Random.Range(0, ItemLibrary.Get().trashMeshes.Length)];
			case RegionLog.StaticPickupData.PickupType.fallenBranch:
				return ItemLibrary.Get().fallenTreeBranches[Random.Range(0, ItemLibrary.Get().fallenTreeBranches.Length)];
			case RegionLog.StaticPickupData.PickupType.nurnyRock:
				return ItemLibrary.Get().rocks[Random.Range(0, ItemLibrary.Get().rocks.Length)].mesh;
			case RegionLog.StaticPickupData.PickupType.justItem:
				return pickupData.item.GetWildMesh();
			case RegionLog.StaticPickupData.PickupType.halloweenBone:
				return null;
		}
		return ItemLibrary.Get().trashMeshes[Random.Range(0, ItemLibrary.Get().trashMeshes.Length)];
	}

	/// <summary>
	/// Advances the repeat-action interpolation every frame using the tap fields above.
	/// </summary>
	public void Update() {
        RepeatActionLerpHelper.Lerp(this);        
	}

    /// <summary>
    /// Only attaches callbacks, animation, delay and energy cost. It leaves i untouched when
    /// pickups are toggled off outside SceneTag.bungleMine, when btnPress is non-zero, or for a
    /// halloween bone while the event is missing or disabled.
    /// </summary>
    public void DetermineAction(PlayerInteraction i) {
        // System toggle will not allow any picking up
        if( !SystemToggle.Get().pickupStuff &&
             ServiceSingleton<GameManager>.I().currentScene != SceneTag.bungleMine ) return;

        if( i.btnPress != 0 ) return; // TOGGLE ACTIONS NO WORK
        
        switch(pickupData.pickupType) {
            case RegionLog.StaticPickupData.PickupType.justItem:
                // When the inventory has room, completion hands the item over after a 0.4 second
                // delay; otherwise completion only shows the inventory-full thought.
                if(InventoryManager.PlayerInv().CanAcceptItem(Item(), 1)) {
                    i.animationTag = "plant";
                    i.completeAction += ConsumeItemByPlayer;
                    i.SetDelay(0.4f);
                    i.energyCost = JobLibrary.Get().energyCost_harvest;
                }
                else {
                    i.completeAction += CantGet;
                }
                break;
            // Branches, rocks and bones use a three-tap repeat action. The tap handler plays
            // feedback on each tap and schedules the reward on the final tap, while the
            // completeAction handlers do nothing.
            case RegionLog.StaticPickupData.PickupType.fallenBranch:
                i.completeAction += GivePlanklets;
                i.tapAction += GivePlanklets_Tap;

                SetupAction_Branch(i);
                break;
            case RegionLog.StaticPickupData.PickupType.nurnyRock:
                i.completeAction += GiveRocks;
                i.tapAction += GiveNurnies_Tap;

                SetupAction_Rock(i, true);
                break;
            case RegionLog.StaticPickupData.PickupType.trash:
                DetermineAction_Trash(i);
                break;
            case RegionLog.StaticPickupData.PickupType.halloweenBone:
                if( EventChain_HalloweenEvent.instance == null ||
                                    ! EventChain_HalloweenEvent.instance.TwizzlerEnabled()
                                    ) return;
                i.completeAction += GiveBones;
                i.tapAction += GiveBones_Tap;

                SetupAction_Bone(i);
                break;
        }
    }

    /// <summary>
    /// True once the interaction has finished or the hold was cancelled. ShakeyJakey_R uses it to
    /// decide whether the branch moves to the hand.
    /// </summary>
    private bool NoInteraction(PlayerInteraction i) {
        if(i.interactionComplete || i.holdWasCancelled)
        { return true; }
        return false;
    }

    /// <summary>
    /// Puts the branch back under this pickup with zero local position and rotation, undoing the
    /// move to the hand.
    /// </summary>
    private void CancelShake() {
        branch.parent = transform;
        branch.localEulerAngles = Vector3.zero;
        branch.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Coroutine started by TestA. After 1.2 seconds, if the interaction is still live, the branch
    /// moves into the player's hand and is checked each frame until the interaction completes or is
    /// cancelled; CancelShake then returns it.
    /// </summary>
    private IEnumerator ShakeyJakey_R(PlayerInteraction i) {
        if(branch == null)
        { branch = transform.GetChild(0); }

        yield return new WaitForSeconds(1.2f);
        if(NoInteraction(i)) { CancelShake(); yield break; }

        branch.parent = Player.instance.hand;
        branch.localPosition = Vector3.zero;
        branch.localEulerAngles = Vector3.zero;

        while(!i.interactionComplete && (!i.holdWasCancelled)) {
            yield return null;
        }
        CancelShake();
    }

    public void TestA(PlayerInteraction i) {
        StartCoroutine(ShakeyJakey_R(i));
    }

    /// <summary>
    /// Static so it can configure an interaction without an instance: three taps, repeat mode, the
    /// snap animation and the snap energy cost.
    /// </summary>
    public static void SetupAction_Branch(PlayerInteraction i) {
        i.GetRepeatActionHelper().tapRequirement = 3;
        i.repeatAction = true;
        i.animationTag = PlayerAnimationLibrary.Get().snapBranch;
        i.energyCost = JobLibrary.Get().energyCost_snapBranch;
    }

    /// <summary>
    /// quicker picks the rocksmsh2 animation tag over rocksmsh, and DetermineAction always passes
    /// true.
    /// </summary>
    public static void SetupAction_Rock(PlayerInteraction i, bool quicker) {
        i.GetRepeatActionHelper().tapRequirement = 3;
        i.repeatAction = true;
        i.animationTag = quicker ? "rocksmsh2" : "rocksmsh";
        i.energyCost = JobLibrary.Get().energyCost_snapBranch;
    }

    public static void SetupAction_Bone(PlayerInteraction i) {
        i.GetRepeatActionHelper().tapRequirement = 3;
        i.repeatAction = true;
        i.animationTag = "digBones";
        i.energyCost = JobLibrary.Get().energyCost_halloweenDigBones;
    }

    /// <summary>
    /// Trash stays inert until the legacy cleanup-trash town project is active, seen or further
    /// along. After that it works like an item pickup, checking room for one trash item.
    /// </summary>
    public void DetermineAction_Trash(PlayerInteraction i) {
        if( !TownProjectState.Get(TownProjects.TownProjectTag.legacy_cleanupTrash, true)
                     .IsActiveSeenOrMore() ) {
            return;
        }

        if (!InventoryManager.PlayerInv().CanAcceptItem(Item(), 1)) {
            i.completeAction += CantGet;
        }
        else {
            i.animationTag = PlayerAnimationLibrary.Get().pickupTrashAnimation;
            i.SetDelay(0.4f);
            i.completeAction += CollectTrash;

            i.energyCost = JobLibrary.Get().energyCost_harvest;
        }
    }

    /// <summary>
    /// Completion handler for trash: gives TrashItem, plays the harvest sound, logs one
    /// cleanedUpTrash action, then removes the pickup.
    /// </summary>
    public void CollectTrash(PlayerInteraction i)
    {
        InventoryManager.PlayerInventoryGetItem(FullItemLibrary.Get().GetItem("TrashItem"), true);

        AudioLibrary.Get().harvest.PlayRandom();
        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.cleanedUpTrash, 1);

        ConsumeItem();
    }

	/// <summary>
	/// Maps the pickup type to what the player receives. justItem, halloweenBone and any other type
	/// return the record's own item.
	/// </summary>
	public CollectableItem Item() {
		switch(pickupData.pickupType) {
			case RegionLog.StaticPickupData.PickupType.fallenBranch:
				return FullItemLibrary.Get().GetItem("planklet");
				
			case RegionLog.StaticPickupData.PickupType.nurnyRock:
				return ItemLibrary.Get().nurny as CollectableItem;

			case RegionLog.StaticPickupData.PickupType.trash:
				return FullItemLibrary.Get().GetItem("TrashItem");
				
            default:
		        return pickupData.item;
		}
	}

	/// <summary>
	/// Unity defers Destroy to the end of the frame, so Item() still reads pickupData after
	/// ConsumeItem. Only justItem pickups are logged as forageables for the current region, with
	/// the same wild quantity that was given.
	/// </summary>
	public void ConsumeItemByPlayer(PlayerInteraction i = null) {
        AudioLibrary.Get().harvest.PlayRandom();
        InventoryManager.PlayerInventoryGetItem(Item(), true, quantity: Item().WildQuantity());
		ConsumeItem();

        bool pickupIsWildForageable = pickupData.pickupType == RegionLog.StaticPickupData.PickupType.justItem;
        if ( pickupIsWildForageable ) {
            ManagerSingleton<Stats.Statistics>.I().LogForageable_CurRegion(Item().WildQuantity(), Item());
        }
	}

	// This goes through when wildlands logs in.
	public void GiveRocks(PlayerInteraction i = null) {
    }
	
	// This goes through when wildlands logs in.
	public void GivePlanklets(PlayerInteraction i = null) {
    }

	/// <summary>
	/// On the final tap, the reward is handed to InputController.FinalTapWait as
	/// GivePlanklets_FinalTap rather than run at once.
	/// </summary>
	public void GivePlanklets_Tap(PlayerInteraction i, bool finalTap) {
		SnapBranchSoundAndEffects(finalTap, transform);

		if(finalTap)
		    ManagerSingleton<InputController>.I().FinalTapWait(GivePlanklets_FinalTap, this);
	}

	public void GiveNurnies_Tap(PlayerInteraction i, bool finalTap) {
        SmashRockSoundAndEffects(finalTap, transform);

		if(finalTap) 
            ManagerSingleton<InputController>.I().FinalTapWait(GiveNurnies_FinalTap, this);
	}

    /// <summary>
    /// Removes the pickup and bursts five planklets from half a unit above it, instead of adding
    /// them to the inventory directly.
    /// </summary>
    private void GivePlanklets_FinalTap() {
	    ConsumeItem();
		PickupSpawner.I().ItemExplosion_New(Item(), 5, transform.position + Vector3.up * 0.5f, 0.55f, SceneTag.notApplicable, wild: true);
    }
	
    private void GiveNurnies_FinalTap() {
	    ConsumeItem();
		PickupSpawner.I().ItemExplosion_New(Item(), 5, transform.position + Vector3.up * 0.5f, 0.55f, SceneTag.notApplicable, wild: true);
    }

    /// <summary> This goes through when wildlands logs in. </summary>
    public void GiveBones(PlayerInteraction i = null) { }

    public void GiveBones_Tap(PlayerInteraction i, bool finalTap) {
		SnapBranchSoundAndEffects(finalTap, transform);

		if(finalTap) 
            ManagerSingleton<InputController>.I().FinalTapWait(GiveBones_FinalTap, this);
	}

    /// <summary>
    /// Bones burst the item's WildQuantity rather than a fixed five.
    /// </summary>
    private void GiveBones_FinalTap() {
	    ConsumeItem();
		PickupSpawner.I().ItemExplosion_New(Item(), Item().WildQuantity(), transform.position + Vector3.up * 0.5f, 0.55f, SceneTag.notApplicable, wild: true);
    }

	/// <summary>
	/// Static so the DetermineAction methods can attach it directly. It reads
	/// TextLibrary.inventoryFull, which stays null until TextLibrary.LocalizeStrings_Glob runs.
	/// </summary>
	public static void CantGet(PlayerInteraction i = null) {
		DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, (string)TextLibrary.inventoryFull, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
	}

	/// <summary>
	/// The branch is destroyed separately because ShakeyJakey_R may have moved it under the
	/// player's hand, where destroying this object would not reach it.
	/// </summary>
	public void ConsumeItem() {
		RegionLog.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).staticPickups.Remove(pickupData);
        Destroy(gameObject);
		if(branch != null)
		    Destroy(branch.gameObject);
	}

	/// <summary>
	/// Destroys the object without touching the RegionLog record, unlike ConsumeItem.
	/// </summary>
	public void EndSelf() {
		Destroy(gameObject);
	}
}
