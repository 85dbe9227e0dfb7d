/*
 * Wraps each character of a TextMeshPro string in per-character color and/or size rich-text tags,
 * cycling through the colors and sizes arrays by character index. Setting refresh makes the next
 * Update strip rich text from the component's current text and re-render it with the tags chosen
 * by textMode. The static helpers build a color-only version for any text or text component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewRainbowText : MonoBehaviour
{
    /// <summary>
    /// colors emits only color tags, sizes only size-percent tags, and colorsAndSizes emits both
    /// before each character.
    /// </summary>
    public enum TextMode
    {
        colors,
        sizes,
        colorsAndSizes
    }

    public Color[] colors;
    public float[] sizes;
    public TextMode textMode;

    private void Refresh()
    {
        string text = GetComponent<TMP_Text>().text;

        // Stripping first keeps tags from an earlier render from being counted as characters and
        // wrapped again.
        text = HelperMonkey.DiscardRichText(text);
        Render(text);
    }

    public bool refresh;

    private void Update()
    {
        if (refresh) {
            Refresh();
            // Cleared after one run so the rebuild happens once per request rather than every
            // frame.
            refresh = false;
        }
    }

    public static Color[] BasicColors()
    {
        Color[] colors = new Color[6];
        ColorUtility.TryParseHtmlString("#ff7878", out colors[0]);
        ColorUtility.TryParseHtmlString("#68cec1", out colors[1]);
        ColorUtility.TryParseHtmlString("#aef271", out colors[2]);
        ColorUtility.TryParseHtmlString("#8481ff", out colors[3]);
        ColorUtility.TryParseHtmlString("#b56bdc", out colors[4]);
        ColorUtility.TryParseHtmlString("#d9ad58", out colors[5]);
        return colors;
    }

    public void Render(string str)
    {
        string endString = "";
        for (int i = 0; i < str.Length; i++) {
            string copy = "";
            switch (textMode) {
                case TextMode.colorsAndSizes:
                    // The index wraps by modulo: with six colors, the seventh character (i = 6)
                    // uses colors[0]. The array used by the current mode must be non-empty, since
                    // its length is the divisor.
                    copy += "<color=[col]><size=[size]%>".Replace("[col]", ColorToHex(colors[i % colors.Length]))
                                                         .Replace("[size]", sizes[i % sizes.Length].ToString());
                    break;
                case TextMode.colors:
                    copy += "<color=[col]>".Replace("[col]", ColorToHex(colors[i % colors.Length]));
                    break;
                case TextMode.sizes:
                    // In sizes mode no tag is added while the language is cn, so those characters
                    // pass through unchanged.
                    if (MetaManager.lang != LocalizedGroup.Language.cn) {
                        copy += "<size=[size]%>".Replace("[size]", sizes[i % sizes.Length].ToString());
                    }
                    break;
                default:
                    break;
            }

            // Tags are never closed; each new opening tag overrides the previous one for the
            // following character.
            copy += str[i];
            endString += copy;
        }

        GetComponent<TMP_Text>().text = endString;
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it seeds the same six
    /// colors that BasicColors returns.
    /// </summary>
    private void Reset()
    {
        colors = new Color[6];
        ColorUtility.TryParseHtmlString("#ff7878", out colors[0]);
        ColorUtility.TryParseHtmlString("#68cec1", out colors[1]);
        ColorUtility.TryParseHtmlString("#aef271", out colors[2]);
        ColorUtility.TryParseHtmlString("#8481ff", out colors[3]);
        ColorUtility.TryParseHtmlString("#b56bdc", out colors[4]);
        ColorUtility.TryParseHtmlString("#d9ad58", out colors[5]);
    }

    public static string ColorToHex(Color32 color)
    {
        // Only RGB is written and alpha is dropped, so Color32(255,120,120,128) gives "#FF7878"; a
        // Color argument converts implicitly to Color32.
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        string hexAlpha = hex;            
        return "#" + hexAlpha;
    }

    public static void RenderRainbowText(Color[] colors, TMP_Text textComponent)
    {
        RenderRainbowText(colors, textComponent.text, textComponent);
    }

    public static void RenderRainbowText(Color[] colors, string text, TMP_Text textComponent)
    {
        textComponent.text = GetRainbowText(colors, text);
    }

    /// <summary>
    /// Does the same per-character color wrapping as Render in colors mode, but it does not strip
    /// existing rich text or check the language.
    /// </summary>
    public static string GetRainbowText(Color[] colors, string text)
    {
        string endString = "";
        //Colorize every individual letter of the text
        //the variable colorization is based on the Colors array
        for (int i = 0; i < text.Length; i++) {
            endString += "<color=" + ColorToHex(colors[i % colors.Length]) + ">";
            endString += text[i];
        }
        return endString;
    }
}
