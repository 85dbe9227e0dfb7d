/*
 * Shows the signed-in platform user's name and profile picture and lets the player switch users.
 * Start fills the panel from the current user, and the picture arrives later through
 * OnGetUserProfilePicture. ShowPlatformUserModal pauses all panels and opens the sign-in modal. A
 * success with a user runs OobletsTOC.LoadIfNull before it updates the display, raises
 * UserSwapEvent and unpauses.
 */
using UnityEngine;
using TMPro;
using LaundryBear.PlatformServices;
using UnityEngine.UI;
using LaundryBear;
using Prime31.ZestKit;
using OobSave;

public class UI_PlatformUserInfo : UI_Panel, IRecordInstance {
    [SerializeField] TextMeshProUGUI m_username;
    [SerializeField] Image m_profilePicture;
    [SerializeField] GameObject m_profilePanel;
    public static UI_PlatformUserInfo instance;
    public static event System.Action<IUser> UserSwapEvent;

    void Start() {
        var user = ServiceLocator.GetService<ServiceManager>().GetCurrentUser();
        SetupUserDisplayInfo(user);
    }

    public void SetupUserDisplayInfo(IUser user, bool forceUserSwapEvent = false) {
        // The picture stays hidden until the callback delivers a texture; the whole profile panel
        // is hidden when no user is signed in.
        m_profilePicture.enabled = false;

        if (user != null && user.IsSignedIn()) {
            m_username.text = user.GetDisplayName();
            user.GetProfilePicture(PhotoSize.Medium, OnGetUserProfilePicture);
            m_profilePanel.SetActive(true);
        } else {
            m_profilePanel.SetActive(false);
        }

        if(forceUserSwapEvent) {
            UserSwapEvent?.Invoke(user);
        }
    }

    void OnGetUserProfilePicture(Texture2D texture) {
        if (null != texture) {
            // The sprite covers the full texture.
            m_profilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2));
            m_profilePicture.enabled = true;
        } else {
            m_profilePicture.enabled = false;
        }
    }

    public void ShowPlatformUserModal() {
        ManagerSingleton<UIManager>.I().TogglePauseAllPanels(true);
        ServiceLocator.GetService<IUserService>()?.ShowSignInModal(true, (success, user) => {
            if(success == SignInResult.Success) {
                if (user != null) {
                    OobletsTOC.LoadIfNull(() => {
                        SetupUserDisplayInfo(user);
                        UserSwapEvent?.Invoke(user);
                        ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
                    });
                }
            } else {
                // Any result other than success clears the display and unpauses the panels.
                SetupUserDisplayInfo(null);
                ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
            }
        });
    }

    public void RecordInstance(){
        instance = this;
    }
}
