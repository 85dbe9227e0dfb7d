/*
 * Fills a licence card for an ooblet with a photo, its name, the town name and fixed localized
 * labels. Init renders the given texture, writes each field through WriteField so every entry gets
 * the same color and highlight, and builds a random permit number. Update closes the panel on
 * cancel, but only while it is the topmost modal.
 */
using System;
using TMPro;
using UnityEngine;

public class UI_ShowLicense : UI_Panel, IRecordInstance
{
    public static UI_ShowLicense instance;

    public TMP_Text[] text_badgetown;
    public TMP_Text text_permitDept;
    public TMP_Text text_oobletName;
    public TMP_Text text_residence;
    public TMP_Text text_class;
    public TMP_Text text_licenseType;
    public TMP_Text text_permitNo;
    public TMP_Text text_nameOfLicense;
    public PhotoRenderer photoRenderer;


    public void RecordInstance()
    {
        instance = this;
    }
    public void Init(Texture2D tex, int mode, OobletController ooblet)
    {
        photoRenderer.RenderPhoto(tex);


        // Every badge-town label gets the same town name.
        foreach (TMP_Text text in text_badgetown)
            text.text = SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj;

        string cat = "UI_PhotoPlanner";

        string height = GetOobletHeight(ooblet);

        text_permitDept.text = TextObject.QuickObj("DEPARTMENT OF PERMITS", cat, 20, "driversLicense_", "");

        WriteField(text_oobletName, "name: {0}", ooblet.stats.NickName);
        WriteField(text_residence, "residence: {0}", SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj);
        WriteField(text_class, "class: {0}", TextObject.QuickObj("oobmobile", cat, 20, "driversLicense_", ""));
        WriteField(text_licenseType, "license type: {0}", TextObject.QuickObj("license", cat, 20, "driversLicense_", ""));
        string day = TextObject.Create("UI_misc/loadgame_day", "Day {0}", "").ToString(GameManager.I().day.ToString("000"));

        // Permit number is eight random digits, a hyphen and one letter from a to e, such as
        // 40417392-c; it changes on each Init.
        string nums = "";
        for (int i = 0; i < 8; i++)
            nums += UnityEngine.Random.Range(0, 10);

        nums += "-";

        nums += "abcde"[UnityEngine.Random.Range(0, 5)];

        Debug.Log(nums);

        WriteField(text_permitNo, "ID: {0}", nums);

        text_nameOfLicense.text = TextObject.QuickObj("OOBMOBILE LICENSE", cat, 20, "driversLicense_", "");


    }

    string GetOobletHeight(OobletController ooblet)
    {
        MeshRenderer mr = ooblet.transform.Find("root").GetComponent<MeshRenderer>();
        // Top of the mesh bounds: center plus half the height along y.
        Vector3 vec = mr.bounds.center + (Vector3.up * mr.bounds.extents.y);

        // Distance from the ooblet's origin to that top, in metres, times 100 and rounded; 0.473
        // gives 47, shown as "47cm".
        int height = Mathf.RoundToInt(Vector3.Distance(ooblet.transform.position, vec) * 100);

        return TextObject.Create("UI_misc/centimeters", "{0}cm", "").ToString(height.ToString());


    }

    void WriteField (TMP_Text field, string fieldName, string fieldEntry)
    {
        field.color = HelperMonkey.HexToColor(2858639);
        // The label's {0} is replaced by the entry wrapped in highlight rich text, so the label
        // and value show in different colors.
        field.text = TextObject.QuickObj(fieldName, "UI_PhotoPlanner", 20, "driversLicense_", "").ToString(GraphicsLibrary.Get().HighlightRichText(fieldEntry, "#2f2e2f"));



    }
    private void Update()
    {
        if (closing || opening)
            return;

        // Ignores cancel while another modal is on top, so one press closes only the uppermost
        // panel.
        if (UIManager.I().highestModal != this)
            return;

        InputController iCtrlr; Rewired.Player ctrlr;
        InputController.GetInputObjects(out iCtrlr, out ctrlr);
        if (iCtrlr.CancelBtn(ctrlr))
        {
            BeginClose();
        }
    }
}
