/*
 * Grumboire page that lays out every badge in BadgeLibrary and shows a badge's info when it is
 * selected. Init sizes the scroller and scrollbar and hooks render, select and deselect delegates
 * to the list handler. It then fills the list with one entry per badge, so each callback's index
 * is an index into BadgeLibrary.Get().Badges(). Update closes the page on cancel, or on the
 * grumboire button with keyboard and mouse. Tab and hot-item buttons switch to the neighbouring
 * pages.
 */
using Badges;
using UnityEngine;
using UnityEngine.UI;

public class UI_GrumboireBadges : UI_Panel, IRecordInstance, IGrumboirePage
{
    public static UI_GrumboireBadges instance;

    public ListBehaviourHandler badgesLbh;
    Transform selectedBadgeRoot;

    public SimpleScroller2 scroller;
    public CustomScrollbar scrollbar;

    Reward[] currentRewards;

    public Transform hookList;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init()
    {
        ((RectTransform)scroller.transform).sizeDelta = new Vector2(1340, 750);
        ((RectTransform)scrollbar.transform).sizeDelta = new Vector2(18, 750);

        badgesLbh.renderDelegate += RenderBadge;
        badgesLbh.selectDelegate += ShowInfoBox;
        badgesLbh.deselectDelegate += HideInfoBox;
        badgesLbh.FillList(BadgeLibrary.Get().Badges().Length);
    }

    /// <summary>
    /// Opens or reuses the UI_BadgeInfo panel and renders the badge at the same index next to the
    /// entry's root.
    /// </summary>
    public void ShowInfoBox(int index, Transform root)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_BadgeInfo>(null, 0, -1)
            .Render(BadgeLibrary.Get().Badges()[index], root);
    }

    /// <summary>
    /// True when there is no instance or it is already closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if (instance != null && !instance.closing) return false;
        return true;
    }

    public void HideInfoBox(int index, Transform root)
    {
        selectedBadgeRoot = null;
        // Null-conditional, so nothing happens when no info panel exists.
        UI_BadgeInfo.instance?.BeginClose();
    }

    /// <summary>
    /// Copies the position of the hookList child with the same index, so hookList needs at least
    /// one child per badge. The meter shows progress, ValAchieved out of Target, only while the
    /// badge is not achieved. The empty slot shows until the badge is got, and the badge graphic
    /// after that.
    /// </summary>
    public void RenderBadge(int index, Transform root)
    {
        ((RectTransform)root).anchoredPosition = ((RectTransform)hookList.GetChild(index)).anchoredPosition;

        UI_LinearMeter meter = root.GetComponentInChildren<UI_LinearMeter>();
        BadgeTag tag = BadgeLibrary.Get().Badges()[index];

        bool achieved = ManagerSingleton<BadgeManager>.I().BadgeIsAchieved(tag);
        bool complete = ManagerSingleton<BadgeManager>.I().BadgeIsGot(tag);

        BadgeObject obj = BadgeObject.Get(tag);

        Image backing = root.Find("backing").GetComponent<Image>();
        Image badge = root.Find("badge").gameObject.GetComponent<Image>();
        Image slot = root.Find("slot").gameObject.GetComponent<Image>();

        badge.sprite = obj.graphic;

        slot.sprite = obj.solid_graphic;
        backing.sprite = obj.solid_graphic;

        backing.SetNativeSize();
        slot.SetNativeSize();
        badge.SetNativeSize();

        meter.gameObject.SetActive(!achieved);
        if (!achieved)
        {
            meter.HardSet(obj.ValAchieved(), obj.Target());
            meter.meterImg.sprite = obj.solid_graphic;
            meter.meterImg.SetNativeSize();
        }

        slot.gameObject.SetActive(!complete);
        badge.gameObject.SetActive(complete);

        // Achieved but not yet got: the slot's button gets a fixed normal colour to mark it.
        if (achieved && !complete)
        {
            ColorBlock block = slot.GetComponent<Button>().colors;
            block.normalColor = HelperMonkey.HexToColor(0xFCD364);
                
            slot.GetComponent<Button>().colors = block;
        }
    }

    private void Update()
    {
        if (closing) return;

        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);

        // && binds tighter than ||, so cancel always closes but the grumboire button only under
        // keyboard and mouse.
        if (input.CancelBtn(player) ||
            input.GrumboireBtn(player) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse
            )
        {
            CloseThis();
        }

        if (input.TabRightBtn(player) || input.HotItemUp(player))
        {
            // Direction 1 opens the next page and -1 the previous one.
            UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.badges, 1);
        }
        if (input.TabLeftBtn(player) || input.HotItemDown(player))
        {
            UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.badges, -1);
        }
    }

    /// <summary>
    /// Closes the grumboire modal first, then this page.
    /// </summary>
    private void CloseThis()
    {
        UI_GrumboireModal.Close();
        BeginClose();
    }

    public UILibrary.GrumboirePage PageOfGrumboire()
    {
        return UILibrary.GrumboirePage.badges;
    }
}
