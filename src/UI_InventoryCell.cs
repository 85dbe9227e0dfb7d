/*
 * Renders one inventory slot from an InventoryCell and sets its tooltip text. Draw stores the cell
 * and works out isSelected by comparing the slot index with InventoryManager's selectedItem. It
 * then either hides the icon and quantity for a null or empty cell, or fills in the icon, count
 * and tooltip labels. Highlight swaps the background sprite independently of Draw, and GiveMode
 * greys out cells that hold nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_InventoryCell : MonoBehaviour
{
    public bool isSelected;
    public Image icon;
    public Image bg;
    public Sprite unselectedBg;
    public Sprite selectedBg;
    public RectTransform quantityHolder;
    public TMP_Text quantity;
    [System.NonSerialized]
    public InventoryCell cell; //could be null since this script is run with null data as part of UI 
    public ToolTippableUI tt;
    GameObject button;
    bool hover;
    public void Awake()
    {
        button = GetComponentInChildren<Button>().gameObject;
    }
    public void Draw(InventoryCell c, int index)
    {
        cell = c;
        isSelected = InventoryManager.I().selectedItem == index;

        // Tooltip fields are cleared first so an empty slot never keeps the labels of the item
        // drawn there before.
        tt.tooltipMessage = "";
        tt.xButton = "";
        tt.aButton = "";

        if (cell == null)
        {
            DrawEmpty();
            return;
        }


        if (cell.IsEmpty())
        {
            DrawEmpty();
            return;
        }

        tt.xButton = "move";
        tt.aButton = "actions";
        tt.tooltipMessage = c.template.DisplayName();
        DrawCellContents();
    }

    public void Highlight(bool b)
    {
        if (b)
        {
            bg.sprite = selectedBg;
            
        }
        else
        {
            bg.sprite = unselectedBg;
        }
    }

    public void GiveMode()
    {
        if(cell == null)
        {
            // Draw does not undo this; the button's interactable flag and the 0.2 alpha stay until
            // something else resets them.
            DisableCell();
            return;
        }

        if (cell.IsEmpty())
        {
            DisableCell();
            return;
        }
    }

    void DisableCell()
    {
        GetComponentInChildren<Button>().interactable = false;
        GetComponent<CanvasGroup>().alpha = .2f;
    }

    void DrawCellContents()
    {
        if(cell.amt > 1)
        {
            quantityHolder.gameObject.SetActive(true);
            quantity.text = cell.amt.ToString();
        }
        else
        {
            quantityHolder.gameObject.SetActive(false);
        }

        DrawIcon();

        // Alpha 0 hides the icon, the quantity background and the count together while the slot's
        // item is held by the cursor; otherwise all three are fully opaque.
        float a = 1f;
        if (IsHeldByCursor(cell))
        {
            a = 0f;
        }
        SetAlpha(icon, a);
        // quantityHolder must carry an Image component.
        SetAlpha(quantityHolder.gameObject.GetComponent<Image>(), a);
        SetAlpha(quantity, a);
    }

    public bool AmHoverState()
    {
        return hover;
    }
    InventoryCell ItemHeldByCursor()
    {
        return null;
    }

    void SetAlpha(MaskableGraphic g, float a)
    {
        // Color is a struct, so it is copied, changed and assigned back.
        Color GraColor = g.color;
        GraColor.a = a;
        g.color = GraColor;
    }

    bool IsHeldByCursor(InventoryCell itm)
    {
        return ItemHeldByCursor() == itm;
    }

    void DrawIcon()
    {
        icon.gameObject.SetActive(true);
        icon.sprite = cell.template.Sprite==null?
            GraphicsLibrary.Get().fallbackSprite : cell.template.Sprite;
        HelperMonkey.I().SpriteSizeClamped(icon, 70);
    }

    void DrawEmpty()
    {
        // Only the icon and quantity are hidden; the background sprite is left as it was.
        icon.gameObject.SetActive(false);
        quantityHolder.gameObject.SetActive(false);
    }
}
