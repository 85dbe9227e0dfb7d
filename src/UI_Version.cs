/*
 * Shows the build version label and an optional FPS readout. Go decides visibility from the scene
 * name or an experimental build and then refreshes. The static Refresh redraws the recorded
 * instance and does nothing if none is recorded.
 */
using TMPro;
using UnityEngine;

public class UI_Version : UI_Panel, IRecordInstance
{
    //
    // Fields
    //
    public static UI_Version instance;
    public TMP_Text vText;
    public ContainedText vTextContainer;
    private DeveloperSettings developerSettings;
    public GameObject fps;
    public TMP_Text fpsText;
    public FPS fpsCounter;
    public static bool showFPS;
    //
    // Methods
    //
    private void Awake()
    {
        developerSettings = DeveloperSettings.Get();
    }
    public void RecordInstance()
    {
        UI_Version.instance = this;
    }
    public static void Refresh()
    {
        if (UI_Version.instance != null)
        {
            UI_Version.instance.Refreshh();
        }
    }
    private void Refreshh()
    {
        string text = DeveloperSettings.VersionString(false, false, false);
        if (BuildProperties.experimental)
        {
            // Experimental builds get a small yellow tag after the version.
            text += " <size=75%><color=yellow>(experimental)</color></size>";
        }
        vTextContainer.SetText(text);
        // showFPS both enables the counter component and shows its display.
        fpsCounter.enabled = UI_Version.showFPS;
        fps.SetActive(UI_Version.showFPS);
    }
    private void Update()
    {
        FPS();
    }
    public void Go(string sceneName)
    {
        bool visible = false;
        // The label is visible on the two main menu scenes, and in every scene for experimental
        // builds.
        if (sceneName == "NewMainMenu" || sceneName == "bt_ForMM")
        {
            visible = true;
        }
        if (BuildProperties.experimental)
        {
            visible = true;
        }
        vText.transform.parent.gameObject.SetActive(visible);
        Refreshh();
    }
    private void FPS()
    {
        // Skips the text update while the FPS display is hidden.
        if (!fps.activeSelf)
        {
            return;
        }
        if (UI_Version.showFPS)
        {
            fpsText.text = fpsCounter.GetFPS();
        }
    }
}
