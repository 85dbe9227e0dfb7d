/*
 * Recolours each character of a TextMeshPro string by cycling through a colour array, putting one
 * rich-text colour tag before each character. The instance version runs once on Start over the
 * component's own text, and the static helpers do the same for any string and component.
 */
using TMPro;
using UnityEngine;

public class RainbowText : MonoBehaviour
{
    TMP_Text t;
    public Color[] colors;

    void Start()
    {
        Render();
    }

    void Render()
    {
        t = GetComponent<TMP_Text>();
        string s = t.text;
        string state = "";
        for (int i = 0; i < s.Length; i++)
        {
            // Characters wrap around the palette: with six colours, the seventh character (index
            // 6) uses colors[0] again.
            state += "<color=" + ColorToHex(colors[i % colors.Length]) + ">";
            state += s[i].ToString();
        }
        t.text = state;
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, which seeds six
    /// default colours.
    /// </summary>
    void Reset()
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
        // The Color argument converts to Color32, so each channel is 0 to 255 and formats as two
        // hex digits (255 becomes FF); alpha is dropped.
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        return "#" + hex;
    }

    public static void RenderRainbowText(Color[] colors, TMP_Text textComponent)
    {
        RenderRainbowText(colors, textComponent.text, textComponent);
    }

    public static void RenderRainbowText(Color[] colors, string text, TMP_Text textComponent)
    {
        textComponent.text = GetRainbowText(colors, text);
    }

    public static string GetRainbowText(Color[] colors, string text)
    {
        string state = "";
        for (int i = 0; i < text.Length; i++)
        {
            state += "<color=" + ColorToHex(colors[i % colors.Length]) + ">";
            state += text[i].ToString();
        }
        return state;
    }
}
