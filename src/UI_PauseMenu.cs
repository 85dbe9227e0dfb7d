/*
 * Pause menu panel that closes on the Pause or Cancel action and runs save, save-and-quit and
 * return-to-main-menu flows. Update and the action methods are gated by CanDoAction, which refuses
 * while a UI_Saving panel exists or a coroutine has set busyDoingAction. Update listens only while
 * this panel is UIManager's highest modal. When NewSaveManager reports saving as unsafe, the quit
 * and restart actions open a confirmation dialog and subscribe the follow-up to its action instead
 * of going ahead.
 */
using OobSave;
using UnityEngine;

public class UI_PauseMenu : UI_Panel, IRecordInstance
{
    public static UI_PauseMenu instance;
    public AltButtonJuice2 saveBtn;
    public GameObject mainMenuGrp;
    public GameObject saveBtnGrp;
    public GameObject saveQuitBtnGrp;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Start()
    {
        mainMenuGrp.SetActive(true);
        saveBtnGrp.SetActive(true);
        // The save-and-quit group is enabled only on PC builds; on other builds it keeps its
        // authored active state.
        if (BuildProperties.pc)
            saveQuitBtnGrp.SetActive(true);
    }
    /// <summary>
    /// Set by the quit and main-menu coroutines and never cleared in this class.
    /// </summary>
    bool busyDoingAction;

     void Update()
    {
        if (UIManager.I().highestModal != this)
            return;

        if (!CanDoAction())
            return;

        if (InputController.I().Controller().GetButtonDown(RewiredConsts.Action.Pause) ||
            InputController.I().Controller().GetButtonDown(RewiredConsts.Action.Cancel))
        {
            BeginClose();
        }
    }



    public void OpenSettings()
    {
        if (!CanDoAction())
            return;

        UIManager.I().GetPanel<UI_Settings>().Init();
    }

    public void Quit()
    {
        MetaManager.I().QuitRoutine();
    }

    public void SaveAndQuit()
    {
        if (!CanDoAction())
            return;

        if (NewSaveManager.SafeToSave() == false)
        {
            UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(UI_Settings.quitAlert.ToString());
            UI_ConfirmationDialog.instance.action += ConfirmSaveAndQuit;
        }
        else
        {
            ConfirmSaveAndQuit();
        }
    }

    public void ConfirmSaveAndQuit()
    {
        StartCoroutine(SaveAndQuitRoutine());
    }

    System.Collections.IEnumerator SaveAndQuitRoutine()
    {
        busyDoingAction = true;
        Save();

        OobletsTOCHolder.AttemptBackupOfSaves(); 
        // Realtime waits keep counting at a time scale of 0; the loop after this holds Quit until
        // the saving panel reports closing or closed.
        yield return new WaitForSecondsRealtime(1f);
        while (UI_Saving.ClosingOrClosed() == false)
            yield return null;

        Quit();
    }

    public void Restart()
    {
        if (!CanDoAction())
            return;

        // Confirming here goes straight to ExitToMainMenu and skips the save routine.
        if (NewSaveManager.SafeToSave() == false)
        {
            UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(UI_Settings.quitAlert.ToString());
            UI_ConfirmationDialog.instance.action += ExitToMainMenu;
        }
        else
        {
            StartCoroutine(ExitToMainMenuRoutine());
        }
    }

    System.Collections.IEnumerator ExitToMainMenuRoutine()
    {
        busyDoingAction = true;

        BlockInteractions();
        yield return new WaitForSecondsRealtime(0.2f);
        UIManager.I().GetPanel<UI_Saving>().Go_Generic(UI_Settings.savingAlert);
        // temporaryAutosaveDisable is raised before SaveGame and is not lowered here.
        GameManager.I().temporaryAutosaveDisable = true;
        NewSaveManager.I().SaveGame();
        yield return new WaitForSecondsRealtime(1f);
        BeginClose();
        ExitToMainMenu();
    }

    public static void ExitToMainMenu()
    {
        FadeInFadeOut d = FindObjectOfType<FadeInFadeOut>();
        d.StartCoroutine(d.BeginFadeToBlack(1, 0, FadeInFadeOut.fademode.circle));
        d.completeDelegate += DebugGUI.RestartApp;
    }

    public void Save()
    {
        if (NewSaveManager.SafeToSave() == false)
        {
            UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_Settings.cantSave.ToString(), -1, false, true, true);
            return;
        }

        UIManager.I().GetPanel<UI_Saving>().Go();
        // The save is attached to the saving panel's action rather than called directly.
        UI_Saving.instance.action += NewSaveManager.I().SaveGame;
    }

    public bool CanDoAction()
    {
        return UI_Saving.instance == null && !busyDoingAction;
    }
}
