// Stand-in for LaundryBear's platform-service interfaces and result enums (LaundryBear.PlatformServices), written from how src/ calls them.
using System;
using UnityEngine;

namespace LaundryBear.PlatformServices
{
    public enum StorageResult
    {
        Success,
        /// <summary>The file or folder asked for is not there.</summary>
        NotFound,
        /// <summary>The same answer as NotFound, under the name OobSave/OobletsTOC.cs checks.</summary>
        FailureDoesNotExist = NotFound,
        DoesNotExist = 2,
        NoFilePathSpecified,
        NotEnoughSpace,
        OutOfSpace,
        OutOfQuota,
        PermissionDenied,
        InvalidData,
        Error,
        ErrorCreatingDirectory,
        NotMounted
    }

    public enum SignInResult
    {
        Success,
        /// <summary>The same answer as Success, under the name some callers use.</summary>
        OK = Success,
        Error = 1
    }

    public enum AchievementResult
    {
        Success,
        Error
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large
    }

    public enum Region
    {
        Unknown,
        EU,
        China_Mainland
    }

    public interface IUser
    {
        bool IsSignedIn();
        string GetLocalID();
        string GetDisplayName();
        void GetProfilePicture(PhotoSize size, Action<Texture2D> onComplete);
    }

    public interface IUserService
    {
        bool RequiresControllerUserBinding { get; }
        event Action<IUser> UserSignOutEvent;
        bool SupportsMultipleUsers();
        IUser GetLaunchUser();
        void ShowSignInModal(bool forceSignIn, Action<SignInResult, IUser> onComplete);
    }

    public interface IPlatform
    {
        bool SupportsUsers { get; }
        event Action ResumeEvent;
        event Action SuspendEvent;
        event Action ShutdownEvent;
        string GetLanguage();
        void Quit();
    }

    /// <summary>A mounted save container: paths are relative to its folder.</summary>
    public interface IStorage : IDisposable
    {
        string GetSaveDirectory();
        void LoadBlob(string path, Action<StorageResult, byte[]> onComplete);
        void LoadBlob(string path, Action<StorageResult, string> onComplete);
        void SaveBlob(string path, byte[] contents, Action<StorageResult> onComplete);
        void SaveBlob(string path, string contents, Action<StorageResult> onComplete);
        void DeleteBlob(string path, Action<StorageResult> onComplete);
        void DirectoryExists(string path, Action<StorageResult> onComplete);
        void CreateDirectory(string path, Action<StorageResult> onComplete);
        void DeleteDirectory(string path, Action<StorageResult> onComplete);
        void EnumerateFiles(string path, Action<StorageResult, string[]> onComplete);
        void EnumerateDirectories(string path, Action<StorageResult, string[]> onComplete);
    }

    public interface IStorageService
    {
        void OpenOrCreate(string containerName, Action<StorageResult, IStorage> onComplete);
        void OpenOrCreate(IUser user, string containerName, Action<StorageResult, IStorage> onComplete);
    }

    public interface IAchievement
    {
        void SetProgress(int percent, Action<AchievementResult> onComplete);
    }

    public interface IAchievementService
    {
        void GetAchievement(IUser user, string achievementId, Action<AchievementResult, IAchievement> onComplete);
        void ResetAllAchievements(IUser user = null, Action<AchievementResult> onComplete = null);
    }

    public interface IProfanityService
    {
        /// <summary>Writes the cleaned text to cleaned and returns how many words were replaced.</summary>
        int CleanProfanity(Region region, string text, out string cleaned);
    }
}
