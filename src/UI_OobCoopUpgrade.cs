/*
 * Confirmation popup for upgrading a coop. Init takes the current coop's zero-based index, keeps
 * the next level's recipe in a field, fills the cost list from it and shows the stats of the
 * current and next coop side by side. Init must run before RenderCost or Confirm, because both
 * read that field. Confirm spends the ingredients and raises the action event only when the player
 * inventory meets the recipe; otherwise it shows an error tip and the popup stays open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

/// <summary>
/// The modal popup you get when you buy the coop upgrade from Loblo. Really just shows the cost and then shows the obviously 
/// superior new coop.
/// </summary>
public class UI_OobCoopUpgrade : UI_Panel, IRecordInstance
{
    public static UI_OobCoopUpgrade instance;

    public ListBehaviourHandler cost;
    public Transform oobcoop1;
    public Transform oobcoop2;
    public override int panelSizeScale => 115;
    public ContainedText header;

    CraftingRecipe recipe;

    public void RecordInstance ()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Once closing has begun, input is no longer polled, so the cancel button cannot call
        // BeginClose a second time.
        if (closing)
        {
            return;
        }
        InputController.GetInputObjects(out InputController ic, out Rewired.Player inputObject);
        if (ic.CancelBtn(inputObject))
        {
            BeginClose();
        }

    }

    public void Init (int coopIndex)
    {
        // What level the player will have after the upgrade is performed.
        string level = (coopIndex + 1  + 1).ToString();
        // With coopIndex 0 the header shows level "2": one step for the zero-based index and one
        // for the upgrade.
        header.SetText(UI_OobCoopUI.upgradeConfirmation.ToString(level));

        // The recipe at coopIndex + 1 belongs to the next coop, the same one shown in the second
        // stats panel.
        recipe = ItemLibrary.Get ().oobCoops_recipes[coopIndex + 1];

        cost.renderDelegate += RenderCost;
        // There is one cost row per recipe ingredient, and each row's index is used by Render2 to
        // look up recipe.inItems.
        cost.FillList (recipe.inItems.Length);

        // RenderCoop adds one before calling the stats widget, so for coopIndex 1 the panels show
        // levels 2 and 3.
        RenderCoop (oobcoop1, coopIndex);
        RenderCoop (oobcoop2, coopIndex + 1);

    }

    public delegate void DoThis();
    public event DoThis action;

    public void Confirm ()
    {
        if (!recipe.IsMet(InventoryManager.PlayerInv ()))
        {
            UI_ErrorTip tip = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
            tip.Init(UI_OobCoopUI.youDontHaveIngredients.ToString());
            return;
        }

        recipe.ConsumeFromContainer(InventoryManager.PlayerInv ());
        // Subscribers run after the ingredients are consumed and before the popup starts closing.
        action?.Invoke();
        BeginClose();

    }

    public void Cancel ()
    {
        BeginClose();
    }

    private void RenderCoop (Transform coop, int level)
    {
        _ = ItemLibrary.Get ().oobcoops[level];
        UI_OobcoopStats stats = coop.GetComponentInChildren<UI_OobcoopStats>();
        stats.RenderStats(level + 1, null);
    }

    public void RenderCost (int index, Transform root)
    {
        Render2(index, root);
    }

    private void Render2(int index, Transform root)
    {
        CraftingRecipe.ProcessorRecipeItem ing = recipe.inItems[index];

        int have = InventoryManager.PlayerInv().NumberOfThisItem(ing.itm);
        // A row counts as missing only when the player holds none; holding some but fewer than
        // needed still shows the icon in full colour.
        bool dontHave = have <= 0;

        root.GetComponentInChildren<UI_LinearMeter>().SetValues(have, ing.amt);
        Image icon = root.Find("icon").GetComponent<Image>();
        icon.sprite = ing.itm.Sprite;
        GraphicsLibrary.GreyOut(icon.gameObject, dontHave, true, false);
        icon.enabled = true;

        GameObject amt_bg = root.Find("amt_bg").gameObject;
        // A missing item shows only the required amount in a 40-wide badge; otherwise it shows
        // "have/need", such as "2/5", in a 100-wide badge.
        amt_bg.GetComponentInChildren<TMP_Text>().text = (dontHave) ? ing.amt.ToString() : have.ToString() + "/" + ing.amt.ToString();
        ((RectTransform)amt_bg.transform).sizeDelta = new Vector2((dontHave) ? 40 : 100, 40);
    }
}
