/*
 * Keeps a growing pool of clones of sourceItem under sourceItem's parent and shows a chosen number
 * of them. ResizeTo creates clones until the pool reaches the requested amount, activates the
 * first amount and deactivates the rest, and records currentSize. It then optionally resizes its
 * RectTransform and, with editNavigation set, rebuilds explicit up, down, left and right links a
 * frame later from the items' positions. PagingOffset shows a window of the pool, Reset destroys
 * every clone, and Hide and Show fade the whole list through its CanvasGroup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_List : MonoBehaviour
{
    public GameObject sourceItem;
    public GameObject[] items;
    public CanvasGroup canvasGroup;

    public float sizeOfElements;
    public float spaceBetweenElements;
    public float padding;

    [System.Serializable]
    public class GridRow
    {
        public List<CustomSelectable> objectRow = new List<CustomSelectable>();

        public GridRow()
        {
            objectRow = new List<CustomSelectable>();
        }

        /// <summary>
        /// Copies the list, so clearing the working row afterwards leaves the stored row intact.
        /// </summary>
        public GridRow(GridRow copyRow)
        {
            objectRow = new List<CustomSelectable>(copyRow.objectRow);
        }
    }


    [System.NonSerialized]
    public int currentSize;

    [Tooltip("off:-1, vertical:0, horizontal:1, vertical but first row acts horizontally:2, horizontal but first row acts veritcally:3")]
    public int resizeRectToCount = -1;

    /// <summary>
    /// Items per row or column for ResizeRect; with 1, every cell counts as its own row or column.
    /// </summary>
    public int countPerRowOrColumn = 1;
    public bool editNavigation;
    void Start()
    {
        if (sourceItem != null)
            sourceItem.SetActive(false);
    }

    /// <summary>
    /// Destroys every clone and nulls the array, so the next ResizeTo starts an empty pool.
    /// </summary>
    public void Reset()
    {
        if (items == null)
        {
            return;
        }
        for (int i = 0; i < items.Length; i++)
        {
            Destroy(items[i]);
        }
        items = null;
    }

    public void Hide()
    {
        if (canvasGroup == null)
        {
            return;
        }
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
    }

    public void Show()
    {
        if (canvasGroup == null)
        {
            return;
        }
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
    }

    //recieves from pagination
    public void ResizeTo(int amount)
    {
        if (sourceItem == null)
        {
            return;
        }
        sourceItem.SetActive(false);

        if (items == null)
        {
            items = new GameObject[0];
        }
        // The pool only grows: with 3 clones and amount 5, two are created; with amount 2 none
        // are, and HideExcess deactivates indices 2 to 4.
        AddDeficit(amount, items.Length);
        HideExcess(amount);
        currentSize = amount;

        ResizeRect(currentSize);

        if (editNavigation)
        {
            // Navigation is built one frame later, from positions as they stand after that frame's
            // layout.
            StartCoroutine(WaitToDoNav());
        }
    }
    IEnumerator WaitToDoNav()
    {
        yield return null;
        ModifyNavigation();
    }

    public void ModifyNavigation()
    {
        List<GridRow> fullGrid = new List<GridRow>();
        GridRow currentRow = new GridRow();
        int columns = 1, rows = 1, maxColumns = 1;

        GameObject itm = null;
        // Rows are inferred from array order: an active item with a larger x than the previous one
        // joins the current row, and one with a smaller y closes that row and starts the next, so
        // items at (0,0), (1,0), (0,-1), (1,-1) give the rows [A,B] and [C,D].
        foreach (var item in items)
        {
            if (item.activeSelf)
            {
                if (itm == null) //first item
                {
                    itm = item;
                    var newObj = item.GetComponentInChildren<CustomSelectable>();
                    currentRow.objectRow.Add(newObj);
                    continue;
                }

                if (item.transform.position.x > itm.transform.position.x)
                {
                    currentRow.objectRow.Add(item.GetComponentInChildren<CustomSelectable>());
                    columns++;
                }

                if (item.transform.position.y < itm.transform.position.y)
                {
                    //add current row to navigation
                    fullGrid.Add(new GridRow(currentRow));
                    //clear current row
                    currentRow.objectRow.Clear();
                    //add item to remain base for next row
                    currentRow.objectRow.Add(item.GetComponentInChildren<CustomSelectable>());
                    //increment rows
                    rows++;
                    maxColumns = columns;
                    columns = 1;
                }
                //mem pass prev item
                itm = item;
            }
        }
        //only last row will remain aged
        fullGrid.Add(currentRow);
        // columns and maxColumns only feed this log; the links below use the row lists.
        Debug.Log("Columns: " + maxColumns);
        Debug.Log("Rows: " + rows);

        //cycle through grid list
        for (int row = 0; row < fullGrid.Count; row++)
        {
            for (int obj = 0; obj < fullGrid[row].objectRow.Count; obj++)
            {
                var item = fullGrid[row].objectRow[obj];

                //up and down controls
                if (row != 0)
                {
                    // Up links to the same column in the row above, which must be at least as long
                    // as this row, or the index is out of range.
                    item.upSelectable = fullGrid[row - 1].objectRow[obj];
                }

                // Down is set only when the next row has an item in this column, so a short last
                // row leaves the trailing columns above it without a down link.
                if (row != fullGrid.Count - 1 && obj < fullGrid[row + 1].objectRow.Count)
                {
                    item.downSelectable = fullGrid[row + 1].objectRow[obj];
                }

                //left and right controls
                if (obj != 0 && fullGrid[row].objectRow.Count > 1)
                {
                    item.leftSelectable = fullGrid[row].objectRow[obj - 1];
                }

                // Links stop at row ends; there is no wrap-around.
                if (obj != fullGrid[row].objectRow.Count - 1)
                {
                    item.rightSelectable = fullGrid[row].objectRow[obj + 1];
                }
            }
        }
    }

    void ResizeRect(int numberOfCells)
    {
        if (resizeRectToCount == -1)
        {
            return;
        }

        // Number of lines of cells: 7 cells at 3 per line gives ceil(7/3) = 3 lines and 2 gaps;
        // with a count of 1 every cell is its own line.
        int objectsPerRowOrColumn = countPerRowOrColumn == 1 ? numberOfCells : Mathf.CeilToInt(((numberOfCells * 1f) / (countPerRowOrColumn * 1f)));
        int numberOfSpaces = objectsPerRowOrColumn - 1;
        if (numberOfSpaces < 0)
        {
            numberOfSpaces = 0;
        }

        // Only the axes a mode sets change, and the other keeps its current sizeDelta; the
        // transform must be a RectTransform.
        Vector2 newSizeDelta = ((RectTransform)transform).sizeDelta;
        if (resizeRectToCount == 0) //vertical
        {
            // With size 100, gap 10 and padding 20, three lines make 2*10 + 3*100 + 20 = 340; zero
            // cells leave just the padding.
            newSizeDelta.y = numberOfSpaces * spaceBetweenElements + (objectsPerRowOrColumn * sizeOfElements) + padding;
        }

        if (resizeRectToCount == 2)
        {
            // When every cell fits on the first line, the list is one row high and as wide as all
            // its cells; otherwise height follows the line count and width the full
            // countPerRowOrColumn.
            if (objectsPerRowOrColumn <= 1)
            {
                newSizeDelta.y = sizeOfElements + padding;
                newSizeDelta.x = (numberOfCells - 1) * spaceBetweenElements + (numberOfCells * sizeOfElements) + padding;
            }
            else
            {
                newSizeDelta.y = numberOfSpaces * spaceBetweenElements + (objectsPerRowOrColumn * sizeOfElements) + padding;
                newSizeDelta.x = (countPerRowOrColumn - 1) * spaceBetweenElements + (countPerRowOrColumn * sizeOfElements) + padding;
            }
        }
        // Mode 3 mirrors mode 2 with width and height swapped.
        if (resizeRectToCount == 3)
        {
            if (objectsPerRowOrColumn <= 1)
            {
                newSizeDelta.x = sizeOfElements + padding;
                newSizeDelta.y = (numberOfCells - 1) * spaceBetweenElements + (numberOfCells * sizeOfElements) + padding;
            }
            else
            {
                newSizeDelta.x = numberOfSpaces * spaceBetweenElements + (objectsPerRowOrColumn * sizeOfElements) + padding;
                newSizeDelta.y = (countPerRowOrColumn - 1) * spaceBetweenElements + (countPerRowOrColumn * sizeOfElements) + padding;
            }
        }

        if (resizeRectToCount == 1) //horizontal
        {
            newSizeDelta.x = numberOfSpaces * spaceBetweenElements + (objectsPerRowOrColumn * sizeOfElements) + padding;
        }

        ((RectTransform)transform).sizeDelta = newSizeDelta;
    }

    public int GetIndex(GameObject itm)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] == itm)
            {
                return i;
            }
        }

        return -1;
    }

    public int GetIndexByChild(Transform child)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // Matches an item's own transform or any of its descendants, returning the first item
            // in array order.
            if (child.IsChildOf(items[i].transform) || child == items[i].transform)
            {
                return i;
            }
        }
        return -1;
    }

    bool IsEmpty()
    {
        if (items == null || items.Length == 0)
        {
            return true;
        }
        return false;
    }

    void AddDeficit(int desiredQuantity, int currentQuantity)
    {
        for (int i = currentQuantity; i < desiredQuantity; i++)
        {
            GameObject gObj = Instantiate(sourceItem);
            // Passing false keeps the template's local position, rotation and scale under the new
            // parent rather than preserving world placement.
            gObj.transform.SetParent(sourceItem.transform.parent, false);
            gObj.SetActive(true);
            items = HelperMonkey.PushToArray(items, gObj);
        }
    }

    void HideExcess(int desiredQuantity)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (i < desiredQuantity)
            {
                items[i].gameObject.SetActive(true);
                continue;
            }
            items[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Items are active only for indices in [start, end), so 10 and 20 show items 10 to 19;
    /// currentSize is not consulted.
    /// </summary>
    public void PagingOffset(int start, int end)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (i < start)
            {
                items[i].SetActive(false);
                continue;
            }

            if (i >= end)
            {
                items[i].SetActive(false);
                continue;
            }

            items[i].SetActive(true);
        }
    }

    public List<T> GetComponentsInItems<T>()
    {
        List<T> list = new List<T>();
        for (int i = 0; i < items.Length; i++)
        {
            // Inactive items are skipped, so list positions match item indices only when no
            // earlier item is inactive.
            if (items[i].activeSelf)
            {
                list.Add(items[i].GetComponent<T>());
            }
        }
        return list;
    }
}
