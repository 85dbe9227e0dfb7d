/*
 * Runs a shop panel where the player spends sparkle points, labelled with the zowie item's display
 * name, on rewards taken from the wishies store. Init saves and swaps the music, draws the balance
 * and XP, attaches the four list-handler callbacks and calls Refresh. Refresh filters the store
 * into the rewards array, which DrawReward, SelectReward and SubmitReward all index into. A
 * purchase runs from SubmitReward, which checks the prerequisite, level and balance and opens a
 * confirmation dialog, to DoBuyReward, which records the id, grants the reward, deducts the cost
 * and refreshes. Update hides reward meshes that are scrolled away or covered by another dialog.
 */
using Badges;
using Rewired;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SparkleSpend : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance; it holds the most recently recorded panel.
    /// </summary>
    public static UI_SparkleSpend instance;
    public ListBehaviourHandler rewardlbh;
    /// <summary>
    /// Rebuilt by Refresh as the filtered, sorted list; the indices passed to the list callbacks
    /// refer to this array, so it must only change together with a FillList call.
    /// </summary>
    public BadgeLibrary.FlatReward_Sparkles[] rewards;

    public SimpleScroller2 scroller;

    public Color lockedColor;
    public Color affordColor;
    public Color cantAffordColor;

    /// <summary>
    /// In each pairing, ColorBtn uses A for the button's tint and B for the first name text's
    /// colour.
    /// </summary>
    public NumberLibrary.ColourPairing recipe;
    public NumberLibrary.ColourPairing blueprint;
    public NumberLibrary.ColourPairing unlock;
    public NumberLibrary.ColourPairing locked;
    public NumberLibrary.ColourPairing item;
    /// <summary>
    /// Captured in Init before the new music starts, so that closing or destroying the panel can
    /// switch back to it.
    /// </summary>
    MusicTag oldMusic;
    public MusicTag music;
    public void RecordInstance()
    {
        instance = this;
    }
    public static TextObject spendConf;
    public static TextObject dontHaveEnough;
    public static TextObject isntAvailable;
    public static TextObject moreAvail;
    public static TextObject buyTooltip;
    public static TextObject blueprintSuffix;
    public static TextObject recipeSuffix;
    /// <summary>
    /// Must run before the panel draws anything, because DrawReward, SubmitReward and the GetDesc
    /// method call ToString on these static fields and would hit null references otherwise.
    /// </summary>
    public static void LocalizeStrings()
    {
        string controller = "UI_SparkleSpend";
        // The placeholders are filled by SubmitReward as cost, currency name and highlighted
        // reward name, in that order.
        spendConf = TextObject.QuickObj("Spend {0} {1} on {2}?", controller, 20, "", "");
        dontHaveEnough = TextObject.QuickObj("You don't have enough {0}!", controller, 20, "", "");
        isntAvailable = TextObject.QuickObj("This isn't available yet!", controller, 20, "", "");
        moreAvail = TextObject.QuickObj("more available at level {0}", controller, 20, "", "");
        buyTooltip = TextObject.Create(controller + "/buyTooltip", "buy", "");
        blueprintSuffix = TextObject.Create("UI_SparkleSpend/blueprintSuffix", "{0} blueprint", "");
        recipeSuffix = TextObject.Create("UI_SparkleSpend/recipeSuffix", "{0} recipe", "");
    }

    public UI_LinearMeter meter;
    public TMP_Text xpText_total;
    public TMP_Text levelText;

    /// <summary>
    /// Each call adds the four handlers again, so call it once per opened panel or every callback
    /// will fire more than once.
    /// </summary>
    public void Init()
    {
        oldMusic = ManagerSingleton<MusicManager>.I().currentMusic;
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music, fadeSpeed1, fadeSpeed2);
        zowiesIcon.Render(ItemLibrary.Get().zowie.GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
        RenderXP();
        // The handlers are attached before Refresh so they are in place when the list is filled.
        rewardlbh.renderDelegate += DrawReward;
        rewardlbh.selectDelegate += SelectReward;
        rewardlbh.deselectDelegate += DeselectReward;
        rewardlbh.submitDelegate += SubmitReward;
        Refresh();
    }

    private void DeselectReward(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    /// <summary>
    /// The placeholder row shows nothing. Item rewards get a full item description. Other rewards
    /// show their custom description, or close any open describer when they have none, so that text
    /// from a previous row is not left on screen.
    /// </summary>
    private void SelectReward(int index, Transform root)
    {
        Badges.BadgeLibrary.FlatReward_Sparkles rew = rewards[index];
        // This id marks the single placeholder row that FilterOutEarnedOrHidden appends, which
        // carries only an id and a level.
        if (rew.id == "moreAvailable") {
            return;
        }

        CollectableItem itm = rew.Item();

        if(itm == null)
        {
            string desc = rew.description_obj; 

            if(string.IsNullOrEmpty(desc))
            {
                UI_FloatingItemDescriber.CloseIfInstanced(true);
                return;
            }

            // Both branches anchor the describer to the row's AltButtonJuice2 and turn off its
            // extra modes before filling it.
            ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().CustomDescription(desc, rew.reward.customUnlock_title_obj, rew.Tag());
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(itm);
            UI_FloatingItemDescriber.instance.describer.RenderTag(rew.Tag());
        }
      
    }

    private void RenderXP()
    {
        // The player level is wrapped in size and colour rich-text tags, then inserted into the
        // shared levelPrefix template.
        levelText.text = UI_DaySummary.levelPrefix.ToString("<size=150%><color=#FF76D8>" + ManagerSingleton<InventoryManager>.I().PlayerLevel.ToString() + "</color></size>");
        UI_Inventory.RenderXP(meter, xpText_total, null);
    }
    /// <summary>
    /// Draws one row. Both optional sections start hidden. A colour pairing and mesh are chosen by
    /// reward type, with the placeholder using the locked look, and the price tag shows only on
    /// real rewards.
    /// </summary>
    public void DrawReward(int index, Transform root)
    {
        root.GetComponentInChildren<ToolTipper>().submit0 = buyTooltip.ToString();


        Transform unlockSprite = root.Find("btn/unlock_sprite");

        Transform lockedRoot = root.Find("btn/locked");
        Transform itemTypeRoot = root.Find("btn/item");


        lockedRoot.gameObject.SetActive(false);
        itemTypeRoot.gameObject.SetActive(false);


        // False only for the placeholder row, not a real level test: rewards above the player's
        // level were already folded into that placeholder by FilterOutEarnedOrHidden.
        bool lvlUnlocked = rewards[index].id != "moreAvailable";

     
  

        RenderUIMesh msh = root.GetComponentInChildren<RenderUIMesh>(true);

        // Null for the placeholder and for any reward whose item is not a CraftingRecipe; it is
        // read only inside the recipe branch.
        CraftingRecipe r = !lvlUnlocked ? null : rewards[index].reward.item as CraftingRecipe;

        root.Find("btn/itemName1").gameObject.SetActive(lvlUnlocked);
        root.Find("btn/itemName2").gameObject.SetActive(lvlUnlocked);
        // Computed for every row, but written to the name texts only when lvlUnlocked is true.
        string itmName = GetDesc(rewards[index]);
        if (lvlUnlocked) {
            if(rewards[index].reward.rewardType == Reward.RewardType.customUnlock)
            {
                ColorBtn(unlock.A, root, unlock.B);
                DrawUnlock(rewards[index], msh);
            }
            else if(rewards[index].reward.rewardType == Reward.RewardType.item)
            {
                ColorBtn(item.A, root, item.B);
                DrawItem(rewards[index].reward, itemTypeRoot, msh);
            }
            else if (rewards[index].reward.rewardType == Reward.RewardType.recipe)
            {
                
                // Blueprints and plain recipes differ only in colour pairing; both render the
                // recipe's output item.
                if (r.isBlueprint)
                {
                    ColorBtn(blueprint.A, root, blueprint.B);
                    DrawRecipe(rewards[index].reward, msh);

                }
                else
                {
                    ColorBtn(recipe.A, root, recipe.B);
                    DrawRecipe(rewards[index].reward, msh);
                }
            }


            
            // Both name texts get the same string, but ColorBtn recolours only itemName1.
            SetText("itemName1", root, itmName);
            SetText("itemName2", root, itmName);

        }
        else
        {
            // The placeholder gets the locked button colour with black text and the level hint
            // section.
            ColorBtn(lockedColor, root, Color.black);
            DrawLocked(rewards[index].reward, lockedRoot, rewards[index].lockedUntilLevel);

        }


        int cost = rewards[index].cost;
        // For example, a cost of 50 with a balance of 50 is affordable, so the tag uses
        // affordColor and shimmers; with a balance of 49 it turns cantAffordColor and the shimmer
        // stops.
        bool canAfford = cost <= SparkleNum();
        Transform priceRoot = root.Find("btn/cost");
        priceRoot.gameObject.SetActive(lvlUnlocked);
        if (lvlUnlocked)
        {
            priceRoot.GetComponent<Image>().color = canAfford ? affordColor : cantAffordColor;
            priceRoot.GetComponentInChildren<ButtonShimmer>().go = canAfford;
            priceRoot.gameObject.GetComponentInChildren<TMP_Text>().text = cost.ToString() + " " + ItemLibrary.Get().zowie.DisplayName(true);
        }

    }


    /// <summary>
    /// Returns the reward's display name, or "err" when the reward is null or its type matches no
    /// case. A recipe whose output item is named X becomes "X blueprint" or "X recipe" under the
    /// default templates.
    /// </summary>
    private string GetDesc(BadgeLibrary.FlatReward_Sparkles flatReward_Sparkles)
    {
        if (flatReward_Sparkles.reward == null)
        {
            return "err";
        }
        
        switch(flatReward_Sparkles.reward.rewardType)
        {
            case Reward.RewardType.customUnlock: return flatReward_Sparkles.reward.customUnlock_title_obj;
            case Reward.RewardType.item: return flatReward_Sparkles.reward.item.DisplayName(false);
            case Reward.RewardType.recipe:
                // A direct cast, so a recipe-type reward whose item is not a CraftingRecipe throws
                // InvalidCastException here.
                CraftingRecipe acs = (CraftingRecipe)flatReward_Sparkles.reward.item;
                string name = acs.outItem.itm.DisplayName(false);
                return (acs.isBlueprint ? UI_SparkleSpend.blueprintSuffix : UI_SparkleSpend.recipeSuffix).ToString(name);
        }

        return "err";
    }

    /// <summary>
    /// Shows the hint using the player's current level plus one, in enlarged coloured rich text. A
    /// level-4 player, for example, sees "more available at level 5" under the default template.
    /// </summary>
    private void DrawLocked(Reward reward, Transform lockedRoot, int level)
    {
        lockedRoot.gameObject.SetActive(true);

        string prefix = "<voffset=-4><size=200%><color=#FD372F>" + (ManagerSingleton<InventoryManager>.I().PlayerLevel + 1).ToString() + "</color></size></voffset>";

        SetText("text", lockedRoot, moreAvail.ToString(prefix));
    }

    /// <summary>
    /// Nothing is rendered here unless the reward has an override mesh, which is drawn centred at
    /// that reward's size multiplier.
    /// </summary>
    private void DrawUnlock(BadgeLibrary.FlatReward_Sparkles reward, RenderUIMesh msh)
    {

        if(reward.overrideMesh != null)
        {
            msh.sizeMultiplier = reward.overrideMesh_sizeMultiplier;
            msh.Render(GraphicsLibrary.GetCentered(reward.overrideMesh), GraphicsLibrary.Get().biggerSwatch);
        }
    }

    /// <summary>
    /// All four button states get the same colour, so the tint does not change on hover, press or
    /// disable. The text colour is skipped when the row has no itemName1.
    /// </summary>
    private void ColorBtn(Color color, Transform root, Color colorb)
    {
        var b = root.GetComponentInChildren<Button>();
        var z = b.colors;
        z.normalColor = color;
        z.highlightedColor = color;
        z.pressedColor = color;
        z.disabledColor = color;
        // ColorBlock is a struct, so the edited copy must be assigned back for the button to
        // change.
        b.colors = z;
        
        Transform text = root.Find("btn/itemName1");
        if(text == null)
        {
            return;
        }
        text.GetComponent<TMP_Text>().color = colorb;
    }
    /// <summary>
    /// Renders the recipe's output item and uses that item's size multiplier, so a recipe row looks
    /// like the thing it makes.
    /// </summary>
    private void DrawRecipe(Reward rew, RenderUIMesh msh)
    {
        CraftingRecipe recipe = rew.item as CraftingRecipe;

        msh.sizeMultiplier = recipe.outItem.itm.GetSparkleSpendMultiplier();
        msh.Render(recipe.outItem.itm.GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
    }
    /// <summary>
    /// Shows the item mesh and its quantity, with a quantity of 3 drawn as "x3".
    /// </summary>
    private void DrawItem(Reward rew, Transform itemTypeRoot, RenderUIMesh msh)
    {
        OobletsItem itm = rew.item;
        itemTypeRoot.gameObject.SetActive(true);
        msh.sizeMultiplier = itm.GetSparkleSpendMultiplier();
        msh.Render(itm.GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
        SetText("amtTxt", itemTypeRoot, "x" + rew.quantity.ToString());
    }


    /// <summary>
    /// Set by SubmitReward and read by DoBuyReward later, since the confirmation callback takes no
    /// parameters.
    /// </summary>
    BadgeLibrary.FlatReward_Sparkles selectedRew;
    /// <summary>
    /// Returns false while the received list has not been created yet.
    /// </summary>
    bool IsRecieved(string id)
    {
        return ManagerSingleton<BadgeManager>.I().recievedSparkleRewards != null && ManagerSingleton<BadgeManager>.I().recievedSparkleRewards.Contains(id);
    }

    /// <summary>
    /// The checks run in order. An unmet prerequisite returns silently, a level lock shows an error
    /// tip, and a short balance shows an error tip. Only when all three pass does a confirmation
    /// dialog open.
    /// </summary>
    public void SubmitReward(int index, Transform root)
    {
        selectedRew = rewards[index];
        // An empty lockedBy_id means the reward has no prerequisite.
        bool earnedPrerequisite = selectedRew.lockedBy_id == "" || IsRecieved(selectedRew.lockedBy_id);
        bool lvlUnlocked = rewards[index].LvlUnlocked();
        if(!earnedPrerequisite)
        {
            return;
        }
        if (!lvlUnlocked)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(UI_SparkleSpend.isntAvailable.ToString());
            return;
        }

        if(selectedRew.cost > SparkleNum())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(UI_SparkleSpend.dontHaveEnough.ToString(ItemLibrary.Get().zowie.DisplayName(true)));
            return;
        }

        string displayName = GetDesc(selectedRew);

        displayName = GraphicsLibrary.Get().HighlightRichText_Yellow(displayName);
        string a = UI_SparkleSpend.spendConf.ToString(new string[] { selectedRew.cost.ToString(), ItemLibrary.Get().zowie.DisplayName(false), displayName });
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(a, 0f, false);
        // DoBuyReward is attached to the dialog just opened, so the purchase only happens if the
        // player confirms it.
        UI_ConfirmationDialog.instance.action += DoBuyReward;
    }

    /// <summary>
    /// The received list is created on first use. Ids are added even for repeatable rewards, and
    /// the List keeps duplicates, so the repeat flag is what keeps a bought reward visible after
    /// Refresh.
    /// </summary>
    void DoBuyReward()
    {
        if (ManagerSingleton<BadgeManager>.I().recievedSparkleRewards == null) ManagerSingleton<BadgeManager>.I().recievedSparkleRewards = new List<string>();

        ManagerSingleton<BadgeManager>.I().recievedSparkleRewards.Add(selectedRew.id);

        // Items and recipes go through the reward popup; custom unlocks are applied directly with
        // their description.
        if (selectedRew.reward.rewardType != Reward.RewardType.customUnlock)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>(null, 0, -1).Go(new Reward[] { selectedRew.reward}, NPCName.nobody, false);
        }
        else
        {
            UI_JunkGet_Simple.UnlockCustomUnlock(selectedRew.reward.customUnlockType, selectedRew.reward.customUnlock_desc_obj);
        }


        // The cost is taken after granting; the balance was checked in SubmitReward before the
        // dialog opened.
        ManagerSingleton<InventoryManager>.I().sparklePoints.ConsumeAmt(selectedRew.cost);
        // Redraws the balance and rebuilds the list, so a bought non-repeat reward drops out and
        // the price colours update.
        Refresh();
    }

    /// <summary>
    /// Returns 0 when the player has no sparkle points object yet.
    /// </summary>
    int SparkleNum()
    {
        return ManagerSingleton<InventoryManager>.I().sparklePoints == null ? 0 : ManagerSingleton<InventoryManager>.I().sparklePoints.amt;
    }
    /// <summary>
    /// Order matters: the list is cleared before the rewards array is replaced and the list is
    /// refilled to the new length.
    /// </summary>
    void Refresh() {
        RenderZowies();
        rewardlbh.uiList.Reset();
        rewards = WishiesStore.Get().wishies;
        rewards = FilterOutEarnedOrHidden(rewards);
        rewardlbh.FillList(rewards == null ? 0 : rewards.Length);
    }

    public TMP_Text zowiesText;
    public RenderUIMesh zowiesIcon;
    void RenderZowies() {
        int amt = ManagerSingleton<InventoryManager>.I().sparklePoints == null ? 0 : ManagerSingleton<InventoryManager>.I().sparklePoints.amt;
        zowiesText.text = amt.ToString() + " " + ItemLibrary.Get().zowie.DisplayName(true);
    }

    /// <summary>
    /// Keeps only rewards whose prerequisite is received. Each kept reward is then dropped if it
    /// was already received and does not repeat, is kept if level-unlocked, or sets the placeholder
    /// flag otherwise. The result is sorted by level. For example, A at level 1, B at level 3 and a
    /// locked C at level 8 become A, B and one placeholder.
    /// </summary>
    BadgeLibrary.FlatReward_Sparkles[] FilterOutEarnedOrHidden(BadgeLibrary.FlatReward_Sparkles[] rewards) {
        List<BadgeLibrary.FlatReward_Sparkles> filteredRewards = new List<BadgeLibrary.FlatReward_Sparkles>();
        bool moreAvailable = false;
        for (int i = 0; i < rewards.Length; i++) {
            if(rewards[i].lockedBy_id == "" || IsRecieved(rewards[i].lockedBy_id)) 
            {
                if (IsRecieved(rewards[i].id) && !rewards[i].repeat){
                    continue;
                } else
                {
                    if (!rewards[i].LvlUnlocked())
                    {
                        moreAvailable = true;
                    }
                    else
                    {
                        filteredRewards.Add(rewards[i]);
                    }
                }

                
            }

            
        }
        if(moreAvailable)
        {
            filteredRewards.Add(new BadgeLibrary.FlatReward_Sparkles());
            filteredRewards[filteredRewards.Count - 1].id = "moreAvailable";
            // This level makes the placeholder sort after every reward with a lower
            // lockedUntilLevel.
            filteredRewards[filteredRewards.Count - 1].lockedUntilLevel = 10000;
        }

        // List.Sort is not stable, so rewards sharing a level may change order between refreshes.
        filteredRewards.Sort((x,y) => 
        {
            return x.lockedUntilLevel.CompareTo(y.lockedUntilLevel);
        });

        return filteredRewards.ToArray();

    }

    /// <summary>
    /// Restores the saved music, closes any describer and ends every reward mesh, including
    /// inactive ones, with a 0.2 argument.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        base.OnPanelIsClosing();
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, fadeSpeed1, fadeSpeed2);

        UI_FloatingItemDescriber.CloseIfInstanced(true);
        RenderUIMesh[] r = GetComponentsInChildren<RenderUIMesh>(true);
        for (int i = 0; i < r.Length; i++)
        {
            r[i].End(.2f);
        }
    }

    /// <summary>
    /// Repeats the music restore and describer close so that both also happen when the panel is
    /// destroyed.
    /// </summary>
    public override void OnPanelIsDestroyed()
    {
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, fadeSpeed1, fadeSpeed2);

        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }
    /// <summary>
    /// A hot-item-up press rebuilds the list. Cancel closes the panel only when it is the top modal
    /// and no tutorial text is showing.
    /// </summary>
    private void Update()
    {
        InputController output; Rewired.Player player; InputController.GetInputObjects(out output, out player);
        if (output.HotItemUp(player))
        {
            Refresh();
        }

        if(output.CancelBtn(player) && UI_TutorializedText.instance == null && ManagerSingleton<UIManager>.I().highestModal == this)
        {
            BeginClose();
        }


        // Rule for each mesh: the zowies icon and meshes under inactive parents are never toggled.
        // Other meshes are hidden while a confirmation dialog or reward popup exists. Otherwise a
        // mesh stays visible only when the scroller's IsOutsideBounds returns -1 for it.
        RenderUIMesh[] r = GetComponentsInChildren<RenderUIMesh>(true);
        for (int i = 0; i < r.Length; i++)
        {
            
            
            bool dis = true;

            if(UI_ConfirmationDialog.instance != null)
            {
                dis = false;
            }
            if (UI_JunkGet_Simple.instance != null)
            {
                dis = false;
            }
            if (r[i] == zowiesIcon) {
                dis = true;
            }
            
            
            if(dis == true)
            {

                if (r[i] == zowiesIcon || !r[i].transform.parent.gameObject.activeInHierarchy)
                {
                    continue;
                }
                RectTransform z = r[i].transform as RectTransform;
                if(scroller.IsOutsideBounds(z) != -1)
                {
                    dis = false;
                }
            }

            r[i].gameObject.SetActive(dis);
        }
    }

    /// <summary>
    /// Both speeds are passed to every music transition this panel makes.
    /// </summary>
    public float fadeSpeed1;
    public float fadeSpeed2;
}
