/*
 * Collects error and note messages on one persistent component and draws them as a screen overlay.
 * The static OobletsException entry point creates that component on first use, filters calls by
 * tag, console build and developer flag, builds the message text, and adds it to the list unless
 * the same text is already listed. Each frame, Update drops one stale entry. OnGUI scales the
 * layout to the screen width and draws the version string, then one row per message with an x
 * button that removes it.
 */
using static DebugGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OobletsExceptionDisplayer : MonoBehaviour
{
    public List<OobletsErrorLog> oobletsExceptions;

    /// <summary>
    /// Created lazily by OobletsException, so every message lands in this one component's list.
    /// </summary>
    private static OobletsExceptionDisplayer instance;

    /// <summary>
    /// Set true by OobletsException whenever it runs in the editor; while true, calls get the dev
    /// tag and skip the console check.
    /// </summary>
    public static bool iAmDeveloper;

    private void Awake()
    {
        // Keeps the overlay and its message list alive across scene loads.
        GameObject.DontDestroyOnLoad(gameObject);
    }
    private void RenderOobletsExceptions()
    {
        if (oobletsExceptions == null || oobletsExceptions.Count == 0)
        {
            return;
        }
        
        GUILayout.Box(DeveloperSettings.VersionString(true, false, true), new GUILayoutOption[0]);

        for (int i = 0; i < oobletsExceptions.Count; i++)
        {
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);

            GUILayout.Box(oobletsExceptions[i].exception, new GUILayoutOption[0]);

            // Removing shifts later rows down, so drawing stops for this pass; the rest show again
            // on the next OnGUI call.
            if (GUILayout.Button("x", new GUILayoutOption[0]))
            {
                this.oobletsExceptions.RemoveAt(i);

                return;
            }

            GUILayout.EndHorizontal();
        }
    }

    private void OnGUI()
    {
        // Uniform scale of width/1920, so a layout built for 1920 pixels wide fills the screen; at
        // 960 wide everything draws at half size.
        GUIUtility.ScaleAroundPivot(new Vector2((float)Screen.width * 1f / 1920f, (float)Screen.width * 1f / 1920f), Vector2.zero);
        this.RenderOobletsExceptions();
    }

    private void Update()
    {
        this.ClearStaleExceptions();
    }

    private void ClearStaleExceptions()
    {
        if (this.oobletsExceptions == null)
        {
            return;
        }
        // At most one stale entry is removed per frame, and returning right after RemoveAt avoids
        // walking shifted indices.
        for (int i = 0; i < this.oobletsExceptions.Count; i++)
        {
            if (this.oobletsExceptions[i].Stale())
            {
                this.oobletsExceptions.RemoveAt(i);

                return;
            }
        }
    }

     public static void OobletsException(string text, Exception e, bool logException = false, bool allowConsole = false, string tag = "", bool allowDuplicates = false, bool isError = true)
    {
        if(UnityEngine.Application.isEditor)
        {
            iAmDeveloper = true;
        }

        // Outside developer mode, an empty tag keeps the message off the overlay and only the
        // exception, if any, reaches the log.
        if (tag == "" && iAmDeveloper)
        {
            tag = "dev";
        }

        // On console builds, only calls that pass allowConsole get through unless developer mode
        // is on.
        if (BuildProperties.console && !allowConsole && !iAmDeveloper)
        {
            return;
        }

        if (tag == "")
        {
            if (e != null)
            {
                Debug.LogError(e);
            }

            return;
        }

        // With no text, the exception's full string becomes the useful part of the message.
        if (String.IsNullOrEmpty(text))
        {
            logException = true;
        }

        if (e != null)
        {
            Debug.LogError(e);
        }

        if (instance == null)
        {
            instance = new GameObject().AddComponent<OobletsExceptionDisplayer>();
        }

        if (instance == null)
        {
            return;
        }

        if (instance.oobletsExceptions == null)
        {
            instance.oobletsExceptions = new List<OobletsErrorLog>();
        }

        string message = "error: " + text + ": ";

        //because we can put different sorts of text in editor
        if(!isError)
        {
            message = text;
        }

        if (e != null & logException)
        {
            message = message + e.ToString();
        }

        // Compares the whole built message, so the same text with different exception detail
        // counts as new.
        if(!allowDuplicates)
        {
            for (int i = 0; i < instance.oobletsExceptions.Count; i++)
            {
                if (instance.oobletsExceptions[i].exception == message)
                {
                    return;
                }
            }
        }

        // The timestamp uses unscaled time, so changes to Time.timeScale do not shift it.
        instance.oobletsExceptions.Add(new OobletsErrorLog(message, Time.unscaledTime));
    }
}
