/*
 * Shows a purchasable catalog of shop upgrades and lets the player buy them with upgrade points.
 * Refresh reloads the upgrade entries from ShopUpgradeStore and refills the list, and the list
 * calls back into DrawReward, SelectReward, DeselectReward and SubmitReward for each row.
 * Ownership lives in BadgeManager's recievedShopUpgrades id list, and the point balance lives in
 * PlayerShopManager.upgradePoints. A purchase goes through SubmitReward's checks, then a
 * confirmation dialog, then DoBuyReward, which records the id, spends the points and redraws.
 * LocalizeStrings must fill the static text objects before rows are drawn or submitted.
 */
using System.Linq;
using TMPro;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerShopCatalog : UI_Panel, IRecordInstance
{
    public static UI_PlayerShopCatalog instance;
    public ListBehaviourHandler rewardlbh;

    public NumberLibrary.ColourPairing eventDayColors, sellPriceColors, ringupSpeedColors, furnitureColors; 

    public ShopUpgradeStore.ShopUpgrade_Entry[] rewards;

    public ContainedText tokenText;
    public RenderUIMesh tokenIcon;
    /// <summary>
    /// Looked up by its fixed id on every access; it supplies both the icon and the singular or
    /// plural name beside the point count.
    /// </summary>
    public CollectableItem token => FullItemLibrary.Get().GetItemByUUID("277719480df38c446bbece5b75254f1f");
    public TutorialTextObject tto;

    public void RecordInstance() => instance = this;
    private int ShopUpgradePoints() => ManagerSingleton<PlayerShopManager>.I().upgradePoints;
    /// <summary>
    /// Treats a missing list as owning nothing, so no upgrade counts as received until the first
    /// purchase creates the list.
    /// </summary>
    private bool IsRecieved(string id) => ManagerSingleton<Badges.BadgeManager>.I().recievedShopUpgrades != null && ManagerSingleton<Badges.BadgeManager>.I().recievedShopUpgrades.Contains(id);
    /// <summary>
    /// Only three types have their own colours; SellPrice and any other category fall through to
    /// sellPriceColors.
    /// </summary>
    private NumberLibrary.ColourPairing CategoryColor(ShopUpgradeStore.ShopUpgradeType category)
    {
        switch (category)
        {
            default:
                return sellPriceColors;
            case ShopUpgradeStore.ShopUpgradeType.RingupSpeed:
                return ringupSpeedColors;
            case ShopUpgradeStore.ShopUpgradeType.Furniture:
                return furnitureColors;
            case ShopUpgradeStore.ShopUpgradeType.EventDay:
                return eventDayColors;
        }
    }

    public void Init()
    {
        tokenIcon.Render(token.GetUIMesh(true), GraphicsLibrary.Get().biggerSwatch);

        // The flag is set right after showing, so the upgrade tutorial appears on the first open
        // only.
        if (!ManagerSingleton<PlayerShopManager>.I().didUpgradeTut)
        {
            tto.ShowIfNotShowing();
            ManagerSingleton<PlayerShopManager>.I().didUpgradeTut = true;
        }
        // The list calls these delegates per row, so they must be attached before Refresh fills
        // it.
        rewardlbh.renderDelegate += DrawReward;
        rewardlbh.selectDelegate += SelectReward;
        rewardlbh.deselectDelegate += DeselectReward;
        rewardlbh.submitDelegate += SubmitReward;

        Refresh();
    }

    public static void LocalizeStrings()
    {
        unlockTooltip = TextObject.QuickObj("unlock", "UI_PlayerShop");
        notEnoughPointsError = TextObject.QuickObj("You don't have enough upgrade points!", "UI_PlayerShop");
        buyConfirmation = TextObject.QuickObj("Spend {0} upgrade points on [hl]{1}[/hl]?", "UI_PlayerShop");
        notAvailableError = TextObject.QuickObj("This isn't available yet!", "UI_PlayerShop");
        youNeedToError = TextObject.QuickObj("You need to unlock '[hl]{0}[/hl]' first!", "UI_PlayerShop");
    }

    static TextObject unlockTooltip;
    static TextObject notEnoughPointsError;
    static TextObject buyConfirmation;
    static TextObject notAvailableError;
    static TextObject youNeedToError;

    public void DrawReward(int index, Transform root)
    {
        TMP_Text name = root.Find("btn/name").GetComponent<TMP_Text>();
        TMP_Text barOnTopOfName = root.Find("btn/name/name").GetComponent<TMP_Text>();

        bool recieved = IsRecieved(rewards[index].id);

        // An empty lockedBy_id means no prerequisite; otherwise the row unlocks once the
        // prerequisite's id has been received.
        bool unlocked = rewards[index].lockedBy_id == "" || IsRecieved(rewards[index].lockedBy_id);

        // The unlock prompt is offered only on rows that are both unlocked and not yet owned;
        // other rows get an empty prompt.
        root.GetComponentInChildren<ToolTippableUI>().aButton = (recieved == false && unlocked) ? (string)unlockTooltip : "";
        // Locked rows are dimmed, and owned rows get a separate purchased overlay, so an owned row
        // never shows the locked dim state.
        root.Find("btn/dim").gameObject.SetActive(unlocked == false);
        root.Find("btn/dim_purchased").gameObject.SetActive(recieved);

        Image mainBg = root.Find("btn").GetComponent<Image>();
        // Colour A tints the button background and colour B tints the name text.
        NumberLibrary.ColourPairing properColours = CategoryColor(rewards[index].category);
        mainBg.color = properColours.A;
        name.color = properColours.B;

        string nameText = rewards[index].reward.customUnlock_title_obj;
        name.text = nameText;
        // The same title goes into the nested text object that sits over the name.
        barOnTopOfName.text = nameText;
        var meshRend = root.GetComponentInChildren<RenderUIMesh>(true);
        // Rows without an override mesh keep whatever the row's mesh renderer already shows; the
        // override is drawn at 0.6 of its configured size.
        if(rewards[index].overrideMesh != null)
        {
            meshRend.sizeMultiplier = rewards[index].overrideMesh_sizeMultiplier * 0.6f;
            Material mat = rewards[index].overrideMaterial != null ? rewards[index].overrideMaterial : GraphicsLibrary.Get().maskableUIMaterial;
            meshRend.Render(GraphicsLibrary.GetCentered(rewards[index].overrideMesh), mat);
        }

        // The cost badge is hidden for owned rows, so its text is only written when it will be
        // visible.
        if (!recieved)
            root.Find("btn/costBg").GetComponent<ContainedText>().text = rewards[index].pointCost.ToString() ?? "";

        root.Find("btn/costBg").gameObject.SetActive(!recieved);
        root.Find("btn/purchased").gameObject.SetActive(recieved);
    }

    private ShopUpgradeStore.ShopUpgrade_Entry selectedReward;
    private void SelectReward(int index, Transform root)
    {
        var entry = rewards[index];

        string fancyText = entry.description_obj;
        // Upgrades without a description close any open floating describer instead of showing an
        // empty one.
        if (string.IsNullOrEmpty(fancyText))
        {
            UI_FloatingItemDescriber.CloseIfInstanced();
            return;
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>().Position(
            root.GetComponentInChildren<AltButtonJuice2>().transform
            ).Mode_None().CustomDescription(fancyText, entry.reward.customUnlock_title_obj, OverallTag.unlock);
    }

    void DeselectReward(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced();
    }

    public void SubmitReward(int index, Transform root)
    {
        // Stored before the checks so DoBuyReward, which runs later from the confirmation dialog,
        // knows which entry to buy.
        selectedReward = rewards[index];
        if (IsRecieved(rewards[index].id))
            return;

        // The error names the prerequisite's title when that id is in the catalog, and falls back
        // to a generic not-available message otherwise.
        if(selectedReward.lockedBy_id != "" && !IsRecieved(selectedReward.lockedBy_id))
        {
            string explicitLockedByThis = notAvailableError;
            foreach(var thang in rewards)
            {
                if(thang.id == selectedReward.lockedBy_id)
                {
                    explicitLockedByThis = youNeedToError.ToString(thang.reward.customUnlock_title_obj);
                    break;
                }
            }

            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(GraphicsLibrary.Highlight(explicitLockedByThis));
            return;
        }

        // Having exactly enough points passes. With a cost of 3 and 2 points the error shows; with
        // a cost of 2 and 2 points the purchase goes ahead.
        if (selectedReward.pointCost > ShopUpgradePoints())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(notEnoughPointsError);
            return;
        }

        string customRewardName = selectedReward.reward.customUnlock_title_obj;
        string cost = selectedReward.pointCost.ToString();
        string confirmationIs = "";

        confirmationIs = buyConfirmation.ToString(new string[] { cost, customRewardName });
        confirmationIs = GraphicsLibrary.Highlight(confirmationIs);
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(confirmationIs, 0f);
        // DoBuyReward runs only through the dialog's action, so no points are spent unless the
        // player confirms.
        UI_ConfirmationDialog.instance.action += DoBuyReward;
    }

    private void DoBuyReward()
    {
        // Creates the owned list on the first purchase, which is why IsRecieved tolerates null.
        if (ManagerSingleton<Badges.BadgeManager>.I().recievedShopUpgrades == null)
            ManagerSingleton<Badges.BadgeManager>.I().recievedShopUpgrades = new System.Collections.Generic.List<string>();
        ManagerSingleton<Badges.BadgeManager>.I().recievedShopUpgrades.Add(selectedReward.id);

        UI_JunkGet_Simple.UnlockCustomUnlock(selectedReward.reward.customUnlockType, selectedReward.reward.customUnlock_desc_obj);

        // Points are subtracted after the unlock, and Refresh then redraws every row and the
        // balance text.
        ManagerSingleton<PlayerShopManager>.I().upgradePoints -= selectedReward.pointCost;
        Refresh();
    }

    void Refresh()
    {
        //reset
        rewardlbh.uiList.Reset();
        // Re-read from the store on every refresh; a null array yields an empty list instead of an
        // exception.
        rewards = ShopUpgradeStore.Get().shopUpgrades;
        rewardlbh.FillList(rewards == null ? 0 : rewards.Length);

        int shopTokenUpgradePoints = ManagerSingleton<PlayerShopManager>.I().upgradePoints;
        // The name is quantified by the count, so the balance reads correctly for one point versus
        // several.
        tokenText.text = $"{shopTokenUpgradePoints} {token.QuantifiedName(shopTokenUpgradePoints)}";
        tokenText.SetText(tokenText.text);
    }  

    public void Update()
    {
        // Cancel is ignored while another modal, such as the confirmation dialog, sits on top of
        // this panel.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
            return;

        InputController.GetInputObjects(out var inputController, out var player);
        if(inputController.CancelBtn(player))
        {
            BeginClose();
        }
    }

    public override void OnPanelIsClosing()
    {
        UI_FloatingItemDescriber.CloseIfInstanced();
    }
}
