/*
 * Lists the town projects of the current bundle together with the rewards text of the next bundle.
 * Each project row shows its title, quest step, done check and reward line. The static render
 * methods take a project tag and a row transform, so they work apart from this panel's own list.
 */
using TMPro;
using UnityEngine;

public class UI_TinstlesTasks : MonoBehaviour
{
    //
    // Fields
    //
    public ListBehaviourHandler lbh;
    public TMP_Text bundleTitle;
    public TownProjects.TownProject[] townProjects;
    public GameObject main;
    public TMP_Text nextBundleRewards;
    public TMP_Text noProjects;
    //
    // Methods
    //
    public void Init()
    {
        if (ManagerSingleton<WorldManager>.I().currentTownProjectBundle == -1)
        {
            // A bundle index of -1 means no bundle is active: the main area is hidden and only the
            // placeholder message is shown.
            main.SetActive(false);
            noProjects.text = "There's nothing to see here yet";
            return;
        }
        // The rewards text comes from the bundle after the current one, while the listed projects
        // come from the current one.
        nextBundleRewards.text = UnlockLibrary.Get().townProjectBundles_v2[ManagerSingleton<WorldManager>.I().currentTownProjectBundle + 1].description2;
        townProjects = UnlockLibrary.Get().townProjectBundles_v2[ManagerSingleton<WorldManager>.I().currentTownProjectBundle].GetProjects();
        lbh.renderDelegate += RenderTownProject;
        lbh.FillList(townProjects.Length);
    }
    public static void SetTitle(Transform titleTr, string desc)
    {
        // Either component, or both, may be present on the title object; each one found receives
        // the text.
        ContainedText containedText = titleTr.GetComponent<ContainedText>();
        TMP_Text tmpText = titleTr.GetComponent<TMP_Text>();
        if (containedText != null)
        {
            containedText.SetText(desc);
        }
        if (tmpText != null)
        {
            tmpText.text = desc;
        }
    }
    public static void RenderTownProject(TownProjects.TownProjectTag tag, Transform root, int additionalHeight = 100)
    {
        ContainedText csOnDesc = root.Find("bg/todo_container").GetComponent<ContainedText>();
        TownProjectState townProjectState = TownProjectState.Get(tag, true);
        TownProjects.TownProject townProject = TownProjects.TownProject.Get(tag);
        RenderQuestDescription(townProjectState, csOnDesc);
        bool isDone = townProject.IsDone();
        SetTitle(root.Find("bg/title"), townProject.projectDescription_obj);
        UI_Panel.SetText("desc", root, townProject.description_obj);
        Transform check = root.Find("bg/checkbox/check");
        if (check != null)
        {
            check.gameObject.SetActive(isDone);
        }
        string str = townProject.description_obj;
        // The [u] marker in the description becomes a coloured Unlocks: label in the reward line.
        str = str.Replace("[u]", "<color=#5AC6CA>Unlocks: </color>");
        UI_Panel.SetText("reward", root, str);
        RectTransform rectTransform = (RectTransform)root;
        Vector2 sizeDelta = rectTransform.sizeDelta;
        // Row height follows the quest text container after its text is set: with a container 60
        // high and the default 100, the row becomes 160.
        sizeDelta.y = additionalHeight + csOnDesc.container.sizeDelta.y;
        rectTransform.sizeDelta = sizeDelta;
    }
    public static void RenderQuestDescription(TownProjectState townProject, ContainedText questDescCT)
    {
        bool currentlyRunning = true;
        QuestStatus questStatus = townProject.GetAssociatedQuest();
        // With no running quest, the project's template quest is used and described from its first
        // step.
        if (questStatus == null)
        {
            currentlyRunning = false;
            questStatus = TownProjects.TownProject.Get(townProject.id).questTemplate;
        }
        string text = QuestToDo(questStatus, currentlyRunning);
        questDescCT.SetText(text);
    }
    public void RenderTownProject(int index, Transform root)
    {
        RenderTownProject(townProjects[index].tag, root, 100);
    }
    private static string QuestToDo(QuestStatus qs, bool currentlyRunning)
    {
        if (qs == null)
        {
            return "";
        }
        if (currentlyRunning)
        {
            // A running quest shows its current step with a bullet; a quest that has not started
            // shows its first step without one.
            return "• " + qs.DescriptionOfCurrentSubQuest();
        }
        return qs.DescriptionOfFirstSubQuest();
    }
}
