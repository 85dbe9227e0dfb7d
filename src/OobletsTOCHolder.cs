using System.Collections.Generic;
using LaundryBear.PlatformServices;
using OobSave;
using UnityEngine;

/// <summary>
/// Keeps the save table of contents for the whole run. It lives on its own DontDestroyOnLoad
/// object, which a restart to the main menu keeps, so the table is read from storage only once.
/// </summary>
public class OobletsTOCHolder : MonoBehaviour
{
    public const string FOLDER_BACKUP = "Backup";

    private static OobletsTOCHolder instance;

    public OobletsTOC toc;
    public bool loaded;

    public static OobletsTOCHolder I()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<OobletsTOCHolder>();
            if (instance == null)
            {
                GameObject go = new GameObject("OobletsTOCHolder");
                instance = go.AddComponent<OobletsTOCHolder>();
                DontDestroyOnLoad(go);
            }
        }
        return instance;
    }

    /// <summary>
    /// The loaded table, or null before any load or New.
    /// </summary>
    public OobletsTOC Get()
    {
        return toc;
    }

    /// <summary>
    /// Starts an empty table and counts it as loaded.
    /// </summary>
    public void New()
    {
        toc = new OobletsTOC();
        toc.saveGames = new List<OobletsTOC.SaveGame>();
        loaded = true;
    }

    public static bool Loaded()
    {
        OobletsTOCHolder h = I();
        return h.loaded && h.toc != null;
    }

    /// <summary>
    /// Contents that are empty or do not parse leave the holder unloaded, which callers check
    /// with Loaded().
    /// </summary>
    public static void LoadFromJSON(string json)
    {
        OobletsTOCHolder h = I();
        OobletsTOC parsed = null;
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                parsed = JsonUtility.FromJson<OobletsTOC>(json);
            }
            catch (System.Exception e)
            {
                Debug.LogError("toc json could not be read: " + e.Message);
                parsed = null;
            }
        }

        if (parsed == null)
        {
            h.loaded = false;
            return;
        }

        if (parsed.saveGames == null)
            parsed.saveGames = new List<OobletsTOC.SaveGame>();
        h.toc = parsed;
        h.loaded = true;
    }

    /// <summary>
    /// Copies the latest save file of every game in the table, the table itself and the readme
    /// into the backup folder of the same storage. Failures are only logged.
    /// </summary>
    public static void AttemptBackupOfSaves()
    {
        if (!Loaded())
            return;

        ServiceManager service = LaundryBear.ServiceLocator.GetService<ServiceManager>();
        if (service == null)
            return;

        OobletsTOC t = I().toc;
        for (int i = 0; i < t.saveGames.Count; i++)
        {
            string src = t.saveGames[i].GetPathToLatest();
            service.LoadFileAsync(src, (StorageResult result, string contents) =>
            {
                if (result != StorageResult.Success || string.IsNullOrEmpty(contents))
                {
                    Debug.LogError("backup: could not read " + src);
                    return;
                }
                WriteBackup(service, src, contents);
            });
        }

        WriteBackup(service, NewSaveManager.oobletsTocPath, JsonUtility.ToJson(t, true));

        DataLibrary dl = DataLibrary.Get();
        if (dl != null && dl.backupReadmeText != null)
            WriteBackup(service, "README.txt", dl.backupReadmeText.text);
    }

    private static void WriteBackup(ServiceManager service, string path, string contents)
    {
        string dest = FOLDER_BACKUP + "/" + path;
        service.SaveFileAsync(dest, contents, (result) =>
        {
            if (result == StorageResult.Success)
                Debug.Log("backed up to " + dest);
            else
                Debug.LogError("backup: could not write " + dest + " (" + result + ")");
        });
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
