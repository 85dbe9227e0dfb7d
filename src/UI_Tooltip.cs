/*
 * A tooltip panel with a main text and a/x/y/b button hints that stays visible only while
 * ShowTooltip keeps being called; Update hides it once more than two frames pass without a call.
 * Each panel has a version, and only sources whose panelType matches it are drawn. Type 3 shows a
 * single message in either main or main_left depending on leftAlign, while other types show the
 * message and the button groups, each sized to its text by UpdateText. When globalBG is set, it is
 * moved and resized to cover the active button groups every time a group is placed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Tooltip : UI_Panel, IRecordInstance
{
    public static UI_Tooltip instance;
    public RectTransform a_grp;
    public RectTransform x_grp;
    public RectTransform y_grp;
    public RectTransform b_grp;
    public RectTransform main;
    public RectTransform main_left;
    public TMP_Text main_text;
    public TMP_Text main_left_text;
    public TMP_Text x_text;
    public TMP_Text a_text;
    public TMP_Text y_text;
    public TMP_Text b_text;
    public float yOffset;
    public float xOffset;
    /// <summary>
    /// Compared with each source's panelType to decide whether this panel draws it.
    /// </summary>
    public int version;

    public RectTransform globalBG;
    int lastCall = 0;
    public float widthMultiplier;
    public float padding;

    public void RecordInstance()
    {
        instance = this;
    }
    public void Update()
    {
        if (Time.frameCount > lastCall + 2)
        {
            BeHidden();
            return;
        }
        BeShown();
    }

    private void BeShown()
    {
        if (lastSrc != null)
        {
            Pos(main);
            Pos(main_left);
        }
        GetCanvasGroup().alpha = 1;
    }
    private void BeHidden()
    {
        GetCanvasGroup().alpha = 0;
    }

    /// <summary>
    /// Only exact empty strings count, so null is not treated as empty. bButton is not checked, so
    /// a source with only a b hint counts as empty.
    /// </summary>
    private bool Empty(string a, string b, string c, string d)
    {
        if (a == "" && b == "" && c == "" && d == "") return true;
        return false;
    }

    ToolTippableUI lastSrc = null;

    public Image mainSprite;
    public void ShowTooltip(Vector3 position, ToolTippableUI src)
    {
        // The same source for this version with content only keeps the tooltip alive without
        // redrawing it.
        if (src == lastSrc && src.panelType == version && !Empty(src.tooltipMessage, src.aButton, src.xButton, src.yButton))
        {
            lastCall = Time.frameCount;
            return;
        }

        lastSrc = src;
        if (Empty(src.tooltipMessage, src.aButton, src.xButton, src.yButton))
        {
            BeHidden();
            return;
        }
        // A source for another version is recorded but draws nothing and does not renew lastCall,
        // so the panel fades out two frames later.
        if (src.panelType != version) return;

        if (src.panelType != 3)
        {
            UpdateText(main, main_text, src.tooltipMessage);
            UpdateText(x_grp, x_text, src.xButton);
            UpdateText(a_grp, a_text, src.aButton);
            UpdateText(y_grp, y_text, src.yButton);
            UpdateText(b_grp, b_text, src.bButton);
            // A group is shown only when its text is not exactly an empty string.
            x_grp.gameObject.SetActive(src.xButton != "");
            a_grp.gameObject.SetActive(src.aButton != "");
            y_grp.gameObject.SetActive(src.yButton != "");
            b_grp.gameObject.SetActive(src.bButton != "");
            if (mainSprite != null) mainSprite.enabled = src.tooltipMessage != "";
        }
        else
        {
            if (!src.leftAlign)
            {
                // toggleNullString hides the container that gets the empty string, so only one of
                // main and main_left is visible.
                UpdateText(main, main_text, src.tooltipMessage, true);
                UpdateText(main_left, main_left_text, "", true);
            }
            else
            {
                UpdateText(main, main_text, "", true);
                UpdateText(main_left, main_left_text, src.tooltipMessage, true);
            }
        }
        Pos(main);
        Pos(main_left);

        if (globalBG != null)
        {
            MatchGlobalBGSize();
        }

        lastCall = Time.frameCount;
    }

    RectTransform[] grpsAsArr;

    void MatchGlobalBGSize()
    {
        if (grpsAsArr == null) grpsAsArr = new RectTransform[] { a_grp, x_grp, y_grp, b_grp };
        // The background sits at the first active group in a, x, y, b order, or at b when none of
        // them are active.
        globalBG.position = a_grp.gameObject.activeSelf ? a_grp.position :
        x_grp.gameObject.activeSelf ? x_grp.position :
        y_grp.gameObject.activeSelf ? y_grp.position : b_grp.position;

        float totalWidth = 0;
        for (int i = 0; i < grpsAsArr.Length; i++)
        {
            if (grpsAsArr[i].gameObject.activeSelf)
                totalWidth += grpsAsArr[i].sizeDelta.x;
        }

        // Height is fixed at 46 and width is the sum of the active groups, for example 120 plus 80
        // gives 200. The background is hidden when the total is 1 or less.
        globalBG.sizeDelta = new Vector2(totalWidth, 46);
        globalBG.gameObject.SetActive(totalWidth > 1);
    }
    private void Pos(RectTransform grp)
    {
        if (grp == null) return;
        grp.position = lastSrc.transform.position;
        grp.anchoredPosition += Vector2.right * xOffset;
        // A depth of -1 means none was given, and -800 is used instead.
        grp.anchoredPosition3D += new Vector3(lastSrc.offset.x, lastSrc.offset.y, lastSrc.depthIfApplicable == -1 ? -800 : lastSrc.depthIfApplicable);
        if (globalBG != null)
        {
            MatchGlobalBGSize();
        }
    }
    private void UpdateText(RectTransform container, TMP_Text t, string message, bool toggleNullString = false)
    {
        if (t == null) return;
        if (toggleNullString)
        {
            container.gameObject.SetActive(!string.IsNullOrEmpty(message));
            // A hidden container keeps its old text and size.
            if (!container.gameObject.activeSelf) return;
        }

        t.text = message;
        // Forces a mesh update so GetPreferredValues measures the new text. Example: a preferred
        // width of 100 with widthMultiplier 1.2 and padding 20 gives a container 140 wide, keeping
        // its current height.
        t.ForceMeshUpdate();
        float width = t.GetPreferredValues().x;
        container.sizeDelta = new Vector2((width * widthMultiplier) + padding, container.sizeDelta.y);
    }
    public void ForceRefresh()
    {
        lastSrc = null;
    }
    public static void ForceRefresh_S()
    {
        // Does nothing when no panel has recorded itself.
        if (instance == null) return;
        instance.ForceRefresh();
    }
}
