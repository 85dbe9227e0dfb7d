/*
 * Models a wildlands plant that starts wilted and can be watered once, which restores it and
 * notifies the quest manager. SetWilted must run first, since it caches the components and the
 * watered mesh and material that watering later puts back.
 */
using UnityEngine;

public class WildlandsPlant_Interactor : MonoBehaviour, IInteractable
{
	public Mesh wiltedMesh;

	private Mesh wateredMesh;

	private Material wateredMaterial;

	private MeshFilter meshFilter;

	private MeshRenderer meshRenderer;

	private bool wilted;

	private WildsQuestManager wildsQuestManager;

	public void SetWilted(WildsQuestManager wildsManager)
	{
		wildsQuestManager = wildsManager;
		meshFilter = GetComponent<MeshFilter>();
		meshRenderer = GetComponent<MeshRenderer>();
		wateredMesh = meshFilter.mesh;
		wateredMaterial = meshRenderer.material;
		wilted = true;
		meshFilter.mesh = wiltedMesh;
		meshRenderer.material = GraphicsLibrary.Get().dehydrated;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			if (i.hotbarItem.ItemTagged(ItemTag.wateringCan))
			{
				// Watering needs a can level of at least 10, matching the 10 that WaterInteraction
				// depletes; lower levels play the no-water feedback instead.
				if (ManagerSingleton<InventoryManager>.I().GetWateringCanLevel() >= 10)
				{
					i.energyCost = JobLibrary.Get().energyCost_water;
					i.animationTag = "watering";
					i.useTool = true;
					i.audioSequence = AudioLibrary.Get().wateringSound;
					i.completeAction += WaterInteraction;
					i.SetDelay(JobLibrary.WCP().actionDelay);
					i.SetEndDelay(JobLibrary.WCP().endActionDelay);
				}
				else
				{
					i.animationTag = "noWater";
					i.completeAction += NoWaterInteraction;
				}
			}
			else
			{
				i.completeAction += NoWateringCan;
			}
		}
	}

	public void WaterInteraction(PlayerInteraction i = null)
	{
		if (i.hotbarItem.ItemTagged(ItemTag.wateringCan))
		{
			ManagerSingleton<InventoryManager>.I().DepleteCan(i.hotbarItem.template as WateringCanItem, 10);
			UI_HotBar.RefreshIfInstanced();
			wilted = false;
			meshFilter.mesh = wateredMesh;
			// The watered material goes into the Interactable's first default material rather than
			// straight onto the renderer.
			GetComponent<Interactable>().defaultMaterials[0] = wateredMaterial;
			// The quest manager may be null, in which case no notice is sent.
			wildsQuestManager?.PlantWatered(this);
		}
	}

	public void NoWaterInteraction(PlayerInteraction i = null)
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_FarmingIndicators>().ShowNoWater(1.5f);
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().watercanEmptySound);
	}

	public void NoWateringCan(PlayerInteraction i = null)
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.noDribbler.ToString());
	}

	/// <summary>
	/// Only wilted plants are interactable, so a watered plant cannot be watered again.
	/// </summary>
	public bool CanBeInteractedWith()
	{
		return wilted;
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}
}
