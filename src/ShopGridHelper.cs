/*
 * Holds a grid of world positions stored as columns indexed [x][y] and finds which ones can be
 * reached from the entrances. GetValidSubtiles runs a depth-first flood fill from each entrance
 * tile. It steps to the four orthogonal neighbours that exist in the grid and lie outside the
 * manually blocked rectangles. A subtile is kept only when PlaceItemHelper allows placing an item
 * there in the current scene. RegisterPosition uses the same [x][y] lookup for the register tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ShopGridHelper : MonoBehaviour
{
    [Header("Data")]
    public List<GridColumn> subtileGrid;

    [Header("Settings")]
    public Vector2Int registerGridTile;
    /// <summary>
    /// Each entry is an x column and y row that must lie inside the grid, or the lookup in
    /// GetValidSubtiles throws.
    /// </summary>
    public Vector2Int[] entranceGridTiles;
    public RemovableSection[] blockedTileSections;

    /// <summary>
    /// Any spheres listed here are destroyed and the list cleared at the start of each
    /// GetValidSubtiles call.
    /// </summary>
    List<GameObject> debugSpheres;

    public Vector3 RegisterPosition()
    {
        return subtileGrid[registerGridTile.x].column[registerGridTile.y];
    }
   /// <summary>
   /// Bounds are inclusive. A section from (2,3) to (4,5) blocks x 2 to 4 and y 3 to 5, and
   /// matching any one section is enough.
   /// </summary>
   public bool IsManuallyBlocked(int xIndex, int yIndex)
    {
        foreach (var item in blockedTileSections)
        {
            if (xIndex >= item.startCut.x && xIndex <= item.endCut.x &&
                yIndex >= item.startCut.y && yIndex <= item.endCut.y)
            {
                return true;
            }
        }

        return false;
    }

    [System.Serializable]
    public class GridColumn
    {
        public List<Vector3> column;

        public GridColumn(List<Vector3> newColumn)
        {
            column = newColumn;
        }
    }

    [System.Serializable]
    public class RemovableSection
    {
        public Vector2Int startCut;
        public Vector2Int endCut;
    }

    /// <summary>
    /// Pairs a position with its grid indices so that its neighbours can be looked up.
    /// </summary>
    public class GridNode
    {
        public Vector3 nodePos;
        public int gridX;
        public int gridY;

        public GridNode(Vector3 pos, int grixXPos, int gridYPos)
        {
            nodePos = pos;
            gridX = grixXPos;
            gridY = gridYPos;
        }
    }

    /// <summary>
    /// Columns may differ in length, so the x±1 steps also check that the neighbouring column
    /// reaches gridY. The y steps stay in the node's own column.
    /// </summary>
    public List<GridNode> GetNeighborNodes(GridNode node)
    {
        List<GridNode> newGridNodes = new List<GridNode>();

        //we need to make sure it has the X axis also
        if(node.gridX + 1 < subtileGrid.Count && subtileGrid[node.gridX + 1].column.Count > node.gridY && !IsManuallyBlocked(node.gridX + 1, node.gridY))
        {
            GridNode newNode = new GridNode(subtileGrid[node.gridX + 1].column[node.gridY], node.gridX + 1, node.gridY);
            newGridNodes.Add(newNode);
        }
        if(node.gridX - 1 >= 0 && subtileGrid[node.gridX - 1].column.Count > node.gridY && !IsManuallyBlocked(node.gridX - 1, node.gridY))
        {
            GridNode newNode = new GridNode(subtileGrid[node.gridX - 1].column[node.gridY], node.gridX - 1, node.gridY);
            newGridNodes.Add(newNode);
        }
        if(subtileGrid.Count > node.gridX && node.gridY + 1 < subtileGrid[node.gridX].column.Count && !IsManuallyBlocked(node.gridX, node.gridY + 1))
        {
            GridNode newNode = new GridNode(subtileGrid[node.gridX].column[node.gridY + 1], node.gridX, node.gridY + 1);
            newGridNodes.Add(newNode);
        }
        if (subtileGrid.Count > node.gridX && node.gridY - 1 >= 0 && !IsManuallyBlocked(node.gridX, node.gridY - 1))
        {
            GridNode newNode = new GridNode(subtileGrid[node.gridX].column[node.gridY - 1], node.gridX, node.gridY - 1);
            newGridNodes.Add(newNode);
        }

        return newGridNodes;
    }

    public List<Vector3> GetValidSubtiles()
    {
        if(debugSpheres != null)
        {
            foreach (var item in debugSpheres)
            {
                Destroy(item);
            }
            debugSpheres.Clear();
        }


        List<GridNode> entranceQueue = new List<GridNode>();

        for (int i = 0; i < entranceGridTiles.Length; i++)
        {
            GridNode node = new GridNode(subtileGrid[entranceGridTiles[i].x].column[entranceGridTiles[i].y], entranceGridTiles[i].x, entranceGridTiles[i].y);
            entranceQueue.Add(node);
        }

        List<Vector3> validPoints = new List<Vector3>();

        foreach (var item in entranceQueue)
        {
            // Visited cells are tracked by position, so two cells with equal positions count as
            // one. List.Contains is linear, so cost grows with the square of the number of
            // reachable cells.
            if (!validPoints.Contains(item.nodePos))
            {
                Stack<GridNode> traversalStack = new Stack<GridNode>();

                // An entrance that fails the placement check is skipped, and no fill starts from
                // it.
                if (PlaceItemHelper.CanThisBePlaced(new Vector3[] { item.nodePos }, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), PlaceableItem.PlaceableLayer.normal))
                {
                    traversalStack.Push(item);
                    // Marking a cell when it is pushed, not when it is popped, keeps any cell from
                    // being pushed twice.
                    validPoints.Add(item.nodePos);

                    while (traversalStack.Count > 0)
                    {
                        GridNode currentNode = traversalStack.Pop();
                        List<GridNode> neighbors = GetNeighborNodes(currentNode);
                        foreach (var itemNeighbor in neighbors)
                        {
                            if (!validPoints.Contains(itemNeighbor.nodePos))
                            {
                                if(PlaceItemHelper.CanThisBePlaced(new Vector3[] { itemNeighbor.nodePos }, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), PlaceableItem.PlaceableLayer.normal))
                                {
                                    traversalStack.Push(itemNeighbor);
                                    validPoints.Add(itemNeighbor.nodePos);
                                }
                            }
                        }
                    }
                }

            }
        }

        return validPoints;
    }
}
