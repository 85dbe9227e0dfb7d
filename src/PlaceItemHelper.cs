/*
 * Runs the furniture decorating mode in the player's house or shop, moving through the place,
 * select, move and done states held in mode. Update is the per-frame driver: it pans the camera,
 * moves a free cursor (unSnappedCursor) from mouse or stick, snaps it into rootPoint, and on
 * confirm either picks furniture up (select), puts it down (place or move), or exits. Refresh and
 * Calc rebuild the footprint tiles, the placement verdict and the ghost mesh colours whenever
 * rootPoint or the shared nextPlacedItemRotation changes. Donezo checks the shop state before
 * tearing everything down and destroying this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// decoratiin'!
public class PlaceItemHelper : ManagerSingleton<PlaceItemHelper>
{
	#region Member Data
	public InventoryCell itm;
	private GameObject ghostMesh;
	/// <summary>
	/// Footprint of the item being placed or moved; null in select mode, which makes
	/// SnappedPosition fall back to a 2x2 size.
	/// </summary>
	private ItemLibrary.ItemFootprintData footprintData;
	/// <summary>
	/// Position and rotation used by the last Calc; Update compares against them so the tile checks
	/// only rerun after a change.
	/// </summary>
	private Vector3 lastCheckedPosition;
	private int lastCheckedOrientation;
	/// <summary>
	/// World positions of the footprint's half-unit sub-tiles for the current rootPoint and
	/// rotation, filled by Calc.
	/// </summary>
	public Vector3[] tiles;
	/// <summary>
	/// Half-unit positions just outside the footprint on each of its four sides, filled by Calc
	/// from GetTileEdges.
	/// </summary>
	private Vector3[] edgeTiles;
	public bool canPlace;
	public PlayerShopManager.ShopValidState isValidShop;
	/// <summary>
	/// Where and how the picked-up furniture sat, so a cancel in move mode can put it back.
	/// </summary>
	private Vector3 moveMode_sourcePosition;
	private int moveMode_sourceRotation;
	private PlaceableItem placeItem;
	private Transform rootPoint;
	/// <summary>
	/// Bounds of the tile grid, set in InitializeStuff: topLeftLimit holds the smallest x and
	/// largest z, bottomRightLimit the largest x and smallest z.
	/// </summary>
	private Vector3 topLeftLimit;
	private Vector3 bottomRightLimit;
	public Transform unSnappedCursor;
	public EditMode mode;
	public GameObject selectionHighlight;
	[NonSerialized] public TileStuff.TileObject_Furniture selectionCandidate;
	private RaycastHit hit;
	private InventoryContainer mTempInvContainer; // who's holding mah stuff while i move?
	public float posLerpSpeed = 15f;
	public float rotLerpSpeed = 12f;
	public const float screenPadding = 100f;
	public const float camMaxOverflowDistance = 1f;
	public static TextObject cantEditWhileOpen;
	public static TextObject fixUpFirst;
	public static TextObject pathToRegister;
	public static TextObject areYouSure;
	public static TextObject containerHasItemsInIt;
	public static TextObject youCantPlaceThatHere;
	public static TextObject youCantUseThatHere;
	public static bool placingRocksAndStuff;
	private GameObject grid;
	private static GameObject[] aoeTiles;
	private GameObject[] placementTiles;
	private GameObject[] edgePlacementTiles;
	public float maxDist;
	public float camLerpSpeed;
	#endregion // member data
	#region Helper properties
	/// <summary>
	/// Builds the static messages; they are null until this runs, so it has to be called before any
	/// method that shows them.
	/// </summary>
	public static void LocalizeStrings()
	{
		cantEditWhileOpen = TextObject.QuickObj("Can't edit the shop while it's open!", "UI_Misc", 20, "", "");
		fixUpFirst = TextObject.QuickObj("You need to fix up your house first!", "UI_Misc", 20, "", "");
		pathToRegister = TextObject.QuickObj("Path to the register is blocked, clear it first!", "UI_Misc", 20, "", "");
		areYouSure = TextObject.QuickObj("There's still shop displays being blocked!\nAre you sure you want to stop decorating?", "UI_Misc", 20, "", "");
		containerHasItemsInIt = TextObject.QuickObj("container has items in it!", "UI_Misc", 20, "", "");
		youCantPlaceThatHere = TextObject.QuickObj("You can't place that here!", "UI_Misc", 20, "", "");
		youCantUseThatHere = TextObject.QuickObj("You can't use that here!", "UI_Misc", 20, "", "");
	}

	public bool ItemIsSelected()
	{
		return placeItem != null;
	}

	/// <summary>
	/// Decorating is only possible in the house or the shop. The shop is allowed at any time, the
	/// house only when SystemToggle.CanDecorate passes, and either way the shop must be actually
	/// closed.
	/// </summary>
	public static void TryEdit()
	{
		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerHouse && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerShop)
			return;

		if (SystemToggle.CanDecorate() || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
		{
			if (!ManagerSingleton<PlayerShopManager>.I().shopActuallyClosed)
			{
				UI_ErrorTip pnl = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
				pnl.Init(cantEditWhileOpen.ToString());
				return;
			}
			ManagerSingleton<PlaceItemHelper>.I().EnterSelectMode();
		}
		else
		{
			UI_ErrorTip pnl = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
			pnl.Init(fixUpFirst.ToString());
		}
	}
	#endregion // helper properties

	#region Mode managers
	/// <summary>
	/// Clears old cursors first, then loads the footprint before MakeCursor so the first snap uses
	/// the item's real size. The inventory cell's template is cast straight to PlaceableItem.
	/// </summary>
	public void EnterPlacementMode(InventoryCell itemIWannaPlace)
	{
		DestroyAllCursors();
		mode = EditMode.place;
		itm = itemIWannaPlace;
		placeItem = (PlaceableItem)itm.template;
		footprintData = ItemLibrary.Get().GetFootprint(placeItem.size_n);
		MakeCursor();
		if (selectionHighlight != null)
			Destroy(selectionHighlight);
		InitializeStuff();
	}
	/// <summary>
	/// Same setup as placement mode, except that no inventory cell is involved: the item comes from
	/// furniture that SelectMode_Update has just lifted out of the world.
	/// </summary>
	void EnterMoveMode(PlaceableItem pi)
	{
		DestroyAllCursors();
		mode = EditMode.move;
		placeItem = pi;
		footprintData = ItemLibrary.Get().GetFootprint(placeItem.size_n);
		MakeCursor();
		if (selectionHighlight != null)
			Destroy(selectionHighlight);
		InitializeStuff();
	}
	/// <summary>
	/// Clears itm and placeItem after MakeCursor, so Refresh in InitializeStuff returns early for
	/// select mode. Fetching UI_DecorModeTooltips brings up the tooltip panel, and Donezo closes
	/// it.
	/// </summary>
	public void EnterSelectMode()
	{
		DestroyAllCursors();
		footprintData = null;
		mode = EditMode.select;
		MakeCursor();
		itm = null;
		placeItem = null;
		InitializeStuff();
		ManagerSingleton<UIManager>.I().GetPanel<UI_DecorModeTooltips>();
	}
	#endregion // mode managers
	#region Initialization
	/// <summary>
	/// Shared tail of every Enter*Mode: switches the camera state, makes SceneData the camera
	/// target, hides the player and the ooblets, and moves the game into the furniturePlacement
	/// state.
	/// </summary>
	void InitializeStuff()
	{
		Refresh();
		CameraLerp.instance.SwitchState(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop ? "placement_minus90" : "placement");
		CameraLerp.instance.ChangeTarget(SceneData.instance.transform);
		if (! Player.instance.invisible)
		{
			Player.instance.ToggleRenderers();
		}
		Ooblets(false);
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.furniturePlacement);

		// set up bounding area for cursor
		TileInteractor[] tis = FindObjectsOfType<TileInteractor>();
		// Relies on at least one TileInteractor being in the scene, because the first one seeds
		// both corners of the bounding box.
		Vector3 tl = tis[0].transform.position;
		Vector3 br = tl;
		foreach (TileInteractor ti in tis)
		{
			if (ti.transform.position.x < tl.x)
			{
				tl = new Vector3(ti.transform.position.x, tl.y, tl.z);
			}
			if (ti.transform.position.z > tl.z)
			{
				tl = new Vector3(tl.x, tl.y, ti.transform.position.z);
			}

			if (ti.transform.position.x > br.x)
			{
				br = new Vector3(ti.transform.position.x, br.y, br.z);
			}
			if (ti.transform.position.z < br.z)
			{
				br = new Vector3(br.x, br.y, ti.transform.position.z);
			}
		}
		topLeftLimit = tl;
		bottomRightLimit = br;
	}

	/// <summary>
	/// Toggles the child objects of each OobletController, not the controller objects themselves.
	/// The one passed as except keeps its children as they are.
	/// </summary>
	public static void Ooblets(bool on, OobletController except = null)
	{
		OobletController[] oobles = FindObjectsOfType<OobletController>();
		for (int i = 0; i < oobles.Length; i++)
		{
			if (except != null && oobles[i] == except)
				continue;

			for (int j = 0; j < oobles[i].transform.childCount; j++)
			{
				oobles[i].transform.GetChild(j).gameObject.SetActive(on);
			}
		}
	}

	/// <summary>
	/// In select mode rootPoint is a visible delete-cursor mesh with a separate highlight. In the
	/// other modes it is an empty transform that the ghost mesh lerps toward.
	/// </summary>
	void MakeCursor()
	{
		if (rootPoint != null)
		{
			Destroy(rootPoint.gameObject);
			rootPoint = null;
		}
		if (selectionHighlight != null)
		{
			Destroy(selectionHighlight.gameObject);
			selectionHighlight = null;
		}

		// The free cursor is created only once, next to the player, and then survives mode
		// switches so the cursor stays where it was.
		if (unSnappedCursor == null)
		{
			unSnappedCursor = new GameObject("unSnappedCursor").transform;
			unSnappedCursor.position = SnappedPosition(Player.instance.transform.position) + new Vector3(.1f, .01f, .1f);
		}

		if (!selectMode)
		{
			rootPoint = new GameObject("rootPoint").transform;
			rootPoint.position = SnappedPosition(unSnappedCursor.position);
		}
		else
		{
			selectionHighlight = Instantiate(GraphicsLibrary.Get().deleteHighlight, new Vector3(-1000, -1000, -1000), Quaternion.identity);
			rootPoint = HelperMonkey.MakeMesh_CustomMaterial(GraphicsLibrary.Get().deleteCursor, GraphicsLibrary.Get().unlitSwatch).transform;
			CursorDidMove();
		}
		// Moving SceneData also moves the camera, since InitializeStuff makes it the camera
		// target.
		if (rootPoint != null && unSnappedCursor != null)
		{
			rootPoint.position = SnappedPosition(unSnappedCursor.position);
			SceneData.instance.transform.position = rootPoint.position;
		}
	}
	#endregion // initialization
	#region Selection highlight

	/// <summary>
	/// Only select mode reacts here: it shows a highlight over the furniture under rootPoint, or
	/// parks the highlight far off-screen when there is none.
	/// </summary>
	private void CursorDidMove()
	{
		if (mode == EditMode.select)
		{
			selectionCandidate = FurnAtPosition(rootPoint.position);
			if (TileStuff.TileObject_Furniture.CheckNull(selectionCandidate))
			{
				selectionCandidate = null;
			}
			if (selectionCandidate != null)
			{
				Vector3 fpSize = ItemLibrary.Get().GetFootprint(selectionCandidate.item.size_n).footprintSize;
				RectTransform selRt = selectionHighlight.transform as RectTransform;
				// these are bad asset artifacts
				const float moreMungeYou = 0.25f;
				// Scales the footprint by half and then pads it; for example a 2x2 footprint gives
				// a sizeDelta of (1.25, 1.25).
				selRt.sizeDelta = (new Vector2(fpSize.x, fpSize.z)) * 0.5f + new Vector2(moreMungeYou, moreMungeYou);
				selRt.position = selectionCandidate.interactor.transform.position;
				// Applies the furniture's quarter-turn yaw, then tips the rect 90 degrees around x
				// so it lies flat on the floor.
				selRt.transform.rotation = Quaternion.Euler(new Vector3(0, selectionCandidate.rot * 90, 0)) * Quaternion.Euler(90, 0, 0);
			}
			else
			{
				selectionHighlight.transform.position = new Vector3(1000, 1000, 1000);
			}
		}
	}
	#endregion // selection

	#region Movement controls
	/// <summary>
	/// The mouse sets the cursor straight to the raycast hit, while each stick direction nudges it
	/// by half a unit. Several inputs in one frame add up.
	/// </summary>
	private void MoveCursor()
	{
		// mouse movement... oOOoo
		bool somethingMoved = false;
		if (ManagerSingleton<InputController>.I().UsingMouse() && ManagerSingleton<InputController>.I().mouseIsMoving)
		{
			Vector3 pos = HitPos();
			if (pos.y > -50) // cursor is actually in bounds
			{
				unSnappedCursor.position = pos;
				somethingMoved = true;
			}
		}

		// stick controls... oOOoo
		if (RepeatInput.I().left.now)
		{
			// Rotates the step by the camera's yaw so that left on the stick means left on screen,
			// whatever way the camera faces.
			unSnappedCursor.position += Quaternion.Euler(0.0f, CameraLerp.instance.transform.eulerAngles.y, 0.0f) * Left();
			somethingMoved = true;
		}
		if (RepeatInput.I().right.now)
		{
			unSnappedCursor.position += Quaternion.Euler(0.0f, CameraLerp.instance.transform.eulerAngles.y, 0.0f) * Right();
			somethingMoved = true;
		}
		if (RepeatInput.I().up.now)
		{
			unSnappedCursor.position += Quaternion.Euler(0.0f, CameraLerp.instance.transform.eulerAngles.y, 0.0f) * Forward();
			somethingMoved = true;
		}
		if (RepeatInput.I().down.now)
		{
			unSnappedCursor.position += Quaternion.Euler(0.0f, CameraLerp.instance.transform.eulerAngles.y, 0.0f) * Back();
			somethingMoved = true;
		}

		if (somethingMoved)
		{
			SomethingMovedOrRotated();
		}
	}

	/// <summary>
	/// Also called by ItemRotated, because the snap offset depends on whether the rotation is odd
	/// or even.
	/// </summary>
	void SomethingMovedOrRotated()
	{
		// clamp it to stay in bounds
		unSnappedCursor.position =
			new Vector3(
				Mathf.Clamp(unSnappedCursor.position.x, topLeftLimit.x, bottomRightLimit.x),
				unSnappedCursor.position.y,
				Mathf.Clamp(unSnappedCursor.position.z, bottomRightLimit.z, topLeftLimit.z));
		rootPoint.position = SnappedPosition(unSnappedCursor.position);
		CursorDidMove();
	}

	/// <summary>
	/// Resnaps rootPoint from the free cursor; it does nothing when either transform is missing.
	/// </summary>
	public void SnapCursorPos()
	{
		if (rootPoint != null && unSnappedCursor != null)
			rootPoint.position = SnappedPosition(unSnappedCursor.position);
	}
	LayerMask RaycastMask()
	{
		return ItemLibrary.Get().furnitureRaycastMask;
	}
	/// <summary>
	/// A miss returns y = -100, which MoveCursor's y &gt; -50 test rejects, so the cursor stays
	/// where it is.
	/// </summary>
	Vector3 HitPos() // hitpos must always succeed, indicate illegality with a bad y value
	{
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000, RaycastMask()))
		{
			return hit.point;
		}
		else
		{
			return new Vector3(-100, -100, -100);
		}
	}

	Vector3 Left()
	{
		return Vector3.left * 0.5f;
	}
	Vector3 Right()
	{
		return Vector3.right * 0.5f;
	}
	Vector3 Forward()
	{
		return Vector3.forward * 0.5f;
	}
	Vector3 Back()
	{
		return Vector3.back * 0.5f;
	}
	/// <summary>
	/// Returns furniture data only when the tile under pos has furniture status. Empty tiles, other
	/// statuses and positions off the grid all give null.
	/// </summary>
	TileStuff.TileObject_Furniture FurnAtPosition(Vector3 pos)
	{
		TileStuff.TileData tile = ManagerSingleton<TileStuff.TileManager>.I().FindTile(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), pos);
		if (tile == null)
			return null;
		if (tile.status == TileStuff.TileStatus.furniture)
		{
			return tile.FurnitureData();
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Select-mode input. Confirm lifts the furniture under the cursor into move mode. The menu
	/// action deletes it, but only when it holds no items.
	/// </summary>
	void SelectMode_Update()
	{
		if (grid == null)
			grid = Instantiate(GraphicsLibrary.Get().placementTileGrid_smaller, Vector3.zero, Quaternion.identity);

		// hate mode!
		InputController ctrl;
		Rewired.Player input;
		InputController.GetInputObjects(out ctrl, out input);
		// The grid is snapped to whole units here, while rootPoint moves in half units.
		grid.transform.position = new Vector3(Mathf.Round(rootPoint.position.x), rootPoint.position.y, Mathf.Round(rootPoint.position.z));
		// select mode
		if (ctrl.ConfirmButton(input) || ctrl.LeftClickDown())
		{
			if (ManagerSingleton<UIManager>.I().GetOpenPanel<UI_ConfirmationDialog>() == null)
			{
				// Saves the contents, rotation and position before Remove(false), so that move
				// mode can place the furniture again later or restore it on cancel. The ghost
				// starts facing the same way because nextPlacedItemRotation is set to fur.rot.
				TileStuff.TileObject_Furniture fur = FurnAtPosition(rootPoint.position);
				if (fur != null)
				{
					if (fur.HasContents()) {
						mTempInvContainer = fur.contents;
					} else {
						mTempInvContainer = null;
					}
					ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation = fur.rot;
					moveMode_sourceRotation = fur.rot;
					moveMode_sourcePosition = fur.position;
					placeItem = fur.item;
					fur.Remove(false);
					EnterMoveMode(placeItem);
				}
				return;
			}
		}
		if (ctrl.MenuActionBtn(input))
		{
			TileStuff.TileObject_Furniture fur = FurnAtPosition(rootPoint.position);
			if (fur != null)
			{
				if (!fur.HasContents())
				{
					if (fur != null)
					{
						// Deletes the furniture and revalidates the shop right away, because
						// removing a display can change whether the layout is valid.
						fur.Remove(true);
						isValidShop = ManagerSingleton<PlayerShopManager>.I().ValidateShopFurniture();
						selectionCandidate = null;
						return;
					}
				}
				else
				{
					UI_ErrorTip pnl = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
					pnl.Init(containerHasItemsInIt.ToString());
				}
				return;
			}
		}
	}
	#endregion // movement controls
	#region Update
	/// <summary>
	/// The order matters: camera panning, then cursor movement, then cancel, then mode-specific
	/// input, and only then the refresh and ghost animation for whatever state is left.
	/// </summary>
	void Update()
	{
		if (mode == EditMode.done)
		{
			return;
		}

		InputController ctrl;
		Rewired.Player input;
		InputController.GetInputObjects(out ctrl, out input);

		// break the camera away from the mouse if the edit cursor reaches the outside of the play area
		if (unSnappedCursor != null)
		{
			// With a controller, or a mouse that isn't moving, the camera simply follows the
			// cursor. Otherwise a mouse within 100 pixels of a screen edge pans the view at 5
			// units per second.
			if (ctrl.mouseIsSleeping || !ctrl.UsingMouse())
				SceneData.instance.transform.position = unSnappedCursor.transform.position;
			else
			{
				if (Input.mousePosition.x > Screen.width - screenPadding)
				{
					SceneData.instance.transform.position += Vector3.forward * Time.deltaTime * 5f;
				}
				if (Input.mousePosition.x < screenPadding)
				{
					SceneData.instance.transform.position += Vector3.back * Time.deltaTime * 5f;
				}
				if (Input.mousePosition.y < screenPadding)
				{
					SceneData.instance.transform.position += Vector3.right * Time.deltaTime * 5f;
				}
				if (Input.mousePosition.y > Screen.height - screenPadding)
				{
					SceneData.instance.transform.position += Vector3.left * Time.deltaTime * 5f;
				}
				Vector3 pos = SceneData.instance.transform.position;
				// Lets the camera go up to one unit past the grid bounds on each side before
				// clamping it.
				float x = Mathf.Clamp(pos.x, topLeftLimit.x - camMaxOverflowDistance, bottomRightLimit.x + camMaxOverflowDistance);
				float z = Mathf.Clamp(pos.z, bottomRightLimit.z - camMaxOverflowDistance, topLeftLimit.z + camMaxOverflowDistance);
				SceneData.instance.transform.position = new Vector3(x, pos.y, z);
			}
		}

		if (rootPoint == null)
		{
			return;
		}

		// do movement controls
		MoveCursor();

		// oh boy
		// dude
		// okay now it gets
		// very complicated
		if (ctrl.CancelBtn(input) || ctrl.PercisionBtn(input))
		{
			// In move mode a cancel first tries to put the item back where it came from, with its
			// old rotation and contents. If that fails, editing carries on, so the item is never
			// lost.
			if ((mode == EditMode.move && ManagerSingleton<TileStuff.TileManager>.I().PlaceItem_New(placeItem, moveMode_sourcePosition, moveMode_sourceRotation % 4, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), true, mTempInvContainer) == false))
			{
				return;
			}
			// When placement mode is left while the shop is valid, the furniture editor panel
			// opens.
			if (mode == EditMode.place && isValidShop == PlayerShopManager.ShopValidState.Valid)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_NewFurnitureEditor>().Init(false);
			}
			Donezo();
			return;
		}

		// select mode
		if (mode == EditMode.select)
		{
			SelectMode_Update();
			return;
		}

		// place mode
		if (placeItem != null && canPlace)
		{
			if (ctrl.ConfirmButton(input) || ctrl.LeftClickDown())
			{
				if (ManagerSingleton<UIManager>.I().GetOpenPanel<UI_ConfirmationDialog>() == null)
				{
					// greet the recyclotron 4000
					if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerShop && placeItem.IsTaggedAs(ItemTag.bed))
					{
						UI_ErrorTip pnl = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
						pnl.Init(youCantPlaceThatHere.ToString());
						return;
					}
					// Rotation is reduced with % 4 to a quarter turn. mTempInvContainer is passed
					// as well, so a moved container keeps what was inside it.
					if (ManagerSingleton<TileStuff.TileManager>.I().PlaceItem_New(placeItem, rootPoint.position, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation % 4, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), true, mTempInvContainer) == false)
					{
						return;
					}
					// check whether the shop is still in a valid state
					isValidShop = ManagerSingleton<PlayerShopManager>.I().ValidateShopFurniture();

					// One placement uses up one item from the stack. When the stack runs out, an
					// invalid shop sends the player back to select mode instead of bringing up
					// Donezo's warning.
					if (mode == EditMode.place)
					{
						itm.ConsumeOne();

						ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.placedFurniture, 1);

						if (itm.IsEmpty())
						{
							if (isValidShop != PlayerShopManager.ShopValidState.Valid)
							{
								EnterSelectMode();
								return;
							}
							Donezo();
							return;
						}
						else
						{
							Refresh();
						}
					}
					// After a move is put down, the player goes back to picking furniture, not to
					// placing more copies.
					if (mode == EditMode.move)
					{
						EnterSelectMode();
						return;
						
					}
					return;
				}
			}
		}

		// Calc runs only when the snapped position or the shared rotation has changed since the
		// last check.
		if (rootPoint.position != lastCheckedPosition || ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation != lastCheckedOrientation)
		{
			Refresh();
		}

		if (ghostMesh != null && rootPoint != null && !Player.instance.HasInteraction())
		{
			// The ghost eases toward rootPoint each frame; at 60 fps the factor is about 15/60 =
			// 0.25 of the remaining distance.
			ghostMesh.transform.position = Vector3.Lerp(ghostMesh.transform.position, rootPoint.position, Time.deltaTime * posLerpSpeed);
			ghostMesh.transform.rotation = Quaternion.Lerp(ghostMesh.transform.rotation, rootPoint.rotation, Time.deltaTime * rotLerpSpeed);
			grid.transform.position = new Vector3(Mathf.Round(rootPoint.position.x), rootPoint.position.y, Mathf.Round(rootPoint.position.z));

			Tiles();
		}
	}
	#endregion // update
	#region Winning
	/// <summary>
	/// Handler for Yes in Donezo's confirmation dialog. It forces the state to Valid so the second
	/// Donezo call goes through to teardown.
	/// </summary>
	public void ExitEditingResponseYes()
	{
		isValidShop = PlayerShopManager.ShopValidState.Valid;
		Donezo();
	}

	public void ExitEditingResponseNo()
	{
		EnterSelectMode();
	}
	#endregion // Winning
	#region Visuals
	/// <summary>
	/// Moves the existing tile markers into place; it skips the update when the marker count no
	/// longer matches the tile count.
	/// </summary>
	void Tiles()
	{
		EdgeTiles();
		if (placementTiles == null)
			return;

		if (placementTiles.Length != tiles.Length)
			return;

		for (int i = 0; i < placementTiles.Length; ++i)
		{
			placementTiles[i].transform.position = tiles[i];
		}
	}

	void EdgeTiles()
	{
		if (edgePlacementTiles == null)
			return;

		if (edgePlacementTiles.Length != edgeTiles.Length)
			return;

		// Edge markers are shown only for shop displays inside the shop. Each one appears only
		// where its single position passes the normal-layer placement check.
		if (!placeItem.IsTaggedAs(ItemTag.playerShopDisplay) || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerShop)
		{
			foreach(GameObject go in edgePlacementTiles)
				go.SetActive(false);
			return;
		}

		for (int i = 0; i < edgeTiles.Length; ++i) {
			edgePlacementTiles[i].transform.position = edgeTiles[i];
			edgePlacementTiles[i].SetActive(true);

			if (!CanThisBePlaced(new Vector3[]{ edgeTiles[i] }, ServiceSingleton<GameManager>.I().currentScene, PlaceableItem.PlaceableLayer.normal)) {
				edgePlacementTiles[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Works out the footprint, edges and placement verdict for the current rootPoint, then colours
	/// the ghost and the tile markers to match.
	/// </summary>
	public void Calc()
	{
		int rot = ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation;
		// override rotation to make it line up snug against the wall
		if (placeItem.layer == PlaceableItem.PlaceableLayer.wall) {
			TileStuff.TileData tile = ManagerSingleton<TileStuff.TileManager>.I ().FindTile (ServiceSingleton<GameManager>.I ().WhatSceneAreWeIn (), rootPoint.position);
			int override_ = tile == null ? -1 : tile.furniture_wallTile;
			rot = override_ == -1 ? rot : override_;
			ManagerSingleton<WorldItemManager>.I ().nextPlacedItemRotation = rot;
		}

		Vector3 calcedPos = rootPoint.position;
		rootPoint.rotation = Quaternion.Euler(0, rot * 90, 0);
		tiles = GetTilePositions_New(footprintData, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation, rootPoint.position);
		edgeTiles = GetTileEdges(footprintData, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation, rootPoint.position);
		canPlace = CanThisBePlaced(tiles, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), placeItem.layer);
		// Runs before the colouring below, since that code expects placementTiles and
		// edgePlacementTiles to exist.
		DisplayTiles();

		lastCheckedPosition = calcedPos;
		lastCheckedOrientation = rot;

		if (ghostMesh == null)
			return;

		// blue / green!
		Material yes = null;
		Material edgeColor = null;
		MeshRenderer mr = ghostMesh.GetComponent<MeshRenderer>();
		if (!mr)
			mr = ghostMesh.GetComponentInChildren<MeshRenderer>();
		if (canPlace)
		{
			// A shop display that fits but has no accessible edge is marked as blocked (yellow
			// tiles with red edges) and not refused; it can still be placed.
			if (placeItem.IsTaggedAs(ItemTag.playerShopDisplay) && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop && !PlayerShopManager.EdgeIsAccessible(edgeTiles))
			{
				// light yellow
				mr.sharedMaterial = BlockedMaterial(placeItem);
				yes = GraphicsLibrary.Get().yellowMaterial;
				edgeColor = GraphicsLibrary.Get().realRedMaterial;

			}
			else
			{
				// light blue
				mr.sharedMaterial = YesMaterial(placeItem);
				yes = GraphicsLibrary.Get().blueMaterial;
				edgeColor = GraphicsLibrary.Get().greenMaterial;
			}

		}
		else
		{
			// red crosshatch
			mr.sharedMaterial = NoMaterial(placeItem);
			yes = GraphicsLibrary.Get().redMaterial;
			edgeColor = GraphicsLibrary.Get().greenMaterial;
		}
		for (int i = 0; i < placementTiles.Length; ++i)
		{
			placementTiles[i].GetComponent<MeshRenderer>().sharedMaterial = yes;
		}
		foreach (GameObject go in edgePlacementTiles)
		{
			go.GetComponent<MeshRenderer>().sharedMaterial = edgeColor;
		}
	}
	#endregion // visuals
	#region Placement
	/// <summary>
	/// Rules in order: an unknown tile fails; wall items need a wall tile; farm tiles fail unless
	/// placingRocksAndStuff is set; a tile with invalid status passes; any other tile passes only
	/// if its sub-tile on that layer is free.
	/// </summary>
	public static bool CanIPlaceOnThisTile(Vector3 tile, SceneTag scene, PlaceableItem.PlaceableLayer layer)  // if you send in a position it still checks subtiles
	{
		TileStuff.TileData td = ManagerSingleton<TileStuff.TileManager>.I().FindTile(scene, tile);
		if (td == null)
			return false;

		if (td.furniture_wallTile == -1 && layer == PlaceableItem.PlaceableLayer.wall)
			return false;

		if (td.status == TileStuff.TileStatus.farm && !placingRocksAndStuff)
			return false;

		if (td.status != TileStuff.TileStatus.invalid)
		{
			if (td.SubTileIsOcc(tile, layer))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Turns the footprint's relative x/y offsets into world positions. Rotation 0 maps y to +z and
	/// x to +x, and each quarter turn rotates both axes. For example, with rot 1 the offset (x 0.5,
	/// y 1) lands at position + right*1 + back*0.5. Any rot outside 1 to 3 is treated as 0.
	/// </summary>
	public static Vector3[] GetTilePositions_New(ItemLibrary.ItemFootprintData fp, int rot, Vector3 position)
	{
		// wimps!
		Vector3 rowDir = Vector3.forward;
		Vector3 colDir = Vector3.right;

		// no wimpy stuff here, sugah :)
		if (rot == 3)
		{
			rowDir = Vector3.left;
			colDir = Vector3.forward;
		}
		if (rot == 2)
		{
			rowDir = Vector3.back;
			colDir = Vector3.left;
		}
		if (rot == 1)
		{
			rowDir = Vector3.right;
			colDir = Vector3.back;
		}

		Vector3[] arr = new Vector3[fp.relativeTilePositions.Length];
		for (int i = 0; i < arr.Length; i++)
		{
			arr[i] = position
				+ (rowDir * fp.relativeTilePositions[i].y)
				+ (colDir * fp.relativeTilePositions[i].x);
		}
		return arr;
	}



	/// <summary>
	/// Collects, for every footprint cell, each half-unit neighbour in the four world directions
	/// that isn't itself a cell. For cells (0,0,0) and (0,0,0.5) that gives one south, one north,
	/// two west and two east positions, in that order. Diagonal neighbours are not included.
	/// </summary>
	public static Vector3[] GetTileEdges(ItemLibrary.ItemFootprintData fp, int rot, Vector3 position)
	{
		List<Vector3> allPoints = new List<Vector3>(GetTilePositions_New(fp, rot, position));
		List<Vector3> edgeTiles = new List<Vector3>();
		List<Vector3> southTiles = new List<Vector3>();
		List<Vector3> northTiles = new List<Vector3>();
		List<Vector3> eastTiles = new List<Vector3>();
		List<Vector3> westTiles = new List<Vector3>();

		Vector3 rows = Vector3.forward;
		Vector3 cols = Vector3.right;

		foreach (Vector3 point in allPoints)
		{
			if (!allPoints.Contains(point + rows * -0.5f))
			{
				southTiles.Add(point + rows * -0.5f);
			}
			if (!allPoints.Contains(point + rows * 0.5f))
			{
				northTiles.Add(point + rows * 0.5f);
			}
			if (!allPoints.Contains(point + cols * 0.5f))
			{
				eastTiles.Add(point + cols * 0.5f);
			}
			if (!allPoints.Contains(point + cols * -0.5f))
			{
				westTiles.Add(point + cols * -0.5f);
			}
		}
		edgeTiles.AddRange(southTiles);
		edgeTiles.AddRange(northTiles);
		edgeTiles.AddRange(westTiles);
		edgeTiles.AddRange(eastTiles);
		return edgeTiles.ToArray();
	}

	private static List<Vector3> GetAllMidpoints(List<Vector3> allPoints)
	{
		List<Vector3> midpoints = new List<Vector3>();
		if (allPoints.Count > 1)
		{
			for (int i = 0; i < (allPoints.Count - 1); i++)
			{
				Vector3 delta = allPoints[i + 1] - allPoints[i];
				midpoints.Add(allPoints[i] + (delta / 2));
			}
		}
		else if (allPoints.Count == 1)
		{
			midpoints.Add(allPoints[0]);
		}
		return midpoints;
	}

	public static bool CanIPlaceThisObjectAtRootPoint(PlaceableItem item, int rot, SceneTag scene, Vector3 position)
	{
		return CanThisBePlaced(GetTilePositions_New(ItemLibrary.Get().GetFootprint(item.size_n), rot, position), scene, item.layer);
	}

	/// <summary>
	/// An empty array passes, because there are no tiles to fail.
	/// </summary>
	public static bool CanThisBePlaced(Vector3[] here, SceneTag scene, PlaceableItem.PlaceableLayer layer)
	{
		for (int i = 0; i < here.Length; i++)
		{
			if (!CanIPlaceOnThisTile(here[i], scene, layer))
			{
				return false;
			}
		}
		return true;
	}
	#endregion // placement and checking
	#region Non-placement related
	/// <summary>
	/// Reverses what InitializeStuff changed: game state, camera and target, player visibility and
	/// the ooblets.
	/// </summary>
	public static void ReturnToNormalState()
	{
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
		CameraLerp.instance.DefaultState();
		CameraLerp.instance.ChangeTargetToPlayer();
		if (Player.instance.invisible)
		{
			Player.instance.ToggleRenderers();
		}
		Ooblets(true);
	}

	// put it away
	public void Donezo()
	{
		// A blocked register path always sends the player back to select mode. Any other invalid
		// state asks for confirmation, and ExitEditingResponseYes or ExitEditingResponseNo then
		// carries on.
		if (isValidShop != PlayerShopManager.ShopValidState.Valid)
		{
			if (isValidShop == PlayerShopManager.ShopValidState.RegisterBlocked || isValidShop == PlayerShopManager.ShopValidState.BothBlocked)
			{
				UI_ErrorTip pnl = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
				pnl.Init(pathToRegister.ToString(), 2, true, true, false);
				EnterSelectMode();
				return;
			}
			ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init(areYouSure.ToString(), -300f, false);
			UI_ConfirmationDialog.instance.action += new UI_ConfirmationDialog.DoThis(ExitEditingResponseYes);
			UI_ConfirmationDialog.instance.cancelAction += new UI_ConfirmationDialog.DoThis(ExitEditingResponseNo);
			return;
		}
		// Mode is set to done first so that Update and Refresh stop acting while the helper tears
		// itself down.
		mode = EditMode.done;
		ReturnToNormalState();
		UI_DecorModeTooltips.Close();
		placeItem = null;
		itm = null;
		DestroyAllCursors();
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Calc must run before the ghost is created here, because the ghost's first material depends
	/// on canPlace.
	/// </summary>
	public void Refresh()
	{
		if (mode == EditMode.select || mode == EditMode.done) // not visualizing cursor at this time
			return;

		// A stack that has run out, or a missing item, ends editing through Donezo.
		if (mode == EditMode.place && itm.IsEmpty())
		{
			Donezo();
			return;
		}

		if (placeItem == null)
		{
			Donezo();
			return;
		}

		footprintData = ItemLibrary.Get().GetFootprint(placeItem.size_n);
		Calc();

		if (ghostMesh == null)
		{
			if (placeItem.usesPrefab) {
				ghostMesh = Instantiate (placeItem.prefab);
			} else {
				ghostMesh = HelperMonkey.MakeMesh_CustomMaterial (placeItem.mesh, canPlace ? YesMaterial (placeItem) : NoMaterial (placeItem));
			}
			ghostMesh.transform.position = rootPoint.position;
			ghostMesh.transform.rotation = rootPoint.rotation;

			if (grid == null)
			{
				grid = Instantiate(GraphicsLibrary.Get().placementTileGrid_smaller, ghostMesh.transform.position, Quaternion.identity);
			}
		}
		// this is to update visuals as you press A
		MeshFilter mf = ghostMesh.GetComponent<MeshFilter>();
		if (!mf)
			mf = ghostMesh.GetComponentInChildren<MeshFilter>();
		if (mf.sharedMesh != placeItem.mesh)
		{
			mf.sharedMesh = placeItem.mesh;
			ghostMesh.transform.position = rootPoint.position;
			ghostMesh.transform.rotation = rootPoint.rotation;
		}
	}
	/// <summary>
	/// Cached ghost material, shared by all instances through this static field. It is rebuilt only
	/// when the texture it needs changes, so the same instance can be assigned to sharedMaterial
	/// again and again.
	/// </summary>
	static Material noMaterial;
	private Material NoMaterial(PlaceableItem itm)
	{
		Texture2D tex = itm.useReplacementTexture ? itm.replacementTexture : GraphicsLibrary.Get().biggerSwatcht;
		if (noMaterial == null || noMaterial.mainTexture != tex)
		{
			noMaterial = Instantiate(GraphicsLibrary.Get().ghostMaterial_no);
			noMaterial.mainTexture = tex;
		}
		return noMaterial;
	}

	static Material yesMaterial;
	private Material YesMaterial(PlaceableItem itm)
	{
		Texture2D tex = itm.useReplacementTexture ? itm.replacementTexture : GraphicsLibrary.Get().biggerSwatcht;
		if (yesMaterial == null || yesMaterial.mainTexture != tex)
		{
			yesMaterial = Instantiate(GraphicsLibrary.Get().ghostMaterial_yes);
			yesMaterial.mainTexture = tex;
		}
		return yesMaterial;
	}

	static Material blockedMaterial;
	private Material BlockedMaterial(PlaceableItem itm)
	{
		Texture2D tex = itm.useReplacementTexture ? itm.replacementTexture : GraphicsLibrary.Get().biggerSwatcht;
		if (blockedMaterial == null || blockedMaterial.mainTexture != tex)
		{
			blockedMaterial = Instantiate(GraphicsLibrary.Get().ghostMaterial_blocked);
			blockedMaterial.mainTexture = tex;
		}
		return blockedMaterial;
	}

	public Transform PT()
	{
		return Player.instance.transform;
	}
	/// <summary>
	/// Snaps to a half-unit grid, shifted by a quarter unit on each axis where the rotated
	/// footprint size is odd. For a 1x1 item, (1.3, 0, 0.8) becomes (1.05, 0.55) after the push,
	/// (2, 1) after doubling and rounding, and (1.25, 0, 0.75) at the end. A 2x2 item gets no push,
	/// so (1.3, 0, 0.8) snaps to (1.5, 0, 1). Odd rotations swap the x and z sizes. The y value is
	/// doubled and halved, so it comes back unchanged.
	/// </summary>
	public Vector3 SnappedPosition(Vector3 src)
	{
		int sizeX = Mathf.RoundToInt(footprintData == null ? 2 : footprintData.footprintSize.x);
		int sizeZ = Mathf.RoundToInt(footprintData == null ? 2 : footprintData.footprintSize.z);
		int rot = ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation % 2 == 0 ? sizeX : sizeZ;
		int y = ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation % 2 == 0 ? sizeZ : sizeX;

		bool needPush = rot % 2 != 0;
		bool needPushY = y % 2 != 0;
		Vector3 push = new Vector3(needPush ? 0.25f : 0, 0, needPushY ? 0.25f : 0);

		Vector3 ret = src - push;
		ret = ret * 2;
		ret.x = Mathf.RoundToInt(ret.x);
		ret.z = Mathf.RoundToInt(ret.z);
		ret = ret * 0.5f;
		ret += push;
		return ret;
	}
	public void DestroyGameObjectArray(GameObject[] arr)
	{
		if (arr == null)
			return;
		for (int i = 0; i < arr.Length; ++i)
		{
			Destroy(arr[i]);
		}
	}
	#endregion // non-placement related

	#region Internal properties

	internal bool selectMode
	{
		get
		{
			return mode == EditMode.select;
		}
	}
	#endregion

	#region Editor graphics

	/// <summary>
	/// The marker objects are rebuilt only when the number of tiles changes; when the count is the
	/// same they are reused and repositioned later by Tiles.
	/// </summary>
	public void DisplayTiles()
	{
		DisplayOutlineTiles();
		if (placementTiles != null)
		{
			if (placementTiles.Length == tiles.Length)
			{
				return;
			}
			else { EndPlacementTiles(); }
		}

		placementTiles = new GameObject[tiles.Length];
		for (int i = 0; i < placementTiles.Length; ++i)
		{
			placementTiles[i] = Tile(true);
			placementTiles[i].GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().yellowMaterial;
		}
	}
	public void DisplayOutlineTiles()
	{
		if (edgePlacementTiles != null)
		{
			if (edgePlacementTiles.Length == edgeTiles.Length)
			{
				return;
			}
			else { EndOutlinePlacementTiles(); }
		}

		// Outline markers use the default half-tile size, the same as the footprint markers.
		List<GameObject> outline = new List<GameObject>();
		foreach (Vector3 edge in edgeTiles)
		{
			GameObject newTile = Tile();
			newTile.GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().greenMaterial;
			outline.Add(newTile);
		}
		edgePlacementTiles = outline.ToArray();
	}
	/// <summary>
	/// Creates a thin cube without a collider, so the markers don't block the cursor raycast. Half
	/// tiles measure 0.48 and full tiles 0.98, which leaves a small gap between neighbouring
	/// markers.
	/// </summary>
	public static GameObject Tile(bool halfTile = true)
	{
		GameObject newTile = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Destroy(newTile.GetComponent<Collider>());
		newTile.transform.localScale = halfTile ? new Vector3(0.48f, 0.01f, 0.48f) : new Vector3(0.98f, 0.01f, 0.98f);
		newTile.GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().yellowMaterial;
		return newTile;
	}
	private void EndPlacementTiles()
	{
		DestroyGameObjectArray(placementTiles);
		placementTiles = null;
	}
	private void EndOutlinePlacementTiles()
	{
		DestroyGameObjectArray(edgePlacementTiles);
		edgePlacementTiles = null;
	}

	#endregion
	#region Destroyer
	/// <summary>
	/// Destroys every visual this helper created. The free cursor is left in place so its position
	/// carries over to the next mode.
	/// </summary>
	private void DestroyAllCursors()
	{
		EndPlacementTiles();
		EndOutlinePlacementTiles();
		if (rootPoint != null)
		{
			Destroy(rootPoint.gameObject);
			rootPoint = null;
		}
		if (ghostMesh != null)
		{
			Destroy(ghostMesh);
			ghostMesh = null;
		}
		if (grid != null)
		{
			Destroy(grid);
			grid = null;
		}
		if (selectionHighlight != null)
		{
			Destroy(selectionHighlight);
			selectionHighlight = null;
		}
	}
	#endregion // Destroyer

	#region Rotation event
	/// <summary>
	/// Static hook for rotation changes. It does nothing when no helper exists, and otherwise
	/// resnaps the cursor and rebuilds the preview.
	/// </summary>
	internal static void ItemRotated()
	{
		if (ManagerSingleton<PlaceItemHelper>.HasInstance)
		{
			ManagerSingleton<PlaceItemHelper>.I().SomethingMovedOrRotated();
			ManagerSingleton<PlaceItemHelper>.I().Refresh();
		}
	}
	#endregion

	public enum EditMode
	{
		place = 0,
		select = 1,
		move = 2,
		done = 3,
	}
}
