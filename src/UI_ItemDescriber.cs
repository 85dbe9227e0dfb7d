/*
 * Tooltip box for an item, showing its name, description, tag badge, food stats and optional
 * recipe ingredients, sized to fit its content. The inventory entry points either place the box at
 * a world point nudged 50 units down, or keep it pinned to a Transform through Update.
 * RenderDescription_Generic then fills the texts and places the food section under the
 * description. It sets the box height from the lowest active rect in fitBoxToTheseRects.
 * RenderRecipe is separate and fills the ingredients list through a render delegate.
 */
using UnityEngine;
using TMPro;
using LaundryBear;
using UnityEngine.UI;

public class UI_ItemDescriber : MonoBehaviour
{
    public GameObject box;

    public TMP_Text header;
    public TMP_Text desc;

    public TMP_Text stats_oobletEgo;
    public TMP_Text stats_playerEnergy;

    public ListBehaviourHandler ingredients;




    CraftingRecipe recipe;

    public ContainedText headerContainer;
    public ContainedText tagContainer;
    public ContainedText descContainer;

    public int boxWidth = 234;

    public RectTransform lowerSection;

    public RectTransform[] fitBoxToTheseRects;

    /// <summary>
    /// When set, Update copies this Transform's world position onto the box every frame. The
    /// position-only overload clears it.
    /// </summary>
    Transform hookTo;
    public RectTransform helper;

    public float boxHeightPadding;


    public void RenderDescription_FromInventory (CollectableItem item, Vector3 pos) {
        hookTo = null;
        box.gameObject.SetActive (true);
        box.transform.position = pos;
        ((RectTransform)box.transform).anchoredPosition -= new Vector2 (0, 50);

        RenderDescription_Generic (item);
    }

    public void RenderDescription_FromInventory (CollectableItem item, Transform hook) {
        RenderDescription_FromInventory (item, hook.position);
        // Assigned after the inner call because that overload resets hookTo to null.
        hookTo = hook;
    }

    public void HideDescription () {
        box.gameObject.SetActive (false);
    }

    public void Update () {
        if (hookTo != null) {
            box.transform.position = hookTo.position;
        }
    }

    public void RenderDescription_Generic (CollectableItem item) {
        // A null item deactivates this component's whole object, not only the box.
        if (item == null) {
            gameObject.SetActive (false);
            return;
        }

        gameObject.SetActive (true);

        OverallTag tag = item.overallTag;

        headerContainer.SetText ((item.DisplayName()));
        descContainer.SetText (item.GetDescription(true));

        if (tagContainer!= null) {
            tagContainer.SetText (CollectableItem.OverallTagString(tag));
            // tagColors is indexed by the enum's integer value, so it needs an entry for every tag
            // value that is used.
            tagContainer.container.GetComponent<Image> ().color = ItemLibrary.Get ().tagColors[(int)tag];
        }
        

        if (lowerSection != null) {
            // Aligns the top of the lower section with the bottom of the description, which is its
            // y minus its height.
            lowerSection.anchoredPosition = new Vector2 (lowerSection.anchoredPosition.x, descContainer.container.anchoredPosition.y - descContainer.container.sizeDelta.y);

            RenderFoodStats_Inventory (item);

            // The grid is rebuilt at once so its size is current before GetLowestBase measures it.
            LayoutRebuilder.ForceRebuildLayoutImmediate (lowerSection.GetComponentInChildren<GridLayoutGroup> ().transform as RectTransform);
        }


        float lowest = GetLowestBase (fitBoxToTheseRects);
        ((RectTransform)box.transform).sizeDelta = new Vector2 (boxWidth, lowest + boxHeightPadding);
    }

    /// <summary>
    /// helper is scratch: moving it to r's world position yields r's y in helper's anchor space.
    /// Negating that y and adding r's height gives the distance down to r's bottom. Example:
    /// anchored y -40 with height 60 gives 100.
    /// </summary>
    float GetBasePositionOf (RectTransform r) {
        helper.position = r.position;
        return -helper.anchoredPosition.y + r.sizeDelta.y;
    }

    float GetLowestBase (RectTransform[] r) {

        // Starts at -1, so with no active rects the box height becomes boxHeightPadding minus 1.
        float max = -1;

        for (int i = 0; i < r.Length; i++) {
            if (r[i].gameObject.activeInHierarchy) {
                float pos = GetBasePositionOf (r[i]);
                if (pos > max) {
                    max = pos;
                }
            }
        }

        return max;
    }

    void RenderFoodStats_Inventory (CollectableItem itm) {
        if (itm.IsTaggedAs(ItemTag.playerEat) || itm.IsTaggedAs(ItemTag.oobletEat)) {
            lowerSection.gameObject.SetActive (true);
        } else {
            lowerSection.gameObject.SetActive (false);
            return;
        }

        RenderFoodStats (itm);
    }

    void RenderFoodStats (CollectableItem itm) {
        HarvestedItem hi = itm as HarvestedItem;
        // Only a HarvestedItem shows stat rows. Another eatable item shows the lower section with
        // both rows hidden.
        bool plyr = itm is HarvestedItem && itm.IsTaggedAs(ItemTag.playerEat);
        bool oobl = itm is HarvestedItem && itm.IsTaggedAs(ItemTag.oobletEat);

        stats_oobletEgo.transform.parent.gameObject.SetActive (oobl);
        stats_playerEnergy.transform.parent.gameObject.SetActive (plyr);

        if (hi == null) {
            return;
        }

        stats_oobletEgo.text = "+[n] ego".Replace ("[n]", hi.oobletEgoInc.ToString ());
        stats_playerEnergy.text = "+[n] energy".Replace ("[n]", hi.PlayerEnergyInc.ToString ());
    }

    public void RenderRecipe (CraftingRecipe r) {
        recipe = r;
        // FillList calls RenderIngredient once per index, for as many ingredients as the recipe
        // has.
        ingredients.renderDelegate += RenderIngredient;
        ingredients.FillList (recipe.inItems.Length);
    }

    void RenderIngredient (int index, Transform root) {
        CollectableItem itm = recipe.inItems[index].itm;
        int owned = InventoryManager.I().playerInventory.NumberOfThisItem (itm);
        int needed = recipe.inItems[index].amt;

        root.Find("name").GetComponent<TMP_Text> ().text = itm.DisplayName();
        root.Find("sprite").GetComponent<Image> ().sprite = itm.Sprite;
        // Shows owned against needed, as formatted by NumberLibrary.FractionStr.
        root.Find("amt").GetComponent<TMP_Text> ().text = NumberLibrary.FractionStr (owned,needed);
    }



}
