/*
 * Placeable objects and furniture. Three tag checks are cached after their first lookup. Container
 * capacity is parsed from a "WxH" string, and furniture has fixed buy prices. RenderInWorld
 * creates the world object, adds an optional carving nav-mesh obstacle, and wires one
 * PlacedItemInteractor into both the Interactable and the tile's furniture data. It then refreshes
 * surfaces and lamps as the tags require.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class PlaceableItem : CollectableItem
{
	public enum SurfaceUIDirections
	{
		Up,
		Right,
		Down,
		Left
	}

	[Serializable]
	public class SurfaceProperties
	{
		public Vector3[] hooks;

		public float sizeMultiplierInUI;

		public SurfaceUIDirections[] hookDirection;

		public bool vertical;
	}

	public enum PlaceableLayer
	{
		normal,
		rug,
		wall
	}

	public enum FurnitureCategory
	{
		NotApplicable,
		Rug,
		Bed,
		Lamp,
		Chair,
		Decoration,
		Plants,
		Table,
		Bookshelf,
		Chest,
		Sofa,
		Cabinet,
		Kitchen
	}

	public string fromOldSpreadsheet;

	public Vector3[] areaOfEffect;

	public bool usesPrefab;

	public GameObject prefab;

	public float placeable_scaleMultiplier = 1f;

	public string containerSize_str;

	public bool isObstacle;

	public ItemLibrary.Footprint size_n;

	public Vector3 obstacleScaler = new Vector3(1f, 1f, 1f);

	public Items.RecipeGroup recipeGroup;

	public int oobcoopLevel;

	public PlaceableLayer layer;

	public bool enviromentalMat;

	public SurfaceProperties surfaceProperties;

	/// <summary>
	/// Each has/cached pair stores one IsTaggedAs result. After the first call, later tag changes
	/// are not seen.
	/// </summary>
	private bool hasCachedSprinklerTag;

	private bool cachedIsSprinklerTag;

	private bool hasCachedWarmerTag;

	private bool cachedIsWarmerTag;

	private bool hasCachedHarvesteerTag;

	private bool cachedIsHarvesterTag;

	public OobletJobType[] possibleJobs;

	public FurnitureCategory furnitureCategory;

	public bool IsSprinkler()
	{
		if (!hasCachedSprinklerTag)
		{
			cachedIsSprinklerTag = IsTaggedAs(ItemTag.sprinkler);
			hasCachedSprinklerTag = true;
		}
		return cachedIsSprinklerTag;
	}

	public bool IsAutoWarmer()
	{
		if (!hasCachedWarmerTag)
		{
			cachedIsWarmerTag = IsTaggedAs(ItemTag.autoWarmer);
			hasCachedWarmerTag = true;
		}
		return cachedIsWarmerTag;
	}

	public bool IsAutoHarvester()
	{
		if (!hasCachedHarvesteerTag)
		{
			cachedIsHarvesterTag = IsTaggedAs(ItemTag.autoHarvester);
			hasCachedHarvesteerTag = true;
		}
		return cachedIsHarvesterTag;
	}

	public override int BuyPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
	{
		// Furniture ignores the base price: 100 normally, or 50 when discounted.
		if (IsTaggedAs(ItemTag.furniture))
		{
			return Price(discounted ? 50 : 100, wantedCurrency);
		}
		return base.BuyPrice(discounted, wantedCurrency);
	}

	public int ContainerSize()
	{
		if (string.IsNullOrEmpty(containerSize_str))
		{
			return 0;
		}
		// Capacity is width times height, so "4x3" gives 12. Null or empty gives 0, and a
		// non-numeric part makes int.Parse throw.
		string[] dimensions = containerSize_str.Split('x');
		return int.Parse(dimensions[0]) * int.Parse(dimensions[1]);
	}

	public int ContainerColumns()
	{
		if (string.IsNullOrEmpty(containerSize_str))
		{
			return 1;
		}
		// The column count is the part before 'x', so "4x3" gives 4. Without a size string it is
		// 1.
		return int.Parse(containerSize_str.Split('x')[0]);
	}

	public override string GetDescription(bool appendDetails = true)
	{
		// Furniture never reaches the base description: containers get their capacity text and
		// everything else gets an empty string. Oobcoop items get a fixed text.
		if (IsTaggedAs(ItemTag.furniture))
		{
			if (IsTaggedAs(ItemTag.container))
			{
				string sizeText = "<color=#76b532>" + ContainerSize().ToString() + "</color>";
				return TextObject.Create("UI_General/containerDesc", "A container for {0} items.").ToString(sizeText);
			}
			return "";
		}
		if (IsTaggedAs(ItemTag.oobcoop))
		{
			return TextObject.Create("UI_General/oobcoopDesc", "A place for ooblets to hang out and help maintain your farm. Ooblets will perform tasks and speed up growth of your crops!").ToString();
		}
		return base.GetDescription(appendDetails);
	}

	public GameObject RenderInWorld(Vector3 pos, int rot, TileStuff.TileObject_Furniture furnData)
	{
		// rot counts quarter turns around Y. For example, 1 gives 90° and 3 gives 270°.
		Quaternion rotation = Quaternion.Euler(0f, rot * 90, 0f);
		Material material = ((!enviromentalMat) ? GraphicsLibrary.Get().biggerSwatch : GraphicsLibrary.Get().environmentSwatch);
		// A prefab takes precedence over the mesh. Otherwise the mesh is built with the chosen
		// swatch material, plus replacementTexture when one is set.
		GameObject placedObject = (usesPrefab ? UnityEngine.Object.Instantiate(prefab) : (useReplacementTexture ? HelperMonkey.MakeMesh(mesh, replacementTexture, material) : HelperMonkey.MakeMesh(mesh, material)));
		ItemLibrary.ItemFootprintData footprint = ItemLibrary.Get().GetFootprint(size_n);
		placedObject.transform.localScale = Vector3.one * placeable_scaleMultiplier;
		placedObject.transform.position = pos;
		placedObject.transform.rotation = rotation;
		if (isObstacle)
		{
			NavMeshObstacle navMeshObstacle = placedObject.AddComponent<NavMeshObstacle>();
			// The obstacle box is the footprint's world size scaled per axis by obstacleScaler and
			// centered on the object.
			navMeshObstacle.size = Vector3.Scale(footprint.GetWorldSize(), obstacleScaler);
			navMeshObstacle.carving = true;
			navMeshObstacle.center = Vector3.zero;
		}
		Interactable interactable = placedObject.AddComponent<Interactable>();
		PlacedItemInteractor placedItemInteractor = placedObject.AddComponent<PlacedItemInteractor>();
		// One interactor is assigned to both furnData and the Interactable before Init. This way,
		// the RefreshSurface and RefreshLamp calls below reach that same instance.
		furnData.interactor = placedItemInteractor;
		interactable.interactor = placedItemInteractor;
		placedItemInteractor.Init(furnData, this);
		if (!footprint.small)
		{
			interactable.largeItem = true;
			interactable.largeItemSize = footprint.GetWorldSize();
		}
		if (IsTaggedAs(ItemTag.putStuffOnMe) || IsTaggedAs(ItemTag.playerShopDisplay))
		{
			// The surface is refreshed only when the furniture already holds contents.
			if (furnData.HasContents())
			{
				furnData.interactor.RefreshSurface();
			}
		}
		if (IsTaggedAs(ItemTag.lamp))
		{
			PlacedItemInteractor.RefreshLamp(furnData.interactor.gameObject, furnData.lampTurnedOn);
			interactable.tooltipHook = new GameObject().transform;
			// worldPositionStays false makes the 1.8 offset local to the placed object.
			interactable.tooltipHook.SetParent(placedObject.transform, worldPositionStays: false);
			interactable.tooltipHook.localPosition = new Vector3(0f, 1.8f, 0f);
		}
		return placedObject;
	}

	/// <summary>
	/// Three layers times 4 gives 12.
	/// </summary>
	public static int LayeredTiles => Enum.GetNames(typeof(PlaceableLayer)).Length * 4;

	public OobletJobType[] PossibleJobs()
	{
		return possibleJobs;
	}

	public void DisplayItem(PlayerInteraction i)
	{
		// The target's interactor is cast with as, so a target that isn't a PlacedItemInteractor
		// gives null here. The held template is added to the contents, then consumed from the
		// player's inventory.
		TileStuff.TileObject_Furniture pwi = (i.target.interactor as PlacedItemInteractor).pwi2;
		CollectableItem collectableItem = i.hotbarItem.template;
		pwi.contents.Add(collectableItem);
		InventoryManager.PlayerInv().ConsumeThis(collectableItem);
	}

	public ItemLibrary.ItemFootprintData GetFP()
	{
		return ItemLibrary.Get().GetFootprint(size_n);
	}

	public void OnPlace()
	{
		if (IsTaggedAs(ItemTag.oobcoop))
		{
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.buildOobCoop);
		}
	}

	public bool IsFurniture()
	{
		ItemTag[] array = tags;
		foreach (ItemTag itemTag in array)
		{
			if (itemTag == ItemTag.furniture)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsContainer()
	{
		// Unlike IsSprinkler, these tag scans are not cached.
		ItemTag[] array = tags;
		foreach (ItemTag itemTag in array)
		{
			if (itemTag == ItemTag.container)
			{
				// The container tag always counts; without it, only furniture on the wall layer
				// counts.
				return true;
			}
		}
		return IsFurniture() && layer == PlaceableLayer.wall;
	}
}
