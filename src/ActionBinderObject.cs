/*
 * Drives one row of a Rewired remapping screen: it shows an action's name and up to two bound
 * elements, and edits the bindings held in a ControllerMap. SetupButton fills the labels and
 * remembers the map, the two ActionElementMaps, the action and its axis range. StartBinding must
 * be called before EndBinding for the same slot, because it saves both labels so that a poll with
 * no result can restore them. EndBinding then writes, skips or deletes the binding in the chosen
 * slot, and SwapWithOtherBinderElement copies another row's element into a slot of this one. Slot
 * indices are 0 and 1 throughout.
 */
using Rewired;
using TMPro;
using UnityEngine;

public class ActionBinderObject : MonoBehaviour
{
    
    public TextMeshProUGUI inputText1;
    public TextMeshProUGUI inputText2;
    public TextMeshProUGUI actionText;
    [Header("Info for saving")]
    public ControllerMap map;
    /// <summary>
    /// Current binding of slot 0; null means the slot is empty and its label shows the none text.
    /// </summary>
    public ActionElementMap actionElementMap1;
    public ActionElementMap actionElementMap2;
    public bool isAxis;
    /// <summary>
    /// Range of the action this row drives: Negative binds the action's negative pole, and any
    /// other value binds the positive pole.
    /// </summary>
    public AxisRange axisRange;
    public InputAction currentAction;

    /// <summary>
    /// Label texts saved by StartBinding and restored by EndBinding when polling returns no value.
    /// </summary>
    string backupText1;
    string backupText2;

    public ActionElementMap GetElementMap(int index)
    {
        // Any index other than 0 or 1 yields null, which callers treat as an empty slot.
        if (index == 0) return actionElementMap1;
        if (index == 1) return actionElementMap2;
        return null;
    }

    /// <summary>
    /// Localized text for an empty slot; LocalizeStrings must run before ElementIDName is given a
    /// null element.
    /// </summary>
    public static TextObject noneElement;
    public static void LocalizeStrings()
    {
        noneElement = TextObject.Create("UI_Remapping/noneElement", "None", "");
    }

    /// <summary>
    /// Builds a localization key from the element name: the name is camel-cased after the
    /// UI_Remapping/elementName_ prefix, with slashes spelled out as words, and the raw name serves
    /// as fallback text.
    /// </summary>
    static string ElementIDName(ActionElementMap el)
    {
        if (el == null) return noneElement;
        string basicString = el.elementIdentifierName;
        // Single characters, including a bare slash, are shown as they are; the slash rewriting
        // below applies only to longer names.
        if (basicString.Length == 1) return basicString;
        string final = "UI_Remapping/elementName_";
        if (el.elementIdentifierName.Contains("/"))
        {
            final += HelperMonkey.CamelCaseString(el.elementIdentifierName.Replace("/", "forward slash"), true);
        }
        else if (el.elementIdentifierName.Contains("\\"))
        {
            final += HelperMonkey.CamelCaseString(el.elementIdentifierName.Replace("\\", "back slash"), true);
        }
        else final += HelperMonkey.CamelCaseString(el.elementIdentifierName, true);
        return TextObject.Create(final, el.elementIdentifierName, "");
    }

    static string ActionDescriptiveName(InputAction act, string altNameIfApplicable)
    {
        // A non-empty alternate name replaces the action's descriptive name for both the key and
        // the fallback text.
        string basicString = string.IsNullOrEmpty(altNameIfApplicable) ? act.descriptiveName : altNameIfApplicable;
        // The comparison is lower-cased, so any casing of this one name is shown as Select Right
        // Subtab and keyed under that text.
        if(basicString.ToLower() == "select right subab")
        {
            basicString = "Select Right Subtab";
        }

        if (basicString.Length == 1) return basicString;
        return TextObject.Create("UI_Remapping/actionName_" + HelperMonkey.CamelCaseString(basicString, false), basicString, "");
    }

    public ActionBinderObject SetupButton(InputAction inputAction, ActionElementMap element1, ActionElementMap element2, ControllerMap categoryMap, bool isAxis, AxisRange rangeType, string altName)
    {
        // Labels are filled from the raw elements before the fields are stored, so a null element
        // shows the none text.
        actionText.text = ActionDescriptiveName(inputAction, altName);
        inputText1.text = ElementIDName(element1);
        inputText2.text = ElementIDName(element2);
        actionElementMap1 = element1;
        actionElementMap2 = element2;
        map = categoryMap;
        this.isAxis = isAxis;
        this.axisRange = rangeType;
        this.currentAction = inputAction;
        return this;
    }

    public void StartBinding(int inputIndex)
    {
        backupText1 = inputText1.text;
        backupText2 = inputText2.text;
        // The colour tag recolours the waiting prompt; the label it replaces is kept in the
        // backups just above.
        string rmapAction = "<color=#FDCA2F>Waiting for input";
        if (inputIndex == 0)//first part
        {
            inputText1.text = rmapAction;
        }
        else
        {
            inputText2.text = rmapAction;
        }
    }

    public void EndBinding(ControllerPollingInfo? pollingInfo, int inputIndex, bool removeElement = false)
    {
        // There are three outcomes: remove the slot's binding, bind the polled element, or, with
        // no polled value, restore the labels.
        if (!removeElement)
        {
            if (pollingInfo.HasValue)
            {
                ControllerPollingInfo valueOrDefault = pollingInfo.GetValueOrDefault();
                ActionElementMap existing = null;
                TextMeshProUGUI finalText = inputIndex == 0 ? inputText1 : inputText2;
                if (valueOrDefault.elementType == ControllerElementType.Axis)
                {
                    // For an axis the label shows the name of the pole that moved, for example the
                    // negative name when the stick was pushed that way.
                    finalText.text = (valueOrDefault.axisPole == Pole.Positive) ? valueOrDefault.elementIdentifier.positiveName : valueOrDefault.elementIdentifier.negativeName;
                }
                else finalText.text = valueOrDefault.elementIdentifierName;
                existing = GetElementMap(inputIndex);
                
                //double check to make sure it needs to be redone
                if (existing != null && existing.elementIdentifierId == valueOrDefault.elementIdentifierId)
                {
                    return;
                }

                // The polled pole becomes the element's axis range, while the row's own axisRange
                // picks which action pole is bound; passing the existing id replaces that element
                // map, and -1 creates a new one.
                ElementAssignment elementAssignment = new ElementAssignment(
                    valueOrDefault.controllerType,
                    valueOrDefault.elementType,
                    valueOrDefault.elementIdentifierId,
                    (valueOrDefault.axisPole == Pole.Positive) ? AxisRange.Positive : AxisRange.Negative,
                    valueOrDefault.keyboardKey,
                    ModifierKeyFlags.None,
                    currentAction.id,
                    (axisRange == AxisRange.Negative) ? Pole.Negative : Pole.Positive,
                    false,
                    existing != null ? existing.id : -1
                    );

                ActionElementMap amap;
                // The created or replaced map is stored back in the slot so that later swaps and
                // removals refer to it.
                map.ReplaceOrCreateElementMap(elementAssignment, out amap);

                if (inputIndex == 0)
                {
                    actionElementMap1 = amap;
                }
                else
                {
                    actionElementMap2 = amap;
                }
            }
            else
            {
                // Both labels are restored because StartBinding overwrote only one of them but
                // saved both.
                inputText1.text = backupText1;
                inputText2.text = backupText2;
            }
        }
        else
        {
            ActionElementMap existing = GetElementMap(inputIndex);
            // Removing an empty slot does nothing.
            if (existing != null)
            {
                map.DeleteElementMap(existing.id);
                TextMeshProUGUI finalText = inputIndex == 0 ? inputText1 : inputText2;
                finalText.text = "None";
                if (inputIndex == 0) actionElementMap1 = null;
                else actionElementMap2 = null;
            }
        }
    }

    public void SwapWithOtherBinderElement(ActionBinderObject otherBinderObj, int thisElementIndex, int otherElementIndex)
    {
        //save current action map
        ActionElementMap thisBAM = GetElementMap(thisElementIndex);
        // otherBAM is dereferenced below, so the other slot must hold a binding; this slot may be
        // empty, in which case a new element map is created.
        ActionElementMap otherBAM = otherBinderObj.GetElementMap(otherElementIndex);

        if (thisElementIndex == 0)
            inputText1.text = otherBAM.elementIdentifierName;
        else
            inputText2.text = otherBAM.elementIdentifierName;

        // The other row's element, range and key are bound to this row's action, keeping this
        // row's action pole; only this row's map is edited, and neither row's stored element-map
        // fields change.
        ElementAssignment otherAssignment = new ElementAssignment(
                    otherBAM.controllerMap.controllerType,
                    otherBAM.elementType,
                    otherBAM.elementIdentifierId,
                    otherBAM.axisRange,
                    otherBAM.keyCode,
                    ModifierKeyFlags.None,
                    currentAction.id,
                    (axisRange == AxisRange.Negative) ? Pole.Negative : Pole.Positive,
                    false,
                    thisBAM != null ? thisBAM.id : -1
                    );

        map.ReplaceOrCreateElementMap(otherAssignment);
    }

    public class SaveInfo
    {
        public ControllerMap map;
        public ElementAssignment actionElementMap;
    }
}
