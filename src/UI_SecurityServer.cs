/*
 * Terminal-screen panel for the server sequence. Init waits textDelay real seconds, then activates
 * the intro, win or lose text and hooks that TerminalSequence's finish event. On the intro, a
 * server battle list longer than the follower count ends through ExitScreen; otherwise ShowBattle
 * opens the planner with a forced ochServer battle. Update watches the planner close and exits
 * when the player cancelled the battle.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SecurityServer : UI_Panel, IRecordInstance
{

    public static UI_SecurityServer instance;

    public enum DisplayTypes { intro, win, lose }
    public GameObject introText;
    public GameObject winText;
    public GameObject loseText;

    bool wasOpen = false;

    public void RecordInstance()
    {
        instance = this;
    }

    public delegate void DoThis();
    public event DoThis serverTextDone;

    public void Init(DisplayTypes displayType, float textDelay)
    {
        StartCoroutine(WaitBeforeShowingText(displayType, textDelay));
    }

    IEnumerator WaitBeforeShowingText(DisplayTypes displayType, float textDelay)
    {
        yield return new WaitForSecondsRealtime(textDelay);

        switch (displayType)
        {
            case DisplayTypes.intro:
                introText.SetActive(true);
                // With 3 server battle entries and 2 followers the intro includes other entries
                // and then exits; with 3 and 3 it leads to the battle.
                if (EventLibrary.Get().bungleHq_serverBattle.Length > ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(true))
                {
                    introText.GetComponent<TerminalSequence>().includeOtherEntries = true;
                    introText.GetComponent<TerminalSequence>().sequenceDone += ExitScreen;
                }
                else
                {
                    introText.GetComponent<TerminalSequence>().includeOtherEntries = false;
                    introText.GetComponent<TerminalSequence>().sequenceDone += ShowBattle;
                }                
                break;
            case DisplayTypes.win:
                winText.SetActive(true);
                winText.GetComponent<TerminalSequence>().sequenceDone += ExitScreen;
                break;
            case DisplayTypes.lose:
                loseText.SetActive(true);
                loseText.GetComponent<TerminalSequence>().sequenceDone += ExitScreen;
                break;
        }
    }

    public void ShowBattle()
    {
        BattlePlan bP = new BattlePlan();
        
        bP.shouldBeChallengingBattle = true;

        // The battle uses every server battle entry, is marked challenging and is previewed at the
        // "previewSpawn" object.
        bP.CreateBattlePlan_ForceEvent(EventLibrary.Get().bungleHq_serverBattle.Length, EventLibrary.Get().bungleHq_serverBattle, BattlePlan.BattleType.ochServer);
        bP.CreatePreviewScene(GameObject.Find("previewSpawn").transform);
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattlePlanner>().Init_Attack(bP);

        bP.EndSFS();
    }

    public void ExitScreen()
    {
        // Hands control back to the BungleHQ event chain.
        EventChain_BungleHQ.instance.ServerUIDone();
    }

    private void Update()
    {
        UI_BattlePlanner bp = ManagerSingleton<UIManager>.I().GetOpenPanel<UI_BattlePlanner>();
        bool isOpen = bp != null;

        // Acts only when the planner's open state changes; wasOpen keeps the previous state.
        if (wasOpen == isOpen)
        {
            return;
        }

        wasOpen = isOpen;

        // Exits only when the planner has just closed and playerCancelledBattle is set.
        if (isOpen == false && ManagerSingleton<OobletManager>.I().playerCancelledBattle == true)
        {
            ExitScreen();
        }
    }
}
