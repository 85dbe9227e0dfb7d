/*
 * Keeps the tile grid for several scenes as one flat list of TileData, alongside lists of placed
 * furniture and farm plots, and is where other code looks up tiles by scene and rounded x/z,
 * places items onto tiles and ticks them. Each game tick advances every tile, farm plot (with
 * extra bonus ticks) and furniture piece, passes the tile count to an AsyncGameTickOp that calls
 * back into tileTick, and may spawn rocks and branches on empty farmable tiles outside the current
 * scene. SceneWasLoaded renders the entered scene's furniture and sends pieces without an
 * interactor back to the furniture inventory. Lookups are linear scans, and most of them treat a
 * null list as empty. Save hands the manager to a separate save class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TileStuff;

public class TileManager : ManagerSingleton<TileManager>, SaveableClass
{
	/// <summary>
	/// Predicate used by FindTile(filter), FindTile_Random and FindTile_FromThese; the first
	/// non-null tile it accepts is returned.
	/// </summary>
	public delegate bool TileFilter(TileData tile);

	public Vector3 offset;

	/// <summary>
	/// Holds tiles from every scene, each tagged with its own scene, so lookups always filter by
	/// scene too. Entries can be null and most loops skip them. Not serialized by Unity;
	/// persistence goes through Save.
	/// </summary>
	[NonSerialized]
	public List<TileData> tiles;

	/// <summary>
	/// Every placed piece across all scenes, added by PlaceItem_New, pruned in SceneWasLoaded and
	/// ticked each game tick.
	/// </summary>
	[NonSerialized]
	public List<TileObject_Furniture> furniture;

	/// <summary>
	/// Plot records linked to their TileData by reference, created lazily by FindOrCreateFarmTile
	/// and rebuilt without out-of-sync entries in Tick.
	/// </summary>
	[NonSerialized]
	public List<TileObject_Farm> farm;

	/// <summary>
	/// Created on the first Tick with tileTick as its callback; it gets the current tile count each
	/// tick and decides which indices to call back with.
	/// </summary>
	private AsyncGameTickOp asyncTickTiles;

	private Transform cursorHelper;

	public int savedIndex { get; set; }

	public bool isSaved { get; set; }

	public bool isImportantInstance => true;

	/// <summary>
	/// Delegates to OobSave.TileStuffTileManager_Save, which receives both the save manager and
	/// this manager.
	/// </summary>
	public void Save(OobSave.NewSaveManager saveManager)
	{
		new OobSave.TileStuffTileManager_Save().Save(saveManager, this);
	}

	/// <summary>
	/// Usable before the singleton exists; in that case it only draws a placeholder box.
	/// </summary>
	public static void Static_DebugGUI()
	{
		if (!ManagerSingleton<TileManager>.HasInstance)
		{
			GUILayout.Box("no instance of this class exists yet");
		}
		else
		{
			ManagerSingleton<TileManager>.instance.Instance_DebugGUI();
		}
	}

	/// <summary>
	/// Debug panel drawn with immediate-mode GUI: each GUILayout.Button returns true only on the
	/// frame it is clicked, so each block runs once per click. The shop-display button comes last
	/// because a false result returns early.
	/// </summary>
	public void Instance_DebugGUI()
	{
		// The type check is an exact match, so a subclass of TileInteractor would not get its
		// debug GUI drawn here.
		if (ManagerSingleton<InputController>.I().lookingAt && ManagerSingleton<InputController>.I().lookingAt.interactor != null && ManagerSingleton<InputController>.I().lookingAt.interactor.GetType() == typeof(TileInteractor))
		{
			((TileInteractor)ManagerSingleton<InputController>.I().lookingAt.interactor).DebugGUI();
		}
		// Gives the player 1000 wooden paths and 1000 medium sprinklers, looked up by item id.
		if (GUILayout.Button("beautiful farm helper"))
		{
			InventoryManager.PlayerInv().Add(FullItemLibrary.Get().GetItem("woodenPath"), 1000, false);
			InventoryManager.PlayerInv().Add(FullItemLibrary.Get().GetItem("1_MediumSprinkler"), 1000, false);
		}
		if (GUILayout.Button("debug spawn rocks"))
		{
			// Refused on the farm because FindRandomEmptyTile never picks a tile in the current
			// scene, so nothing could appear there.
			if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("debug - nothing will spawn while you're on the farm");
				return;
			}
			// The flag makes TryToSpawnRocks use a chance of 100, so each of the 100 calls tries
			// one rock and one branch; resetting it afterwards restores normal odds for regular
			// ticks.
			DebugGUI.debugHigherChance = true;
			for (int i = 0; i < 100; i++)
			{
				TryToSpawnRocks();
			}
			DebugGUI.debugHigherChance = false;
		}
		if (GUILayout.Button("remove rocks and branches"))
		{
			for (int j = 0; j < tiles.Count; j++)
			{
				TileData tileData = tiles[j];
				if (tileData != null && tileData.status == TileStatus.furniture)
				{
					PlaceableItem item = tileData.FurnitureData().item;
					// Only furniture tagged as a farm branch or farm rock is removed; a null item
					// is skipped.
					if (!(item == null) && (item.IsTaggedAs(ItemTag.farmBranch) || item.IsTaggedAs(ItemTag.farmRock)))
					{
						tileData.FurnitureData().Remove(false);
					}
				}
			}
		}
		if (GUILayout.Button("remove weeds"))
		{
			for (int k = 0; k < tiles.Count; k++)
			{
				TileData tile = tiles[k];
				if (tile.IsWeedy())
				{
					tile.weediness = -1;
				}
			}
		}
		if (GUILayout.Button("remove all crops"))
		{
			// Clears only farm-scene plots that are tilled and planted; crop, growth progress and
			// the planted flag are reset together, so the soil stays tilled.
			int i = 0;
			while (i < ((tiles == null) ? 0 : tiles.Count))
			{
				if (tiles[i] != null && tiles[i].scene == SceneTag.playerFarm)
				{
					TileObject_Farm tileObject_Farm = tiles[i].FarmData();
					if (tileObject_Farm != null && tileObject_Farm.tilled && tileObject_Farm.cropPlanted)
					{
						tileObject_Farm.crop = null;
						tileObject_Farm.cropGrowthProgress = 0;
						tileObject_Farm.cropPlanted = false;
					}
				}
				i++;
			}
		}
		if (GUILayout.Button("dry farm"))
		{
			// Unlike DryOutFarm, which walks the farm list, this goes through every tile's
			// FarmData.
			for (int l = 0; l < tiles.Count; l++)
			{
				tiles[l].FarmData().wetness = 0;
			}
		}
		if (GUILayout.Button("print lost home items :("))
		{
			for (int m = 0; m < furniture.Count; m++)
			{
				TileObject_Furniture tileObject_Furniture = furniture[m];
				// House furniture without an interactor is the same condition SceneWasLoaded
				// treats as broken.
				if (tileObject_Furniture.scene == SceneTag.playerHouse && tileObject_Furniture.interactor == null)
				{
					Debug.Log("Index: " + m);
				}
			}
		}
		if (!GUILayout.Button("remove shop displays"))
		{
			return;
		}
		// First pass removes displays reached through the tiles with Remove(false); the second
		// pass over the furniture list handles displays still there, using Remove(true).
		for (int n = 0; n < tiles.Count; n++)
		{
			TileData tile = tiles[n];
			if (tile.status == TileStatus.furniture)
			{
				PlaceableItem item = tile.FurnitureData().item;
				if (!(item == null) && item.IsTaggedAs(ItemTag.playerShopDisplay))
				{
					tile.FurnitureData().Remove(false);
				}
			}
		}
		for (int i = 0; i < furniture.Count; i++)
		{
			TileObject_Furniture piece = furniture[i];
			if (piece.item && piece.item.IsTaggedAs(ItemTag.playerShopDisplay))
			{
				piece.Remove(true);
			}
		}
	}

	/// <summary>
	/// Walks every furniture layer of every tile and compares the item with ==; true on the first
	/// match, false for a null or empty list.
	/// </summary>
	public bool TilesContainThis(CollectableItem itm)
	{
		int i = 0;
		while (i < ((tiles == null) ? 0 : tiles.Count))
		{
			TileData tileData = tiles[i];
			if (tileData != null)
			{
				int j = 0;
				while (j < ((tileData.furnitureOnMe == null) ? 0 : tileData.furnitureOnMe.Length))
				{
					if (tileData.furnitureOnMe[j] != null && tileData.furnitureOnMe[j].item == itm)
					{
						return true;
					}
					j++;
				}
			}
			i++;
		}
		return false;
	}

	/// <summary>
	/// Reference comparison over the flat list; -1 for a null list, a null tile or no match.
	/// </summary>
	public int IndexOfTile(TileData tile)
	{
		if (tiles == null)
		{
			return -1;
		}
		if (tile == null)
		{
			return -1;
		}
		for (int i = 0; i < tiles.Count; i++)
		{
			if (tiles[i] == tile)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Same contract as IndexOfTile, applied to the farm list.
	/// </summary>
	public int IndexOfFarmData(TileObject_Farm f)
	{
		if (farm == null)
		{
			return -1;
		}
		if (f == null)
		{
			return -1;
		}
		for (int i = 0; i < farm.Count; i++)
		{
			if (farm[i] != null && farm[i] == f)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Picks one of four neighbours at random: 0 right, 1 left, 2 back, 3 keeps the default
	/// forward. A missing neighbour or one holding furniture is left alone, and nothing happens
	/// while the weeds toggle is off.
	/// </summary>
	public void SpreadWeediness(SceneTag s, Vector3 pos)
	{
		if (!SystemToggle.Get().weedsRocksAndJunk)
		{
			return;
		}
		int direction = UnityEngine.Random.Range(0, 4);
		Vector3 neighbourOffset = Vector3.forward;
		if (direction == 0)
		{
			neighbourOffset = Vector3.right;
		}
		if (direction == 1)
		{
			neighbourOffset = Vector3.left;
		}
		if (direction == 2)
		{
			neighbourOffset = Vector3.back;
		}
		TileData tileData = FindTile(s, pos + neighbourOffset);
		if (tileData != null && tileData.status != TileStatus.furniture)
		{
			tileData.BecomeWeedy(false);
		}
	}

	/// <summary>
	/// Any furniture on a farm tile counts, so a tile holding a rock also returns true; a missing
	/// tile returns false.
	/// </summary>
	public bool OnPath(Vector3 pos)
	{
		TileData tileData = FindTile(SceneTag.playerFarm, pos);
		if (tileData == null)
		{
			return false;
		}
		return tileData.status == TileStatus.furniture;
	}

	/// <summary>
	/// Runs in three phases: render furniture on the new scene's tiles, return broken pieces, then
	/// check the player shop's displays.
	/// </summary>
	public void SceneWasLoaded()
	{
		SceneTag sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
		// A piece can be referenced from more than one tile, so the list removes duplicates and
		// RenderInWorld runs once per piece.
		List<TileObject_Furniture> list = new List<TileObject_Furniture>();
		int tileIndex = 0;
		while (tileIndex < ((tiles == null) ? 0 : tiles.Count))
		{
			TileData tileData = tiles[tileIndex];
			if (tileData != null && tileData.scene == sceneTag)
			{
				int j = 0;
				while (j < ((tileData.furnitureOnMe == null) ? 0 : tileData.furnitureOnMe.Length))
				{
					TileObject_Furniture tileObject_Furniture = tileData.furnitureOnMe[j];
					if (tileObject_Furniture != null && !list.Contains(tileObject_Furniture))
					{
						list.Add(tileObject_Furniture);
					}
					j++;
				}
			}
			tileIndex++;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null)
			{
				list[i].RenderInWorld();
			}
		}
		// Pieces are collected first and removed afterwards, since removing from furniture while
		// indexing it would shift entries past the loop.
		List<TileObject_Furniture> brokenFurniture = new List<TileObject_Furniture>();
		if (furniture != null)
		{
			for (int i = 0; i < furniture.Count; i++)
			{
				TileObject_Furniture piece = furniture[i];
				if (piece == null)
				{
					continue;
				}
				// A piece in this scene still without an interactor after rendering counts as
				// broken.
				if (piece.scene == sceneTag && piece.interactor == null)
				{
					brokenFurniture.Add(piece);
				}
				else if (piece.scene == sceneTag && sceneTag == SceneTag.playerShop && piece.item.IsTaggedAs(ItemTag.bed))
				{
					brokenFurniture.Add(piece);
					piece.interactor.DestroySelf();
					piece.DeOccupyTiles();
				}
			}
			foreach (TileObject_Furniture item in brokenFurniture)
			{
				// Each piece returns to the furniture inventory as one item, and each non-empty
				// cell of its contents is dropped through DropItem.
				Debug.Log("Returning broken furniture: " + item.item.dispName);
				furniture.Remove(item);
				ManagerSingleton<InventoryManager>.I().SendToFurnitureInventory(item.item, 1);
				if (item.contents == null || item.contents.itms == null)
				{
					continue;
				}
				List<InventoryCell> itms = item.contents.itms;
				foreach (InventoryCell inventoryCell in itms)
				{
					if (!inventoryCell.IsEmpty())
					{
						ManagerSingleton<InventoryManager>.I().DropItem(inventoryCell);
					}
				}
			}
		}
		// Display validation only applies in the player shop when at least one valid display is
		// registered.
		if (ServiceSingleton<GameManager>.I().currentScene != SceneTag.playerShop || ManagerSingleton<PlayerShopManager>.I().validShopDisplays == null || ManagerSingleton<PlayerShopManager>.I().validShopDisplays.Count <= 0)
		{
			return;
		}
		// A single display with no furniture or no interactor triggers ValidateShopFurniture; each
		// display left afterwards gets an empty itemsUsed array and a surface refresh.
		bool anyDisplayBroken = false;
		foreach (ShopDisplayPoints validShopDisplay in ManagerSingleton<PlayerShopManager>.I().validShopDisplays)
		{
			if (validShopDisplay.furnitureObject == null || validShopDisplay.furnitureObject.interactor == null)
			{
				anyDisplayBroken = true;
				break;
			}
		}
		if (anyDisplayBroken)
		{
			Debug.Log("ERROR WITH PLAYER SHOP VALID DISPLAYS! Resetting them");
			ManagerSingleton<PlayerShopManager>.I().ValidateShopFurniture();
			if (ManagerSingleton<PlayerShopManager>.I().validShopDisplays == null || ManagerSingleton<PlayerShopManager>.I().validShopDisplays.Count <= 0)
			{
				return;
			}
			{
				foreach (ShopDisplayPoints validShopDisplay in ManagerSingleton<PlayerShopManager>.I().validShopDisplays)
				{
					if (validShopDisplay.furnitureObject != null)
					{
						validShopDisplay.furnitureObject.itemsUsed = new bool[0];
						validShopDisplay.furnitureObject.interactor.RefreshSurface();
					}
				}
				return;
			}
		}
	}

	/// <summary>
	/// Sets wetness to 0 on every non-null plot, across all scenes.
	/// </summary>
	public void DryOutFarm()
	{
		int i = 0;
		while (i < ((farm == null) ? 0 : farm.Count))
		{
			if (farm[i] != null)
			{
				farm[i].wetness = 0;
			}
			i++;
		}
	}

	/// <summary>
	/// With doubleCheck false the caller must already have run the placement check. Returns false
	/// on a failed check, a failed tile occupation or an exception.
	/// </summary>
	public bool PlaceItem_New(PlaceableItem itm, Vector3 position, int rotation, SceneTag s, bool doubleCheck = false, InventoryContainer inventory = null)
	{
		if (doubleCheck && !PlaceItemHelper.CanIPlaceThisObjectAtRootPoint(itm, rotation, s, position))
		{
			return false;
		}
		itm.OnPlace();
		TileObject_Furniture tileObject_Furniture = new TileObject_Furniture(itm, s, position, rotation);
		try
		{
			// Containers, put-stuff-on-me items and shop displays get the passed inventory, so
			// existing contents are kept, or else fresh contents.
			if (itm.IsTaggedAs(ItemTag.container) || itm.IsTaggedAs(ItemTag.putStuffOnMe) || itm.IsTaggedAs(ItemTag.playerShopDisplay))
			{
				if (inventory != null)
				{
					tileObject_Furniture.contents = inventory;
				}
				else
				{
					tileObject_Furniture.InitContents();
				}
			}
			if (furniture == null)
			{
				furniture = new List<TileObject_Furniture>();
			}
			// The piece joins the list before occupying tiles and is taken out again if
			// OccupyAppropriateTiles fails.
			furniture.Add(tileObject_Furniture);
			if (!tileObject_Furniture.OccupyAppropriateTiles())
			{
				furniture.Remove(tileObject_Furniture);
				Debug.Log(itm.name + " " + position.ToString("F2") + " " + rotation + " " + s);
				return false;
			}
		}
		catch (Exception ex)
		{
			DebugGUI.OobletsException("TileManager | OccupyAppropraiteTile", ex);
			Debug.Log(itm.name + " " + position.ToString("F2") + " " + rotation + " " + s);
			return false;
		}
		// Only rendered when placed in the current scene; other scenes render it later through
		// SceneWasLoaded.
		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == s)
		{
			tileObject_Furniture.RenderInWorld();
		}
		return true;
	}

	/// <summary>
	/// A new tile keeps the given x and z with y set to 0 and is appended to the flat list, which
	/// is created if null.
	/// </summary>
	public TileData FindOrCreateTile(SceneTag scene, Vector3 position)
	{
		TileData tileData = FindTile(scene, position);
		if (tileData == null)
		{
			tileData = new TileData();
			tileData.position = new Vector3(position.x, 0f, position.z);
			tileData.scene = scene;
			if (tiles == null)
			{
				tiles = new List<TileData>();
			}
			tiles.Add(tileData);
		}
		return tileData;
	}

	/// <summary>
	/// Returns the first accepted tile in list order, or null.
	/// </summary>
	public TileData FindTile(TileFilter filter)
	{
		int i = 0;
		while (i < ((tiles == null) ? 0 : tiles.Count))
		{
			if (tiles[i] != null)
			{
				TileData tileData = tiles[i];
				if (filter(tileData))
				{
					return tileData;
				}
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Mathf.RoundToInt rounds halves to the even integer, so x 2.5 looks up column 2 and x 3.5
	/// looks up column 4.
	/// </summary>
	public TileData FindTile(SceneTag s, Vector3 position)
	{
		int x = Mathf.RoundToInt(position.x);
		int z = Mathf.RoundToInt(position.z);
		return FindTile(s, x, z);
	}

	/// <summary>
	/// Linear scan returning the first tile whose scene, X() and Z() all match, or null.
	/// </summary>
	public TileData FindTile(SceneTag s, int x, int z)
	{
		int i = 0;
		while (i < ((tiles == null) ? 0 : tiles.Count))
		{
			if (tiles[i] != null && tiles[i].scene == s && tiles[i].X() == x && tiles[i].Z() == z)
			{
				return tiles[i];
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Shuffles a copy, so the order of tiles is unchanged while the match found is random.
	/// </summary>
	public TileData FindTile_Random(TileFilter filter)
	{
		TileData[] shuffled = tiles.ToArray();
		HelperMonkey.RandomizeBuiltinArray(shuffled);
		int i = 0;
		while (i < ((shuffled == null) ? 0 : shuffled.Length))
		{
			if (shuffled[i] != null)
			{
				TileData tileData = shuffled[i];
				if (filter(tileData))
				{
					return tileData;
				}
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Shuffles the caller's array in place before searching, so the caller sees its order changed.
	/// </summary>
	public TileData FindTile_FromThese(TileFilter filter, TileData[] fromThese)
	{
		HelperMonkey.RandomizeBuiltinArray(fromThese);
		int i = 0;
		while (i < ((fromThese == null) ? 0 : fromThese.Length))
		{
			if (fromThese[i] != null)
			{
				TileData tileData = fromThese[i];
				if (filter(tileData))
				{
					return tileData;
				}
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Matches by tile reference. With allowCreate false a missing plot gives null, though the list
	/// itself is still created if null.
	/// </summary>
	public TileObject_Farm FindOrCreateFarmTile(TileData tile, bool allowCreate = true)
	{
		if (farm == null)
		{
			farm = new List<TileObject_Farm>();
		}
		for (int i = 0; i < farm.Count; i++)
		{
			if (farm[i] != null && farm[i].tile == tile)
			{
				return farm[i];
			}
		}
		if (!allowCreate)
		{
			return null;
		}
		TileObject_Farm tileObject_Farm = new TileObject_Farm();
		tileObject_Farm.tile = tile;
		farm.Add(tileObject_Farm);
		return tileObject_Farm;
	}

	/// <summary>
	/// Returns the piece in the lowest layer, from 0 up to PlaceableItem.LayeredTiles, that
	/// CheckNull does not reject, or null.
	/// </summary>
	public TileObject_Furniture FindFurnitureData(TileData tile)
	{
		for (int i = 0; i < PlaceableItem.LayeredTiles; i++)
		{
			TileObject_Furniture tileObject_Furniture = HelperMonkey.SafeFetch(i, tile.furnitureOnMe);
			if (!TileObject_Furniture.CheckNull(tileObject_Furniture))
			{
				return tileObject_Furniture;
			}
		}
		return null;
	}

	/// <summary>
	/// Swaps x and z first, then negates. For example (1,0,2) with a swap and flipz becomes (2,0,1)
	/// and then (2,0,-1).
	/// </summary>
	private Vector3 RotateDirection(bool switchAxis, bool flipx, bool flipz, Vector3 src)
	{
		Vector3 result = src;
		if (switchAxis)
		{
			result = new Vector3(result.z, result.y, result.x);
		}
		if (flipx)
		{
			result = new Vector3(result.x * -1f, result.y, result.z);
		}
		if (flipz)
		{
			result = new Vector3(result.x, result.y, result.z * -1f);
		}
		return result;
	}

	/// <summary>
	/// Offsets are relative to pos and rotated by direction; 0 or any value other than 1 to 3
	/// leaves them unrotated. Grown crops on the tiles found go into the harvester's contents, and
	/// missing tiles are skipped.
	/// </summary>
	public void HarvestTilesAround(SceneTag s, Vector3 pos, Vector3[] tilesToHarvest, int direction, TileObject_Furniture harvester)
	{
		for (int i = 0; i < tilesToHarvest.Length; i++)
		{
			Vector3 position = tilesToHarvest[i];
			if (direction == 1)
			{
				position = RotateDirection(switchAxis: true, flipx: false, flipz: true, position);
			}
			if (direction == 2)
			{
				position = RotateDirection(switchAxis: false, flipx: true, flipz: true, position);
			}
			if (direction == 3)
			{
				position = RotateDirection(switchAxis: true, flipx: true, flipz: false, position);
			}
			position += pos;
			TileData tileData = FindTile(s, position);
			if (tileData != null && tileData.FarmData().CropIsGrown())
			{
				tileData.FarmData().HarvestToContainer(harvester.contents);
			}
		}
	}

	/// <summary>
	/// The result is index-aligned with positions, and an offset with no tile leaves null in its
	/// slot.
	/// </summary>
	public TileData[] GetTilesAround(SceneTag s, Vector3 pos, Vector3[] positions, int direction)
	{
		TileData[] result = new TileData[positions.Length];
		for (int i = 0; i < positions.Length; i++)
		{
			Vector3 position = positions[i];
			if (direction == 1)
			{
				position = RotateDirection(switchAxis: true, flipx: false, flipz: true, position);
			}
			if (direction == 2)
			{
				position = RotateDirection(switchAxis: false, flipx: true, flipz: true, position);
			}
			if (direction == 3)
			{
				position = RotateDirection(switchAxis: true, flipx: true, flipz: false, position);
			}
			position += pos;
			TileData tileData = FindTile(s, position);
			result[i] = tileData;
		}
		return result;
	}

	/// <summary>
	/// The tiles parameter hides the field, so only the passed array is touched. Warming on a snowy
	/// day also waters: with water false and warm true, a snowy day calls Water then Warm, and any
	/// other day only Warm.
	/// </summary>
	public void WaterOrWarmTiles(TileData[] tiles, bool water = false, bool warm = false)
	{
		bool snowy = ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy;
		bool warmingWaters = warm && snowy;
		for (int i = 0; i < tiles.Length; i++)
		{
			if (tiles[i] != null)
			{
				if (water || warmingWaters)
				{
					tiles[i].FarmData().Water();
				}
				if (warm)
				{
					tiles[i].FarmData().Warm();
				}
			}
		}
	}

	public void Tick(int tick)
	{
		int tileIndex = 0;
		while (tileIndex < ((tiles == null) ? 0 : tiles.Count))
		{
			if (tiles[tileIndex] != null)
			{
				tiles[tileIndex].Tick();
			}
			tileIndex++;
		}
		// Runs at ticks 10, 40, 70 and so on. The list is rebuilt, so out-of-sync plots are
		// reported and dropped, and so are null entries.
		if (tick % 30 == 10)
		{
			List<TileObject_Farm> list = new List<TileObject_Farm>();
			int i = 0;
			while (i < ((farm == null) ? 0 : farm.Count))
			{
				if (farm[i] != null)
				{
					if (farm[i].outOfSync)
					{
						OobletsExceptionDisplayer.OobletsException("repairing out-of-sync farm tile", null, false, false, "farm tile", false, false);
					}
					else
					{
						list.Add(farm[i]);
					}
				}
				i++;
			}
			farm = list;
		}
		int plotIndex = 0;
		while (plotIndex < ((farm == null) ? 0 : farm.Count))
		{
			if (farm[plotIndex] != null)
			{
				farm[plotIndex].Tick(doTickBonusTicks: false, isABonusTick: false);
				// Every 20 ticks a plot gets bonus / 5 extra ticks, using integer division, on top
				// of its normal tick. For example, bonus 12 gives 2 extra ticks and bonus 4 gives
				// none. The extra ticks run with isABonusTick true.
				if (tick % 20 == 0)
				{
					int bonusTicks = farm[plotIndex].bonus / 5;
					for (int i = 0; i < bonusTicks; i++)
					{
						farm[plotIndex].Tick(doTickBonusTicks: false, isABonusTick: true);
					}
				}
			}
			plotIndex++;
		}
		int furnitureIndex = 0;
		while (furnitureIndex < ((furniture == null) ? 0 : furniture.Count))
		{
			if (furniture[furnitureIndex] != null)
			{
				furniture[furnitureIndex].Tick();
			}
			furnitureIndex++;
		}
		// Created lazily on the first tick.
		if (asyncTickTiles == null)
		{
			asyncTickTiles = new AsyncGameTickOp(tileTick);
		}
		asyncTickTiles.Tick((tiles == null) ? 0 : tiles.Count);
		TryToSpawnRocks();
	}

	/// <summary>
	/// Callback for asyncTickTiles; it indexes the field directly.
	/// </summary>
	private void tileTick(int index)
	{
		if (tiles[index] != null)
		{
			tiles[index].RefreshInteractor();
		}
	}

	/// <summary>
	/// Chance per roll: 0.07 out of 100 up to day 3, 0.2 on days 4 to 10, and 0.5 after that. The
	/// rock and branch rolls are independent, but if the rock roll finds no tile the method returns
	/// before the branch roll.
	/// </summary>
	public void TryToSpawnRocks()
	{
		if (!SystemToggle.Get().weedsRocksAndJunk)
		{
			return;
		}
		bool afterDay3 = ServiceSingleton<GameManager>.I().day > 3;
		bool afterDay10 = ServiceSingleton<GameManager>.I().day > 10;
		float chance = (afterDay3 ? (afterDay10 ? 0.5f : 0.2f) : 0.07f);
		if (DebugGUI.debugHigherChance)
		{
			chance = 100f;
		}
		if (HelperMonkey.PercentBasedChance(chance, 100f))
		{
			TileData tileData = FindRandomEmptyTile();
			if (tileData == null)
			{
				return;
			}
			// A tilled tile is untilled before an item is spawned on it.
			if (tileData.status == TileStatus.farm && tileData.FarmData().tilled)
			{
				tileData.FarmData().UnTill();
			}
			// The flag is set only for the length of the spawn call.
			PlaceItemHelper.placingRocksAndStuff = true;
			TryToSpawnItemOnTile(tileData, ItemLibrary.Get().rocks[UnityEngine.Random.Range(0, ItemLibrary.Get().rocks.Length)], UnityEngine.Random.Range(0, 4));
			PlaceItemHelper.placingRocksAndStuff = false;
		}
		if (HelperMonkey.PercentBasedChance(chance, 100f))
		{
			TileData tileData = FindRandomEmptyTile();
			if (tileData == null)
			{
				return;
			}
			if (tileData.status == TileStatus.farm && tileData.FarmData().tilled)
			{
				tileData.FarmData().UnTill();
			}
			PlaceItemHelper.placingRocksAndStuff = true;
			TryToSpawnItemOnTile(tileData, ItemLibrary.Get().branches[UnityEngine.Random.Range(0, ItemLibrary.Get().branches.Length)], UnityEngine.Random.Range(0, 4));
			PlaceItemHelper.placingRocksAndStuff = false;
		}
	}

	/// <summary>
	/// Does nothing for a null tile or a failed placement check, and ignores PlaceItem_New's
	/// result.
	/// </summary>
	public void TryToSpawnItemOnTile(TileData tile, PlaceableItem itm, int rot)
	{
		if (tile != null && PlaceItemHelper.CanIPlaceThisObjectAtRootPoint(itm, rot, tile.scene, tile.position))
		{
			PlaceItem_New(itm, tile.position, rot, tile.scene);
		}
	}

	/// <summary>
	/// Same check as TryToSpawnItemOnTile, without placing anything.
	/// </summary>
	public bool CanIPlaceItemHere(TileData tile, PlaceableItem itm, int rot)
	{
		if (tile == null)
		{
			return false;
		}
		return PlaceItemHelper.CanIPlaceThisObjectAtRootPoint(itm, rot, tile.scene, tile.position);
	}

	/// <summary>
	/// The world position is first resolved to a rounded tile in the given scene.
	/// </summary>
	public void TryToSpawnItemOnTile(Vector3 tile, PlaceableItem itm, int rot, SceneTag scene)
	{
		TileData tileData = FindTile(scene, tile);
		TryToSpawnItemOnTile(tileData, itm, rot);
	}

	/// <summary>
	/// With both flags true a candidate must be non-null, outside the current scene, free of ooblet
	/// jobs, in a farmable scene, empty or an unplanted farm tile, and not weedy. The pick is
	/// random because the copy is shuffled.
	/// </summary>
	private TileData FindRandomEmptyTile()
	{
		bool allowNonFarmScenes = true;
		bool allowWeedy = true;
		TileData[] shuffled = tiles.ToArray();
		HelperMonkey.RandomizeBuiltinArray(shuffled);
		for (int i = 0; i < shuffled.Length; i++)
		{
			if (shuffled[i] != null && shuffled[i].scene != ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() && !OobletJobHandler.TileHasJob(shuffled[i]) && (!allowNonFarmScenes || SceneInfo.IsFarmableScene(shuffled[i].scene)) && (!allowWeedy || shuffled[i].status != TileStatus.farm || !shuffled[i].FarmData().cropPlanted) && (shuffled[i].status == TileStatus.empty || (allowWeedy && shuffled[i].status == TileStatus.farm)) && !shuffled[i].IsWeedy())
			{
				return shuffled[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Clears anti-freeze on every plot, except on snowy days when it is kept.
	/// </summary>
	public void NewDay(GameManager.DayTag dayTag)
	{
		if (dayTag == GameManager.DayTag.snowy)
		{
			return;
		}
		int i = 0;
		while (i < ((farm == null) ? 0 : farm.Count))
		{
			if (farm[i] != null)
			{
				farm[i].antiFreeze = false;
			}
			i++;
		}
	}

	/// <summary>
	/// Has no body, so calling it has no effect.
	/// </summary>
	public void EveryTileCalculateBonus(SceneTag s)
	{
	}

	/// <summary>
	/// Child names are matched by substring in the order rock, branch, weed, so a name containing
	/// both "rock" and "branch" yields a rock. Items always target the player farm at the child's
	/// world position.
	/// </summary>
	public static void PlaceNatureJunk(GameObject hkRoot)
	{
		for (int i = 0; i < hkRoot.transform.childCount; i++)
		{
			string name = hkRoot.transform.GetChild(i).gameObject.name;
			Vector3 position = hkRoot.transform.GetChild(i).position;
			PlaceableItem placeableItem = null;
			if (name.Contains("rock"))
			{
				placeableItem = ItemLibrary.Get().rocks[UnityEngine.Random.Range(0, ItemLibrary.Get().rocks.Length)];
				ManagerSingleton<TileManager>.I().TryToSpawnItemOnTile(position, placeableItem, UnityEngine.Random.Range(0, 4), SceneTag.playerFarm);
			}
			else if (name.Contains("branch"))
			{
				placeableItem = ItemLibrary.Get().branches[UnityEngine.Random.Range(0, ItemLibrary.Get().branches.Length)];
				ManagerSingleton<TileManager>.I().TryToSpawnItemOnTile(position, placeableItem, UnityEngine.Random.Range(0, 4), SceneTag.playerFarm);
			}
			else if (name.Contains("weed"))
			{
				TileData tileData = ManagerSingleton<TileManager>.I().FindTile(SceneTag.playerFarm, position);
				if (tileData != null)
				{
					tileData.BecomeWeedy(true);
				}
			}
		}
	}

	/// <summary>
	/// Sums oobcoopLevel over coops in all scenes; coops with levels 1 and 2 give 3.
	/// </summary>
	public int NumberOfCoopSlots()
	{
		int slots = 0;
		List<TileObject_Furniture> list = AllCoops();
		for (int i = 0; i < list.Count; i++)
		{
			slots += list[i].item.oobcoopLevel;
		}
		return slots;
	}

	/// <summary>
	/// Searches the whole furniture list, across all scenes.
	/// </summary>
	public List<TileObject_Furniture> AllCoops()
	{
		List<TileObject_Furniture> list = new List<TileObject_Furniture>();
		for (int i = 0; i < furniture.Count; i++)
		{
			if (furniture[i].item.IsTaggedAs(ItemTag.oobcoop))
			{
				list.Add(furniture[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Creates tiles for predefined positions; a farmSize other than 0 or 1, or any other scene,
	/// leaves the array null and creates nothing.
	/// </summary>
	public void PrewarmTiles(SceneTag scene)
	{
		Vector3[] tilePositions = null;
		switch (scene)
		{
		case SceneTag.playerFarm:
		{
			int farmSize = ManagerSingleton<WorldItemManager>.I().farmSize;
			if (farmSize == 0)
			{
				tilePositions = SceneDataLibrary.Get().farmTiles_0;
			}
			if (farmSize == 1)
			{
				tilePositions = SceneDataLibrary.Get().farmTiles_1;
			}
			break;
		}
		case SceneTag.playerHouse:
			tilePositions = SceneDataLibrary.Get().houseTiles_0;
			break;
		case SceneTag.playerShop:
			tilePositions = SceneDataLibrary.Get().shopTiles_0;
			break;
		}
		// Tiles FindTile already finds are reused, so repeated calls add none for them.
		for (int i = 0; i < ((tilePositions == null) ? 0 : tilePositions.Length); i++)
		{
			FindOrCreateTile(scene, tilePositions[i]);
		}
	}
}
