/*
 * Panel listing Tinstle tasks, with each row colored and tagged by its status. Status turns a
 * project's state into an order from 0 to 4. That order is used both as the sort key and as the
 * index into the tag strings and the three color arrays. Init optionally sorts the list, binds the
 * row delegates and fills one row per task. Submitting a row opens the task-initiate panel unless
 * the task is locked or hidden. The static RenderTP_S overload lets other panels draw a single
 * task row with this panel's prefab colors.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_TinstleTasks_New : UI_Panel, IRecordInstance
{
    public static UI_TinstleTasks_New instance;
    public List<TownProjects.TownProjectTag> showThese;
    public Color[] bgColors;
    public Color[] tagColors;
    public Color[] textColors;
    public ListBehaviourHandler lbh;
    public bool sort;
    /// <summary>
    /// These are static and filled by LocalizeStrings, which has to run before any row renders,
    /// because rendering calls ToString on each of them.
    /// </summary>
    public static TextObject activeTag, availableTag, lockedTag, hiddenTag, completeTag;
    public static TextObject completeAlert;

    public void RecordInstance()
    {
        instance = this;
    }

    public static void LocalizeStrings()
    {
        activeTag = TextObject.Create("UI_General/tinstleTasks_activeTag", "active");
        availableTag = TextObject.Create("UI_General/tinstleTasks_availableTag", "available");
        lockedTag = TextObject.Create("UI_General/tinstleTasks_lockedTag", "locked");
        hiddenTag = TextObject.Create("UI_General/tinstleTasks_hiddenTag", "hidden");
        completeTag = TextObject.Create("UI_General/tinstleTasks_completeTag", "complete");

        // The text takes one format argument in place of {0}.
        completeAlert = TextObject.Create("UI_General/tinstleTasks_completeAlert", "Tinstle Task: {0} is complete! Go you!");
    }

    public void Init()
    {
        if (sort)
        {
            // Sorting is ascending by Status, so active tasks come first and done ones last.
            // List.Sort is not stable, so tasks with equal status may come out in any order.
            showThese.Sort(Compare);
        }
        
        lbh.renderDelegate += RenderTP;
        lbh.submitDelegate += SubmitTP;
        lbh.FillList(showThese.Count);
    }

    public static List<TownProjects.TownProjectTag> GetShowThese()
    {
        // Reads the list from the panel prefab rather than an open instance, so it works while the
        // panel is closed.
        UI_TinstleTasks_New inst = ManagerSingleton<UIManager>.I().GetPanelPrefabByType(typeof(UI_TinstleTasks_New), 0).GetComponent<UI_TinstleTasks_New>();
        return inst.showThese;
    }

    private int Compare(TownProjects.TownProjectTag x, TownProjects.TownProjectTag y)
    {
        int xOrder = Status(TownProjectState.Get(x));
        int yOrder = Status(TownProjectState.Get(y));
        return xOrder.CompareTo(yOrder);
    }

    private void SubmitTP(int index, Transform root)
    {
        TownProjects.TownProjectTag tp = showThese[index];
        int statusOrder = Status(TownProjectState.Get(tp));
        // Locked (2) and hidden (3) rows ignore submit; active, available and done rows open the
        // initiate panel.
        if (statusOrder == 2 || statusOrder == 3) { return; }
        UI_TinstleTaskInitiate panel = ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>(null, 1);
        panel.Init_NoCam(tp);
        UI_TinstleTaskInitiate.instance.NoButton();
        UI_TinstleTaskInitiate.instance.DisplayBeaconMessage();
    }

    static int Status(TownProjectState tp)
    {
        // The order is: 0 for active or activeSeen, 1 for available and unlocked, 2 for available
        // but locked or any unlisted status, 3 for hidden, and 4 for done or doneTimer. For
        // example, an available task whose EV() is locked gets 2, so it shows the locked tag and
        // the third entry of each color array.
        switch (tp.Status)
        {
            case TownProjects.TownProjectStatus.available:
                if (!tp.EV().IsLocked())
                {
                    return 1; //available available
                }
                else
                {
                    return 2; //unavailable available
                }
            case TownProjects.TownProjectStatus.hidden:
                return 3; //could be avaialble, but not known yet
            case TownProjects.TownProjectStatus.doneTimer:
            case TownProjects.TownProjectStatus.done:
                return 4;
            case TownProjects.TownProjectStatus.active:
            case TownProjects.TownProjectStatus.activeSeen:
                return 0; //it's definitively active!
            default:
                return 2;
        }
    }

    void RenderTP(int index, Transform root)
    {
        RenderTP_S(showThese[index], root, bgColors, tagColors, textColors);
    }

    public static void RenderTP_S(TownProjects.TownProjectTag tag, Transform root)
    {
        // The colors come from the prefab, so rows drawn by other panels look the same as rows in
        // this one.
        UI_TinstleTasks_New inst = ManagerSingleton<UIManager>.I().GetPanelPrefabByType(typeof(UI_TinstleTasks_New), 0).GetComponent<UI_TinstleTasks_New>();
        RenderTP_S(tag, root, inst.bgColors, inst.tagColors, inst.textColors);
    }

    static void RenderTP_S(TownProjects.TownProjectTag tag, Transform root, Color[] bgColors, Color[] tagColors, Color[] textColors)
    {
        TownProjects.TownProject tp = TownProjects.TownProject.Get(tag);
        string descr = tp.projectDescription_obj;
        TMP_Text taskText = root.Find("btn/bg/taskName_container/txt").GetComponent<TMP_Text>();
        int statusOrder = Status(TownProjectState.Get(tag));
        // The array order matches Status, so each color array needs at least five entries.
        string tagString = new string[] { activeTag.ToString(), availableTag.ToString(), lockedTag.ToString(), hiddenTag.ToString(), completeTag.ToString() }[statusOrder];
        TownProjects.TownProjectStatus stat = TownProjectState.Get(tag).Status;
        // Hidden tasks show "?" instead of their description.
        taskText.text = (statusOrder == 3) ? "?" : descr;
        root.Find("btn/bg").GetComponent<Image>().color = bgColors[statusOrder];
        root.Find("btn/bg/tag/bg").GetComponent<Image>().color = tagColors[statusOrder];
        taskText.color = textColors[statusOrder];
        root.Find("btn/bg/tag").GetComponent<ContainedText>().SetText(tagString);
    }

    private void Update()
    {
        if (closing || opening)
        {
            return;
        }

        // Cancel is only handled while this panel is the top modal and is not animating open or
        // closed.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }

        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);
        if (input.CancelBtn(player))
        {
            BeginClose();
        }
    }
}
