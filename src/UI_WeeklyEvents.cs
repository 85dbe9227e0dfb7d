/*
 * Shows the shop's event for each day of the week and, for a selected day, the items that event
 * features. Selecting a day with an event fills the item list and places the tooltip at the row's
 * hook. Deselecting or closing stops the icon-cycling coroutine and hides the tooltip. When an
 * event has a class type, the item list's first slot cycles through the items of that class, and
 * the event's own items follow it.
 */
using System;
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UI_WeeklyEvents : UI_Panel, IRecordInstance
{
    [Serializable]
    public class DayInfo
    {
        //
        // Fields
        //
        public Color dayColor;
    }
    //
    // Fields
    //
    public static UI_WeeklyEvents instance;
    public GameObject eventTooltip;
    /// <summary>
    /// One entry per day row, giving the row count and each day's colour.
    /// </summary>
    public DayInfo[] weekInfo;
    public ListBehaviourHandler dayList;
    public ListBehaviourHandler itemList;
    private PlayerShopManager.ShopEventDay selectedDayEvent;
    public TutorialTextObject tto;
    public Color normalDayColor;
    public Color selectedDayColor;
    public ContainedText title;
    public float classItemSwapTime = 0.6f;
    private Coroutine changeCoroutine;
    //
    // Methods
    //
    public void RecordInstance()
    {
        instance = this;
    }
    public void Init()
    {
        this.title.SetText((string)TextObject.QuickObj("Weekly Events", "UI_PlayerShop", 20, "", ""));
        // The tutorial text is shown only the first time, and the flag is set right away.
        if (!ManagerSingleton<PlayerShopManager>.I().didEventTut)
        {
            tto.ShowIfNotShowing();
            ManagerSingleton<PlayerShopManager>.I().didEventTut = true;
        }
        dayList.renderDelegate += RenderDay;
        dayList.selectDelegate += SelectDay;
        dayList.deselectDelegate += DeselectDay;
        dayList.FillList(weekInfo.Length);
        itemList.renderDelegate += RenderEventItems;
    }
    public void RenderDay(int index, Transform root)
    {
        PlayerShopManager.ShopEventDay[] thisWeeksEvents = ManagerSingleton<PlayerShopManager>.I().thisWeeksEvents;
        // A missing event and an event named None both render as No Event.
        if (thisWeeksEvents[index] != null && thisWeeksEvents[index].dayName != "None")
        {
            root.Find("btn/bg/eventText").GetComponent<ContainedText>().text = thisWeeksEvents[index].dayName_obj;
        }
        else
        {
            root.Find("btn/bg/eventText").GetComponent<ContainedText>().text = (string)TextObject.QuickObj("No Event", "UI_PlayerShop", 20, "", "");
        }
        root.Find("btn/bg/dayText/bg").GetComponent<Image>().color = weekInfo[index].dayColor;
        root.Find("btn/bg/dayText").GetComponent<ContainedText>().text = HelperMonkey.DayToString_Long(index);
        // The current weekday is highlighted: game day 9 gives 9 % 7 = 2, the third row.
        root.Find("btn/bg").GetComponent<Image>().color = ((index == ServiceSingleton<GameManager>.I().day % 7) ? selectedDayColor : normalDayColor);
    }
    public void RenderEventItems(int index, Transform root)
    {
        Image image = root.Find("icon").GetComponent<Image>();
        int itemIndex = index;
        // A class type occupies slot 0, so item rows shift by one: row 1 shows eventItems[0].
        if (selectedDayEvent.eventClassType != null && selectedDayEvent.eventClassType != "")
        {
            itemIndex--;
            if (index == 0)
            {
                // Slot 0 gets the cycling icon instead of a fixed sprite, and the handle is kept
                // so it can be stopped.
                changeCoroutine = StartCoroutine(ChangeItemOverTime(image, selectedDayEvent.eventClassType));
                return;
            }
        }
        if (selectedDayEvent.eventItems[itemIndex] == null)
        {
            return;
        }
        image.sprite = selectedDayEvent.eventItems[itemIndex].sprite;
    }
    private IEnumerator ChangeItemOverTime(Image iconImage, string classType)
    {
        CollectableItem[] itemList = null;
        if (classType != null)
        {
            // Only FigurineItem and OobletAccessory map to an item list.
            string className = classType;
            if (!(className == "FigurineItem"))
            {
                if (className == "OobletAccessory")
                {
                    itemList = FullItemLibrary.Get().GetOobletAccessories();
                }
            }
            else
            {
                itemList = FullItemLibrary.Get().GetFigurineItems();
            }
        }
        var randomIndex = UnityEngine.Random.Range(0, itemList.Length);
        while (true)
        {
            // Steps one item each time and wraps at the end, so with five items index 4 moves to
            // 0.
            randomIndex = (int)Mathf.Repeat(randomIndex + 1, itemList.Length);
            iconImage.sprite = itemList[randomIndex].sprite;
            // Realtime waits keep the icon cycling even when the time scale is zero; the loop runs
            // until the coroutine is stopped.
            yield return new WaitForSecondsRealtime(this.classItemSwapTime);
        }
    }
    public int GetEventItemsCount(PlayerShopManager.ShopEventDay eventDay)
    {
        int count = 0;
        // The class-type slot counts as one extra item: a class type plus two event items gives
        // three rows.
        if (eventDay.eventClassType != "" && eventDay.eventClassType != null)
        {
            count++;
        }
        if (eventDay.eventItems != null)
        {
            count += eventDay.eventItems.Length;
        }
        return count;
    }
    public void SelectDay(int index, Transform root)
    {
        PlayerShopManager.ShopEventDay[] thisWeeksEvents = ManagerSingleton<PlayerShopManager>.I().thisWeeksEvents;
        // Days without an event leave the tooltip and item list unchanged.
        if (thisWeeksEvents[index] != null && thisWeeksEvents[index].dayName != "None")
        {
            selectedDayEvent = thisWeeksEvents[index];
            itemList.FillList(GetEventItemsCount(thisWeeksEvents[index]));
            eventTooltip.SetActive(true);
            eventTooltip.transform.position = root.Find("tooltipHook").position;
        }
    }
    public void DeselectDay(int index, Transform root)
    {
        if (changeCoroutine != null)
        {
            StopCoroutine(changeCoroutine);
            changeCoroutine = null;
        }
        eventTooltip.SetActive(false);
    }
    private void Update()
    {
        if (closing)
        {
            return;
        }
        // Cancel is ignored while closing or while a newer modal is open.
        if (ManagerSingleton<UIManager>.I().NewerModalsExist(this))
        {
            return;
        }
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        if (input.CancelBtn(controller))
        {
            Close();
        }
    }
    private void Close()
    {
        // The cycling coroutine is stopped before closing so it no longer changes the icon.
        if (changeCoroutine != null)
        {
            StopCoroutine(changeCoroutine);
            changeCoroutine = null;
        }
        eventTooltip.SetActive(false);
        BeginClose();
    }
}
