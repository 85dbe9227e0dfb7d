/*
 * Presents a sequence of rewards one at a time in a pop-up panel and grants each one when the
 * player collects it. Go sorts the incoming rewards, holding custom unlocks in customUnlocks and
 * putting the rest in items. GoRoutine then plays the intro tweens and shows the first reward.
 * Each GetItems call grants the reward at showingIndex, advances the index, and either shows the
 * next reward or closes the panel. When the panel closes, OnPanelIsClosing applies the held custom
 * unlocks through the static UnlockCustomUnlock, ends the rendered meshes and closes the shared
 * generic modal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;
using TMPro;
using System;
using UnityEngine.UI;

public class UI_JunkGet_Simple : UI_Panel, IRecordInstance {
    //variables
    public static UI_JunkGet_Simple instance;
    public Transform circle;
    public EaseType ease1, ease2, ease3, ease4;
    public float duration1, duration2, duration3, duration4;
    public float wait1, wait2, wait3, wait4;
    public Transform creatureNameBox;
    /// <summary>
    /// Holds the non-custom rewards of the current run in display order; showingIndex points at the
    /// one on screen and numberOfItems caches the array length.
    /// </summary>
    Reward[] items;
    public Transform meshHook;
    int showingIndex;
    int numberOfItems;
    public ContainedText descriptionOfItem;
    public NPCName associatedNpc;
    public Action onClose;
    public TMP_Text[] headerTexts;
    /// <summary>
    /// When true, GetUIMesh removes the NewNewTest component from each mesh slot and sets the
    /// slot's own spin flag instead.
    /// </summary>
    bool spin = false;
    /// <summary>
    /// Raised during the 0.3 second pause in GetItemsRoutine, so repeated GetItems calls in that
    /// window cannot grant the same reward twice.
    /// </summary>
    bool gettingItem = false;
    /// <summary>
    /// Custom unlock rewards held back by Go and applied only when the panel closes.
    /// </summary>
    List<Reward> customUnlocks;
    /// <summary>
    /// When false, GetItem skips adding collectable items to the player inventory; money and
    /// recipes are still applied.
    /// </summary>
    bool addToInventory;
    public GameObject recipePrefab;
    public GameObject blueprintPrefab;
    public ContainedText itemName_text;
    public TMP_Text quantity_text;
    public UI_List uiMeshes;

    public void RecordInstance() {
        instance = this;
    }
    
    //functions
    public override float fontSizeScale { get { return 1.3f; } }

    /// <summary>
    /// GetPanel is called only for its effect and its result is dropped. The next line reaches the
    /// modal through UI_GenericModal.instance, so the modal is expected to exist once that call
    /// returns.
    /// </summary>
    public void Awake() {
        UIManager ui = ManagerSingleton<UIManager>.I();
        ui.GetPanel<UI_GenericModal>();
        UI_GenericModal.instance.RandomizeColor();
    }

    /// <summary>
    /// Lifts this panel above the generic modal. Its canvas sorts at 160, over the modal's 150, and
    /// the modal, this modal and this panel sit at successively lower local z (-1900, -2000,
    /// -2100).
    /// </summary>
    public void ForegroundForGrumboire() {
        Transform g = UI_GenericModal.instance.transform;
        g.GetComponent<Canvas>().sortingOrder = 150;
        GetComponent<Canvas>().sortingOrder = 160;
        g.Find("modal").localPosition = new Vector3(0, 0, -1900);
        transform.Find("modal").localPosition = new Vector3(0, 0, -2000);
        transform.Find("panel").localPosition = new Vector3(0, 0, -2100);
    }
    
    /// <summary>
    /// Looks the item up by name in FullItemLibrary and shows it as a single reward, with the
    /// default of adding it to the inventory.
    /// </summary>
    public void Go(string itemName) {
        Go(FullItemLibrary.Get().GetItem(itemName));
    }
    public void Go(OobletsItem item, bool addToInventory = true) {
        Go(new OobletsItem[] { item }, addToInventory);
    }
    
    /// <summary>
    /// Converts plain items to rewards and runs them with no associated NPC and spin off.
    /// </summary>
    public void Go(OobletsItem[] contents, bool addToInventory = true) {
        Go(Reward.Convert(contents), NPCName.nobody, false, addToInventory);
    }

    /// <summary>
    /// Resets the per-run state and starts the intro, replacing the rewards and custom unlocks of
    /// any earlier run. Example: [money 50, item x3, customUnlock, null] gives items of length 2
    /// and one custom unlock, and the null entry is skipped.
    /// </summary>
    public void Go(Reward[] reward, NPCName npc = NPCName.nobody, bool spinOrFlap = false, bool addToInventory = true) {
        var list = new List<Reward>();
        // pull out custom unlock rewards into their own list 
        // so we can make sure all stickers are awarded before any custom unlocks are applied.
        customUnlocks = new List<Reward>();
        this.addToInventory = addToInventory;
        foreach (Reward r in reward) {
            if (r != null) {
                if (r.rewardType == Reward.RewardType.customUnlock) {
                    customUnlocks.Add(r);
                } else {
                    list.Add(r);
                }
            }
        }
        // With nothing to display, the panel closes at once. customUnlocks has already been
        // filled, so those unlocks are still there for OnPanelIsClosing.
        if (list.Count == 0) {
            CloseJunkGet(true);
            return;
        }

        // Hides the quantity badge left over from a previous run until a money or item reward
        // turns it back on for a count of 2 or more.
        quantity_text.transform.parent.gameObject.SetActive(false);
        spin = spinOrFlap;
        associatedNpc = npc;
        showingIndex = 0;
        items = list.ToArray();
        numberOfItems = items.Length;
        StartCoroutine(GoRoutine());
    }

    /// <summary>
    /// Uses realtime waits and time-scale-independent tweens so the intro plays even when game time
    /// is scaled or paused. The circle grows first, the name box follows after wait2, and the first
    /// reward appears after a further wait1.
    /// </summary>
    IEnumerator GoRoutine() {
        creatureNameBox.transform.localScale = Vector3.zero;
        circle.ZKlocalScaleTo(Vector3.one * 1.551072f, duration3).setEaseType(ease3).setIsTimeScaleIndependent().start();
        yield return new WaitForSecondsRealtime(wait2);
        creatureNameBox.transform.ZKlocalScaleTo(Vector3.one * 1.5f, duration2).setEaseType(ease2).setIsTimeScaleIndependent().start();
        yield return new WaitForSecondsRealtime(wait1);
        ShowReward(items[showingIndex]);
    }

    /// <summary>
    /// Draws the reward according to its type. Both money types share ShowMoney, and a type with no
    /// case draws nothing but still plays the junkGet sound.
    /// </summary>
    public void ShowReward(Reward reward) {
        switch (reward.rewardType) {
            case Reward.RewardType.item:
                ShowInventoryItem(reward);
                break;
            case Reward.RewardType.money:
                ShowMoney(reward);
                break;
            case Reward.RewardType.sticker:
                ShowStickers(reward, associatedNpc);
                break;
            case Reward.RewardType.moneyAsPercentOfSomething:
                ShowMoney(reward);
                break;
            case Reward.RewardType.badge:
                ShowBadge(reward);
                break;
            case Reward.RewardType.recipe:
                ShowRecipe(reward);
                break;
            
                
        }
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().junkGet);
    }

    /// <summary>
    /// Applies the held custom unlocks in their original order, then ends every RenderUIMesh under
    /// this panel with a 0.05 argument and closes the generic modal if one is instanced.
    /// </summary>
    public override void OnPanelIsClosing() {
        if (customUnlocks != null) {
            for (int i = 0; i < customUnlocks.Count; i++) {
                UnlockCustomUnlock(customUnlocks[i].customUnlockType, customUnlocks[i].customUnlock_desc_obj);
            }
        }
        RenderUIMesh[] renderUIMeshes = GetComponentsInChildren<RenderUIMesh>();
        for (int i = 0; i < renderUIMeshes.Length; i++) {
            renderUIMeshes[i].End(0.05f);
        }
        UI_GenericModal.CloseIfInstanced();
    }
    
    /// <summary>
    /// Static, so it can be called without an open panel. Each case writes a tier, level or flag on
    /// a manager. Cases that assign a fixed value have no further effect when repeated, while the
    /// shop price and ringup cases increment. msg becomes the alert text, and the alert after the
    /// switch is raised for every unlock, an unknown one included.
    /// </summary>
    public static void UnlockCustomUnlock(Reward.CustomUnlock unlock, string msg) {
        string m = msg;
        switch (unlock) {
            // Both of these labels set quest board tier 2. Every quest board case calls
            // QuestBoardQuest.NewDay after changing the tier.
            case Reward.CustomUnlock.questboardLevel2:
            case Reward.CustomUnlock.plennysLevel3: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.questBoardTier = 2;
                QuestBoardQuest.NewDay();
            }
            break;

            case Reward.CustomUnlock.plennysLevel4: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.questBoardTier = 3;
                QuestBoardQuest.NewDay();
                break;
            }

            case Reward.CustomUnlock.plennysLevel2: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.questBoardTier = 1;
                QuestBoardQuest.NewDay();
            }
            break;

            case Reward.CustomUnlock.reconstitooterLvl2: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.reconstitooterLvl = 2;
            }
            break;
            
            case Reward.CustomUnlock.reconstitooterLvl3: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.reconstitooterLvl = 3;
            }
            break;

            case Reward.CustomUnlock.wildOobletsUnlockA: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.UnlockTier(OobletTier.badgetown_unlockA);
            }
            break;
            
            case Reward.CustomUnlock.wildOobletsUnlockB: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.UnlockTier(OobletTier.badgetown_unlockB);
            }
            break;
            
            case Reward.CustomUnlock.wildOobletsUnlockC: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.UnlockTier(OobletTier.badgetown_unlockC);
            }
            break;
            
            case Reward.CustomUnlock.wildOobletsUnlockD: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.UnlockTier(OobletTier.badgetown_unlockD);
            }
            break;
            
            case Reward.CustomUnlock.wildOobletsUnlockE: {
                WorldManager wm = ManagerSingleton<WorldManager>.I();
                wm.UnlockTier(OobletTier.badgetown_unlockE);
            }
            break;

            // The seed shop is replenished right away only when the player is not currently in the
            // seed shop scene.
            case Reward.CustomUnlock.moreSeedsI: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.meedsSeedsTier = 1;
                if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.seedShop) {
                    shm.seedShop.TryReplenish();
                }
                break;
            }

            case Reward.CustomUnlock.moreClothingI: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.clothingShopTier = 1;
                break;
            }
            
            case Reward.CustomUnlock.moreClothingII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.clothingShopTier = 2;
                break;
            }
            
            case Reward.CustomUnlock.moreClothingIII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.clothingShopTier = 3;
                break;
            }
            
            case Reward.CustomUnlock.moreHairI: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.hairShopTier = 1;
                break;
            }
            
            case Reward.CustomUnlock.moreHairII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.hairShopTier = 2;
                break;
            }
            
            case Reward.CustomUnlock.moreHairIII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.hairShopTier = 3;
                break;
            }
            
            case Reward.CustomUnlock.moreDecorI: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.decorTier = 1;
                break;
            }
            
            case Reward.CustomUnlock.moreDecorII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.decorTier = 2;
                break;
            }
            
            case Reward.CustomUnlock.moreDecorIII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.decorTier = 3;
                break;
            }
            
            case Reward.CustomUnlock.moreFurnitureI: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.furnitureShopTier = 1;
                break;
            }
            
            case Reward.CustomUnlock.moreFurnitureII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.furnitureShopTier = 2;
                break;
            }
            
            case Reward.CustomUnlock.moreFurnitureIII: {
                ShopManager shm = ManagerSingleton<ShopManager>.I();
                shm.furnitureShopTier = 3;
                break;
            }
            
            case Reward.CustomUnlock.biggerFarm: {
                WorldItemManager wim = ManagerSingleton<WorldItemManager>.I();
                wim.UpgradeFarmToSize_1();
                break;
            }
            
            case Reward.CustomUnlock.biggerhotbar: {
                InventoryManager im = ManagerSingleton<InventoryManager>.I();
                // Assigns 5 rather than adding, so granting this again leaves the hotbar modifier
                // unchanged.
                im.playerCharacterProperties.hotbarSizeModifier = 5;
                break;
            }
            
            case Reward.CustomUnlock.moreEnergy: {
                InventoryManager im = ManagerSingleton<InventoryManager>.I();
                // Sets energy to 156 outright; the value is not added to the current energy.
                im.playerCharacterProperties.energy = Mathf.RoundToInt(156f);
                break;
            }
            
            case Reward.CustomUnlock.fasterRun: {
                InventoryManager im = ManagerSingleton<InventoryManager>.I();
                im.playerCharacterProperties.walkSpeedModifier1 = true;
                break;
            }
            
            case Reward.CustomUnlock.fasterRun2: {
                InventoryManager im = ManagerSingleton<InventoryManager>.I();
                im.playerCharacterProperties.walkSpeedModifier2 = true;
                break;
            }

            // The three levels share one increment, so the stored level counts how many of these
            // unlocks were applied, not which named level. Applying I, II and III in turn from 0
            // yields 3.
            case Reward.CustomUnlock.shopPricePlusI:
            case Reward.CustomUnlock.shopPricePlusII:
            case Reward.CustomUnlock.shopPricePlusIII: {
                PlayerShopManager p = ManagerSingleton<PlayerShopManager>.I();
                p.basePriceBoostLvl++;
                break;
            }

            case Reward.CustomUnlock.shopRingupPlusI:
            case Reward.CustomUnlock.shopRingupPlusII:
            case Reward.CustomUnlock.shopRingupPlusIII: {
                PlayerShopManager p = ManagerSingleton<PlayerShopManager>.I();
                p.ringupBoostLvl++;
                // Refreshes the register's model if one is in the loaded scene; with none, the
                // level is still stored.
                ShopRegisterInteractor r = FindObjectOfType<ShopRegisterInteractor>();
                if (r != null) {
                    r.UpdateModel();
                }
                break;
            }

            case Reward.CustomUnlock.eventDayPackI: {
                PlayerShopManager p = ManagerSingleton<PlayerShopManager>.I();
                p.shopEventUnlockedI = true;
                break;
            }
            
            case Reward.CustomUnlock.eventDayPackII: {
                PlayerShopManager p = ManagerSingleton<PlayerShopManager>.I();
                p.shopEventUnlockedII = true;
                break;
            }
            
            case Reward.CustomUnlock.eventDayPackIII: {
                PlayerShopManager p = ManagerSingleton<PlayerShopManager>.I();
                p.shopEventUnlockedIII = true;
                break;
            }

            case Reward.CustomUnlock.shopDecorI: {
                ManagerSingleton<ShopManager>.I().playerShopFurniturePackI = true;
                break;
            }
            
            case Reward.CustomUnlock.shopDecorII: {
                ManagerSingleton<ShopManager>.I().playerShopFurniturePackII = true;
                break;
            }
            
            case Reward.CustomUnlock.shopDecorIII: {
                ManagerSingleton<ShopManager>.I().playerShopFurniturePackIII = true;
                break;
            }
            
            
            // An unhandled unlock logs an error and replaces the alert text with "error!".
            default:
                m = "error!";
                Debug.LogError("no unlock defined for: " + unlock.ToString());
                break;
        }
        UI_QueuedAlert.NewAlert_B(UI_QueuedAlert.unlockPrefix.ToString(m), 0.1f, true);
    }

    /// <summary>
    /// The badge tag travels in reward.quantity and is cast back to Badges.BadgeTag here. The badge
    /// name, progress string and sprite all come from that tag.
    /// </summary>
    public void ShowBadge(Reward reward) {
        HeaderText(TextObject.Quick("A badge?", "UI_Misc", 20));
        descriptionOfItem.gameObject.SetActive(true);
        Badges.BadgeTag tag = (Badges.BadgeTag) reward.quantity;
        descriptionOfItem.SetText(Badges.BadgeObject.Get(tag).ProgressString(false));
        itemName_text.gameObject.SetActive(true);
        itemName_text.SetText(Badges.BadgeObject.Get(tag).badgeName_obj);
        RenderUIMesh renderer0 = GetUIMesh(1)[0];
        renderer0.sizeMultiplier = 2f;
        renderer0.Render(GraphicsLibrary.Get().badgeBoxMeshes[0], GraphicsLibrary.Get().biggerSwatch, null);
        NewNewTest spinScript = renderer0.GetComponent<NewNewTest>();
        spinScript.x = false;
        spinScript.yMultiplier = 24f;
        spinScript.zMultiplier = 10f;
        spinScript.offset = new Vector3(-50, 0, 0);
        spinScript.ySpeed = 5;
        // A second mesh on layer 5, Unity's UI layer, is parented to the rendered box. It eases
        // from 130 degrees about x back to upright over 1.5 seconds with BackOut.
        GameObject stamp = HelperMonkey.MakeMesh(GraphicsLibrary.Get().badgeBoxMeshes[1], null);
        stamp.layer = 5;
        stamp.transform.SetParent(renderer0.GetRendereredMesh().transform, false);
        stamp.transform.localRotation = Quaternion.Euler(130, 0, 0);
        stamp.transform.ZKlocalRotationTo(Quaternion.identity, 1.5f).setEaseType(EaseType.BackOut).setIsTimeScaleIndependent().start();
        // The badge sprite is added as a UI Image under the renderer at native size, tipped 90
        // degrees about x and offset so it sits on the box.
        Image i = new GameObject().AddComponent<Image>();
        i.transform.SetParent(renderer0.transform, false);
        i.sprite = Badges.BadgeObject.Get(tag).graphic;
        i.SetNativeSize();
        RectTransform iRectTransform = i.transform as RectTransform;
        iRectTransform.localEulerAngles = new Vector3(90, 0, 0);
        iRectTransform.anchoredPosition3D = new Vector3(0, 12, -148);
    }

    /// <summary>
    /// Expects reward.item to be a CraftingRecipe. The description, card sprites and name all come
    /// from its output item, and isBlueprint picks the header, card mesh and prefab together.
    /// </summary>
    public void ShowRecipe(Reward reward) {
        CraftingRecipe recipe = reward.item as CraftingRecipe;
        descriptionOfItem.gameObject.SetActive(true);
        descriptionOfItem.SetText(recipe.outItem.itm.GetDescription(true));
        HeaderText(recipe.isBlueprint ? TextObject.Quick("Nice! A blueprint!", "UI_Misc", 20) : TextObject.Quick("Nice! A recipe!", "UI_Misc", 20));
        itemName_text.gameObject.SetActive(false);
        RenderUIMesh renderer0 = GetUIMesh(1)[0];
        renderer0.sizeMultiplier = 4f;
        renderer0.Render(recipe.isBlueprint ? GraphicsLibrary.Get().blueprintCardMesh : GraphicsLibrary.Get().recipeCardMesh, GraphicsLibrary.Get().unlitSwatch, null);
        NewNewTest spinScript = renderer0.GetComponent<NewNewTest>();
        spinScript.x = false;
        spinScript.yMultiplier = 24f;
        spinScript.zMultiplier = 10f;
        spinScript.offset = new Vector3(-50, 0, 0);
        spinScript.ySpeed = 5;
        // The card prefab is instantiated under the rendered mesh and needs children named
        // sprite1, sprite2 and itemName.
        Transform t = Instantiate(recipe.isBlueprint ? blueprintPrefab : recipePrefab, renderer0.GetRendereredMesh().transform).transform;
        t.Find("sprite1").GetComponent<Image>().sprite = recipe.outItem.itm.Sprite;
        t.Find("sprite2").GetComponent<Image>().sprite = recipe.outItem.itm.Sprite;
        t.Find("itemName").GetComponent<TMP_Text>().text = recipe.outItem.itm.DisplayName(false);
    }
    
    /// <summary>
    /// Builds one sticker per unit of reward.quantity. With no NPC, each sticker is the hyperglob
    /// item. Otherwise each takes the NPC's next sticker id and marks it earned right away, so
    /// stickers are recorded when shown rather than in GetItem. Example: quantity 3 from an NPC
    /// earns three successive stickers and fills three mesh slots.
    /// </summary>
    public void ShowStickers(Reward reward, NPCName whose) {
        OobletsItem[] stickers = new OobletsItem[reward.quantity];
        for (int i = 0; i < reward.quantity; i++) {
            if (whose == NPCName.nobody) {
                stickers[i] = FullItemLibrary.Get().GetItem("hyperglob");
            } else {
                int localID = NPCStatus.Get(whose).NextSticker();
                stickers[i] = NPCLibrary.Get().stickers[localID];
                NPCStatus.Get(whose).EarnSticker(localID);
            }
        }
        RenderUIMesh[] renderers = GetUIMesh(reward.quantity);
        for (int i = 0; i < renderers.Length; i++) {
            RenderUIMesh renderer = renderers[i];
            OobletsItem stickie = stickers[i];
            // When a sticker flags a replacement texture, the texture is passed with no material;
            // otherwise the justForGummies material is used.
            renderer.sizeMultiplier = 2f * stickie.GetJunkGetSizeMultiplier();
            if (stickie.useReplacementTexture) {
                renderer.Render(stickie.GetMesh(0), null, stickie.GetTexture());
            } else {
                renderer.Render(stickie.GetMesh(0), GraphicsLibrary.Get().justForGummies, null);
            }
        }
        itemName_text.gameObject.SetActive(false);
    }

    private void ShowInventoryItem(Reward reward) {
        // The null check goes through the ReferenceableObject type, so that type's equality
        // decides it. With no item, nothing is drawn.
        if ((ReferenceableObject) reward.item == null) {
            return;
        }
        ShowInventoryItem(reward.item, reward.quantity);
    }

    /// <summary>
    /// Writes the same text into the first four header texts, so headerTexts must hold at least
    /// four entries.
    /// </summary>
    private void HeaderText(string t) {
        headerTexts[0].text = t;
        headerTexts[1].text = t;
        headerTexts[2].text = t;
        headerTexts[3].text = t;
    }

    private void ShowInventoryItem(OobletsItem item, int quantity) {
        descriptionOfItem.gameObject.SetActive(true);
        HeaderText(TextObject.Quick("ok cool.", "UI_Misc", 20));
        descriptionOfItem.SetText(item.GetDescription(true));
        RenderUIMesh renderer0 = GetUIMesh(1)[0];
        item.RenderUIMesh(renderer0);
        itemName_text.gameObject.SetActive(true);
        itemName_text.SetText(item.DisplayName(false));
        // The quantity badge shows only for counts of 2 or more; quantity 3 shows "x3", while a
        // single item still gets "x1" written to the hidden label.
        quantity_text.transform.parent.gameObject.SetActive(quantity >= 2);
        quantity_text.text = "x" + quantity.ToString();
    }

    /// <summary>
    /// Clears the shared UI_List, resizes it to quantity and returns the RenderUIMesh of each slot,
    /// so every call discards what the previous reward drew. In spin mode, each slot's NewNewTest
    /// child is destroyed and the slot's own spin flag is set instead.
    /// </summary>
    private RenderUIMesh[] GetUIMesh(int quantity) {
        // actually instance em
        uiMeshes.Reset();
        uiMeshes.ResizeTo(quantity);
        RenderUIMesh[] uims = new RenderUIMesh[quantity];
        for (int i = 0; i < quantity; i++) {
            uims[i] = uiMeshes.items[i].GetComponent<RenderUIMesh>();
            if (spin) {
                NewNewTest n = uims[i].GetComponentInChildren<NewNewTest>();
                if (n) {
                    Destroy(n);
                }
                uims[i].spin = true;
            }
        }
        return uims;
    }

    private void ShowMoney(Reward reward) {
        descriptionOfItem.gameObject.SetActive(false);
        HeaderText(TextObject.Quick("Gummies!", "UI_Misc", 20));
        GetUIMesh(1)[0].Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies, null);
        itemName_text.gameObject.SetActive(false);
        quantity_text.transform.parent.gameObject.SetActive(reward.quantity >= 2);
        quantity_text.text = "x" + reward.quantity.ToString();
    }

    /// <summary>
    /// Ignored while the panel is opening or closing (fields of the base panel) or while a grant is
    /// still in progress.
    /// </summary>
    public void GetItems() {
        if (opening || closing || gettingItem) {
            return;
        }
        StartCoroutine(GetItemsRoutine());
    }

    /// <summary>
    /// Applies only money, collectable items (when addToInventory is set) and recipes; other reward
    /// types have no effect here.
    /// </summary>
    private void GetItem(Reward reward) {
        if (reward.rewardType == Reward.RewardType.money) {
            ManagerSingleton<InventoryManager>.I().RecieveMoney(reward.quantity);
        }
        if (reward.rewardType == Reward.RewardType.item && reward.item is CollectableItem) {
            if (addToInventory) {
                InventoryManager.PlayerInv().Add(reward.item as CollectableItem, reward.quantity, false);
            }
        }
        if (reward.rewardType == Reward.RewardType.recipe) {
            CraftingRecipe r = reward.item as CraftingRecipe;
            r.Unlock(false);
        }
    }

    /// <summary>
    /// onClose runs before either kind of close begins, including the instant close from an empty
    /// Go.
    /// </summary>
    private void CloseJunkGet(bool instant = false) {
        onClose?.Invoke();
        if (instant) {
            BeginInstantClose();
        } else {
            BeginClose();
        }
    }

    /// <summary>
    /// If showingIndex is already outside items, the panel just closes. Otherwise the reward is
    /// granted and the index advances. After a 0.3 second realtime pause, the next reward is shown,
    /// or the panel closes if that was the last one. Example: with two items, the first call grants
    /// item 0 and shows item 1, and the second grants item 1 and closes.
    /// </summary>
    private IEnumerator GetItemsRoutine() {
        if (HelperMonkey.OutOfRange(showingIndex, items.Length)) {
            CloseJunkGet();
            yield break;
        } else {
        
            gettingItem = true;
            GetItem(items[showingIndex]);
            showingIndex++;
            yield return new WaitForSecondsRealtime(0.3f);
            gettingItem = false;
            if (showingIndex >= numberOfItems) {
                CloseJunkGet();
            } else {
                ShowReward(items[showingIndex]);
            }
        }
    }
    /// <summary>
    /// True when no instance has been recorded or the recorded one is closing.
    /// </summary>
    public static bool ClosedOrClosing() {
        if (instance == null) return true;
        if (instance.closing) return true;
        return false;
    }
}
