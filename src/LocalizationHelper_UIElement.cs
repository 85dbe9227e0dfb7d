/*
 * On Awake, replaces the text of one attached display component with a localized entry looked up
 * by entryPath. The component's current text is passed to TextObject.Create as the second
 * argument. Go and GetCurrentText test the same three component types in the same order: TMP_Text,
 * ToolTippableUI, then ContainedText. The translated flag lets the replacement happen at most once
 * per instance.
 */
using UnityEngine;

public class LocalizationHelper_UIElement : MonoBehaviour
{
    public MonoBehaviour displayComponent;
    public string entryPath;
    [HideInInspector]
    public bool translated = false;
    public void Go()
    {
        if (translated == true)
        {
            return;
        }
        if (!LocalizedLibrary.localizationTurnedOn)
        {
            return;
        }
        if (string.IsNullOrEmpty(entryPath))
        {
            return;
        }
        // Set before the type checks, so a component of an unhandled type also counts as
        // translated and Go will not try again.
        translated = true;

        // The current text is read here, before anything is overwritten.
        string newText = TextObject.Create(entryPath, GetCurrentText()).ToString();

        // if componetn is text type.. put up thos 3 shenannigans

        TMPro.TMP_Text txt = displayComponent as TMPro.TMP_Text;
        if (txt != null)
        {
            txt.text = newText;
            return;
        }

        ToolTippableUI tip = displayComponent as ToolTippableUI;
        if (tip != null)
        {
            tip.tooltipMessage = newText;
            return;
        }

        ContainedText contained = displayComponent as ContainedText;
        if (contained != null)
        {
            contained.text = newText;
            return;
        }


        // its unknown. do nothing
    }

    public string GetCurrentText()
    {

        // Go already returns early when localization is off, so this branch only matters for other
        // callers.
        if (!LocalizedLibrary.localizationTurnedOn) // this isnt the most ideal way to do this
        {
            return "";
        }

        // if componetn is text type.. put up thos 3 shenannigans

        TMPro.TMP_Text txt = displayComponent as TMPro.TMP_Text;
        if (txt != null)
        {
            return txt.text;
        }

        ToolTippableUI tip = displayComponent as ToolTippableUI;
        if (tip != null)
        {
            return tip.tooltipMessage;
        }

        ContainedText contained = displayComponent as ContainedText;
        if (contained != null)
        {
            return contained.text;
        }
        // A null component or one of any other type yields an empty string.
        return "";
    }

    void Awake()
    {
        Go();
    }
}
