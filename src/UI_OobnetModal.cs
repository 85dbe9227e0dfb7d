/*
 * Hosts the browser pages. Init chooses the start page and whether leaving is locked. OpenWebpage
 * starts a coroutine that shows the overlay's loading screen, closes the current page instantly,
 * opens the requested panel with a tween and records it as currentPage. Each frame, Cancel calls
 * TryBackOobnet, which returns to home or closes the whole modal when its guards allow. When the
 * modal is destroyed, subscribers to action receive isNormal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;

public class UI_OobnetModal : UI_Panel, IRecordInstance
{
    public static UI_OobnetModal instance;

    [Header("Modal Objects")]
    public TMP_Text pageName;
    public Image pageIcon;
    public GameObject scrollBar;

    public UIPanelTween openTween1;
    public UIPanelTween openTween2;
    public UIPanelTween closeTween1;
    public UIPanelTween closeTween2;
    public UI_OobnetPage currentPage;

    private bool cannotExit;
    private string exitMessage;

    private static TextObject cantExit;
    private static TextObject checkOutPetitionFirst;

    public void RecordInstance()
    {
        instance = this;
    }

    public static void LocalizeStrings()
    {
        // These must be created before Init runs, because Init calls ToString on them.
        cantExit = TextObject.Create("UI_Oobnet/cantExit", "Can't exit right now!");
        checkOutPetitionFirst = TextObject.Create("UI_Oobnet/checkOutPetition", "Check out the petition before exiting!");
    }

    public void Init(bool openToPetition = false)
    {
        // Requested before any page opens, because LoadScreenTransition relies on
        // UI_OobnetOverlay.instance.
        ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetOverlay>();

        // if we need to just boot to the petition...
        if (openToPetition)
        {
            OpenWebpage(UILibrary.OobnetWebpage.petition, true);
            
            // Opening straight to the petition locks exit with the generic message, and the return
            // skips both the first-visit check and the home page.
            cannotExit = true;
            exitMessage = cantExit.ToString();
            
            return;
        }

        // otherwise, just follow current behaviour patterns.

        // no exit if first time
        if (EventChain_Oobnet.GetES() == EventChain_Oobnet.EventState.seeOobnetFirstTime)
        {
            // cannotExit is only ever set to true in this class, so once locked, exit stays locked
            // for the life of this modal.
            cannotExit = true;

            exitMessage = checkOutPetitionFirst.ToString();            
        }

        OpenWebpage(UILibrary.OobnetWebpage.home, true);
    }


    public delegate void DoThis(bool isNormal = true);
    public event DoThis action;

    bool isNormal = true;
    public override void OnPanelIsClosing()
    {
        UI_OobnetOverlay.CloseIfInstanced();
    }

    public static void UpdateMenuHeader(string newName, Sprite newSprite)
    {
    }

    public void OpenWebpage(UILibrary.OobnetWebpage page, bool startup = false)
    {
        // already on homepage. do nothing.
        if (currentPage as UI_OobnetHome && page == UILibrary.OobnetWebpage.home)
        {
            return;
        }

        StartCoroutine(LoadScreenTransition(page, startup));
    }

    IEnumerator LoadScreenTransition(UILibrary.OobnetWebpage page, bool startup = false)
    {
        // Execute loading screen
        yield return StartCoroutine(UI_OobnetOverlay.instance.LoadingScreen());

        // Instrawntly close the current webpage
        if (currentPage)
        {
            currentPage.BeginInstantClose();
        }

        // cursed
        var tweenToUse = startup? openTween1 : openTween2;

        switch (page)
        {
            case UILibrary.OobnetWebpage.home:
                if (startup)
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetHome>(tweenToUse).HomeInit(null);
                }
                else
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetHome>(tweenToUse).HomeInit(null);
                }

                // currentPage is taken from the page's static instance rather than from the
                // GetPanel result, so the page's RecordInstance must already have run.
                currentPage = UI_OobnetHome.instance;
                break;

            case UILibrary.OobnetWebpage.furniture:
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetFurniture>(tweenToUse).Init();
                currentPage = UI_OobnetFurniture.instance;
                break;

            case UILibrary.OobnetWebpage.clothes:
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetClothes>(tweenToUse).Init();
                currentPage = UI_OobnetClothes.instance;
                break;

            case UILibrary.OobnetWebpage.groceries:
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetGroceries>(tweenToUse).Init();
                currentPage = UI_OobnetGroceries.instance;
                break;

            case UILibrary.OobnetWebpage.plennys:
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetPlennys>(tweenToUse).Init();
                currentPage = UI_OobnetPlennys.instance;
                break;

            case UILibrary.OobnetWebpage.petition:
                if (!startup)
                    ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetPetition>(tweenToUse).Init();
                else
                    ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetPetition>(UILibrary.Get().oobnetPetitionTween).Init();

                currentPage = UI_OobnetPetition.instance;
                break;
        }
    }

    void Update()
    {
        InputController inputController;
        Rewired.Player inputPlayer;
        InputController.GetInputObjects(out inputController, out inputPlayer);

        if (inputController.CancelBtn(inputPlayer))
        {
            TryBackOobnet();
        }
    }

    public void TryBackOobnet()
    {
        // block cuz current page is not allowed to close
        if (currentPage != null && currentPage.canClose == false)
        {
            return;
        }

        if (currentPage != null && currentPage.opening == true)
        {
            return;
        }

        // we by no means trigger the call
        if (ManagerSingleton<UIManager>.I().highestModal != this && ManagerSingleton<UIManager>.I().highestModal != currentPage)
        {
            return;
        }

        if (currentPage as UI_OobnetHome == null)
        {
            OpenWebpage(UILibrary.OobnetWebpage.home);
            return;
        }

        if (cannotExit)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(exitMessage);
            return;
        }
        currentPage.BeginClose();
        BeginClose();
    }


    public void ForceCloseOobnet(bool forCutscene = true)
    {
        // Closes immediately and skips every guard used by TryBackOobnet.
        currentPage.BeginClose();
        BeginClose();
        // Read later in OnPanelIsDestroyed, so ForceCloseOobnet(true) makes subscribers receive
        // false.
        isNormal = !forCutscene;
    }

    public override void OnPanelIsDestroyed()
    {
        base.OnPanelIsDestroyed();
        // Subscribers receive true after a normal close and false after a forced close for a
        // cutscene.
        action?.Invoke(isNormal);
    }
}
