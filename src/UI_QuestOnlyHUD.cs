/*
 * Shows only the quest section on the HUD, sliding its parent between off-screen and on-screen
 * anchors. Start refreshes it and snaps it off-screen. QuestShow animates in either direction and
 * then refreshes. Close slides it away, waits 0.2 real seconds and then starts the panel's close.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_QuestOnlyHUD : UI_Panel, IRecordInstance
{
    public static UI_QuestOnlyHUD instance;
    public QuestSection hudQuests;
    public Transform hudQuests_offScreen;
    public Transform hudQuests_onScreen;

    public void RecordInstance()
    {
        instance = this;
    }

    void Start()
    {
        hudQuests.Refresh();
        ManagerSingleton<UIManager>.I().SlideSection_Instant(hudQuests.transform.parent, hudQuests_offScreen, true);
    }

    public void QuestShow(bool show, bool onlyShowNewest = false)
    {
        if (show == true)
        {
            ManagerSingleton<UIManager>.I().SlideSection(hudQuests.transform.parent, hudQuests_offScreen, hudQuests_onScreen, show);
            // Showing always sets onlyShowNewest to true.
            hudQuests.onlyShowNewest = true;
        }
        else
        {
            ManagerSingleton<UIManager>.I().SlideSection(hudQuests.transform.parent, hudQuests_onScreen, hudQuests_offScreen, show);
        }
        hudQuests.Refresh();
    }

    public void Close()
    {
        StartCoroutine(CloseQuests());
    }

    IEnumerator CloseQuests()
    {
        QuestShow(false);
        // A realtime wait, so the delay holds even when game time is scaled.
        yield return new WaitForSecondsRealtime(0.2f);
        BeginClose();
    }

}
