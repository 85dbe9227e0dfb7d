/*
 * Represents a crafting recipe as ingredient entries with amounts plus one output entry. IsMet and
 * HowManyCanIMake check these entries against an InventoryContainer, and the Consume methods spend
 * them one unit at a time. Unlocking adds the recipe to InventoryManager's unlockedRecipes list,
 * which is created on the first unlock; IsUnlocked reads that same list. The nested
 * ProcessorRecipeItem provides each entry's name, description, sprite and requirement check based
 * on its ItemType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftingRecipe : OobletsItem {

	/// <summary>
	/// Not serialized, so its value isn't saved with the asset.
	/// </summary>
	[NonSerialized]public int sortHelper;
	public bool isBlueprint;

    [Serializable]
    public class ProcessorRecipeItem {
        public enum ItemType {
            item,
            anyFigurine,
            legacy_unused2,
        }

        public ItemType type;
        public CollectableItem itm;
        public int amt;

        /// <summary>
        /// The amount shows green when the player inventory meets this entry and red otherwise.
        /// Both text keys share the default pattern "{1} x {0}", so the amount comes first, as in
        /// "3 x Flour".
        /// </summary>
        public string VisualName_Quantified(bool richText = true) {
            string numbah = amt.ToString();
            if (richText) {
                numbah = "<color=[color]>" + numbah + "</color>";
                numbah = numbah.Replace("[color]", IsMet(InventoryManager.PlayerInv()) ? NumberLibrary.greenColor : NumberLibrary.redColor);
            }
            if (amt == 1) {
				return TextObject.Create("UI_GlimmyGlobe/quantifiedAmt_singular", "{1} x {0}", "").ToString(new string[] { VisualName(), numbah });
			} else {
				return TextObject.Create("UI_GlimmyGlobe/quantifiedAmt_plural", "{1} x {0}", "").ToString(new string[] { VisualName(), numbah });
			}
        }


        /// <summary>
        /// legacy_unused2 returns fixed English text without localisation.
        /// </summary>
        public string VisualName() {
            switch (type) {
                case ItemType.item:
                    return itm.DisplayName();
                case ItemType.anyFigurine:
					return TextObject.Create("UI_GlimmyGlobe/anyFigurine", "Any Figurine", "").ToString();
				case ItemType.legacy_unused2:
					return "any plant";
            }
            return "";
        }

        public string Desc() {
            switch (type) {
                case ItemType.item:
                    return itm.GetDescription();
                case ItemType.anyFigurine:
                    return "desc todo";
                case ItemType.legacy_unused2:
                    return "desc todo";
            }
            return "";
        }

        public Sprite Sprite() {
            switch (type) {
                case ItemType.item:
                    return itm.Sprite;
                case ItemType.anyFigurine:
                    return null;
                case ItemType.legacy_unused2:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// anyFigurine only checks that the container holds at least one FigurineItem, whatever amt
        /// is, and logs an error when amt isn't 1; unknown types are never met.
        /// </summary>
        internal bool IsMet(InventoryContainer c) {
            switch (type) {
                case ItemType.item:
                    return c.NumberOfThisItem(itm) >= amt;
                case ItemType.anyFigurine:
                    if(amt != 1) {
                        Debug.LogError("need to add support for multiple instances of any figurine");
                    }
                    // The as cast gives null for anything that isn't a FigurineItem, so only
                    // figurines match.
                    return c.FilterHasMatch((CollectableItem itm) => {
                        if (itm == null) {
                            return false;
                        }
                        return !((itm as FigurineItem) == null);
                    });
                default:
                    return false;
            }
        }
    }


    public ProcessorRecipeItem[] inItems;
    public ProcessorRecipeItem outItem;
    public string recipeHelper;

    public int durationInTicks;
    public float craftDuration;
    public float energyCost;

	public bool autoUnlock;
	public bool isProcessorRec;

    internal Sprite Sprite() {
        return outItem.Sprite();
    }

    public override string DisplayName(bool plural = false) {
        return outItem.itm.DisplayName() + " recipe";
    }

    /// <summary>
    /// Adds each entry's itm and amt to the player inventory, whatever the entry type.
    /// </summary>
    public void CheatGiveIngredients() {
        for (int i = 0; i < inItems.Length; i++) {
            InventoryManager.PlayerInv().Add(inItems[i].itm, inItems[i].amt);
        }
    }

    /// <summary>
    /// A null container fails, and a recipe with no ingredients is always met.
    /// </summary>
    public bool IsMet(InventoryContainer c) {
        if(c == null) {
            return false;
        }
        for (int i = 0; i < inItems.Length; i++) {
            if(!inItems[i].IsMet(c)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the smallest whole number of batches across ingredients. For example, needing 2
    /// flour with 7 owned gives 3 and needing 1 egg with 5 owned gives 5, so the result is 3. With
    /// no ingredients it returns 999999, and it counts itm for every entry type.
    /// </summary>
    public int HowManyCanIMake(InventoryContainer c) {
        int[] amts = new int[inItems.Length];
        for (int i = 0; i < inItems.Length; i++) {
            int amt = c.NumberOfThisItem(inItems[i].itm);
            amt = amt / inItems[i].amt;
            amts[i] = amt;
        }
        int smallest = 999999;
        for (int i = 0; i < amts.Length; i++) {
            if(amts[i] < smallest) {
                smallest = amts[i];
            }
        }
        return smallest;
    }

    /// <summary>
    /// Only item entries are consumed. The cell is looked up again for each unit because the
    /// previous one may have run out, and units with no matching cell are skipped without an error.
    /// </summary>
    public void ConsumeFromContainer (InventoryContainer c) {
        if(c == null) {
            Debug.LogError("can't consume from null");
            return;
        }
        for (int i = 0; i < inItems.Length; i++) {
            if (inItems[i].type == ProcessorRecipeItem.ItemType.item) {
                for (int j = 0; j < inItems[i].amt; j++) {
                    InventoryCell cell = c.GetCellContainingItem(inItems[i].itm);
                    if(cell != null) {
                        cell.ConsumeAmt(1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each unit comes from the first container in list order that has the item. For example,
    /// needing 3 with 2 in the first container and 5 in the second takes 2 from the first and 1
    /// from the second.
    /// </summary>
    public void ConsumeFromContainers(List<InventoryContainer> containers) {
        for (int i = 0; i < inItems.Length; i++) {
            for (int j = 0; j < inItems[i].amt; j++) {
                CollectableItem toCon = inItems[i].itm;
                ConsumeOneOfThisFromContainers(toCon, containers);
            }
        }
    }

    /// <summary>
    /// Does nothing when no container holds the item.
    /// </summary>
    void ConsumeOneOfThisFromContainers(CollectableItem toConsume, List<InventoryContainer> containers ) {
        for (int i = 0; i < containers.Count; i++) {
            if(containers[i].HasItem(toConsume)) {
                containers[i].ConsumeThis(toConsume);
                return;
            }
        }
    }


    /// <summary>
    /// The list is resized to the ingredient count before items[i] is indexed; sprites are set only
    /// for item entries, at size 70.
    /// </summary>
    public void UI_Draw(bool unlocked, Transform uiRoot) {
        HelperMonkey.SetText("name", uiRoot, outItem.VisualName());

        UI_List ingredientz = uiRoot.GetComponentInChildren<UI_List>();
        ingredientz.ResizeTo(inItems.Length);

        if (outItem.type == CraftingRecipe.ProcessorRecipeItem.ItemType.item) {
            uiRoot.GetComponentInChildren<RenderUIMesh>().Render(outItem.itm.mesh, GraphicsLibrary.Get().biggerSwatch);
        }

        for (int i = 0; i < inItems.Length; i++) {
            HelperMonkey.SetText("desc", ingredientz.items[i].transform, inItems[i].VisualName() + " x" + inItems[i].amt);
            if (inItems[i].type == CraftingRecipe.ProcessorRecipeItem.ItemType.item) {
                HelperMonkey.SetSprite("sprite", ingredientz.items[i].transform, inItems[i].itm.Sprite, 70);
            }
        }
    }

    public bool IsUnlocked() {
        if (InventoryManager.I().unlockedRecipes == null) {
            return false;
        }
        return InventoryManager.I().unlockedRecipes.Contains(this);
    }

    /// <summary>
    /// Repeated calls change nothing, and the alert shows only on the first unlock.
    /// </summary>
    public void Unlock(bool alert = false) {

        if (InventoryManager.I().unlockedRecipes == null) {
            InventoryManager.I().unlockedRecipes = new List<CraftingRecipe>();
        }

        if (InventoryManager.I().unlockedRecipes.Contains(this)) {
            return;
        }
        InventoryManager.I().unlockedRecipes.Add(this);

        if (alert) {
            string outItemDN = GraphicsLibrary.Get().HighlightRichText_Yellow(outItem.itm.DisplayName());
            UI_QueuedAlert.NewAlert_B(UI_QueuedAlert.recipeLearned.ToString(outItemDN));
        }
    }

    /// <summary>
    /// Unlocks every recipe flagged autoUnlock, with no alerts.
    /// </summary>
    public static void DayOneAutoUnlock() {
        foreach (var recipe in ItemLibrary.Get().allRecipes) {
            if (recipe.autoUnlock) {
                recipe.Unlock(false);
            }
        }
    }

    /// <summary>
    /// Uses GUILayout, so it must be called from OnGUI; it unlocks only the hotplate recipe group,
    /// without alerts.
    /// </summary>
    public static void DebugGUI() {
        if (GUILayout.Button("Unlock all recipes")) {
            var recipes = HelperMonkey.ArrayToList<CraftingRecipe>(ItemLibrary.Get().GetRecipeGroup(Items.RecipeGroup.hotplate));
            for (int i = 0; i < recipes.Count; i++) {
                recipes[i].Unlock();
            }
        }
    }


    
}
