/*
 * Tracks the active platform user, that user's mounted save storage and the Rewired controllers
 * bound to player 0, and wraps the storage calls behind callback-based file methods. Initialize
 * only hooks ServiceLocator.ManagersInitializedEvent; platform suspend/resume and user sign-out
 * handlers are attached once all managers exist. Sign-in or resume goes through SetupUser, which
 * mounts "usersave" storage and fills m_currentUser, m_lastUser and m_storage together. The file,
 * directory and save methods all go through m_storage, so they depend on SetupUser or
 * CreateStorage having succeeded first. Saves first make sure every parent folder exists by
 * walking up the path and then creating the missing levels downward.
 */
using UnityEngine;
using Rewired;
using LaundryBear;
using System;
using LaundryBear.PlatformServices;
using static LaundryBear.ServiceLocator;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class ServiceManager : MonoBehaviour, IService
{
    public string Name
    {
        get { return "Service Manager"; }
    }
    public ServiceInitializationStatus InitializationStatus { get; private set; }

    /// <summary>
    /// Runs as a coroutine that finishes at once. Other services may not be registered yet, so
    /// event wiring is deferred until the locator reports that all managers are initialized.
    /// </summary>
    public IEnumerator Initialize()
    {
        ServiceLocator.ManagersInitializedEvent += SubscribeToEvents;

        InitializationStatus = ServiceInitializationStatus.INITIALIZED;

        yield break;
    }

    public event Action<IUser> OnCurrentUserSignOut;

    /// <summary>
    /// Cleared on suspend, on sign-out and on a failed mount, while m_lastUser keeps the last
    /// successfully mounted user so resume can try to remount it.
    /// </summary>
    private IUser m_currentUser;
    private IUser m_lastUser;
    private IStorage m_storage;

    public bool storageExists
    {
        get { return null != m_storage; }
    }

    /// <summary>
    /// TryGetService is used so a missing platform or user service just skips its handlers instead
    /// of failing.
    /// </summary>
    private void SubscribeToEvents()
    {
        if (ServiceLocator.TryGetService<IPlatform>(out var platform))
        {
            platform.ResumeEvent += OnGameResume;
            platform.ShutdownEvent += OnGameQuit;
            platform.SuspendEvent += OnGameSuspend;
        }

        if (ServiceLocator.TryGetService<IUserService>(out var service))
        {
            service.UserSignOutEvent += OnUserSignOut;
        }
    }

    /// <summary>
    /// If the last mounted user is still signed in, storage is remounted through SetupUser;
    /// otherwise the sign-out panel is requested straight away.
    /// </summary>
    private void OnGameResume()
    {
        Debug.Log("Resuming!");
        UI_PlatformUserInfo mainmenuPanel = FindObjectOfType<UI_PlatformUserInfo>();
        // Forget the tracked controller so a disconnect arriving before bindings are rebuilt does
        // not bring up the no-controllers panel for a stale id.
        m_lastActiveRewiredControllerID = -1;
        if (null != m_lastUser && m_lastUser.IsSignedIn())
        {
            Debug.Log($"We have a user with id {m_lastUser.GetLocalID()}");

            Debug.Log("The user is still signed in, remount storage and continue.");

            SetupUser(m_lastUser, (success) =>
            {
                // On a failed remount with the user info panel open, the save table of contents is
                // loaded if needed and the panel is refreshed with the now-null user; with no such
                // panel the sign-out panel is shown.
                if (!success)
                {
                    m_currentUser = null;

                    if (null != mainmenuPanel)
                    {
                        OobSave.OobletsTOC.LoadIfNull(() =>
                        {
                            mainmenuPanel.SetupUserDisplayInfo(m_currentUser, true);
                        }, true);
                    }
                    else
                    {
                        ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformUserSignOut>();
                    }
                }
                else
                {
                    // Controller bindings are only rebuilt once storage for the user is mounted
                    // again.
                    UpdateControllerBindings();
                }

            });
        }
        else
        {
            Debug.Log("The user is no longer signed in or null, show the modal.");
            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformUserSignOut>();
        }
    }

    private void OnGameSuspend()
    {
        Debug.Log("current user null? " + (null == m_currentUser).ToString());
        Debug.Log("current user null? " + (null == m_lastUser).ToString());

        m_currentUser = null;
    }

    private void OnGameQuit()
    {
        //Noop
    }

    private void OnEnable()
    {
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnect;
    }

    private void OnDisable()
    {
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnect;
    }


    /// <summary>
    /// Only a sign-out of the current user matters; sign-outs of other users are ignored. The user
    /// is cleared first, so later GetCurrentUser calls return null even when the UI is left alone.
    /// </summary>
    private void OnUserSignOut(IUser user)
    {
        if (null != m_currentUser && m_currentUser.Equals(user))
        {
            m_currentUser = null;

            // When the engagement screen is present the method returns here, so neither
            // OnCurrentUserSignOut nor the sign-out panel fires.
            var lazySignOutDisable = FindObjectOfType<UI_PlatformEngagementScreen>();
            //already engaged, don't mess with the UI.
            if(null != lazySignOutDisable)
            {
                return;
            }

            OnCurrentUserSignOut?.Invoke(null);

            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformUserSignOut>();
        }
    }

    /// <summary>
    /// Checks sign-in state on every call and drops a user who has signed out, so callers get
    /// either a signed-in user or null.
    /// </summary>
    public IUser GetCurrentUser()
    {
        if (null != m_currentUser && false == m_currentUser.IsSignedIn())
        {
            m_currentUser = null;
        }
        return m_currentUser;
    }

    public IUser GetLastSignedInUser()
    {
        return m_lastUser;
    }

    /// <summary>
    /// Takes one of three paths. On platforms with multiple users, a sign-in modal is shown when
    /// there is no current user or forceSignIn is set; on single-user platforms the launch user is
    /// mounted; platforms without users report Success with the launch user and mount nothing.
    /// onSignInComplete is invoked on every path, either directly or from a callback.
    /// </summary>
    public void ShowSignInModelAndSetupUser(bool forceSignIn, Action<SignInResult, IUser> onSignInComplete)
    {
        IUserService service = ServiceLocator.GetService<IUserService>();

        IPlatform platform = ServiceLocator.GetService<IPlatform>();
        if (platform.SupportsUsers)
        {
            if (service.SupportsMultipleUsers())
            {
                if (null == m_currentUser || forceSignIn)
                {
                    // Panels stay paused while the modal is open and are unpaused in both the
                    // success and failure callbacks.
                    ManagerSingleton<UIManager>.I().TogglePauseAllPanels(true);
                    service.ShowSignInModal(false, (signInSuccess, newUser) =>
                    {
                        if (SignInResult.Success == signInSuccess)
                        {
                            // The user is set up through the instance registered with the locator,
                            // not through this one.
                            ServiceLocator.GetService<ServiceManager>().SetupUser(newUser, (success) =>
                            {
                                ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
                                onSignInComplete.Invoke(signInSuccess, newUser);
                            });
                        }
                        else
                        {
                            ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
                            onSignInComplete.Invoke(signInSuccess, null);
                        }
                    });
                }
                else
                {
                    onSignInComplete.Invoke(SignInResult.Success, m_currentUser);
                }
            }
            else
            {
                if (null == m_currentUser)
                {
                    m_currentUser = service.GetLaunchUser();

                    // SignInResult.Error is reported when mounting storage fails, but the launch
                    // user is still passed back.
                    ServiceLocator.GetService<ServiceManager>().SetupUser(m_currentUser, (success) =>
                    {
                        ManagerSingleton<UIManager>.I().TogglePauseAllPanels(false);
                        if (success)
                        {
                            onSignInComplete.Invoke(SignInResult.Success, m_currentUser);
                        }
                        else
                        {
                            onSignInComplete.Invoke(SignInResult.Error, m_currentUser);
                        }
                    });
                }
                else
                {
                    onSignInComplete.Invoke(SignInResult.Success, m_currentUser);
                }
            }
        }
        else
        {
            onSignInComplete.Invoke(SignInResult.Success, service.GetLaunchUser());
        }
    }

    /// <summary>
    /// Passing a null user reports false synchronously and leaves the existing storage untouched.
    /// Otherwise the previous storage is disposed before the new one opens, so a failed mount
    /// leaves m_storage null rather than pointing at the old user's save.
    /// </summary>
    public void SetupUser(IUser user, Action<bool> onComplete)
    {
        Debug.Log("Setting up new user.");

        if (null == user)
        {
            Debug.Log("User is null, return failure.");
            onComplete.Invoke(false);
            return;
        }

        if (null != m_storage)
        {
            m_storage.Dispose();
        }

        ServiceLocator.GetService<IStorageService>().OpenOrCreate(user, "usersave", (result, storage) =>
        {
            if (StorageResult.Success == result)
            {
                Debug.Log("Success on mount.");

                Debug.Log($"About to set current and last user to {user.GetLocalID()}");
                // Current user, last user and storage are set only after a successful mount, so
                // m_lastUser always names a user whose storage once opened.
                m_currentUser = user;
                m_lastUser = user;
                m_storage = storage;

                Debug.Log($"Is m_currentUser null? {null == m_currentUser}");
                Debug.Log($"Is m_lastUser null? {null == m_lastUser}");
            }
            else
            {
                Debug.Log("Mount failed.");
                // m_lastUser is not cleared here, so a later resume can retry the last good user.
                m_currentUser = null;
                m_storage = null;

            }

            onComplete.Invoke(StorageResult.Success == result);
        });
    }

    /// <summary>
    /// Opens storage without a user and replaces m_storage on success; on failure m_storage keeps
    /// its previous value.
    /// </summary>
    public void CreateStorage(Action<bool> onComplete)
    {
        ServiceLocator.GetService<IStorageService>().OpenOrCreate("", (result, storage) =>
        {
            if (StorageResult.Success == result)
            {
                m_storage = storage;
                onComplete?.Invoke(true);
            }
            else
            {
                onComplete?.Invoke(false);
            }
        });
    }

    /// <summary>
    /// Only acts when the user service supports multiple users and needs controllers bound to a
    /// user. Player 0 is cleared and given each joystick that passes
    /// IsControllerOwnedByCurrentUser.
    /// </summary>
    public void UpdateControllerBindings()
    {
        IUserService userService = ServiceLocator.GetService<IUserService>();
        if (userService.SupportsMultipleUsers() && userService.RequiresControllerUserBinding)
        {
            Rewired.Player player = GetRewiredPlayer();

            player.controllers.ClearAllControllers();

            foreach (var stick in ReInput.controllers.Joysticks)
            {

                if (IsControllerOwnedByCurrentUser(stick))
                {
                    player.controllers.AddController<Joystick>(stick.id, true);
                }
            }

            // Clearing before adding keeps exactly one change delegate registered even when this
            // method runs on every resume.
            player.controllers.ClearLastActiveControllerChangedDelegates();
            player.controllers.AddLastActiveControllerChangedDelegate(OnRewiredPlayerActiveControllerChanged);

            // Seeds the tracked id from the controller that is active right now, because the
            // delegate only fires on later changes.
            var lastActiveController = player.controllers.GetLastActiveController();
            if (null != lastActiveController && ControllerType.Joystick == lastActiveController.type)
            {
                m_lastActiveRewiredControllerID = lastActiveController.id;
            }

            // With no joysticks left after rebinding, the no-controllers panel is requested.
            if (0 == player.controllers.joystickCount)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformNoControllers>();
            }
        }
    }

    void OnRewiredPlayerActiveControllerChanged(Rewired.Player player, Controller controller)
    {
        // Only joysticks with a non-negative id are tracked, since -1 means no controller.
        if (null != controller && ControllerType.Joystick == controller.type && -1 < controller.id)
        {
            m_lastActiveRewiredControllerID = controller.id;
        }
    }

    /// <summary>
    /// When the service does not require controller binding, every controller counts as owned.
    /// </summary>
    public bool IsControllerOwnedByCurrentUser(Controller controller)
    {
        IUserService userService = ServiceLocator.GetService<IUserService>();
        if (false == userService.RequiresControllerUserBinding)
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// Reacts only to the loss of the joystick last used by player 0, and only when controller
    /// binding is required. The id is reset to -1 so later disconnect events do not show the panel
    /// again until a new joystick is tracked.
    /// </summary>
    void OnControllerDisconnect(ControllerStatusChangedEventArgs controllerEventArgs)
    {
        IUserService userService = ServiceLocator.GetService<IUserService>();
        if (userService.RequiresControllerUserBinding && -1 < m_lastActiveRewiredControllerID && ControllerType.Joystick == controllerEventArgs.controllerType && controllerEventArgs.controllerId == m_lastActiveRewiredControllerID)
        {
            m_lastActiveRewiredControllerID = -1;

            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformNoControllers>();
        }
    }

    /// <summary>
    /// -1 means no joystick is tracked; OnGameResume and OnControllerDisconnect reset it to this
    /// value.
    /// </summary>
    private int m_lastActiveRewiredControllerID = -1;

    public Rewired.Player GetRewiredPlayer()
    {
        return ReInput.players.GetPlayer(0);
    }

    public int GetNumberOfSaveSlots()
    {
        return 3;
    }

    public int GetNumberOfSavesPerSlot()
    {
        return 4;
    }

    public bool SupportsNonJoystickControllers()
    {
        return true;
    }

    public bool CanChangeGraphicsSettings()
    {
        return true;
    }

    /// <summary>
    /// Reads through m_storage, so storage must be mounted before this is called.
    /// </summary>
    public string GetSaveDirectory()
    {
        return m_storage.GetSaveDirectory();
    }

    /// <summary>
    /// Reduces the storage result to a bool that is true only for StorageResult.Success.
    /// </summary>
    public void DeleteFileAsync(string path, Action<bool> onDeleteComplete)
    {
        m_storage.DeleteBlob(path, (result) =>
        {
            onDeleteComplete.Invoke(StorageResult.Success == result);
        });
    }

    public void DeleteDirectoryAsync(string path, Action<bool> onDeleteComplete)
    {
        m_storage.DeleteDirectory(path, (result) =>
        {
            onDeleteComplete.Invoke(StorageResult.Success == result);
        });
    }

    public void GetDirectories(string path, Action<string[]> onGetDirectoriesComplete, bool doTruncate)
    {
        // A failed enumeration hands the caller an empty array instead of null, so callers can
        // loop over the result without a check.
        m_storage.EnumerateDirectories(path, (result, paths) =>
        {
            if (StorageResult.Success == result)
            {
                onGetDirectoriesComplete.Invoke(paths);
            }
            else
            {
                onGetDirectoriesComplete(new string[0]);
            }
        });
    }

    public void GetFiles(string path, Action<string[]> onGetFilesComplete)
    {
        m_storage.EnumerateFiles(path, (result, files) =>
        {
            if (StorageResult.Success == result)
            {
                onGetFilesComplete.Invoke(files);
            }
            else
            {
                onGetFilesComplete(new string[0]);
            }
        });
    }

    /// <summary>
    /// On success the text contents are passed through; on NotFound, InvalidData or Error the
    /// caller gets the result with null contents.
    /// </summary>
    public void LoadFileAsync(string path, Action<StorageResult, string> onLoadComplete)
    {
        m_storage.LoadBlob(path, (result, contents) =>
        {
            if (StorageResult.Success == result)
            {
                onLoadComplete.Invoke(result, contents);
            }
            else if (StorageResult.NotFound == result || StorageResult.InvalidData == result || StorageResult.Error == result)
            {
                onLoadComplete.Invoke(result, null);
            }
        });
    }

    /// <summary>
    /// Same flow as the string overload, but for binary contents.
    /// </summary>
    public void LoadFileAsync(string path, Action<StorageResult, byte[]> onLoadComplete)
    {
        m_storage.LoadBlob(path, (result, contents) =>
        {
            if (StorageResult.Success == result)
            {
                onLoadComplete.Invoke(result, contents);
            }
            else if (StorageResult.NotFound == result || StorageResult.InvalidData == result || StorageResult.Error == result)
            {
                onLoadComplete.Invoke(result, null);
            }
        });
    }

    /// <summary>
    /// Parent folders are created before writing; if that fails, the caller gets
    /// ErrorCreatingDirectory and SaveBlob is never called.
    /// </summary>
    public void SaveFileAsync(string path, string contents, Action<StorageResult> onSaveComplete)
    {
        if (null == m_storage)
        {
            onSaveComplete.Invoke(StorageResult.OutOfSpace);
            return;
        }

        EnsureDirectoryExists(path, (result) =>
        {
            if (result)
            {
                m_storage.SaveBlob(path, contents, (nextresult) =>
                {
                    onSaveComplete.Invoke(nextresult);
                });
            }
            else
            {
                onSaveComplete.Invoke(StorageResult.ErrorCreatingDirectory);
            }
        });
    }

    /// <summary>
    /// Entry point of the folder check. A path with no folder part, such as "file.sav", succeeds at
    /// once. Otherwise the immediate parent folder is tested, and only NotFound starts the upward
    /// walk.
    /// </summary>
    void EnsureDirectoryExists(string path, Action<bool> existsCallback)
    {
        string folder = System.IO.Path.GetDirectoryName(path);
        if (String.IsNullOrEmpty(folder))
        {
            existsCallback?.Invoke(true);
            return;
        }

        // Any result other than found or not found ends the check as a failure.
        m_storage.DirectoryExists(folder, (result) =>
        {
            switch (result)
            {
                case StorageResult.Success:
                    existsCallback?.Invoke(true);
                    break;
                case StorageResult.NotFound:
                    // The folder itself serves as the starting point, so the walk begins one level
                    // above it.
                    EnsureDirectoryExists(folder, folder, existsCallback);
                    break;
                default:
                    existsCallback?.Invoke(false);
                    break;
            }
        });
    }

    /// <summary>
    /// Walks up one level per call until it finds an ancestor that exists, then hands off to
    /// CreateDirectories. Example: target "a/b/c" where only "a" exists checks "a/b" (NotFound),
    /// then "a" (Success), then creates "a/b" and "a/b/c". If no ancestor exists, creation starts
    /// from the root with an empty prefix.
    /// </summary>
    void EnsureDirectoryExists(string targetFolder, string lastFolderChecked, Action<bool> existsCallback)
    {
        string checkFolder = System.IO.Path.GetDirectoryName(lastFolderChecked);
        if (string.IsNullOrWhiteSpace(checkFolder))
        {
            CreateDirectories("", targetFolder, existsCallback);
        }
        else
        {
            m_storage.DirectoryExists(checkFolder, (result) =>
            {
                switch (result)
                {
                    case StorageResult.Success:
                        CreateDirectories(checkFolder, targetFolder, existsCallback);
                        break;
                    case StorageResult.NotFound:
                        EnsureDirectoryExists(targetFolder, checkFolder, existsCallback);
                        break;
                    case StorageResult.NotMounted:
                    default:
                        existsCallback?.Invoke(false);
                        break;
                }
            });
        }
    }

    /// <summary>
    /// Creates one folder per call and recurses with the folder just made as the new existing
    /// prefix. Example: pathThatExists "a" and fullPath "a/b/c" give remaining "b/c", split into
    /// ["b","c"], so "a/b" is created first; the next call sees remaining "c" and completes after
    /// creating "a/b/c".
    /// </summary>
    void CreateDirectories(string pathThatExists, string fullPath, Action<bool> existsCompleteCallback)
    {
        // Depends on fullPath starting with pathThatExists, which holds because every prefix
        // passed in comes from the target path or from directories built along it.
        string remainingFolders = fullPath.Substring(pathThatExists.Length);
        // The leading separator left over after cutting off the prefix is dropped so the split
        // does not produce an empty first segment.
        if (remainingFolders.StartsWith("/"))
        {
            remainingFolders = remainingFolders.Substring(1);
        }

        if (remainingFolders.StartsWith(@"\"))
        {
            remainingFolders = remainingFolders.Substring(1);
        }

        string[] remainingFoldersArray;
        if (remainingFolders.Contains("/"))
        {
            remainingFoldersArray = remainingFolders.Split('/');
        }
        else if (remainingFolders.Contains(@"\"))
        {
            remainingFoldersArray = remainingFolders.Split('\\');
        }
        else
        {
            remainingFoldersArray = new string[] { remainingFolders };
        }

        // A trailing separator is trimmed so Path.Combine joins the prefix and the next folder
        // cleanly.
        if (pathThatExists.EndsWith("/") || pathThatExists.EndsWith(@"\"))
        {
            pathThatExists = pathThatExists.Substring(0, pathThatExists.Length - 1);
        }

        string directoryToBuild = System.IO.Path.Combine(pathThatExists, remainingFoldersArray[0]);

        m_storage.CreateDirectory(directoryToBuild, (result) =>
        {
            if (StorageResult.Success == result)
            {
                // A single remaining segment means the folder just created is the full target, so
                // the check completes with true.
                if (1 == remainingFoldersArray.Length)
                {
                    existsCompleteCallback?.Invoke(true);
                }
                else
                {
                    CreateDirectories(directoryToBuild, fullPath, existsCompleteCallback);
                }
            }
            else
            {
                existsCompleteCallback?.Invoke(false);
            }
        });
    }


    /// <summary>
    /// Byte-array counterpart of the string save, with the same directory check and the same
    /// failure results.
    /// </summary>
    public void SaveFileAsync(string path, byte[] contents, Action<StorageResult> onSaveComplete)
    {
        if (null == m_storage)
        {
            onSaveComplete.Invoke(StorageResult.OutOfSpace);
            return;
        }

        EnsureDirectoryExists(path, (result) =>
        {
            if (result)
            {
                m_storage.SaveBlob(path, contents, (nextresult) =>
                {
                    onSaveComplete.Invoke(nextresult);
                });
            }
            else
            {
                onSaveComplete.Invoke(StorageResult.ErrorCreatingDirectory);
            }
        });
    }

    public bool IsSteamDeck()
    {
        return false;
    }
}
