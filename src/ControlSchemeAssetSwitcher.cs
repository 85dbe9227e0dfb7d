/*
 * Keeps an Image's sprite showing the input glyph bound to one game action, and refreshes it
 * whenever the control scheme changes. While enabled, the component is subscribed to MetaManager's
 * controlSwitchDelegate. OnEnable subscribes and refreshes at once, and OnDisable unsubscribes.
 * Switch maps buttonTag to a Rewired action name and axis range, then asks InputController for
 * both the sprite and the glyph entry, and assigns the sprite. When the sprite is one of the
 * library's blank keycap sprites, a text child shows the key's name on top of it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class ControlSchemeAssetSwitcher : MonoBehaviour
{
    /// <summary>
    /// Several tags resolve to the same action: altA, altSubmit and altButton2 all read MenuAction,
    /// and altB and grumboire both read Grumboire.
    /// </summary>
    public ButtonTag buttonTag;
    /// <summary>
    /// Passed unchanged to both the icon lookup and the glyph lookup.
    /// </summary>
    public bool useMouseVersion;
    /// <summary>
    /// Created on the first blank keycap and reused afterward; later it is only emptied, never
    /// destroyed.
    /// </summary>
    TMP_Text keyboardText; //to display the name of the key when the icon is an empty keycap sprite.

    void OnEnable()
    {
        // The immediate Switch catches any scheme change that happened while the component was
        // disabled and unsubscribed.
        MetaManager.I().controlSwitchDelegate += Switch;
        Switch();
    }

    void OnDisable()
    {
        MetaManager.I().controlSwitchDelegate -= Switch;
    }

    private void Switch()
    {
        // A destroyed Unity object compares equal to null, so a call arriving after destruction
        // does nothing.
        if (this == null) { return; }
        Sprite icon = null;
        InputSpritesLibrary.GlyphEntry keycap_name = null;
        // Each case passes the same action name and axis range to both lookups, so the sprite and
        // the label always describe the same binding. Full is used for plain buttons. Positive and
        // Negative pick the two directions of one axis.
        switch (buttonTag)
        {
            case ButtonTag.altA:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.altB:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Grumboire", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Grumboire", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.primary:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Context1", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Context1", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.secondary:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Context2", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Context2", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.cancel:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Cancel", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Cancel", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.submit:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Select", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Select", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.altSubmit:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.rightBump:
                // rightBump takes the positive half of NavigateTab and leftBump the negative half,
                // so the two show opposite ends of one axis.
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateTab", Rewired.AxisRange.Positive, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateTab", Rewired.AxisRange.Positive, useMouseVersion);
                break;
            case ButtonTag.leftBump:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateTab", Rewired.AxisRange.Negative, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateTab", Rewired.AxisRange.Negative, useMouseVersion);
                break;
            case ButtonTag.navigateSubtabPos:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateSubtab", Rewired.AxisRange.Positive, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateSubtab", Rewired.AxisRange.Positive, useMouseVersion);
                break;
            case ButtonTag.navigateSubtabNeg:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateSubtab", Rewired.AxisRange.Negative, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateSubtab", Rewired.AxisRange.Negative, useMouseVersion);
                break;
            case ButtonTag.farmingMode:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("EditMode", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("EditMode", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.questToggle:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("ToggleQuestMenu", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("ToggleQuestMenu", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.farmingBonus:
                // farmingBonus shows only the upward or positive half of UIVertical.
                icon = ManagerSingleton<InputController>.I().GetIconForAction("UIVertical", Rewired.AxisRange.Positive, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("UIVertical", Rewired.AxisRange.Positive, useMouseVersion);
                break;
            case ButtonTag.rotate:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Context3", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Context3", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.altButton2:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("MenuAction", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.grumboire:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("Grumboire", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("Grumboire", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.questExpand:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("ExpandQuest", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("ExpandQuest", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.stackHold:
                // stackHold reads the positive half of SplitStack, while stackButton below reads
                // the full range of the same action.
                icon = ManagerSingleton<InputController>.I().GetIconForAction("SplitStack", Rewired.AxisRange.Positive, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("SplitStack", Rewired.AxisRange.Positive, useMouseVersion);
                break;
            case ButtonTag.hotItemUp:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateHotbar", Rewired.AxisRange.Positive, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateHotbar", Rewired.AxisRange.Positive, useMouseVersion);
                break;
            case ButtonTag.hotItemDown:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("NavigateHotbar", Rewired.AxisRange.Negative, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("NavigateHotbar", Rewired.AxisRange.Negative, useMouseVersion);
                break;
            case ButtonTag.digitalSpace:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("DigitalSpace", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("DigitalSpace", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.digitalBackspace:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("DigitalBackspace", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("DigitalBackspace", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.digitalShift:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("DigitalShift", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("DigitalShift", Rewired.AxisRange.Full, useMouseVersion);
                break;
            case ButtonTag.stackButton:
                icon = ManagerSingleton<InputController>.I().GetIconForAction("SplitStack", Rewired.AxisRange.Full, useMouseVersion);
                keycap_name = ManagerSingleton<InputController>.I().GetGlyphEntryForAction("SplitStack", Rewired.AxisRange.Full, useMouseVersion);
                break;
        }

        // Requires an Image on this GameObject.
        GetComponent<Image>().sprite = icon;

        // A blank keycap sprite carries no lettering, so the key's name has to be drawn as text
        // over it.
        if (InputSpritesLibrary.Get().emptyKeySprites.Contains(icon))
        {
            if (keyboardText == null)
            {
                // Spawned as a child of this object, so it sits over the icon.
                GameObject text = Instantiate(InputSpritesLibrary.Get().textPrefab, this.transform);
                keyboardText = text.GetComponent<TMP_Text>();
            }

            if (keycap_name != null && keyboardText != null)
            {
                // Prefers visualName and falls back to elementName when visualName is an empty
                // string.
                keyboardText.text = keycap_name.visualName != "" ? keycap_name.visualName : keycap_name.elementName;
            }
        }
        else
        {
            if (keyboardText != null)
            {
                // For a labelled sprite the old text is cleared but kept, ready for the next time
                // a blank keycap appears.
                keyboardText.text = "";
            }
        }
    }

    /// <summary>
    /// Unity stores the selected tag by its position, so new tags belong at the end to keep
    /// existing selections.
    /// </summary>
    public enum ButtonTag
    {
        primary,
        secondary,
        altA,
        cancel,
        submit,
        altSubmit,
        altB,
        rightBump,
        leftBump,
        farmingMode,
        questToggle,
        farmingBonus,
        rotate,
        altButton2,
        navigateSubtabPos,
        navigateSubtabNeg,
        grumboire,
        questExpand,
        hotItemUp,
        hotItemDown,
        stackHold,
        digitalSpace,
        digitalBackspace,
        digitalShift,
        stackButton
    }
}
