/*
 * Shows how many "TrashItem" items the player holds, set on Awake and again on each Refresh, which
 * also pops the can indicator. Boop is a static entry point that refreshes only when an instance
 * is recorded.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ReconstitootTooltip : UI_Panel, IRecordInstance
{
    public static UI_ReconstitootTooltip instance;
    public Transform canIndicator;
    public TMP_Text text;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Awake()
    {
        text.text = InventoryManager.PlayerInv().NumberOfThisItem(FullItemLibrary.Get().GetItem("TrashItem")).ToString();
    }

    public void Refresh()
    {
        HelperMonkey.I().PopThis(canIndicator);
        text.text = InventoryManager.PlayerInv().NumberOfThisItem(FullItemLibrary.Get().GetItem("TrashItem")).ToString();
    }

    public static void Boop()
    {
        if (instance != null)
        {
            instance.Refresh();
        }
    }
}
