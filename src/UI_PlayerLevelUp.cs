/*
 * Shows a fanfare modal in one of two modes. Init_PlayerLevelUp sets a level-up title and lists
 * the town projects that the new levels made available. Init_Generic sets a given title and
 * message and shows no list. On close, the mode decides what follows: generic mode closes the
 * generic modal, and level-up mode opens the ooblet summary. onClose runs after either.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using TownProjects;

public class UI_PlayerLevelUp : UI_Panel, IRecordInstance
{
    public TMP_Text[] fanfareText;
    public static UI_PlayerLevelUp instance;
    public ListBehaviourHandler lbh;
    public TMP_Text msg;
    List<TownProjectTag> tps;
    public Mode mode;
    public delegate void OnClose();
    public OnClose onClose;
    public enum Mode
    {
        generic,
        playerLevelUp
    }
    public void RecordInstance()
    {
        instance = this;
    }
    
    public void Init_PlayerLevelUp(List<int> levelUpsHappened)
    {
        mode = Mode.playerLevelUp;
        var title = TextObject.Create("UI_misc/playerLevelUp_header", "you leveled up!");
        for (int i = 0; i < fanfareText.Length; i++)
        {
            fanfareText[i].text = title;
        }
        var allTPs = UI_TinstleTasks_New.GetShowThese();
        tps = new List<TownProjectTag>();
        foreach(var t in allTPs)
        {
            var tp = TownProject.Get(t);
            // A project is listed if its state is not locked, it has a non-zero level requirement
            // and at least one unlock requirement, and that level is among the ones just reached.
            // With levels 4 and 5 reached, a level-5 project is listed and a level-3 project is
            // not.
            if (TownProjectState.Get(t).EV().IsLocked() is false && tp.playerLevelRequirement != 0 && tp.unlockRequirements.Length > 0 && levelUpsHappened.Contains(tp.playerLevelRequirement))
                tps.Add(t);
        }
        msg.text = tps.Count == 0 ? TextObject.Create("UI_misc/playerLevelUp_wellDone", "Great job!") : TextObject.Create("UI_misc/playerLevelUp_newTinstleTasks", "There are new tinstle tasks:");
        lbh.renderDelegate += RenderTP;
        lbh.FillList(tps.Count);
    }
    public void Init_Generic(string t, string m)
    {
        mode = Mode.generic;
        for (int i = 0; i < fanfareText.Length; i++)
        {
            fanfareText[i].text = t;
        }
        msg.text = m;
    }
    void RenderTP(int index, Transform root)
    {
        UI_TinstleTasks_New.RenderTP_S(tps[index], root);
    }

    public void DoneBtn()
    {
        // Presses during the open or close animation are ignored, so End cannot run twice.
        if(closing||opening)
        {
            return;
        }
        End();
    }
    void End()
    {
        BeginClose();
        if(mode == Mode.generic)
        {
            UI_GenericModal.CloseIfInstanced();
        }
        else if(mode == Mode.playerLevelUp)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_OobletSummary>().Init();
        }
        // onClose runs after the follow-up panel has been opened or closed.
        if (onClose != null)
            onClose();
    }
}
