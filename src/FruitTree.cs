/*
 * Drives a fruit tree's shake-and-harvest interaction. Go loads the tree's saved record by id and
 * hides foliage children beyond the fruit count. DetermineAction registers a four-tap repeat
 * action; each tap spawns particles and sound and briefly raises a shake target that Update eases
 * the foliage wobble toward. The final tap waits on the input controller, then empties the
 * record's fruit count and drops one pickup per fruit from the foliage children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FruitTree : MonoBehaviour, IInteractable, IStandHelper, IRepeatActionHelper
{
	public WorldItemManager.CropTag cropTag;

	private RegionLog.FruitTreeData fruitTreeData;

	private Transform _transform;

	public int id = -1;

	private float targetNNTShake;

	private NewNewTest nnt;

	private void Awake()
	{
		_transform = base.transform;
	}

	public NumberLibrary.MinMax GetStandDistance()
	{
		return new NumberLibrary.MinMax(0f, 2f);
	}

	public PlayerInteraction.StandRequirement GetStandRequirement()
	{
		return PlayerInteraction.StandRequirement.range;
	}

	public int timesTapped { get; set; }

	public int tapRequirement { get; set; }

	public float lastTap { get; set; }

	public float timesTapped_lerp { get; set; }

	/// <summary>
	/// Looks up this tree's record in the region by id; a null region or a missing record leaves
	/// fruitTreeData unset and shows nothing.
	/// </summary>
	public void Go(RegionLog region)
	{
		if (!(region == null))
		{
			fruitTreeData = HelperMonkey.SafeFetch<RegionLog.FruitTreeData>(id, region.fruitTrees);
			if (fruitTreeData != null)
			{
				RenderFruits(fruitTreeData.fruits);
			}
		}
	}

	/// <summary>
	/// Only hides foliage children at index fruits and above, never re-enables, so a tree can visibly
	/// lose fruit but not regain it here. Example: 5 children, fruits 2 hides children 2, 3 and 4.
	/// </summary>
	public void RenderFruits(int fruits)
	{
		Transform foliage = _transform.Find("foliage");
		for (int i = 0; i < foliage.childCount; i++)
		{
			if (i >= fruits)
			{
				foliage.GetChild(i).gameObject.SetActive(false);
			}
		}
	}

	public void DetermineAction(PlayerInteraction i)
	{
		// Registers nothing while pickups are toggled off or the tree is bare, so an emptied tree
		// cannot be shaken again.
		if (!SystemToggle.Get().pickupStuff || fruitTreeData.fruits <= 0)
		{
			return;
		}
		switch (i.btnPress)
		{
		case 0:
			i.repeatAction = true;
			i.energyCost = JobLibrary.Get().energyCost_shakeTree;
			i.completeAction += ShakeTree;
			i.tapAction += ShakeTree_Tap;
			// Four taps are needed before the tap handler is called with finalTap set and fruit is
			// spawned.
			tapRequirement = 4;
			i.animationTag = PlayerAnimationLibrary.Get().fruityGet;
			break;
		}
	}

	public void ShakeTree_Tap(PlayerInteraction i, bool finalTap)
	{
		Transform foliage = _transform.Find("foliage");
		UnityEngine.Object newParticlePoof = UnityEngine.Object.Instantiate(GraphicsLibrary.Get().getPoof2, foliage.position + Vector3.up, Quaternion.identity);
		GameObject leaves = UnityEngine.Object.Instantiate(GraphicsLibrary.Get().treeLeaves, foliage.position + Vector3.up, Quaternion.identity);
		Transform leavesTransform = leaves.transform;
		ServiceSingleton<AudioManager>.I().PlaySequence(finalTap ? AudioLibrary.Get().treeShakeB : AudioLibrary.Get().treeShakeA);
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().repeatActionSound);
		// Crop tags other than the two listed keep black leaf particles.
		Color tint = Color.black;
		switch (fruitTreeData.cropTag)
		{
		case WorldItemManager.CropTag.crumberry:
			tint = GraphicsLibrary.Get().testColor3;
			break;
		case WorldItemManager.CropTag.quib:
			tint = GraphicsLibrary.Get().testColor2;
			break;
		}
		GraphicsLibrary.RecolourParticles(leavesTransform, tint, true, true);
		StartCoroutine(ShakeTree_Routine(i));
		if (finalTap)
		{
			ManagerSingleton<InputController>.I().FinalTapWait(ShakeTree_FinalTap, this);
		}
	}

	public void ShakeTree_FinalTap()
	{
		StartCoroutine(SpitFruits_Routine());
	}

	private IEnumerator SpitFruits_Routine()
	{
		// The record is zeroed before the first pickup appears, so a repeated final tap finds no
		// fruit. Example: 3 fruits hide and spawn at children 2, 1, then 0, 0.12 seconds apart.
		int fruitsRemaining = fruitTreeData.fruits;
		fruitTreeData.fruits = 0;
		int total = fruitsRemaining;
		HarvestedItem itm = FullItemLibrary.Get().GetCropItem(fruitTreeData.cropTag);
		for (int i = 0; i < total; i++)
		{
			fruitsRemaining--;
			RenderFruits(fruitsRemaining);
			// Each pickup spawns at the foliage child just hidden, so foliage needs at least as
			// many children as the starting fruit count.
			PickupSpawner.CreatePickup(itm, _transform.Find("foliage").GetChild(fruitsRemaining).position, Quaternion.identity, 0.9f);
			yield return new WaitForSeconds(0.12f);
		}
	}

	private IEnumerator ShakeTree_Routine(PlayerInteraction i)
	{
		// Holds the shake target at 1 for half a second; Update eases the amplitude toward it and
		// back to 0.
		targetNNTShake = 1f;
		yield return new WaitForSeconds(0.5f);
		targetNNTShake = 0f;
	}

	private void Update()
	{
		// Eases a quarter of the remaining gap per 0.0625 seconds of frame time, so the wobble
		// fades rather than stops.
		NNT().amplitude = Mathf.Lerp(NNT().amplitude, targetNNTShake, Time.deltaTime * 4f);
		RepeatActionLerpHelper.Lerp(this);
	}

	private NewNewTest NNT()
	{
		// Adds the wobble component to foliage on first use and reuses it afterwards.
		if (nnt != null)
		{
			return nnt;
		}
		nnt = _transform.Find("foliage").gameObject.AddComponent<NewNewTest>();
		nnt.ySpeed = 20f;
		nnt.zMultiplier = 4f;
		nnt.z = true;
		return nnt;
	}

	/// <summary>
	/// Registered as the complete action but empty; the visible work happens in the tap handlers.
	/// </summary>
	public void ShakeTree(PlayerInteraction i)
	{
	}

	public bool CanBeInteractedWith()
	{
		return true;
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}
}
