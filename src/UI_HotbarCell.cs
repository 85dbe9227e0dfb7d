/*
 * Draws one hotbar slot and reports clicks on it. Setup stores the slot index and its label,
 * DrawItem or DrawEmpty render the slot's contents, and OnClick forwards the stored slot to
 * UI_HotBar.instance. isSelected must be set before drawing, since DrawBg reads it for color,
 * sprite and scale. On PC builds, Update keeps the button clickable only while the cursor is
 * visible and drops it from the event system's selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_HotbarCell : MonoBehaviour
{
    public bool isSelected;
    public TMP_Text cellNumber;
    public Image icon;
    public Image bg;
    public Sprite squareSprite;
    public Sprite circleSprite;
    public Color selectedColor;
    public Color unselectedColor;
    
    public RectTransform quantityHolder;
    public TMP_Text quantity;
    public UI_LinearMeter meter;
    int mSlot;

    public Button btn;
    public void Setup(int slot, int num)
    {
        // A num of -1 labels the cell with a dash instead of a number.
        if (num == -1)
        {
            cellNumber.text = "-";
        }
        else
        {
            cellNumber.text = num.ToString();
        }
        mSlot = slot;
    }

    public void OnClick()
    {
        UI_HotBar.instance.ClickedHotbarItem(mSlot);
    }

    public void Update()
    {
        if (!BuildProperties.pc)
        {
            return;
        }

        btn.enabled = Cursor.visible;
        btn.GetComponent<Image>().raycastTarget = Cursor.visible;

        // If navigation has selected this button, SelectThis is called with null, so on PC the
        // button does not stay selected.
        if(InputController.I().GetEventSystem().currentSelectedGameObject == btn.gameObject)
        {
            InputController.I().SelectThis(null);
        }
    }
    public void DrawEmpty()
    {
        meter.gameObject.SetActive(false);
        DrawBg(true);
        icon.gameObject.SetActive(false);
        quantityHolder.gameObject.SetActive(false);
    }

    void DrawBg(bool empty = false)
    {
        float scale = 1;
        Sprite sprite = squareSprite;
        if (isSelected)
        {
            scale = 1.2f;
            sprite = squareSprite;
            bg.color = selectedColor;
        }
        else
        {
            bg.color = unselectedColor;
        }

        // The empty look overrides sprite and scale whatever the selection, but the selected or
        // unselected color set above remains.
        if (empty)
        {
            sprite = circleSprite;
            scale = .33f;
        }

        // Requires a child named cellRoot; selected cells scale to 1.2, empty ones to 0.33, others
        // to 1.
        transform.Find("cellRoot").transform.localScale = Vector3.one * scale;
        bg.sprite = sprite;
    }

    public void DrawItem(InventoryCell itm)
    {
        if (itm.ItemTagged(ItemTag.wateringCan))
        {
            meter.gameObject.SetActive(true);
            // Watering cans show a meter filled from the manager's current level against the
            // template's capacity; the template must be a WateringCanItem.
            meter.SetValues(InventoryManager.I().GetWateringCanLevel(),(itm.template as WateringCanItem).Capacity);
        }
        else
        {
            meter.gameObject.SetActive(false);
        }

        DrawBg();
        // The quantity badge only appears for stacks of two or more.
        if (itm.amt > 1)
        {
            quantityHolder.gameObject.SetActive(true);
            quantity.text = itm.amt.ToString();
        }
        else
        {
            quantityHolder.gameObject.SetActive(false);
        }

        DrawIcon(itm);
    }

    void DrawIcon(InventoryCell itm)
    {
        icon.gameObject.SetActive(true);
        icon.sprite = itm.template.Sprite == null ?
            GraphicsLibrary.Get().fallbackSprite : itm.template.Sprite;
        HelperMonkey.I().SpriteSizeClamped(icon, 70);
    }

}
