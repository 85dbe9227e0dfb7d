/*
 * Fills a small item description panel with a name, a description, a coloured category tag and
 * optional stat rows for energy, grow time and slurry. The Mode_ methods set which stat rows may
 * appear, and both render paths then resize the layout with the listed fitters.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_SimpleItemDescriber : MonoBehaviour
{
    public ContainedText headerContainer, descContainer, tagContainer;

    public MyContentSizeFitter[] fitters;

    public TMP_Text stats_playerEnergy, stats_growTime, stats_slurryValue;
    public GameObject statsGrp;
    public bool allowEnergy, allowGrowTime, allowSlurry;
    static TextObject growTime_to;
    static TextObject energyAmt_to;
    static TextObject slurryAmt_to;
    public static TextObject seedItemGrowTime;
    
    /// <summary>
    /// Calls OverallTagString for each index from 0 up to the number of OverallTag names, then
    /// builds the label formats. The loop assumes the enum values run from 0 with no gaps.
    /// </summary>
    public static void LocalizeStrings()
    {
        for (int i = 0; i < System.Enum.GetNames(typeof(OverallTag)).Length; i++)
        {
            var thisEnum = (OverallTag)i;
            CollectableItem.OverallTagString(thisEnum);
        }

        growTime_to = TextObject.Create("UI_General/itemLabelGrowTime", "{0} days");
        energyAmt_to = TextObject.Create("UI_General/itemLabelEnergyAmt", "+{0} energy");
        slurryAmt_to = TextObject.Create("UI_General/itemLabelSlurryAmt", "{0} slurry");
        seedItemGrowTime = TextObject.Create("UI_General/itemDescGrowTime", "Takes {0} days to grow.");
    }



    public void RenderDescription_Generic(CollectableItem item)
    {
        var tag = item.overallTag;

        if (headerContainer != null)
        {
            headerContainer.SetText(item.DisplayName(false));
        }
        descContainer.SetText(item.GetDescription());
        RenderTag(tag);

        RenderFoodStats_Inventory(item);

        MyContentSizeFitter.RefitThese(fitters);
    }

    public void RenderTag(OverallTag tag)
    {
        if (tagContainer != null)
        {
            tagContainer.gameObject.SetActive(true);
            tagContainer.SetText(CollectableItem.OverallTagString(tag));
            // The tag background colour is looked up in tagColors by the tag's integer value.
            tagContainer.container.GetComponent<Image>().color = ItemLibrary.Get().tagColors[(int)tag];
        }
    }

    public void HideTag()
    {
        tagContainer.gameObject.SetActive(false);
    }

    public void Mode_None()
    {
        allowEnergy = false;
        allowGrowTime = false;
        allowSlurry = false;
    }

    /// <summary>
    /// Turns on energy and grow time but leaves allowSlurry as it was.
    /// </summary>
    public void Mode_Inventory()
    {
        allowEnergy = true;
        allowGrowTime = true;
    }

    public void Mode_Slurry()
    {
        Mode_None();
        allowSlurry = true;
    }

    /// <summary>
    /// Each stat row needs both its allow flag and a matching item property. The whole stats group
    /// is hidden when no row qualifies, and a null item hides every row and leaves the texts
    /// unchanged.
    /// </summary>
    void RenderFoodStats_Inventory(CollectableItem itm)
    {
        var hItm = itm as HarvestedItem;
        
        var seedItem = itm as SeedItem;

        bool foodStats = false;
        bool growTime = false;
        bool slurryStats = false;

        if (itm != null)
        {
            if (allowEnergy && itm.IsTaggedAs(ItemTag.playerEat))
            {
                foodStats = true;
            }

            if (allowSlurry && itm.IsTaggedAs(ItemTag.reconstitootable))
            {
                slurryStats = true;
            }

            // The grow-time row is turned on through AsSeed, while its text below uses a direct
            // SeedItem cast and is left empty when that cast fails.
            if (allowGrowTime && itm.AsSeed() != null)
            {
                growTime = true;
            }
        }

        bool disableEnergyGrp = !foodStats && !slurryStats && !growTime;

        stats_playerEnergy.transform.parent.gameObject.SetActive(foodStats);
        stats_growTime.transform.parent.gameObject.SetActive(growTime);
        stats_slurryValue.transform.parent.gameObject.SetActive(slurryStats);

        statsGrp.SetActive(!disableEnergyGrp);

        if (itm != null)
        {
            stats_growTime.text = seedItem == null ? "" : growTime_to.ToString(seedItem.GrowTimeString());
            stats_playerEnergy.text = hItm == null ? "" : energyAmt_to.ToString(hItm.PlayerEnergyInc.ToString());
            stats_slurryValue.text = slurryAmt_to.ToString(itm.slurryValue.ToString());
        }

    }

    public void CustomDescription(string description, string header, OverallTag tag)
    {
        if (headerContainer != null)
        {
            headerContainer.SetText(header);
        }
        descContainer.SetText(CollectableItem.Highlight(description));
        RenderTag(tag);

        // Passing null hides every stat row, since a custom description has no item.
        RenderFoodStats_Inventory(null);

        MyContentSizeFitter.RefitThese(fitters);
    }

}
