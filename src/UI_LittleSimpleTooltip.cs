/*
 * A small tooltip that stays visible only while callers keep calling ShowTooltip. Update hides it
 * once more than two frames have passed since the last call. Each source's type picks one of the
 * grps groups, and Pos moves that group to the source plus its offset and depth while parking the
 * other groups off screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class UI_LittleSimpleTooltip : UI_Panel, IRecordInstance
{
    public static UI_LittleSimpleTooltip instance;
    public RectTransform main;
    public ContainedText[] txt;
    int lastCall = 0;
    public void RecordInstance()
    {
        instance = this;
    }

    public RectTransform[] grps;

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
            Pos(lastSrc.type);
        }
        GetCanvasGroup().alpha = 1;
    }
    private void BeHidden()
    {
        GetCanvasGroup().alpha = 0;
    }


    LittleTooltip_JustTxtNotGlyph lastSrc = null;
    public void ShowTooltip(Vector3 position, LittleTooltip_JustTxtNotGlyph src)
    {
        // The same source with text only renews the timestamp and skips rewriting the text;
        // ForceRefresh clears lastSrc so that the next call rewrites it.
        if (src == lastSrc && !string.IsNullOrEmpty(src.tooltipMessage))
        {
            lastCall = Time.frameCount;
            return;
        }

        lastSrc = src;
        // An empty message hides the tooltip without renewing lastCall, so it stays hidden.
        if (string.IsNullOrEmpty(src.tooltipMessage))
        {
            BeHidden();
            return;
        }
        txt[src.type].text = src.tooltipMessage;
        Pos(src.type);
        lastCall = Time.frameCount;
    }
    private void Pos(int type)
    {
        for (int i = 0; i < grps.Length; i++)
        {
            if (i == type)
            {
                grps[i].position = lastSrc.transform.position;
                grps[i].anchoredPosition3D += new Vector3(lastSrc.offset.x, lastSrc.offset.y, lastSrc.depth);
            }
            else
                grps[i].position = new Vector2(-3000, -3000);
        }
    }
    public void ForceRefresh()
    {
        lastSrc = null;
    }
}
