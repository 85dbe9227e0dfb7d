/*
 * Picks the mesh, rotation and mirroring for each layer of a grid tile from which of its eight
 * neighbours share that layer's tile type. Neighbours are found by raycasting down at eight
 * offsets and cached in the direction fields; RecalculateLayer reads them to build an 8-bit index
 * into the type's tiles table. The arrays tileTypes, updateMeshes and indices hold one entry per
 * layer, and AddLayer and RemoveLastLayer grow or shrink all three together. Adding a layer,
 * removing one or ending a tile all go through RecalculateInclNeighbours, so the surrounding tiles
 * refresh too.
 */
using System;
using UnityEngine;

public class NeighbourAware : MonoBehaviour
{
    //Editable variables
    [SerializeField] public LayerMask layer;
    [SerializeField] public NeighbourAwareProperties[] tileTypes;
    [SerializeField] public MeshFilter[] updateMeshes;
    [SerializeField] public int[] indices;

    //Cached Neighbours
    [SerializeField] public NeighbourAware top;
    [SerializeField] public NeighbourAware topLeft;
    [SerializeField] public NeighbourAware left;
    [SerializeField] public NeighbourAware bottomLeft;
    [SerializeField] public NeighbourAware bottom;
    [SerializeField] public NeighbourAware bottomRight;
    [SerializeField] public NeighbourAware right;
    [SerializeField] public NeighbourAware topRight;

    /// <summary>
    /// Offsets from this tile's position to each neighbour's sampling point, added in world axes.
    /// </summary>
    public Vector3 topDir;
    public Vector3 topLeftDir;
    public Vector3 leftDir;
    public Vector3 bottomLeftDir;
    public Vector3 bottomDir;
    public Vector3 bottomRightDir;
    public Vector3 rightDir;
    public Vector3 topRightDir;

    public MeshFilter patternMeshFilter;

    public Mesh[] randomPatterns;

    /// <summary>
    /// Recalculates everything for this mount and also all its neighbours for all neighbour data.
    /// </summary>
    public void RecalculateInclNeighbours()
    {
        // Self is recalculated first so FindNeighbours refreshes the neighbour fields before they
        // are used below; each neighbour then re-raycasts and re-indexes against the current
        // state.
        Recalculate();
        if (top) top.Recalculate();
        if (bottom) bottom.Recalculate();
        if (left) left.Recalculate();
        if (right) right.Recalculate();
        if (topLeft) topLeft.Recalculate();
        if (topRight) topRight.Recalculate();
        if (bottomLeft) bottomLeft.Recalculate();
        if (bottomRight) bottomRight.Recalculate();
    }

    /// <summary>
    /// Updates the path mesh appropriately
    /// </summary>
    public void Recalculate()
    {
        // Re-raycasts all eight neighbours on every call, so the cached fields reflect the
        // colliders present now before any layer is indexed.
        FindNeighbours();
        for (int i = 0; i < tileTypes.Length; i++)
        {
            RecalculateLayer(i);
        }
    }

    /// <summary>
    /// Checks if this mount is of a given TileType.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool TileTypeMatch(NeighbourAwareProperties type)
    {
        // Matches if any of this tile's layers equals the given type by ==; an empty tileTypes
        // never matches.
        for (int i = 0; i < tileTypes.Length; i++)
        {
            if (tileTypes[i] == type) {
                return true;
            }
        }

        return false;
    }

    public static void Static_DebugGUI()
    {
        // GUILayout calls only work while Unity is running OnGUI, so this must be called from
        // there.
        if (GUILayout.Button("recalculate all"))
        {
            RecalculateAll();
        }
    }

    private void Start()
    {
        //Set random pattern...
        if (patternMeshFilter != null)
        {
            // Integer Random.Range excludes the upper bound, so every pattern index can be picked;
            // randomPatterns must not be empty when patternMeshFilter is set.
            patternMeshFilter.sharedMesh = randomPatterns[UnityEngine.Random.Range(0, randomPatterns.Length)];
        }
    }

    public static void RecalculateAll()
    {
        //we cant cache this because the aware might be deactivated...
        var all = FindObjectsOfType<NeighbourAware>();
        // Each tile's result depends only on its neighbours' tileTypes, not on their computed
        // indices, so the order of this loop does not matter.
        foreach (var a in all)
        {
            a.Recalculate();
        }
    }

    /// <summary>
    /// Updates the appropriate mesh for the index (eg: Default is 0, secondary is 1)
    /// </summary>
    /// <param name="layerIndex"></param>
    private void RecalculateLayer(int layerIndex)
    {
        NeighbourAwareProperties type = tileTypes[layerIndex];

        // Each matching neighbour sets its own bit, giving 0 to 255: top 1, left 2, bottom 4,
        // right 8, then the corners 16 to 128. A matching top and right with nothing else gives 1
        // + 8 = 9, so tiles needs an entry for every index that can occur.
        int neighbourIndex = 0;

        //Set up our index by checking neighbours
        if (top != null && top.TileTypeMatch(type))
            neighbourIndex += 1;

        if (left != null && left.TileTypeMatch(type))
            neighbourIndex += 2;

        if (bottom != null && bottom.TileTypeMatch(type))
            neighbourIndex += 4;

        if (right != null && right.TileTypeMatch(type))
            neighbourIndex += 8;

        if (topLeft != null && topLeft.TileTypeMatch(type))
            neighbourIndex += 16;

        if (topRight != null && topRight.TileTypeMatch(type))
            neighbourIndex += 32;

        if (bottomLeft != null && bottomLeft.TileTypeMatch(type))
            neighbourIndex += 64;

        if (bottomRight != null && bottomRight.TileTypeMatch(type))
            neighbourIndex += 128;

        // AddLayer seeds -1 here until this runs for the new layer.
        indices[layerIndex] = neighbourIndex;

        Transform f = updateMeshes[layerIndex].transform;
        // The tile entry chooses which of the type's meshes to show and how to orient it; rot
        // counts quarter turns, so rot 3 gives 270 degrees about Y.
        TileMesh data = tileTypes[layerIndex].tiles[neighbourIndex];
        updateMeshes[layerIndex].sharedMesh = type.meshes[(int)data.shapeToUse];

        Vector3 euler = Vector3.zero;
        euler.y = data.rot * 90;
        f.localEulerAngles = euler;

        Vector3 scale = Vector3.one;
        // A negative scale on an axis mirrors the mesh; scale is rebuilt from one each time, so no
        // earlier flip carries over.
        if (data.flipx) scale.x = -1;
        else scale.x = 1;

        if (data.flipz) scale.z = -1;
        else scale.z = 1;

        f.localScale = scale;
    }

    /// <summary>
    /// Finds neighbours.
    /// </summary>
    private void FindNeighbours()
    {
        top = FindNeighbour(topDir);
        topLeft = FindNeighbour(topLeftDir);
        topRight = FindNeighbour(topRightDir);
        bottomRight = FindNeighbour(bottomRightDir);
        bottomLeft = FindNeighbour(bottomLeftDir);
        left = FindNeighbour(leftDir);
        bottom = FindNeighbour(bottomDir);
        right = FindNeighbour(rightDir);
    }

    /// <summary>
    /// Adds another pattern and mesh filter to the stack.
    /// </summary>
    /// <param name="pattern"></param>
    public void AddLayer(NeighbourAwareProperties pattern)
    {
        tileTypes = HelperMonkey.PushToArray(tileTypes, pattern);

        // Clones the first layer's mesh object, so at least one layer must already exist; the copy
        // keeps its world pose when parented and gets standardSwatch as its material.
        MeshFilter mf = Instantiate(updateMeshes[0].gameObject).GetComponent<MeshFilter>();
        mf.GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().standardSwatch;
        mf.transform.SetParent(transform, true);
        updateMeshes = HelperMonkey.NewPushToArray(updateMeshes, mf);

        //Push index
        indices = HelperMonkey.PushToArray(indices, -1);

        // Recalculating straight away replaces the -1 placeholder with a real index and lets
        // neighbours that share the new type pick it up.
        RecalculateInclNeighbours();
    }
    /// <summary>
    /// Removes the last layer.
    /// </summary>
    public void RemoveLastLayer()
    {
        tileTypes = HelperMonkey.RemoveFromArray(tileTypes, 1);

        // The mesh object at index 1 is fetched before updateMeshes shrinks, so it can still be
        // destroyed afterwards; this needs at least two mesh filters.
        GameObject go = updateMeshes[1].gameObject;
        updateMeshes = HelperMonkey.RemoveFromArray(updateMeshes, 1);
        indices = HelperMonkey.RemoveFromArray(indices, 1);
        Destroy(go);

        RecalculateInclNeighbours();
    }

    /// <summary>
    /// Call this to destroy itself after reevaluating self and neigbours.
    /// </summary>
    public void End()
    {
        // Destroy only takes effect at the end of the frame, so the collider is switched off
        // first; otherwise the neighbours' raycasts in the recalculation below would still find
        // this tile.
        GetComponent<BoxCollider>().enabled = false;
        RecalculateInclNeighbours();
        Destroy(gameObject);
    }

    private NeighbourAware FindNeighbour(Vector3 offset)
    {
        // Rays start 2 units above the tile plus the offset, which is not rotated with the tile,
        // and travel 10 units along the tile's own down axis.
        Vector3 dir = transform.TransformDirection(Vector3.down);
        Vector3 origin = transform.position;
        origin.y += 2;
        origin += offset;
        if (Physics.Raycast(origin, dir, out var hit, 10, layer))
        {
            // Only a NeighbourAware on the hit collider's own object counts; a hit on anything
            // else in the layer mask gives null, as does no hit.
            return hit.collider.gameObject.GetComponent<NeighbourAware>();
        }
        return null;
    }
}
