/*
 * Town map panel listing befriendable NPCs, the ooblet herds of one region and open Tinstle tasks.
 * Each list row is placed on the map image where its subject is. Init finds the two corner markers
 * in the scene, gathers the three data lists and binds delegates that toggle a row's hover state
 * and, for tasks, a shared detail view. Every frame, Update moves each row through DrawPos, which
 * maps world x and z into the rectangle between the corners, scaled by the map size. Row i of each
 * list reads index i of its data list, so rows and data must stay the same length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_TownMap : UI_Panel, IRecordInstance
{
    public static UI_TownMap instance;
    public List<NPCName> befriendable;
    public List<NPCStatus> befriendable_statuses;
    public RectTransform map;
    public Transform badgetown_topLeft, badgetown_bottomRight;
    /// <summary>
    /// Scratch values for DrawPos, rewritten on every call.
    /// </summary>
    float totalX, refX, totalZ, refZ;
    Vector2 refVal;
    public ListBehaviourHandler npcsList, oobletsList,tinstleTasksList;
    private HerdLog[] herds;
    public List<TownProjects.TownProjectTag> availableTownProjects;
    public void RecordInstance()
    {
        instance = this;
    }
    /// <summary>
    /// This panel uses a fixed font scale of 1.3 in place of the base value.
    /// </summary>
    public override float fontSizeScale
    {
        get
        {
            return 1.3f;
        }
    }
    public void Init()
    {
        // The corners are looked up by object name in the loaded scene each time the map opens.
        badgetown_topLeft = GameObject.Find("badgetown_topLeft").transform;
        badgetown_bottomRight = GameObject.Find("badgetown_bottomRight").transform;
        FetchNPCs();
        FetchOoblets();
        FetchTinstleTasks();

        npcsList.renderDelegate += RenderNPC;
        npcsList.selectDelegate += SelectNPC;
        npcsList.deselectDelegate += DeselectNPC;
        // Fill counts come from the data lists gathered just above, so rows and data line up by
        // index.
        npcsList.FillList(befriendable.Count);

        oobletsList.renderDelegate += RenderOoblet;
        oobletsList.selectDelegate += SelectOoblet;
        oobletsList.deselectDelegate += DeselectOoblet;
        oobletsList.FillList(herds.Length);

        tinstleTasksList.renderDelegate += RenderTinstleTask;
        tinstleTasksList.selectDelegate += SelectTinstleTask;
        tinstleTasksList.deselectDelegate += DeselectTinstleTask;
        tinstleTasksList.FillList(availableTownProjects.Count);
    }

    private void DeselectTinstleTask(int index, Transform root)
    {
        // The shared detail view is hidden whenever any task row loses selection.
        tinstleTaskRenderer.gameObject.SetActive(false);
        root.Find("hover").gameObject.SetActive(false);
    }

    private void SelectTinstleTask(int index, Transform root)
    {
        root.Find("hover").gameObject.SetActive(true);
        // The detail view draws the selected task with the Tinstle task panel's own row renderer
        // and prefab colors.
        ShowTinstleTask(availableTownProjects[index]);
        RenderTinstleTask(index, root);
    }
    public Transform tinstleTaskRenderer;
    private void ShowTinstleTask(TownProjects.TownProjectTag townProjectTag)
    {
        tinstleTaskRenderer.gameObject.SetActive(true);
        UI_TinstleTasks_New.RenderTP_S(townProjectTag, tinstleTaskRenderer);
    }

    private void RenderTinstleTask(int index, Transform root)
    {
        TownProjects.TownProjectTag tpt = availableTownProjects[index];
        // Each task row shows the same fixed label; which task it is shows only in the detail view
        // and by its place on the map.
        root.GetComponentInChildren<ContainedText>(true).SetText(TextObject.Create("UI_Misc/TinstleTasksLabel","Tinstle Task!").ToString());
        DrawPos(TownProjects.TownProject.Get(tpt).positionInBadgetown_map, (RectTransform)root);
    }

    private void FetchTinstleTasks()
    {
        availableTownProjects = new List<TownProjects.TownProjectTag>();
        // Starts from the Tinstle task panel's prefab list, so the candidates and their order
        // follow that panel's configuration.
        List<TownProjects.TownProjectTag> showes = UI_TinstleTasks_New.GetShowThese();
        foreach(TownProjects.TownProjectTag tpt in showes)
        {
            TownProjects.TownProjectStatus stat = TownProjects.TownProject.Get(tpt).Status();
            switch (stat)
            {
                // Only available, active and activeSeen tasks get a map row. Here, available
                // includes tasks the task panel would tag as locked, since no lock check is made.
                case TownProjects.TownProjectStatus.available:
                case TownProjects.TownProjectStatus.active:
                case TownProjects.TownProjectStatus.activeSeen:
                    availableTownProjects.Add(tpt);
                    break;
                default:
                    break;
            }
        }
    }

    private void DeselectOoblet(int index, Transform root)
    {
        root.Find("hover").gameObject.SetActive(false);
    }

    private void SelectOoblet(int index, Transform root)
    {
        root.Find("hover").gameObject.SetActive(true);
        RenderOoblet(index, root);
    }

    private void RenderOoblet(int index, Transform root)
    {
        HerdLog hl = herds[index];
        // A herd is named, and in Update placed, by its first ooblet.
        root.GetComponentInChildren<ContainedText>(true).SetText(hl.ooblets[0].oobletType.visualName_obj);
    }

    void FetchOoblets()
    {
        RegionLog log = RegionLog.Get(SceneTag.newBadgetown_whitebox);
        // Herds come from this one region's log, whichever scene is loaded.
        herds = log.herdLogs;
    }

    private void FetchNPCs()
    {
        befriendable = NPCLibrary.Get().GetBefriendableNPCs();
        if (EventChain_AfterHq.GetES() < EventChain_AfterHq.EventState.done)
        {
            // This NPC is added until the after-HQ event chain reaches done.
            befriendable.Add(NPCName.polt);
        }
        // Statuses are fetched in the same order as befriendable, after polt may have been added,
        // so index i of both lists refers to the same NPC.
        befriendable_statuses = new List<NPCStatus>();
        for (int i = 0; i < befriendable.Count; i++)
        {
            befriendable_statuses.Add(NPCStatus.Get(befriendable[i]));
        }
    }

    private void SelectNPC(int index, Transform root)
    {
        root.Find("hover").gameObject.SetActive(true);
        RenderNPC(index, root);
    }

    private void DeselectNPC(int index, Transform root)
    {
        root.Find("hover").gameObject.SetActive(false);
    }

    private void RenderNPC(int index, Transform root)
    {
        root.GetComponentInChildren<ContainedText>(true).SetText(StaticNPCData.Get(befriendable[index]).npcName_obj);
        root.Find("hover/portrait").GetComponent<Image>().sprite = StaticNPCData.Get(befriendable[index]).portrait;
        root.Find("btn/portrait").GetComponent<Image>().sprite = StaticNPCData.Get(befriendable[index]).portrait;
    }

    private void Update()
    {
        // Until Init has found both corners, the map does nothing, not even handle cancel.
        if (badgetown_bottomRight == null || badgetown_topLeft == null)
        {
            return;
        }
        if (opening || closing)
        {
            return;
        }
        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);
        if (input.CancelBtn(player))
        {
            // Closing starts here, but rows are still positioned for the rest of this frame.
            BeginClose();
        }
        //foreach NPC, draw their positions on the map
        for (int i = 0; i < npcsList.uiList.items.Length; i++)
        {
            DrawNPCPosition(befriendable_statuses[i], npcsList.uiList.items[i].transform as RectTransform);
        }

        for (int i = 0; i < oobletsList.uiList.items.Length; i++)
        {
            DrawOobletPosition(herds[i].ooblets[0], oobletsList.uiList.items[i].transform as RectTransform);
        }

        for (int i = 0; i < tinstleTasksList.uiList.items.Length; i++)
        {
            DrawTaskPosition(availableTownProjects[i], tinstleTasksList.uiList.items[i].transform as RectTransform);
        }
    }

    private void DrawTaskPosition(TownProjects.TownProjectTag townProjectTag, RectTransform rectTransform)
    {
        DrawPos(TownProjects.TownProject.Get(townProjectTag).positionInBadgetown_map,rectTransform);
    }

    private void DrawOobletPosition(OobletStats oobletStats, RectTransform rectTransform)
    {
        // Ooblets not spawned in the world are skipped, so their row stays where it was last
        // drawn.
        if (oobletStats.oobletInWorld == null)
        {
            return;
        }
        DrawPos(oobletStats.oobletInWorld.transform.position, rectTransform);
    }

    private void DrawNPCPosition(NPCStatus nPCStatus, RectTransform rectTransform)
    {
        // An NPC in the loaded scene is placed at its live position. Otherwise it goes to its
        // current scene's map position, or to the world origin when it has no scene or the scene
        // has no info.
        if (nPCStatus.npcInScene != null)
        {
            DrawPos(nPCStatus.npcInScene.transform.position, rectTransform);
            return;
        }
        SceneTag bundle = nPCStatus.currentScene;
        if (bundle == SceneTag.notApplicable)
        {
            DrawPos(Vector3.zero, rectTransform);
            return;
        }
        SceneInfo info = SceneInfo.Get(bundle);
        if (info == null)
        {
            DrawPos(Vector3.zero, rectTransform);
            return;
        }
        Vector3 center = info.positionOnMap;

        DrawPos(center,rectTransform);
    }

    private void DrawPos(Vector3 inWorldPos, RectTransform uiPos)
    {
        //region between badgetown_topLeft/badgetown_bottomRight
        //xval
        totalX = badgetown_bottomRight.position.x - badgetown_topLeft.position.x;
        refX = inWorldPos.x - badgetown_topLeft.position.x;
        //zval
        totalZ = badgetown_bottomRight.position.z - badgetown_topLeft.position.z;
        refZ = inWorldPos.z - badgetown_topLeft.position.z;
        // Each axis becomes a fraction of the corner rectangle. With the top-left corner at (x 0,
        // z 100) and the bottom-right at (x 200, z 0), a point at x 50, z 75 gives 50/200 = 0.25
        // and -25/-100 = 0.25.
        refVal = new Vector2(refX / totalX, refZ / totalZ);
        // Negative y moves the row downward in UI space, so on a 400 by 300 map, (0.25, 0.25)
        // becomes (100, -75).
        uiPos.anchoredPosition = new Vector2(map.sizeDelta.x * (refVal.x), -(map.sizeDelta.y * (refVal.y)));
    }
}
