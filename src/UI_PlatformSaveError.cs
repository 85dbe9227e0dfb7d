/*
 * Shows a save or load error and lets the player retry, continue, proceed, repair, quit or go to
 * the main menu. SetErrorType and SetLoadError choose the message, store the retry and continue
 * callbacks, and show the matching button groups. The button handlers close the panel, clear both
 * callbacks and then run the one they kept. LocalizeStrings must run first, because both setters
 * read its static text objects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using OobSave;

public class UI_PlatformSaveError : UI_Panel, IRecordInstance {
    public static UI_PlatformSaveError instance;
    const string MSG_ERROR_GENERIC = "Oh no! A save error has occurred! You can retry, return to the main menu, or continue without saving?";
    const string MSG_ERROR_QUOTA = "Oh no! Looks like you're out of space to keep saving! You can retry, return to the main menu and delete some saves, or continue without saving.";
    const string MSG_ERROR_SPACE = "Oh no! Looks like your local storage is full! You can make some space and retry, return to the main menu, or continue without saving.";
    const string MSG_ERROR_LOAD = "Uh oh! It looks like one of your data files can't be loaded.";
    /// <summary>
    /// Inserted as {0} of the repair message by DisplayRepair.
    /// </summary>
    const string SavePath = "C:\\\\Users\\[username]\\AppData\\LocalLow\\Quariro";
    const string MSG_ERROR_REPAIR = "If your save file is corrupted, sometimes it can be repaired. Press \"Attempt repair\" to do it. If you're worried about potentially losing your save, you should quit first and back up your save data folder (Copy the Ooblets folder found here: <color=#ffb018>{0}</color> to your desktop or somewhere) and then relaunch the game to try to repair.";

    [SerializeField] GameObject m_mainMenuGroup;
    [SerializeField] TextMeshProUGUI m_text;
    public TMP_Text littleError;

    System.Action m_retryAction;
    System.Action m_continueAction;
    DeveloperSettings developerSettings;

    public GameObject repairBtnGrp;
    public GameObject continueBtnGrp;
    public GameObject exitBtnGrp;
    public GameObject proceedBtnGrp;

    public GameObject pcOnly_MessageAboutRepairs;


    // ---------------
    // text
    // ---------------
    public static TextObject msg_error_generic;
    public static TextObject msg_error_quota;
    public static TextObject msg_error_space;
    public static TextObject msg_error_load;
    public static TextObject savePath;
    public static TextObject msg_error_repair;
    public static TextObject msg_error_repairConf_0;
    public static TextObject msg_error_repairConf_1;
    public static TextObject msg_error_repairConfWarn;

    public static void LocalizeStrings() {
        msg_error_generic = TextObject.Create("UI_PlatformSaveError/genericMsg", MSG_ERROR_GENERIC);
        msg_error_quota = TextObject.Create("UI_PlatformSaveError/quotaMsg", MSG_ERROR_QUOTA);
        msg_error_space = TextObject.Create("UI_PlatformSaveError/spaceMsg", MSG_ERROR_SPACE);
        msg_error_load = TextObject.Create("UI_PlatformSaveError/loadMsg", MSG_ERROR_LOAD);
        msg_error_repair = TextObject.Create("UI_PlatformSaveError/repairMsg", MSG_ERROR_REPAIR);
        msg_error_repairConf_0 = TextObject.Create("UI_PlatformSaveError/repairConf_0", "Are you sure you'd like to repair your save data? (this may take a few seconds)");
        msg_error_repairConf_1 = TextObject.Create("UI_PlatformSaveError/repairConf_1", "Something seems to have gone wrong with your save data, would you like to try to repair it? (this may take a few seconds)");
        msg_error_repairConfWarn = TextObject.Create("UI_PlatformSaveError/repairWarn", "<color=red>WARNING: Please back up your save data before doing this!</color>");
    }

    void Awake() {
        developerSettings = DeveloperSettings.Get();
    }

    public void RecordInstance(){
        instance = this;
    }

    /// <summary>
    /// For load errors the main menu group is hidden, the cause goes into the small error text, and
    /// the proceed and exit buttons are shown; the continue callback is kept for Continue.
    /// </summary>
    public void SetLoadError(System.Action retryAction, System.Action continueAction, string cause) {
        m_text.text = msg_error_load;
        m_retryAction = retryAction;
        m_continueAction = continueAction;
        m_mainMenuGroup.SetActive(false);
        littleError.text = cause;
        DisplayProceed();
        DisplayExitGameBtn();
    }


    public void ExitGame() {
        MetaManager.I().QuitRoutine();
    }

    public void Proceed() {
        BeginClose();
    }

    /// <summary>
    /// Swaps the proceed button for the repair buttons and a message that contains the save folder
    /// path.
    /// </summary>
    public void DisplayRepair() {
        proceedBtnGrp.SetActive(false);
        pcOnly_MessageAboutRepairs.SetActive(true);
        pcOnly_MessageAboutRepairs.GetComponent<TMP_Text>().text = msg_error_repair.ToString(SavePath);
        repairBtnGrp.SetActive(true);
    }

    public void DisplayProceed() {
        proceedBtnGrp.SetActive(true);
    }

    public void DisplayExitGameBtn() {
        // Console builds never show the exit button.
        if (BuildProperties.console) return;
        exitBtnGrp.SetActive(true);
    }

    public void DisplayContinue() {
        continueBtnGrp.SetActive(true);
    }

    public void Repair() {
        TocRepairHandler.AskRepair(0);
    }

    /// <summary>
    /// All three types show the continue button and differ only in the message. The continue
    /// callback is cleared, so Continue then only closes the panel, while the main menu group is
    /// shown.
    /// </summary>
    public void SetErrorType(SaveErrorType type, System.Action retryAction) {
        switch (type) {
            case SaveErrorType.OutOfQuota: {
                    m_text.text = msg_error_quota;
                    DisplayContinue();
                } break;
            case SaveErrorType.OutOfSpace: {
                    m_text.text = msg_error_space;
                    DisplayContinue();
                }
                break;
            case SaveErrorType.Generic:
            default: {
                    m_text.text = msg_error_generic;
                    DisplayContinue();
                } break;
        }

        m_retryAction = retryAction;
        m_continueAction = null;
        m_mainMenuGroup.SetActive(true);
    }

    void Update() {
        if (ManagerSingleton<UIManager>.I().highestModal != this) return;
    }

    public void Continue() {
        BeginClose();
        // The callback is copied before both fields are cleared, so they are already null when it
        // runs and a callback that reopens this panel with new callbacks keeps them.
        var action = m_continueAction;
        m_retryAction = null;
        m_continueAction = null;
        action?.Invoke();
    }

    public void RetrySave() {
        BeginClose();
        var action = m_retryAction;
        m_retryAction = null;
        m_continueAction = null;
        action?.Invoke();
    }

    public void ExitToMainMenu() {
        // Fades to black with the circle mode over 1 s, and DebugGUI.RestartApp runs as the
        // completion callback.
        FadeInFadeOut.I().FadeToBlack(1f, 0f, FadeInFadeOut.fademode.circle, DebugGUI.RestartApp);
    }

    /// <summary>
    /// Values outside these three fall into the Generic branch of SetErrorType.
    /// </summary>
    public enum SaveErrorType {
        Generic,
        OutOfQuota,
        OutOfSpace
    }
}
