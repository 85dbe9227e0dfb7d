/*
 * Provides the loading screen that the modal plays between pages. Interactions are blocked on
 * every open UI_OobnetPage while loadingScreen shows for two seconds, then unblocked, and
 * ModalBlocks is called on each. CloseIfInstanced lets the modal close the overlay alongside
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Rewired;

public class UI_OobnetOverlay : UI_Panel, IRecordInstance
{
    public static UI_OobnetOverlay instance;

    [Header("Load Settings")]
    public GameObject loadingScreen;
    public float loadTime = 0f;

    public void RecordInstance()
    {
        instance = this;
    }    

    public IEnumerator LoadingScreen()
    {
        // The same panel list is used for both the blocking and the unblocking pass.
        var pans = ManagerSingleton<UIManager>.I().GetOpenPanels();

        // Block interactions on all other panels
        for (int i = 0; i < pans.Count; i++)
        {
            var current = pans[i] as UI_OobnetPage;

            if (current == null)
                continue;

            ((UI_OobnetPage)pans[i]).BlockInteractions();
        }
        
        loadingScreen.SetActive(true);
        // A realtime wait, so the delay still elapses when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(2);
        loadingScreen.SetActive(false);

        for (int i = 0; i < pans.Count; i++)
        {
            var current = pans[i] as UI_OobnetPage;

            if (current == null)
                continue;
                
            ((UI_OobnetPage)pans[i]).UnblockInteractions();
            ((UI_OobnetPage)pans[i]).ModalBlocks();
        }
    }

    internal static void CloseIfInstanced()
    {
        if (instance)
        {
            instance.BeginClose();
        }
    }
}
