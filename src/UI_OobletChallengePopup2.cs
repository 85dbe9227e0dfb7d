/*
 * Shows a challenge prompt over a wild ooblet herd and turns the player's confirm or cancel into a
 * battle request or a return to play. Init fills a list with the first ooblet's favourite foods
 * and writes the dance query. It moves the camera to that ooblet and builds need and have lines,
 * coloured green or red by whether the inventory covers the whole cost. Update then polls input
 * each frame until closing. Cancel closes the popup and restores the normal game state. Confirm
 * runs a chain of checks that each show an error tip and stop, or else asks the herd's challenger
 * to confirm the battle. Init has to run before Update, which reads herd, target and challenger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UI_OobletChallengePopup2 : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance; ClosingOrClosed treats a null instance the same as a closing one.
    /// </summary>
    public static UI_OobletChallengePopup2 instance;

    public HerdLog herd;
    public NewScrollingText msg;

    bool init;
    public ListBehaviourHandler itemList;

    public RectTransform uiRoot;

    List<CollectableItem> favItems;
    /// <summary>
    /// Computed once in Init from the whole favourite-food group, so Update checks this stored
    /// value and does not see inventory changes made while the popup is open.
    /// </summary>
    bool playerHas;
    public TMPro.TMP_Text itemNeedDesc;
    public TMPro.TMP_Text itemHaveDesc;
    public TMPro.TMP_Text danceDmandsHeader;

    SimpleHerder challenger;
    Transform target;
    /// <summary>
    /// When true, confirm skips only the item check; the ooblet count checks still apply.
    /// </summary>
    public bool cheat;

    //Localized strings
    static TextObject danceWithQuery;
    static TextObject itemNeed;
    static TextObject dontHaveItems;
    static TextObject noOoblets;
    static TextObject noBattleableOoblets;
    static TextObject needAtLeastXOoblets;
    static TextObject itemHave;
    static TextObject danceDemandsHeader;

    public override float fontSizeScale => 1.4f;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// The static text fields stay null until this runs, so it has to be called before Init or
    /// before any error tip from Update is shown.
    /// </summary>
    public static void LocalizeStrings()
    {
        danceWithQuery = TextObject.Create($"UI_General/danceWithQuery", "Dance with {0}?");
        // The [needAmt] and [item] markers are filled with string.Replace in Init rather than as
        // format arguments, unlike the {0} in danceWithQuery.
        itemNeed = TextObject.Create("UI_General/danceItemNeed", "[needAmt] [item]");
        itemHave = TextObject.Create("UI_General/danceItemHave", "(you have [haveAmt])");
        dontHaveItems = TextObject.Create($"UI_General/dontHaveItems", "You don't have the items!");
        noOoblets = TextObject.Create($"UI_General/noOoblets", "You don't have any Ooblets!");
        noBattleableOoblets = TextObject.Create($"UI_General/noBattleableOoblets", "You don't have any ooblets who can battle!");
        needAtLeastXOoblets = TextObject.Create($"UI_General/needatleastXOoblets", "You need at least {0} ooblets");
        danceDemandsHeader = TextObject.Create($"UI_General/danceDemandsHeader", "Their dance demands:");
    }

    public void Init(HerdLog _herd, SimpleHerder _challenger)
    {

        danceDmandsHeader.text = danceDemandsHeader.ToString();

        //ivars...
        herd = _herd;

        // Update converts this transform's position to screen space every frame, so the popup
        // stays beside the challenger.
        target = _challenger.OC().FindTop();

        challenger = _challenger;
        itemList.renderDelegate += RenderFavItem;
        // The cost comes from the first ooblet in the herd, so the herd must hold at least one
        // ooblet.
        ItemLibrary.ItemAndAmountGroup itemCost = _herd.ooblets[0].oobletType.FavouriteFoods();



        playerHas = itemCost.PlayerHas(InventoryManager.PlayerInv());
        favItems = itemCost.AsFlatItemList();

        // One row per entry of the flat list, so an item that is needed several times gets several
        // rows.
        itemList.FillList(favItems.Count);

        // Only the cancel path calls GoToNormalState; after a confirmed challenge the cutscene
        // state is left in place.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        string oobletName = GraphicsLibrary.Get().HighlightRichText_Yellow(_herd.ooblets[0].oobletType.visualName_obj);
        string query = danceWithQuery.ToString(oobletName);
        msg.BeginWrite(query, false);

        CameraLerp.instance.ChangeTarget(_herd.ooblets[0].oobletInWorld.transform);

        // The need and have lines use only the first item of the cost, while their colour comes
        // from the whole-group playerHas; a cost of 3 apples with 5 in the bag shows "3 apples
        // (you have 5)" in green.
        int amt_need = itemCost.items[0].amount;
        string col = playerHas ? NumberLibrary.greenColor : NumberLibrary.redColor;
        string needAmt = GraphicsLibrary.Get().HighlightRichText(amt_need.ToString(), col);
        string itemName = itemCost.items[0].itm.QuantifiedName(amt_need);
        string amt_have = InventoryManager.PlayerInv().NumberOfThisItem(itemCost.items[0].itm).ToString();
        amt_have = GraphicsLibrary.Get().HighlightRichText(amt_have, col);

        itemNeedDesc.text = itemNeed.ToString().Replace("[needAmt]", needAmt).Replace("[item]", itemName);
        itemHaveDesc.text = itemHave.ToString().Replace("[haveAmt]", amt_have);
    }

    public void RenderFavItem(int index, Transform root)
    {
        RenderFavItem_S(index, root, favItems);
    }

    // Draws the row as the newer popup does; the almanac's likes are drawn through here too.
    public static void RenderFavItem_S(int index, Transform root, List<CollectableItem> items)
    {
        UI_OobletChallengePopup3.RenderFavItem_S(index, root, items);
    }

    public static bool ClosingOrClosed()
    {
        return instance == null || instance.closing;
    }

    public void Update()
    {
        if (closing) return; //ivar

        // Recomputed every frame from the battle plan for this herd and used as the minimum count
        // in the last confirm check.
        int qty = BattlePlan.NumberOfParticipants(NPCName.nobody, herd);

        InputController.GetInputObjects(out var myInputController, out var myInput);

        if (myInputController.CancelBtn(myInput))
        {
            CloseThisPanel(true);
        }

        if (myInputController.ConfirmButton(myInput))
        {
            //Make sure player has stuff...
            if (!playerHas && !cheat)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(dontHaveItems.ToString());
                return;
            }

            // The false call checks for any following ooblets and the true call checks for ones
            // that can battle, in the order of the two error texts, so the more general message
            // wins.
            if (!ManagerSingleton<OobletManager>.I().PlayerHasFollowBabies(false))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noOoblets.ToString());
                return;
            }

            if (!ManagerSingleton<OobletManager>.I().PlayerHasFollowBabies(true))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noBattleableOoblets.ToString());
                return;
            }

            // For example, with qty 3 and only 2 battle-capable followers, the tip reads "You need
            // at least 3 ooblets".
            if (ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(true) < qty)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(needAtLeastXOoblets.ToString(qty.ToString()));
                return;
            }

            // AttemptToChallenge already calls BeginClose; CloseThisPanel(false) then also resets
            // the camera and puts the stored challenger back to needTarget.
            AttemptToChallenge();

            CloseThisPanel(false);
        }

        Vector2 pos = (Vector2) ManagerSingleton<UIManager>.I().ScreenPosition(target.position, true, canvas);
        // speed is 2, so with 60 frames per second the popup covers about 3% of the remaining gap
        // each frame.
        uiRoot.anchoredPosition = SnapLerp(uiRoot.anchoredPosition, pos, Time.deltaTime * speed);
    }
    public const float speed = 2;
    const float max = 150;
    /// <summary>
    /// Jumps straight to b when it is more than 150 canvas units away, and otherwise eases toward
    /// it; a=(0,0) and b=(200,0) return b, while b=(100,0) with t=0.032 gives (3.2,0).
    /// </summary>
    public Vector2 SnapLerp(Vector2 a, Vector2 b, float t)
    {
        if ((a-b).magnitude > max) return b;
        return Vector2.Lerp(a, b, t);
    }

    public void CloseThisPanel(bool canceled)
    {
        BeginClose();
        if (canceled) ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
        // This runs on both the cancel and the confirm path.
        challenger.EnterState(SimpleHerder.State.needTarget);
    }

    public void AttemptToChallenge()
    {
        // The herd chooses the herder to battle, which is not necessarily the stored challenger; a
        // null result only skips the confirm.
        SimpleHerder c = herd.GetChallenger();

        if (c != null)
        {
            c.ConfirmBattle();
        }
        BeginClose();
    }
    public Canvas canvas;
}
