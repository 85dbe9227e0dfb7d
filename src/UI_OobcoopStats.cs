using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shows the bonuses that an oobcoop of a given level provides.
/// </summary>
public class UI_OobcoopStats : MonoBehaviour
{
    // Header with the total %
    public Transform bonus;

    // list of stats
    public Transform clear;
    public Transform water;
    public Transform harvest;
    public Transform plant;
    public Transform heat;

    public Transform numOoblets;

    internal void RenderStats (int level, TileStuff.TileObject_Furniture coop)
    {
        // oobcoop bonuses by level are as follows:
        // 1 - 5
        // 2 - 10
        // 3 - 20
        // 4 - 40
        // 5 - 45

        int[] oobcoopBonuses = new int[] { -1, 5, 10, 20, 40, 45 };

        int total = oobcoopBonuses[level];

        // Now we get a boolean of whether any oobs are assigned
        bool hasAssignedOoblets = true;
        if (coop != null)
        {
            hasAssignedOoblets = !coop.NoOobletsAssigned();
        }

        if (!hasAssignedOoblets)
        {
            // A real coop with nobody assigned gives no bonus, so the header reads 0% and every
            // stat is greyed.
            total = 0;
        }

        string statHeader = UI_OobCoopUI.bonusHeader.ToString(total.ToString() + "%");
        bonus.GetComponent<ContainedText>().SetText(statHeader);

        // The number of ooblets housed equals the level, e.g. a level 3 coop houses 3.
        string ooblHeader = UI_OobCoopUI.housesXOobletsHeader.ToString(level.ToString());
        if (numOoblets != null)
        {
            numOoblets.GetComponent<ContainedText>().SetText(ooblHeader);
           
        }
        



        // Each level unlocks one more stat in this order, so level 3 checks clear, water and
        // harvest.
        RenderStat(clear, level >= 1 && hasAssignedOoblets);
        RenderStat(water, level >= 2 && hasAssignedOoblets);
        RenderStat(harvest, level >= 3 && hasAssignedOoblets);
        RenderStat(plant, level >= 4 && hasAssignedOoblets);
        RenderStat(heat, level >= 5 && hasAssignedOoblets);
    }

    private void RenderStat(Transform root, bool toggle)
    {
        GraphicsLibrary.GreyOut(root.gameObject, !toggle, false, false);
        root.Find ("check").gameObject.SetActive(toggle);
    }
}
