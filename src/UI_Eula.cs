/*
 * Shows the licence agreement and records acceptance. OpenIfNeverAgreed opens it unless the saved
 * table of contents is loaded and marks it agreed. Init fills the body and the localized headers
 * and buttons. Agree saves the flag and closes, while Disagree leaves the panel open and only
 * shows a centred error tip.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static HelperMonkey;


public class UI_Eula : UI_Panel, IRecordInstance
{
    public static UI_Eula instance;

    public TMP_Text t;
    public GameObject iAgreeBtn;
    public GameObject declineBtn;
    public TMP_Text ct1;
    public TMP_Text ct2;

    public static TextObject eulaHeader1;

    public static TextObject eulaHeader2;
    public static TextObject iAgreeBtnString;
    public static TextObject declineBtnString;

    public TextAsset eulaText;
    public TextAsset eulaText_switch;

    public void RecordInstance()
    {
        instance = this;
    }

    public static void LocalizeStrings()
    {
        eulaHeader1 = TextObject.Create("UI_Misc/eulaHeader", "end user license agreement", "");
        eulaHeader2 = TextObject.Create("UI_Misc/eulaHeader2", "Please read this agreement in its entirety. You must agree with the terms of this agreement to play <color=yellow>Ooblets</color>.", "");
        iAgreeBtnString = TextObject.Create("UI_misc/eulaIAgreeBtn", "I agree", "");
        declineBtnString = TextObject.Create("UI_misc/eulaDeclineBtn", "decline", "");
    }

    public static void OpenIfNeverAgreed()
    {
        // The panel opens both when the table of contents is not yet loaded and when agreement is
        // false.
        if (!(OobletsTOCHolder.Loaded() && OobSave.OobletsTOC.Get().eulaAgreed))
            ManagerSingleton<UIManager>.I().GetPanel<UI_Eula>().Init();
    }

    public void Init()
    {
        ApplyText();

        ct1.text = (string)eulaHeader1;
        ct2.text = (string)eulaHeader2;

        iAgreeBtn.GetComponentInChildren<ContainedText>().text = (string)iAgreeBtnString;
        declineBtn.GetComponentInChildren<ContainedText>().text = (string)declineBtnString;
    }

    public void ApplyText()
    {
        t.text = EulaText();
    }

    string EulaText()
    {
        string r;
        // Switch builds read a separate agreement text asset.
        if(DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.Switch)
        {
            r = eulaText_switch.text;
        }
        else
        {
            r = eulaText.text;
        }
       
        // Turns the text's [hl] and [hl2] markers into TextMeshPro rich-text tags: bold orange for
        // [hl] and italic pink for [hl2].
        r = r.Replace("[hl]", "<b><color=#FF5533>");
        r = r.Replace("[/hl]", "</b></color>");
        r = r.Replace("[hl2]", "<i><color=#C65887>");
        r = r.Replace("[/hl2]", "</i></color>");
        return r;
    }

    public void Agree()
    {
        OobSave.OobletsTOC.Get().eulaAgreed = true;
        // Writes the table of contents right away so the agreement survives a restart.
        OobSave.NewSaveManager.WriteFile_TOC(null);
        BeginClose();
    }

    public void Disagree()
    {
        TextObject t = TextObject.Create("UI_Misc/eulaErr", "To play Ooblets, you must read and agree to the End User License Agreement. If you don't wish to agree, please close the application.", "");

        // A long-sentence error tip in the centre that stays for 4 seconds.
        ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen((string)t, true, 4);
    }
}
