/*
 * Shows stacked pop-up alerts that fade in, stay for a while and fade out, and merges repeated
 * item pickups into one counting alert. Go takes a pooled row from listy and places it above the
 * highest active row. It colours and sizes the row through Alert.InitRect, plays a sound and
 * starts ShowRoutine. ShowRoutine waits for the alert's timeOut, fades it and returns the row to
 * the pool. Go_Item looks up a live alert by item name in alerts and, if one exists, extends and
 * counts it instead of adding one. All timing uses unscaled time, so alerts still run when the
 * time scale changes.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BetterLittleAlert : UI_Panel, IRecordInstance
{
    public static UI_BetterLittleAlert instance;

    public UI_ListTypeB listy;
    /// <summary>
    /// Indexed by Go's color argument.
    /// </summary>
    public NumberLibrary.ColourPairing[] colors;

    /// <summary>
    /// Live alerts, created lazily in Go and removed when fade-out begins, so a fading alert is
    /// never matched again.
    /// </summary>
    List<Alert> alerts;

    /// <summary>
    /// time1/ease1 drive the scale-in and time2/ease2 the slide-in in Animate.
    /// </summary>
    public float time1;
    public float time2;
    public float time3;
    public EaseType ease1;
    public EaseType ease2;
    public EaseType ease3;

    public override float fontSizeScale => 1.2f;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// wide picks a width of 450 over 300. bonusDuration adds to the 3-second timeout, so 2 gives 5
    /// seconds. A null sound plays genericAlert3.
    /// </summary>
    public Alert Go(string message, float height_unused = 100f, string id = "", int color = 0, float bonusDuration = 0f, 
        AudioSequence sound = null, bool wide = false)
    {
        Alert alert = new Alert();
        alert.id = id;
        // Measured before AddOne so the new row is not counted in its own placement.
        float top = HighestPoint();
        RectTransform rect = listy.AddOne().transform as RectTransform;
        alert.color = colors[color];
        alert.srcString = message;
        alert.InitRect(top, rect, (wide)? 450 : 300);
        alert.timeOut += bonusDuration;

        if (sound != null) ServiceSingleton<AudioManager>.I().PlaySequence(sound);
        else ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().genericAlert3);

        Animate(rect);
        StartCoroutine(ShowRoutine(alert));

        if (alerts == null) alerts = new List<Alert>();

        alerts.Add(alert);

        return alert;
    }

    public void Go_Item(CollectableItem item)
    {
        // The item's name is the alert id, so pickups of the same item merge while the alert is
        // live.
        Alert alert = FindMatchingAlert(item.name);
        if (alert != null)
        {
            alert.Delay();
            alert.ItemPlusPlus(item);
        }
        else
        {
            Go(item.DisplayName(false), 0, item.name, sound: null, wide: true)
                .ItemPlusPlus(item);
        }
    }

    public Alert FindMatchingAlert(string id)
    {
        if (alerts == null) return null;
        for (int i = 0; i < alerts.Count; i++)
        {
            if (alerts[i].id == id) return alerts[i];
        }
        return null;
    }

    /// <summary>
    /// Fades from alpha 0 to 1 over 0.25s, while the box grows from 80% scale and slides up from 60
    /// units below.
    /// </summary>
    void Animate(Transform newItem)
    {
        RectTransform box = newItem.Find("box") as RectTransform;
        CanvasGroup cg = newItem.gameObject.GetComponent<CanvasGroup>();

        cg.alpha = 0;
        cg.ZKalphaTo(1, 0.25f).setEaseType(EaseType.Linear).setIsTimeScaleIndependent().start();

        box.anchoredPosition = new Vector2(0, -60);
        box.localScale = Vector3.one * 0.8f;

        box.ZKlocalScaleTo(Vector3.one, time1).setIsTimeScaleIndependent().setEaseType(ease1).start();
        box.ZKanchoredPositionTo(Vector2.zero, time2).setIsTimeScaleIndependent().setEaseType(ease2).start();
    }

    /// <summary>
    /// Each active row contributes its top edge plus a 20-unit gap, and the largest wins. Example:
    /// a row at y 0 with height 80 gives 100. The result is 0 with no items or no active rows.
    /// </summary>
    float HighestPoint()
    {
        float height = 0;
        if (listy.items == null) return 0;
        for (int i = 0; i < listy.items.Count; i++)
        {
            if (!listy.items[i].activeSelf) continue;
            RectTransform rt = listy.items[i].transform as RectTransform;
            float check = rt.anchoredPosition.y + rt.sizeDelta.y + 20;
            if (check > height) height = check;
        }
        return height;
    }

    IEnumerator ShowRoutine(Alert alert)
    {
        while (Time.unscaledTime < alert.timeOut)
        {
            yield return null;
        }

        alert.rt.gameObject.GetComponent<CanvasGroup>().ZKalphaTo(0, 0.4f).setIsTimeScaleIndependent().start();
        // Removed at the start of the fade so Go_Item can no longer extend it.
        alerts.Remove(alert);

        yield return new WaitForSecondsRealtime(0.4f);
        
        listy.SleepThis(alert.rt.gameObject);
        // Zeroed so the pooled row starts clean when AddOne hands it out again.
        alert.rt.anchoredPosition = Vector2.zero;
        alert.rt.sizeDelta = Vector2.zero;
    }

    public class Alert
    {
        public string srcString;
        public RectTransform rt;
        public NumberLibrary.ColourPairing color;
        public Sprite sprite;
        public float timeOut;
        public bool closing;
        public string id;
        public int itemQuantity;
        internal AudioSequence sound;

        /// <summary>
        /// The height is first set to 300 so the text lays out at the final width, then shrunk to
        /// the text's preferred height plus 25. The timeout starts at 3 seconds; Go adds any bonus
        /// afterwards. Colour C goes to text, B to the box and A to the background.
        /// </summary>
        public void InitRect(float pos, RectTransform rect, float width)
        {
            rt = rect;
            rt.sizeDelta = new Vector2(width, 300);
            rt.anchoredPosition = new Vector2(0, pos);
            timeOut = Time.unscaledTime + 3;

            TMP_Text text = rt.Find("box/n").GetComponent<TMP_Text>();
            text.text = srcString;
            text.ForceMeshUpdate();
            rt.sizeDelta = new Vector2(width, text.GetPreferredValues().y + 25);

            text.color = color.C;
            rt.Find("box").GetComponent<Image>().color = color.B;
            rt.Find("box_bg").GetComponent<Image>().color = color.A;

            rt.Find("box/sprite").gameObject.SetActive(false);

            TextJustifyForNonItem(rt.Find("box/n").GetComponent<TMP_Text>());
        }

        /// <summary>
        /// Resets to now plus 3 seconds, which discards any earlier bonusDuration.
        /// </summary>
        public void Delay()
        {
            timeOut = Time.unscaledTime + 3;
        }

        /// <summary>
        /// Counts pickups and rewrites the text as "+N name", so the third pickup reads "+3 " plus
        /// the name. It shows the item sprite and left-aligns the text past a 50-unit margin.
        /// </summary>
        public void ItemPlusPlus(CollectableItem item)
        {
            itemQuantity++;
            srcString = "+";
            srcString += itemQuantity.ToString();
            srcString += " " + item.DisplayName(false);

            rt.Find("box/n").GetComponent<TMP_Text>().text = srcString;
            rt.Find("box/sprite").gameObject.SetActive(true);
            rt.Find("box/sprite").GetComponent<Image>().sprite = item.Sprite;

            TextJustifyForItem(rt.Find("box/n").GetComponent<TMP_Text>());
        }

        void TextJustifyForItem(TMP_Text text)
        {
            text.margin = new Vector4(50, 0, 0, 0);
            text.alignment = TextAlignmentOptions.MidlineLeft;
        }

        void TextJustifyForNonItem(TMP_Text text)
        {
            text.margin = new Vector4(0, 0, 0, 0);
            text.alignment = TextAlignmentOptions.Midline;
        }
    }
}
