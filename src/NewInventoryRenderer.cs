using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewInventoryRenderer : MonoBehaviour {
    public ListBehaviourHandler lbh;

    private InventoryContainer inventory;

    // Hotbar & gummy background sizes
    public CustomGridLayoutGroup grid;
    public GameObject gummiesBG;
    public RectTransform hotbarbg;
    public RectTransform invbg;

    [System.NonSerialized]
    public TextObject standardTooltip;

    public const bool useNew = true;


    #region Iteam Cell Renders

    private static readonly Color heldIconColor = new Color(.34f, .34f, .34f, .25f);
    private static readonly Color defaultColor = new Color(1f, 1f, 1f, 1f);

    public void Init() {
        // just set inventory at start only! obviously changed
        inventory = InventoryManager.PlayerInv();
        lbh.renderDelegate -= RenderCell;
        lbh.renderDelegate += RenderCell;
        // Cells sit in rows of five, 100 units each, plus 25 of padding. A hotbar of 10 gives
        // ceil(10/5) = 2 rows, so 225 high.
        float hotbarheight = Mathf.Ceil(NumberLibrary.PlayerCharacterProperties.HotbarSize() / 5f);
        // The count is stored as a float before dividing, so the Ceil below rounds a partial row
        // up. With 30 items and a hotbar of 10: 20 / 5 = 4 rows, so 425 high.
        float invheight = InventoryManager.PlayerInv().itms.Count - (NumberLibrary.PlayerCharacterProperties.HotbarSize());
        invheight /= 5f;
        hotbarbg.sizeDelta = new Vector2(525f, 25 + hotbarheight * 100f);
        invbg.sizeDelta = new Vector2(525f, 25 + Mathf.Ceil(invheight) * 100f);
    }

    public void ResizeForGrumboire(Transform root) {
        float lerpResult = 0.85f;
        float maxi = 1.1f;
        // Needs at least one position. The last one is read, and that is the gummies cell when it
        // was added.
        float lowestPointInGrid = Mathf.Abs(grid.positions[grid.positions.Length - 1].y);
        float max = 750;
        float threshold = 550;
        // A depth of 550 gives amt 1 and scale 1.1. A depth of 750 gives amt 0 and scale 0.85.
        // Deeper grids keep shrinking below 0.85, because only the upper end is capped.
        float amt = (max - lowestPointInGrid) / (max - threshold);
        float finalLerp = Mathf.LerpUnclamped(lerpResult, maxi, amt);
        if (finalLerp > maxi) {
            finalLerp = maxi;
        }
        root.localScale = finalLerp * Vector3.one;
    }


    public void OnDestroy() {
        // Clearing the static cache makes the next GummyCell() rebuild from the current money.
        gummyCell = null;
    }

    public void Refresh(bool incGummies) {
        if (gummiesBG != null)
            gummiesBG.SetActive(incGummies);

        // One extra slot for gummies. RenderCell treats any index with no inventory contents as
        // that slot.
        lbh.FillList(inventory.itms.Count + (incGummies ? 1 : 0));
        GridLayout_PlayerInv(incGummies);
    }

	public void GridLayout_PLayerInv(bool incGummies) {
        Vector2 location = Vector2.zero;
        int hotbarMax = NumberLibrary.PlayerCharacterProperties.HotbarSize();
        int invMax = InventoryManager.PlayerInv().itms.Count;
        List<Vector2> gridSpaces = new List<Vector2>();

        #region The hotbar will auto resize to fit the Hotbar inventory; the inventory will then use the same method to fit instead.
        // add positions for the hotbar first
        for (int i = 0; i < hotbarMax; i++) {
            gridSpaces.Add(location);
            location.x += 100;
            // start a new line after the 5th position
            if (location.x >= 500) {
                location.x = 0;
                location.y -= 100;
            }
        }
        // start a new line for pretty post-hotbar spacing
        if (location.x == 0)
        {
            location.x = 0;
            location.y -= 50;
        }
        else
        {
            location.x = 0;
            location.y -= 150;
        }
        // now add positions for the rest of the items in player inventory
        for (int i = hotbarMax; i < invMax; i++) {
            gridSpaces.Add(location);
            location.x += 100;
            // start a new line after the 5th position
            if (location.x >= 500) {
                location.x = 0;
                location.y -= 100;
            }
        }
        if (incGummies) {
            // Fixed spot to the right of the five columns (x 0 to 400), outside the row flow.
            gridSpaces.Add(new Vector2(550, 22)); // gummies
        }
        #endregion

        grid.positions = gridSpaces.ToArray();
        grid.UpdateGrid();
    }

    public void GridLayout_PlayerInv(bool incGummies) {
        GridLayout_PLayerInv(incGummies);
    }

    // ORIGINAL GENERIC ONE - with GUMMIES
    public void RenderCell(int index, Transform root) {
        // grab content
        InventoryCell cell = inventory.GetContents(index);
        if (cell==null) {
			// this is the gummies cell            
			cell = GummyCell();
        }
		string defaultTip = (string)(standardTooltip == null ? UI_DepositTest.transfer_tt : standardTooltip);

		RenderCell(cell, root, cell == GummyCell(), defaultTip);
    }

    public static InventoryCell GummyCell() {
        if (gummyCell == null) {
            gummyCell = new InventoryCell();
            gummyCell.template = FullItemLibrary.Get().GetItem("gummiesitem");
            gummyCell.amt = ManagerSingleton<InventoryManager>.I().money;
        }
        ManagerSingleton<InventoryManager>.I().money = gummyCell.amt;
        return gummyCell;
    }

    public static InventoryCell gummyCell = null;

	public static void RenderCell(InventoryCell cell, Transform root, bool isGummyCell = false, string tooltip = "") {
		// grab some stuff
		Image icon = root.Find("btn/icon").GetComponent<Image>();
		GameObject amtBg = root.Find("btn/amt_bg").gameObject;
		TMPro.TMP_Text amt = root.Find("btn/amt_bg/amt").GetComponent<TMPro.TMP_Text>();

		// if there's a newcell, render it
		bool empty = cell.IsEmpty();
		icon.sprite = (empty ? null : cell.template.Sprite);

		// show the amt, as needed
		amtBg.SetActive(!empty);
		if (!empty) {
			amt.text = cell.amt.ToString();
			// hide the amt, if this is the held item (wallet)
			if (UI_DepositTest.heldCell == cell) {
				amtBg.SetActive(false);
			}
		}

		// dim the icon of the held cell
		icon.enabled = !empty;
		icon.color = UI_DepositTest.heldCell==cell ? heldIconColor : defaultColor;

		// render the button
		Button b = root.GetComponentInChildren<Button>();
		b.interactable = true;

		// allow / prevent disable, if this is the gummies cell
		LayoutElement ele = root.GetComponent<LayoutElement>();
		if (ele != null) {
			// ignoreLayout takes the gummies cell out of any layout group's flow.
			ele.ignoreLayout = isGummyCell;
		}

		// stuff some text in it
		ToolTipper tt = root.GetComponentInChildren<ToolTipper>(true);
		if (tt != null) {
			tt.submit0 = cell.IsEmpty() ? "" : tooltip;
		}
	}
    #endregion
}
