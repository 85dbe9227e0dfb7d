// Stand-in for LaundryBear's Steam platform service (LaundryBear.PlatformServices.Steam.SteamPlatform): one signed-in local user, achievements in memory, file storage under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace LaundryBear.PlatformServices.Steam
{
    /// <summary>
    /// The PC platform: no user selection (SupportsUsers false), one local user who is always
    /// signed in, storage folders under Application.persistentDataPath, achievements in memory.
    /// Every callback runs at once, before the call returns.
    /// </summary>
    public class SteamPlatform : MonoBehaviour, IService, IPlatform, IUserService, IStorageService, IAchievementService
    {
        public uint SteamAppID;

        readonly LocalUser localUser = new LocalUser();
        readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        public string Name => "Steam Platform";
        public ServiceLocator.ServiceInitializationStatus InitializationStatus { get; private set; }

        public IEnumerator Initialize()
        {
            InitializationStatus = ServiceLocator.ServiceInitializationStatus.INITIALIZED;
            yield break;
        }

        // IPlatform

        public bool SupportsUsers => false;
        public event Action ResumeEvent;
        public event Action SuspendEvent;
        public event Action ShutdownEvent;

        public string GetLanguage() => Application.systemLanguage.ToString();

        public void Quit()
        {
            ShutdownEvent?.Invoke();
            Application.Quit();
        }

        // IUserService

        public bool RequiresControllerUserBinding => false;
        public event Action<IUser> UserSignOutEvent;
        public bool SupportsMultipleUsers() => false;
        public IUser GetLaunchUser() => localUser;

        public void ShowSignInModal(bool forceSignIn, Action<SignInResult, IUser> onComplete)
        {
            onComplete?.Invoke(SignInResult.Success, localUser);
        }

        // IStorageService

        public void OpenOrCreate(string containerName, Action<StorageResult, IStorage> onComplete)
        {
            Open(Application.persistentDataPath, containerName, onComplete);
        }

        public void OpenOrCreate(IUser user, string containerName, Action<StorageResult, IStorage> onComplete)
        {
            if (user == null)
            {
                onComplete?.Invoke(StorageResult.NotMounted, null);
                return;
            }
            Open(Path.Combine(Application.persistentDataPath, user.GetLocalID()), containerName, onComplete);
        }

        static void Open(string baseFolder, string containerName, Action<StorageResult, IStorage> onComplete)
        {
            string root = string.IsNullOrEmpty(containerName) ? baseFolder : Path.Combine(baseFolder, containerName);
            try
            {
                Directory.CreateDirectory(root);
            }
            catch (Exception)
            {
                onComplete?.Invoke(StorageResult.ErrorCreatingDirectory, null);
                return;
            }
            onComplete?.Invoke(StorageResult.Success, new FileStorage(root));
        }

        // IAchievementService

        public void GetAchievement(IUser user, string achievementId, Action<AchievementResult, IAchievement> onComplete)
        {
            if (string.IsNullOrEmpty(achievementId))
            {
                onComplete?.Invoke(AchievementResult.Error, null);
                return;
            }
            if (!achievements.TryGetValue(achievementId, out Achievement a))
            {
                a = new Achievement(achievementId);
                achievements[achievementId] = a;
            }
            onComplete?.Invoke(AchievementResult.Success, a);
        }

        public void ResetAllAchievements(IUser user = null, Action<AchievementResult> onComplete = null)
        {
            achievements.Clear();
            onComplete?.Invoke(AchievementResult.Success);
        }

        /// <summary>Stand-in only: the progress (0..100) an achievement has reached, 0 if never set.</summary>
        public int GetAchievementProgress(string achievementId)
        {
            return achievements.TryGetValue(achievementId, out Achievement a) ? a.progress : 0;
        }

        sealed class LocalUser : IUser
        {
            public bool IsSignedIn() => true;
            public string GetLocalID() => "local";
            public string GetDisplayName() => "Player";
            public void GetProfilePicture(PhotoSize size, Action<Texture2D> onComplete) => onComplete?.Invoke(null);
        }

        sealed class Achievement : IAchievement
        {
            public readonly string id;
            public int progress;

            public Achievement(string id) { this.id = id; }

            public void SetProgress(int percent, Action<AchievementResult> onComplete)
            {
                progress = Mathf.Clamp(percent, 0, 100);
                onComplete?.Invoke(AchievementResult.Success);
            }
        }
    }

    /// <summary>
    /// A save container on disk. Paths are relative to its root folder ('/' or '\'); listed paths
    /// come back in the same relative form, so they can be passed straight back in.
    /// </summary>
    internal sealed class FileStorage : IStorage
    {
        readonly string root;
        bool disposed;

        public FileStorage(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        public string GetSaveDirectory() => root;

        public void Dispose() { disposed = true; }

        bool Resolve(string path, out string full, out StorageResult problem)
        {
            full = null;
            if (disposed) { problem = StorageResult.NotMounted; return false; }
            if (string.IsNullOrWhiteSpace(path)) { problem = StorageResult.NoFilePathSpecified; return false; }
            string rel = path.Replace('\\', '/').TrimStart('/');
            full = Path.GetFullPath(Path.Combine(root, rel));
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) { problem = StorageResult.PermissionDenied; return false; }
            problem = StorageResult.Success;
            return true;
        }

        // Folders may be given as "" (the root).
        bool ResolveFolder(string path, out string full, out StorageResult problem)
        {
            if (!disposed && string.IsNullOrWhiteSpace(path))
            {
                full = root;
                problem = StorageResult.Success;
                return true;
            }
            return Resolve(path, out full, out problem);
        }

        string Relative(string full)
        {
            return full.Substring(root.Length).Replace('\\', '/').TrimStart('/');
        }

        static StorageResult FromException(Exception e)
        {
            if (e is FileNotFoundException || e is DirectoryNotFoundException) return StorageResult.NotFound;
            if (e is UnauthorizedAccessException) return StorageResult.PermissionDenied;
            return StorageResult.Error;
        }

        public void LoadBlob(string path, Action<StorageResult, byte[]> onComplete)
        {
            if (!Resolve(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem, null); return; }
            if (!File.Exists(full)) { onComplete?.Invoke(StorageResult.NotFound, null); return; }
            byte[] data;
            try { data = File.ReadAllBytes(full); }
            catch (Exception e) { onComplete?.Invoke(FromException(e), null); return; }
            onComplete?.Invoke(StorageResult.Success, data);
        }

        public void LoadBlob(string path, Action<StorageResult, string> onComplete)
        {
            LoadBlob(path, (StorageResult result, byte[] data) =>
                onComplete?.Invoke(result, data == null ? null : Encoding.UTF8.GetString(data)));
        }

        public void SaveBlob(string path, byte[] contents, Action<StorageResult> onComplete)
        {
            if (!Resolve(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem); return; }
            if (contents == null) { onComplete?.Invoke(StorageResult.InvalidData); return; }
            try { File.WriteAllBytes(full, contents); }
            catch (Exception e) { onComplete?.Invoke(FromException(e)); return; }
            onComplete?.Invoke(StorageResult.Success);
        }

        public void SaveBlob(string path, string contents, Action<StorageResult> onComplete)
        {
            SaveBlob(path, contents == null ? null : Encoding.UTF8.GetBytes(contents), onComplete);
        }

        public void DeleteBlob(string path, Action<StorageResult> onComplete)
        {
            if (!Resolve(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem); return; }
            if (!File.Exists(full)) { onComplete?.Invoke(StorageResult.NotFound); return; }
            try { File.Delete(full); }
            catch (Exception e) { onComplete?.Invoke(FromException(e)); return; }
            onComplete?.Invoke(StorageResult.Success);
        }

        public void DirectoryExists(string path, Action<StorageResult> onComplete)
        {
            if (!ResolveFolder(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem); return; }
            onComplete?.Invoke(Directory.Exists(full) ? StorageResult.Success : StorageResult.NotFound);
        }

        public void CreateDirectory(string path, Action<StorageResult> onComplete)
        {
            if (!ResolveFolder(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem); return; }
            try { Directory.CreateDirectory(full); }
            catch (Exception) { onComplete?.Invoke(StorageResult.ErrorCreatingDirectory); return; }
            onComplete?.Invoke(StorageResult.Success);
        }

        public void DeleteDirectory(string path, Action<StorageResult> onComplete)
        {
            if (!Resolve(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem); return; }
            if (!Directory.Exists(full)) { onComplete?.Invoke(StorageResult.NotFound); return; }
            try { Directory.Delete(full, true); }
            catch (Exception e) { onComplete?.Invoke(FromException(e)); return; }
            onComplete?.Invoke(StorageResult.Success);
        }

        public void EnumerateFiles(string path, Action<StorageResult, string[]> onComplete)
        {
            if (!ResolveFolder(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem, null); return; }
            if (!Directory.Exists(full)) { onComplete?.Invoke(StorageResult.NotFound, null); return; }
            string[] found = Directory.GetFiles(full);
            Array.Sort(found, StringComparer.Ordinal);
            onComplete?.Invoke(StorageResult.Success, Array.ConvertAll(found, Relative));
        }

        public void EnumerateDirectories(string path, Action<StorageResult, string[]> onComplete)
        {
            if (!ResolveFolder(path, out string full, out StorageResult problem)) { onComplete?.Invoke(problem, null); return; }
            if (!Directory.Exists(full)) { onComplete?.Invoke(StorageResult.NotFound, null); return; }
            string[] found = Directory.GetDirectories(full);
            Array.Sort(found, StringComparer.Ordinal);
            onComplete?.Invoke(StorageResult.Success, Array.ConvertAll(found, Relative));
        }
    }
}
