using UnityEngine.UI;

/// <summary>
/// A selectable whose neighbours for pad and keyboard navigation are set in code (UI_List builds
/// them from the list's grid) instead of being found automatically.
/// </summary>
public class CustomSelectable : Selectable
{
    public CustomSelectable upSelectable;
    public CustomSelectable downSelectable;
    public CustomSelectable leftSelectable;
    public CustomSelectable rightSelectable;
}
