/*
 * Plays an end-of-day summary of player shop sales and applies the XP they earned. Init fills a
 * list of purchase history rows, each starting at zero scale, and starts AnimateAllStats. That
 * coroutine walks the rows from last to first, adding each sale's XP through AddShopXP, which can
 * raise the shop level and award upgrade points, while Update scrolls the list toward the row
 * being revealed and eases the XP meter. Once every row is shown, DoneBtn closes the panel, shows
 * a reward for any upgrade points gained, returns the game to its normal state and clears the
 * shop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Prime31.ZestKit;

public class UI_PlayerShopSummary : UI_Panel, IRecordInstance
{
    public static UI_PlayerShopSummary instance;
    public ListBehaviourHandler list;

    [Header("Animation Transition Settings")]
    public float wait = 0.1f;
    public float time = 0.1f;
    public EaseType ease;
    public float initialDelay = 0.2f;

    [Header("Object Variables")]
    public TMP_Text xpText_total;
    public TMP_Text levelText;
    public TMP_Text upgradePointsText;
    public UI_LinearMeter meter;
    public GameObject noItemsObj;
    public TMP_Text sumXp;
    public TMP_Text sumGummies;
    public delegate void DoThis();
    /// <summary>
    /// A one-shot static callback: ActionIfApplicable runs it once and clears it, so a subscriber
    /// fires at most once.
    /// </summary>
    public static event DoThis action;

    /// <summary>
    /// The list position the coroutine wants on screen; Update eases the list toward it until the
    /// animation finishes.
    /// </summary>
    Vector2 desiredAP;
    public const float scrollSpeed = 10;

    /// <summary>
    /// Set by the cancel button; it shortens each remaining row's reveal but does not skip applying
    /// XP.
    /// </summary>
    bool cancelAnimation = false;
    public GameObject skipButton;
    float sumXpAmt = 0;
    float sumGummiesAmt = 0;

    //for xp
    float totalXP_lerped;

    /// <summary>
    /// Gates the Done button and hands scrolling over to the manual scroller.
    /// </summary>
    bool finished = false;

    public void RecordInstance() => instance = this;
    internal static void ActionIfApplicable()
    {
        if (action != null)
        {
            action.Invoke();
            action = null;
        }
    }

    public SimpleScroller2 scroller;

    public void Init(bool debug = false)
    {
        if (debug)
            AddDummyPurchases();

        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 2);
        list.renderDelegate += RenderHistoryItem;
        // One row is created for each purchase history entry, and rows are drawn by
        // RenderHistoryItem.
        list.FillList(ManagerSingleton<PlayerShopManager>.I().purchaseHistory.Count);

        if (ManagerSingleton<PlayerShopManager>.I().purchaseHistory.Count == 0)
            noItemsObj.SetActive(true);
        else
            noItemsObj.SetActive(false);

        MyContentSizeFitter.RefitThese(GetComponentsInChildren<MyContentSizeFitter>());

        StartCoroutine(AnimateAllStats());
        // The coroutine yields before it touches these texts, so they show zero until the first
        // row is counted.
        sumXp.text = "0";
        sumGummies.text = "0";
    }

    void AddDummyPurchases()
    {
        for(int i = 0; i < 10; i++)
        {
            ManagerSingleton<PlayerShopManager>.I().AddPurchaseEntry(ItemLibrary.Get().gember, 1, PlayerShopManager.ShopPurchaseType.Good, HelperMonkey.PercentBasedChance(50, 100), HelperMonkey.PercentBasedChance(50, 100), UnityEngine.Random.Range(10, 100), UnityEngine.Random.Range(10, 100));
        }
    }

    IEnumerator AnimateAllStats()
    {
        // Positions are read only after two frames plus initialDelay of real time, so the filled
        // list has its final layout.
        yield return null;
        yield return null;

        yield return new WaitForSecondsRealtime(initialDelay);

        var begOrder = HelperMonkey.ArrayToList(list.uiList.items);
        var reverOrder = HelperMonkey.ArrayToList(list.uiList.items);
        // Rows are revealed from the last item to the first. With three purchases, i = 0 takes
        // history[2], then history[1], then history[0], and the indexing at count-1-i pairs each
        // row with the same entry.
        reverOrder.Reverse();

        for (int i = 0; i < ManagerSingleton<PlayerShopManager>.I().purchaseHistory.Count; i++)
        {
            var rawIndex = begOrder.IndexOf(reverOrder[i]);
            RectTransform toPos = reverOrder[i].transform as RectTransform;
            var height = toPos.anchoredPosition.y;
            var parentyo = toPos.parent as RectTransform;
            // The target position lifts the list by the row's own offset so the row comes into
            // view; the first target is applied instantly and later ones are eased by Update.
            Vector2 begPos = new Vector2(parentyo.anchoredPosition.x, -height);

            if (i == 0)
            {
                parentyo.anchoredPosition = begPos;
            }

            desiredAP = begPos;

            int count = ManagerSingleton<PlayerShopManager>.I().purchaseHistory.Count;
            var xpAmount = ManagerSingleton<PlayerShopManager>.I().purchaseHistory[count-1 - i].xpAmount;
            // Applied before the level and point texts are written, so they show the values after
            // any level-up this sale causes.
            AddShopXP(xpAmount);

            //levels
            levelText.text = UI_DaySummary.levelPrefix.ToString("<size=150%><color=#FF76D8>" + ManagerSingleton<PlayerShopManager>.I().playerShopLevel.ToString() +"</color></size>");
            upgradePointsText.text = UI_DaySummary.pointsPrefix.ToString("<size=150%><color=#FF8937>" + ManagerSingleton<PlayerShopManager>.I().upgradePoints +"</color></size>");

            sumXpAmt += xpAmount;
            sumGummiesAmt += ManagerSingleton<PlayerShopManager>.I().purchaseHistory[count - 1 - i].gummiesPrice;

            sumXp.text = UI_DaySummary.xpFormat2.ToString(string.Format("<size=110%><color=#61D0FF>{0}</color></size>", Mathf.RoundToInt( sumXpAmt)));
            sumGummies.text = sumGummiesAmt.ToString() ?? "";

            // Waits for each row's reveal before counting the next one, so totals and the meter
            // build up one sale at a time.
            yield return StartCoroutine(AnimateStat(toPos));
         }
        finished = true;
        skipButton.SetActive(false);
    }

    IEnumerator AnimateStat(RectTransform toAnimate)
    {
        meter.sound = true;
        // Rows start at zero scale from RenderHistoryItem, and this tween grows them to full size
        // using unscaled time.
        var tween = toAnimate.ZKlocalScaleTo(Vector3.one, time).setEaseType(ease).setIsTimeScaleIndependent();
        tween.start();
        while(tween.isRunning() && !cancelAnimation)
        {
            yield return null;
        }
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().playerXP);

        // After a cancel, each remaining row waits only one frame instead of the normal pause.
        if (cancelAnimation)
            yield return null;
        else yield return new WaitForSecondsRealtime(wait);
        meter.sound = false;
    }

    public void RenderHistoryItem(int index, Transform root)
    {
        // Hidden until AnimateStat scales the row up.
        root.localScale = Vector3.zero;
        var historyItem = ManagerSingleton<PlayerShopManager>.I().purchaseHistory[index];

        // A sale with no item record shows no sprite and the name "Error".
        root.Find("stat_details/sprite").GetComponent<Image>().sprite =  historyItem.soldItem != null ? historyItem.soldItem.sprite : null;
        root.Find("stat_details/nameTxt").GetComponent<TMP_Text>().text = historyItem.soldItem != null ? historyItem.soldItem.DisplayName() : "Error";
        root.Find("stat_details/gummy_area/gummies").GetComponent<TMP_Text>().text = historyItem.gummiesPrice.ToString() ?? "";
        root.Find("stat_details/xpTxt").GetComponent<TMP_Text>().text = UI_DaySummary.xpIncPrefix.ToString(historyItem.xpAmount);

        var bonusParent = root.Find("stat_details/bonus").transform;
        var statTextTemplate = bonusParent.Find("stat").gameObject;
        var textTemplate = bonusParent.Find("txt").gameObject;

        // The sale's purchase type is used as an index into saleStats for the badge colour and
        // label.
        statTextTemplate.GetComponent<Image>().color = PlayerShopLibrary.Get().saleStats[(int)historyItem.purchaseType].bgColor;
        statTextTemplate.GetComponentInChildren<TMP_Text>().text = PlayerShopLibrary.Get().saleStats[(int)historyItem.purchaseType].statName_obj;
        // Preferred and event sales each add a copy of the separator text and an extra badge after
        // the template badge.
        if (historyItem.prefered)
        {
            Instantiate(textTemplate, bonusParent);
            var yo = Instantiate(statTextTemplate, bonusParent);
            yo.GetComponent<Image>().color = PlayerShopLibrary.Get().preferedStat.bgColor;
            yo.GetComponentInChildren<TMP_Text>().text = PlayerShopLibrary.Get().preferedStat.statName_obj;
        }
        if (historyItem.eventItem)
        {
            Instantiate(textTemplate, bonusParent);
            var yo =Instantiate(statTextTemplate, bonusParent);
            yo.GetComponent<Image>().color = PlayerShopLibrary.Get().eventStat.bgColor;
            yo.GetComponentInChildren<TMP_Text>().text = PlayerShopLibrary.Get().eventStat.statName_obj;
        }

        // The separator template stays only as a source for copies and is itself hidden.
        textTemplate.SetActive(false);
        LayoutRebuilder.ForceRebuildLayoutImmediate(bonusParent.GetComponent<RectTransform>());
    }

    private void Update()
    {
        RenderXP();

        if (!finished)
        {
            RectTransform myRect = list.transform as RectTransform;
            // Moves a fraction of the remaining distance each frame (about a tenth per 0.01 s), so
            // scrolling slows as it nears the target.
            myRect.anchoredPosition = Vector2.Lerp(myRect.anchoredPosition, desiredAP, Time.unscaledDeltaTime * scrollSpeed);
        }
        else scroller.enabled = true;

        // Input is ignored while the panel is opening or closing.
        if (closing || opening)
            return;
        InputController.GetInputObjects(out var inputController, out var player);
        if (inputController.CancelBtn(player))
        {
            cancelAnimation = true;
        }

        // DoneBtn ignores this until the animation has finished.
        if(inputController.ConfirmButton(player))
            DoneBtn();
    }

    public static int GetCurrentCap()
    {
        // The cap for the current level comes from shopXpCaps; if the lookup gives zero or less,
        // the last listed cap is used.
        int cap = HelperMonkey.SafeFetch(ManagerSingleton<PlayerShopManager>.I().playerShopLevel, PlayerShopLibrary.Get().shopXpCaps);
        if (cap <= 0)
        {
            cap = PlayerShopLibrary.Get().shopXpCaps[PlayerShopLibrary.Get().shopXpCaps.Length - 1];
        }
        return cap;
    }

    int upgradePointsToAlertUser = 0;
    void AddShopXP(int by)
    {
        ManagerSingleton<PlayerShopManager>.I().playerShopXP += by;
        // Loops so that one large gain can pass several levels. With 90 XP, a cap of 100 and 150
        // added, XP becomes 240, then 140 at level+1, then 40 at level+2 if the next cap is also
        // 100, awarding 2 upgrade points.
        while (true)
        {
            int cap = GetCurrentCap();
            if (ManagerSingleton<PlayerShopManager>.I().playerShopXP < cap)
                break;
            else
            {
                ManagerSingleton<PlayerShopManager>.I().playerShopXP -= cap;
                ManagerSingleton<PlayerShopManager>.I().playerShopLevel++;
                HelperMonkey.I().PopThis(xpText_total.transform.parent, true, 1);

                // Each level gained gives one upgrade point and is also counted for the reward
                // shown on close.
                ManagerSingleton<PlayerShopManager>.I().upgradePoints++;
                upgradePointsToAlertUser++;
            }
        }
    }

    void RenderXP()
    {
        // After a level-up wraps XP back down, the display snaps down instead of easing backward
        // through the old bar.
        if (ManagerSingleton<PlayerShopManager>.I().playerShopXP < totalXP_lerped)
            totalXP_lerped = ManagerSingleton<PlayerShopManager>.I().playerShopXP;
        // Eases toward the real XP at four times the frame's unscaled delta.
        totalXP_lerped = Mathf.Lerp(totalXP_lerped, ManagerSingleton<PlayerShopManager>.I().playerShopXP, Time.unscaledDeltaTime * 4);

        meter.HardSet(totalXP_lerped, GetCurrentCap());
        int totalXPint = Mathf.RoundToInt(totalXP_lerped);
        int cap = GetCurrentCap();
        xpText_total.text = UI_DaySummary.xpFormat.ToString(new string[] { totalXPint.ToString(), cap.ToString() });
    }

    public void DoneBtn()
    {
        // Done does nothing until every row has been revealed.
        if (closing || opening || !finished)
            return;

        BeginClose();
        UI_GenericModal.CloseIfInstanced();
        if (upgradePointsToAlertUser >= 1)
        {
            // The reward's quantity is the number of points gained during this summary, and
            // leaving the game state waits until that popup closes.
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(new Reward[] { reward }, NPCName.nobody, false, true);
            if (UI_JunkGet_Simple.instance != null)
                UI_JunkGet_Simple.instance.onClose = SummaryEnded;
        }
        else
        {
            SummaryEnded();
        }
        // Runs after the panels above are opened, whichever branch was taken.
        ManagerSingleton<PlayerShopManager>.I().HarshCleanShop();
    }

    /// <summary>
    /// Built fresh on each access, so it carries the point count at the moment it is read.
    /// </summary>
    Reward reward => new Reward()
    {
        rewardType = Reward.RewardType.item,
        item = FullItemLibrary.Get().GetItemByUUID("277719480df38c446bbece5b75254f1f"),
        quantity = upgradePointsToAlertUser
    };

    void SummaryEnded()
    {
        CameraLerp.InstantDefault();
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }
}
