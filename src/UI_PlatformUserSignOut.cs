/*
 * Offers a signed-out player the choice of signing in again or returning to the main menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LaundryBear;

public class UI_PlatformUserSignOut : UI_Panel, IRecordInstance {
    public static UI_PlatformUserSignOut instance;
    [SerializeField] Button m_mainMenu;
    [SerializeField] Button m_signIn;
    bool m_signingIn;

    public void RecordInstance(){
        instance = this;
    }

    void Update() {
        if (ManagerSingleton<UIManager>.I().highestModal != this) return;
    }

    /// <summary>
    /// All panels stay paused until the sign-in result is handled. This panel closes only when the
    /// user who signed in equals the last signed-in user and SetupUser reports success; any other
    /// result just unpauses.
    /// </summary>
    public void SignIn() {
        ManagerSingleton<UIManager>.I().TogglePauseAllPanels(true);
        ServiceManager serviceManager = ServiceLocator.GetService<ServiceManager>();
        serviceManager.ShowSignInModelAndSetupUser(false, (result, user) => {
            if (serviceManager.GetLastSignedInUser().Equals(user)) {
                ServiceLocator.GetService<ServiceManager>().SetupUser(user, (setupSuccess) => {
                    if (setupSuccess) {
                        BeginClose();
                    }
                    ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
                });
            } else {
                ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
            }

        });
    }

    public void ExitToMainMenu() {
        FadeInFadeOut fader = GameObject.FindObjectOfType<FadeInFadeOut>();
        StartCoroutine(fader.BeginFadeToBlack(1f, 0f, FadeInFadeOut.fademode.circle));
        // FinishRestart runs through completeDelegate when the fader's fade to black completes.
        fader.completeDelegate += FinishRestart;
    }

    public void FinishRestart() {
        DebugGUI.RestartApp();
    }
}
