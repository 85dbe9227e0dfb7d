/*
 * Shows a press-to-start screen and hands off to the main menu once a user is signed in. In Xbox
 * builds, Update waits for a Select press, opens the platform sign-in, and moves to the main menu
 * if sign-in succeeds. Update_Switch instead starts sign-in on its own, loads user settings, and
 * then shows a confirm prompt that triggers the same move. m_signingIn keeps a second sign-in from
 * starting while one is pending, and engaged stops all further updates once the move begins.
 */
using LaundryBear;
using LaundryBear.PlatformServices;
using OobSave;
using Rewired;
using UnityEngine;
/// <summary>
/// provides an auth prompt before transitioning to the main menu
/// </summary>
public class UI_PlatformEngagementScreen : UI_Panel, IRecordInstance
{
    private static UI_PlatformEngagementScreen sm_instance;
    [SerializeField]
    private ContainedText m_text;
    /// <summary>
    /// Set when sign-in starts and cleared only when it fails, so a failed attempt lets the user
    /// try again.
    /// </summary>
    private bool m_signingIn;
	private bool signedIn;
	public GameObject engageGrp;
	/// <summary>
	/// Once true, Update returns early and the screen stops reacting to input.
	/// </summary>
	public bool engaged;

    /// <summary>
    /// In Xbox builds the prompt stays blank until user settings load, because its text depends on
    /// the control mode those settings choose.
    /// </summary>
    public void Awake()
    {
        if (BuildProperties.xbox)
        {
            MetaManager.I().LoadUserSettings();
            m_text.text = "";
            MetaManager.I().WaitForUserPrefsAndThen(() =>
            {
                SetTextForPlatform();
            });
        }
    }
    public void RecordInstance()
    {
        sm_instance = this;    
    }

	public void SetTextForPlatform()
    {
        // The {0} placeholder is filled with a control token, which CtrlModeSpecificReplacements
        // then resolves for the current control mode.
        m_text.text = DialogueHelper.CtrlModeSpecificReplacements((string)TextObject.Create("UI_Misc/platformEngage", "Press {0} To Start", "").ToString("*ctrl_Context1*"));

    }


	private void Start()
	{
		// Every connected joystick is assigned to the service's Rewired player so that any pad can
		// start the game.
		foreach (Joystick joystick in ReInput.controllers.Joysticks)
		{
			LaundryBear.ServiceLocator.GetService<ServiceManager>().GetRewiredPlayer().controllers.AddController<Joystick>(joystick.id, true);
		}
	}

	void Update()
    {

        if (closing || engaged)
        {
            return;
        }
        if (BuildProperties.xbox)
        {
            Update_Xbox();

        }
    }

    void Update_Switch()
    {
        
        if (!m_signingIn)
        {
            ServiceManager serviceManager;
            ServiceLocator.TryGetService<ServiceManager>(out serviceManager);
            m_signingIn = true;
            // Here sign-in begins without waiting for a button press.
            serviceManager.ShowSignInModelAndSetupUser(true, (result, user) =>
            {
                if (result == SignInResult.OK && user != null)
                {
                    signedIn = true;
                    MetaManager.I().LoadUserSettings();
                    MetaManager.I().WaitForUserPrefsAndThen(() =>
                    {
                        SetTextForPlatform();

                    }, false);
                }
                else
                {
                    m_signingIn = false;
                }
            });
        }
        // The engage prompt appears only after sign-in has succeeded and user settings have
        // loaded; until then it stays hidden.
        if (signedIn && MetaManager.UserPrefsAreLoaded() && !engaged)
        {
			InputController inputController;
			Rewired.Player p;
			InputController.GetInputObjects(out inputController, out p);


			engageGrp.SetActive(true);
            if (inputController.ClickOrConfirm(p))
            {
                TransitionToRealMainMenu();
                engaged = true;
            }
        }
        else
        {
            engageGrp.SetActive( false);
        }

    }

	void Update_Xbox()
    {
        if (!m_signingIn)
        {
            ServiceManager serviceManager;
            ServiceLocator.TryGetService<ServiceManager>(out serviceManager);

                Rewired.Player player = serviceManager.GetRewiredPlayer();

                // In Xbox builds, sign-in begins only after a Select press.
                if (player.GetButtonDown(RewiredConsts.Action.Select))
                {
                    m_signingIn = true;
                    serviceManager.ShowSignInModelAndSetupUser(true, (result, user) =>
                    {
                        if (result == SignInResult.OK && user != null)
                        {
                            TransitionToRealMainMenu();
                            engaged = true;
                        }
                        else
                        {
                            m_signingIn = false;
                        }
                    });
                }
            

        }

    }
    private void TransitionToRealMainMenu()
    {
        // Once the content table is loaded, controller bindings are refreshed, this screen closes
        // and the main menu panels open.
        OobletsTOC.LoadIfNull(() =>
        {
            ServiceManager serviceManager;
            ServiceLocator.TryGetService<ServiceManager>(out serviceManager);
            serviceManager.UpdateControllerBindings();
            BeginClose();
            IUserService userService;
            ServiceLocator.TryGetService<IUserService>(out userService);
			NewMMController.MainMenuPanelsA();

        }, true);
    }
}
