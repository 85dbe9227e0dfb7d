/*
 * Runs the farm editor's tile cursor as a lazily created singleton that survives scene loads until
 * Off tears it down. Each Update, unless controls are escaped or a modal is open, it previews the
 * held placeable as a ghost with area-of-effect tiles. It also sets up the cursor mesh, grid and
 * camera target once a player exists, and turns red and stops while the player interacts.
 * Otherwise it clamps the cursor into the farm bounds and steps it one tile per repeated input.
 * PlayerFollow then steers the player's NavMeshAgent after the cursor, and CursorDisplay eases the
 * marker even while input is blocked.
 */
using UnityEngine;

/// <summary>
/// Controller for state where player is in farm editor, moving around little blue cursor.
/// </summary>
public class FarmingCursor : MonoBehaviour
{
    public static FarmingCursor instance;

    /// <summary>
    /// Which tile is being selected currently.
    /// </summary>
    public Vector3 cursor;

    /// <summary>
    /// Created on the first Update that finds the player and destroyed by End; while they are null,
    /// GhostObject clears any preview and CursorDisplay returns early.
    /// </summary>
    GameObject cursorDisplay, grid;

    Player p;
    UnityEngine.AI.NavMeshAgent agent;

    /// <summary>
    /// Follow hysteresis: the player starts walking once more than maxPlayerDistance from the
    /// cursor and stops once within standDistance.
    /// </summary>
    public float standDistance = 1, maxPlayerDistance = 2.7f;
    public float dist;
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static FarmingCursor I()
    {
        if (instance == null)
        {
            instance = new GameObject("FarmingCursor").AddComponent<FarmingCursor>();
        }
        return instance;
    }

    /// <summary>
    /// Does nothing when no cursor exists; otherwise it restores the camera, removes the cursor's
    /// objects and destroys the singleton, so the next I() builds a fresh one.
    /// </summary>
    public static void Off()
    {
        if (instance != null)
        {
            instance.End();
            Destroy(instance.gameObject);
        }
    }
    /// <summary>
    /// Rounds x and z to the nearest tile and pins y: (2.4, 1, -3.6) becomes (2, safeYPosition,
    /// -4).
    /// </summary>
    Vector3 SnappedVector3(Vector3 original)
    {
        return new Vector3(Mathf.Round(original.x), safeYPosition, Mathf.Round(original.z));
    }

    void EndGhost()
    {
        if (ghost != null)
        {
            Destroy(ghost);
        }
        EndAOE();
    }
    /// <summary>
    /// Destroys the tiles but keeps the array; destroyed entries compare equal to null on later
    /// frames, so DisplayAOE recreates them.
    /// </summary>
    void EndAOE()
    {
        if(aoeTiles != null)
        {
            for (int i = 0; i < aoeTiles.Length; i++)
            {
                if (aoeTiles[i] != null)
                {
                    Destroy(aoeTiles[i]);
                }
            }
        }
        
    }
    public Vector3 vel;
    /// <summary>
    /// The ghost is rotated first, from the quarter-turn count nextPlacedItemRotation. The preview
    /// is torn down when there is no cursor mesh or the held item is not a small placeable.
    /// Otherwise the ghost is built once, and only its yes/no material, position and area tiles are
    /// refreshed each frame.
    /// </summary>
    void GhostObject()
    {
        if (ghost != null)
        {
            ghost.transform.rotation = Quaternion.Euler(0, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation * 90, 0);
        }
        if (cursorDisplay == null)
        {
            EndGhost();
            return;
        }
        if (!HoldingSmallPlaceable())
        {
            EndGhost();
            return;
        }
        var area = ManagerSingleton<TileStuff.TileManager>.I().FindTile(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), cursor); //not using conservative sizing for the ghost
        var mat = ManagerSingleton<TileStuff.TileManager>.I().CanIPlaceItemHere(area, ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template as PlaceableItem, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation) ? GraphicsLibrary.Get().ghostMaterial_yes : GraphicsLibrary.Get().ghostMaterial_no;
        if (ghost == null)
        {
            ghost = HelperMonkey.MakeMesh_CustomMaterial(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template.mesh, mat);
        }
        ghost.GetComponent<MeshRenderer>().sharedMaterial = mat;
        ghost.transform.position = cursorDisplay.transform.position;
        DisplayAOE(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template as PlaceableItem, cursor);
    }

    GameObject[] aoeTiles;
    /// <summary>
    /// Keeps one tile per areaOfEffect offset and rebuilds the pool only when that count changes.
    /// Each offset is turned by the placement rotation and added to pos, so (1,0,0) at rotation 1
    /// becomes (0,0,-1).
    /// </summary>
    void DisplayAOE(PlaceableItem itm, Vector3 pos)
    {
        if (aoeTiles == null)
        {
            aoeTiles = new GameObject[0];
        }
        var amtNeeded = itm.areaOfEffect == null ? 0 : itm.areaOfEffect.Length;
        if (aoeTiles.Length != amtNeeded)
        {
            EndAOE();
            aoeTiles = new GameObject[amtNeeded];
        }

        for (int i = 0; i < aoeTiles.Length; i++)
        {
            if (aoeTiles[i] == null)
                aoeTiles[i] = PlaceItemHelper.Tile(false);
            Vector3 off = itm.areaOfEffect[i];
            off = Quaternion.Euler(0, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation * 90, 0) * off;
            off = off + pos;
            aoeTiles[i].transform.position = off + new Vector3(0, tileYAddition, 0);
        }
    }
    public GameObject ghost;
    /// <summary>
    /// Dropping the ghost makes the next GhostObject call rebuild it with the newly selected item's
    /// mesh.
    /// </summary>
    public static void HotbarItemChanged()
    {
        if (instance != null)
        {
            if (instance.ghost != null)
            {
                Destroy(instance.ghost);
            }
        }
    }
    bool HoldingSmallPlaceable()
    {
        if (!ManagerSingleton<InventoryManager>.I().SelectedHotbarItemIsPlaceable())
            return false;
        ItemLibrary.Footprint f = ((PlaceableItem)ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template).size_n;
        if (f == ItemLibrary.Footprint._1x1 || f == ItemLibrary.Footprint._2x2plus1)
            return true;
        return false;
    }
    void Update()
    {
        if (!ManagerSingleton<InputController>.I().playerControlsEscaped && !ManagerSingleton<UIManager>.I().modalOpen)
        {
            GhostObject();
            // Setup waits until a player exists; the cursor then starts on the tile under the
            // player.
            if (p == null)
            {
                p = Player.instance;
                if (p != null)
                {
                    agent = p.GetComponent<UnityEngine.AI.NavMeshAgent>();
                    cursor = SnappedVector3(p.transform.position);
                    cursorDisplay = HelperMonkey.MakeMesh_CustomMaterial(GraphicsLibrary.Get().farmingCursor, GraphicsLibrary.Get().biggerSwatch);
                    cursorDisplay.transform.position = cursor;
                    CameraLerp.instance.ChangeTarget(cursorDisplay.transform, false);
                    grid = Instantiate(GraphicsLibrary.Get().placementTileGrid);
                }
                else
                {
                    return;
                }
            }
            // While the player is interacting, the cursor turns red and clamping, input and
            // following are skipped; the material is swapped only when the red state changes.
            if (p.HasInteraction())
            {
                if (!isRed)
                {
                    cursorDisplay.GetComponent<MeshRenderer>().material = GraphicsLibrary.Get().realRedMaterial;
                    isRed = true;
                }
                return;
            }
            else
            {
                if(isRed)
                {
                    cursorDisplay.GetComponent<MeshRenderer>().material = GraphicsLibrary.Get().biggerSwatch;
                    isRed = false;
                }
            }

            // A stray cursor is pulled to the nearest in-bounds point, nudged 0.1 toward the
            // centre, then rounded to a tile.
            if (OutsideFarmingBounds(cursor))
            {
                var bounds = MovePositionInBounds(cursor, true);
                var snapped = new Vector3(Mathf.RoundToInt(bounds.x), 0, Mathf.RoundToInt(bounds.z));
                cursor = snapped;
            }



            // Clears any NavMesh path so that only the velocity set in PlayerFollow moves the
            // player.
            agent.ResetPath();

            if (RepeatInput.I().left.now)
            {
                MoveCursor(Vector3.left);
            }
            if (RepeatInput.I().right.now)
            {
                MoveCursor(Vector3.right);
            }
            if (RepeatInput.I().up.now)
            {
                MoveCursor(Vector3.forward);
            }
            if (RepeatInput.I().down.now)
            {
                MoveCursor(Vector3.back);
            }
            cursor.y = safeYPosition;
            PlayerFollow();
        }
        CursorDisplay();
    }

    /// <summary>
    /// A step that would leave the bounds is dropped, so outside the player farm, or with a farm
    /// size other than 0 or 1, the cursor never moves.
    /// </summary>
    void MoveCursor(Vector3 relative)
    {
        var nextPosition = cursor + relative;
        if (InsideFarmingBounds(nextPosition))
        {
            cursor = nextPosition;
        }
    }
    Vector3 MovePositionInBounds(Vector3 src, bool moveSlightlyTowardsCenter)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
            return src;
        switch (ManagerSingleton<WorldItemManager>.I().farmSize)
        {
            case 0:
                var closePoint = SceneDataLibrary.Get().farmBounds0.ClosestPoint(src);
                if(moveSlightlyTowardsCenter)
                {
                    closePoint = Vector3.MoveTowards(closePoint, SceneDataLibrary.Get().farmBounds0.center, 0.1f);
                }
                return closePoint;

            case 1:
                var closePoint1 = SceneDataLibrary.Get().farmBounds1.ClosestPoint(src);
                if (moveSlightlyTowardsCenter)
                {
                    closePoint1 = Vector3.MoveTowards(closePoint1, SceneDataLibrary.Get().farmBounds1.center, 0.1f);
                }
                return closePoint1;
        }
        return src;
    }
    bool OutsideFarmingBounds(Vector3 pos)
    {
        return !InsideFarmingBounds(pos);
    }
    bool InsideFarmingBounds(Vector3 pos)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
            return false;

        switch(ManagerSingleton<WorldItemManager>.I().farmSize)
        {
            case 0:
                return SceneDataLibrary.Get().farmBounds0.Contains(pos);

            case 1:
                return SceneDataLibrary.Get().farmBounds1.Contains(pos);
        }
        return false;
    }

    bool isRed;
    bool doFollow = false;
    public void End()
    {
        CameraLerp.instance.ChangeTargetToPlayer();
        Destroy(cursorDisplay);
        Destroy(grid);
        EndGhost();
    }
    /// <summary>
    /// The marker floats higher over farm tiles (0.15) than elsewhere (0.06), while the grid always
    /// sits at 0.15.
    /// </summary>
    public void CursorDisplay()
    {
        if (grid == null || cursorDisplay == null)
            return;
        var tile =  ManagerSingleton<TileStuff.TileManager>.I().FindTile(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), cursor);
        Vector3 markerOffset = Vector3.up * 0.06f;
        if(tile != null && tile.status == TileStuff.TileStatus.farm)
        {
            markerOffset = Vector3.up * 0.15f;
        }
        grid.transform.position = cursor + (Vector3.up * 0.15f);
        cursorDisplay.transform.position =  Vector3.Lerp(cursorDisplay.transform.position, cursor + markerOffset, Time.deltaTime * NumberLibrary.Get().precisionLerpFactor);
    }

    public const float safeYPosition = 0.006190777f;
    public const float tileYAddition = 0.121f;
    /// <summary>
    /// While following, the velocity aims at a point one unit short of the cursor along the
    /// player-to-cursor line. For example, a player at the origin and a cursor at (4,0,0) give
    /// distance 4 &gt; 2.7 and a target of (3,0,0). On the frame the distance drops to
    /// standDistance the flag clears, but that frame's velocity is still applied.
    /// </summary>
    void PlayerFollow()
    {
        if (p.HasInteraction())
        {
            doFollow = false;
            return;
        }
        var pltocy = cursor - p.transform.position;

        dist = HelperMonkey.FlattenedDistance(cursor, p.transform.position);
        if (!doFollow)
        {
            if (dist > maxPlayerDistance)
            {
                doFollow = true;
            }
        }
        if(!doFollow)
        {
            vel = Vector3.zero;
            agent.velocity = vel;

            // Turns only when more than 0.5 away, so a near-zero direction is never fed to
            // LookRotation.
            if(pltocy.magnitude> 0.5f)
                p.transform.rotation = Quaternion.Slerp(p.transform.rotation, Quaternion.LookRotation(new Vector3(cursor.x, p.transform.position.y, cursor.z) - p.transform.position), Time.deltaTime * 6);
            return;
        }
        if (dist <= standDistance)
        {
            doFollow = false;
        }
        var nextpos = cursor - pltocy.normalized - p.transform.position;
        // During a whole-body gesture the speed drops to zero while the direction is kept.
        vel = nextpos.normalized * (Player.instance.performingWholeBodyGesture ? 0 : NumberLibrary.Get().precisionFollowSpeed);
        agent.velocity = vel;
        
    }

    /// <summary>
    /// A zero vector stays zero, since its normalized form is zero.
    /// </summary>
    public static Vector3 ClampMagnitude(Vector3 src, float maximumMagnitude)
    {
        var dir = src.normalized;
        var mag = Mathf.Clamp(src.magnitude, 0, maximumMagnitude);
        return dir * mag;
    }
}
