/*
 * Lists the saved games from the save index for loading or deletion. Refresh pairs each save
 * directory with its game name and index entry by position, sorts them newest first and fills the
 * button list. Loading may first show a warning for experimental saves and then fades out before
 * loading. Deletion runs in stages: a hold-to-confirm dialog, then the saving panel, then an async
 * directory delete. On success the index is rewritten before the list refreshes, and on failure
 * the list refreshes at once. Fields carry the chosen save across these stages.
 */
using UnityEngine;
using TMPro;
using LaundryBear;
using OobSave;
using static OobSave.OobletsTOC;

public class UI_MultisaveLoadGame : UI_Panel, IRecordInstance
{
	public static UI_MultisaveLoadGame instance;
	public void RecordInstance() { instance = this; }

    public UI_List saves;
    SortHelper[] saveDatas;
    public ListBehaviourHandler savesLbh;
    /// <summary>
    /// Index into saveDatas of the row last selected or right-clicked, or -1 when none has been
    /// chosen. DeleteSave does nothing while it is -1.
    /// </summary>
    [System.NonSerialized] int selectedSave = -1;

    public class SortHelper
    {
        public string gameName;
        public string directory;
        public int minutes;
        [System.NonSerialized] public SaveGame tocEntry;

        public SaveGame GetTOCEntry()
        {
            return tocEntry;
        }

        /// <summary>
        /// The saved date is read as DateTime ticks and compared with UtcNow.
        /// </summary>
        public System.TimeSpan GetTimeSinceSave()
        {
            System.DateTime curDate = new System.DateTime(GetDateOfSave());
            return System.DateTime.UtcNow - curDate;
        }

        public long GetDateOfSave()
        {
            if (tocEntry == null)
            {
                Debug.Log("why is this null?");
            }

            if (tocEntry != null)
            {
                return tocEntry.saveFileDate;
            }

            // No index entry gives -1. The DateTime constructor rejects this value, so the catch
            // in RenderLoadButton leaves the date line blank.
            return -1;
        }

        public string GetVersionOfSave()
        {
            string ret = tocEntry == null ? "" : tocEntry.version;
            if (!string.IsNullOrEmpty(ret))
            {
                return ret;
            }

            return "";
        }

        public int GetTimeSpanInMinutes()
        {
            return ((int)System.Math.Floor(GetTimeSinceSave().TotalMinutes));
        }
    }

    static TextObject dayString;
    static TextObject lastPlayedString;

    public static void LocalizeStrings()
    {
        dayString = TextObject.Create("UI_Misc/loadgame_day", "Day {0}");
        lastPlayedString = TextObject.Create("UI_Misc/loadGame_lastPlayed", "Last Played: <color=white>{0}</color>");
    }

    public void Init()
    {
        Refresh();
    }

    void Refresh()
    {
        UnblockInteractions(true);

        // After this reset the list stays empty when there are no saves.
        savesLbh.Reset();

        if (!OobletsTOC.HasSaves())
        {
            return;
        }

        Debug.Log("did refresh B");

        string[] a = OobletsTOC.Get().GetAllDirectories();

        foreach (var item in a)
        {
            Debug.Log(item);
        }

        for (int i = 0; i < a.Length; i++)
        {
            // Backslashes are changed to forward slashes so every directory path uses one
            // separator.
            a[i] = a[i].Replace ("\\", "/");
        }

        saveDatas = CollectSaveDatas(a, OobletsTOC.Get().GetAllGameNames(), OobletsTOC.Get().saveGames);

        savesLbh.renderDelegate += RenderLoadButton;
        savesLbh.selectDelegate += SelectLoadButton;
        if (ManagerSingleton<InputController>.I().UsingMouse())
        {
            // The right-click delete is added only when the mouse is in use at refresh time. Pad
            // users delete with the menu action in Update instead.
            savesLbh.rightClickDelegate += DeleteSave2;
        }
        savesLbh.FillList(saveDatas.Length);
    }

    void SelectLoadButton(int index, Transform root)
    {
        selectedSave = index;
    }

    void RenderLoadButton(int index, Transform root)
    {
        SortHelper curSave = saveDatas[index];

        long t = curSave.GetDateOfSave();
        try
        {
            string version = curSave.GetVersionOfSave();
            var last = new System.DateTime(t);
            string a = UI_NewMainMenu.GetTimeSpan_Historical(System.DateTime.UtcNow - last);
            string r = lastPlayedString.ToString(a);
            if (version != "")
            {
                r += string.Format("\n<size=80%>{0}</size>",  version);
            }
			SetText("date", root, r);
        }
        catch
        {
            Debug.LogError("couldn't fill version/date field");
        }

        root.Find("btn/name").GetComponent<TMP_Text>().text = GetPlayerName(curSave);
        root.Find("btn/grp/gummiesContainer").GetComponent<ContainedText>().text = GetGummies(curSave).ToString();
        // gameDay counts from zero, so gameDay 0 is shown as "Day 1".
        root.Find("btn/grp/dayContainer").GetComponent<ContainedText>().text = dayString.ToString(GetDay(curSave) + 1);
        
        var btt = root.GetComponentInChildren<ToolTipper>();
        btt.submit0 = TextObject.Create("UI_Buttons/loadTooltip", "Load");
        btt.submit1 = TextObject.Create("UI_Buttons/deleteTooltip", "Delete");
    }

    /// <summary>
    /// The three inputs are paired by index, so entry i of each must describe the same save.
    /// gameNames and tocEntries must be at least as long as directories.
    /// </summary>
    SortHelper[] CollectSaveDatas(string[] directories, string[] gameNames, System.Collections.Generic.List<SaveGame> tocEntries)
    {
        SortHelper[] shs = new SortHelper[directories.Length];

        for (int i = 0; i < directories.Length; i++)
        {
            shs[i] = new SortHelper();

            shs[i].tocEntry = tocEntries[i];

            shs[i].directory = directories[i];
            shs[i].minutes = shs[i].GetTimeSpanInMinutes();

            shs[i].gameName = gameNames[i];
        }

        System.Array.Sort(shs, delegate (SortHelper x, SortHelper y)
        {
            // Sorting by minutes since the save, from least to most, puts the newest save first.
            // For example, a save 5 minutes old comes before one 120 minutes old.
            return x.minutes.CompareTo(y.minutes);
        });

        return shs;
    }

    void Update()
    {
        // Input is ignored while a confirmation dialog or the saving panel is open.
        if (UI_ConfirmationDialog.instance != null)
        {
            return;
        }
        if (UI_Saving.instance != null)
        {
            return;
        }

        if (UI_Saving.instance != null)
        {
            return;
        }

        InputController IC;
        Rewired.Player rp;
        InputController.GetInputObjects(out IC, out rp);
        if (IC.CancelBtn(rp))
        {
            BlockInteractions ();

            // Cancel fades out and then restarts the app instead of returning to a menu.
            FadeInFadeOut.I().FadeToBlack(0.5f, 0f, FadeInFadeOut.fademode.circle, DebugGUI.RestartApp);
        }

        if (IC.UsingMouse() == false)
        {
            if (IC.MenuActionBtn(rp))
            {
                DeleteSave();
            }
        }
    }

    public int GetDay (SortHelper sh)
    {
        return sh.GetTOCEntry().gameDay;
    }

    public int GetGummies (SortHelper sh)
    {
        return sh.GetTOCEntry().gummies;
    }

    public string GetPlayerName (SortHelper sh)
    {
        var region = LaundryBear.PlatformServices.Region.Unknown;
        string playerName = sh.GetTOCEntry().playerName;
        LaundryBear.PlatformServices.IProfanityService profanityService;
        string cleanedName;
        // With region Unknown, the profanity service's count of cleaned words decides the result:
        // any nonzero count shows the unacceptable-name text in place of the name. With no
        // service, the raw name is used.
        if (ServiceLocator.TryGetService (out profanityService) && profanityService.CleanProfanity (region, playerName, out cleanedName) > 0) {
            return TextObject.unacceptable;
        }
        return playerName;
    }

    SortHelper toLoad;

    public void LoadGame(GameObject btn)
    {
        int index = saves.GetIndex(btn);
        // The chosen save is kept in a field because the warning dialog may call the parameterless
        // LoadGame later.
        toLoad = saveDatas[index];

        // A save that was ever made on an experimental build needs confirmation before it loads on
        // a normal build. Confirming runs LoadGame.
        if (toLoad.tocEntry.everExperimental && !BuildProperties.experimental)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(UI_Settings.experimentalAlert.ToString(), 0, false);
            UI_ConfirmationDialog.instance.action += LoadGame;
            return;
        }

        LoadGame();
    }

    void LoadGame()
    {
        BlockInteractions();

        // The load runs from the fade's completion callback, after the screen is black.
        var a = new FadeInFadeOut.CompleteDelegate(()=>{MetaManager.I().LoadGameViaPath(toLoad.tocEntry);});
		FadeInFadeOut.I().FadeToBlack(0.5f, 0f, FadeInFadeOut.fademode.circle, a);
    }

    string deleteThisDirectory;
    string deleteThis_gameName;
    public void DeleteSave()
    {
        if (selectedSave == -1)
        {
            return;
        }

        // The directory and game name are copied now because the delete finishes in later
        // callbacks, after selectedSave may have changed.
        deleteThisDirectory = saveDatas[selectedSave].directory;
        deleteThis_gameName = saveDatas[selectedSave].gameName;

        string a = TextObject.Create("UI_General/delete_areYouSure", "Are you sure you want to delete this ([PLAYERNAME]) save file? Hold to confirm.").ToString().Replace("[PLAYERNAME]", GetPlayerName(saveDatas[selectedSave]));
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 3).Init(a, 0, true);
        // Deletion goes ahead only if the player holds the confirm button, not on a single press.
        UI_ConfirmationDialog.instance.holdAction += FinishDelete;
    }

    public void DeleteSave2 (int index, Transform root)
    {
        selectedSave = index;
        DeleteSave();
    }

    public void FinishDelete()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Saving>().Go_Delete();
        UI_Saving.instance.action += FinishFinishDelete;
    }

    public void FinishFinishDelete ()
    {
        BlockInteractions();
        System.Action refreshAction = Refresh;
        var serviceManager = ServiceLocator.GetService<ServiceManager>();
        // On success the save is removed from the index and the index is written to disk, and
        // Refresh runs when that write finishes. On failure the list refreshes at once.
        serviceManager.DeleteDirectoryAsync (
            deleteThisDirectory, 
            result => {
                if (result)
                {
                    OobletsTOC.SaveWasDeleted(deleteThis_gameName);
                    OobSave.NewSaveManager.WriteFile_TOC(refreshAction);
                }
                else
                {
                    refreshAction();
                    Debug.LogError("something went wrong deleting save");
                }
            }
        );
    }
    
    internal static void TryCloseImmediate()
    {
        if (instance != null)
        {
            instance.CloseImmediate();
        }
    }
}
