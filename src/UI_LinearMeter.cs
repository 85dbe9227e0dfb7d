/*
 * Drives a meter image from value / maxValue. valueAsDecimal follows that ratio each frame: eased,
 * moved at a fixed rate, or set directly when lerpSpeed is at most 0.01. It then sets the colour
 * from the colors gradient and either fillAmount or the rect size along one axis. Optionally it
 * also sets an overlay's alpha, plays a ticking sound whose pitch rises with the ratio, and
 * rotates the object. HardSet skips the easing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LinearMeter : MonoBehaviour
{
    public float value;
    public float maxValue;
    public Color[] colors;
    public Image meterImg;
    Vector3 scale;
    [System.NonSerialized]
    public float valueAsDecimal;
    public float lerpSpeed;
    public bool sound;

    public bool rotateToMatch;
    public float eulerOffset;

    public bool controlWidthInstead;
    public bool butActuallyHeight;

    public RectTransform dynamicFullSizeRect;
    public Vector2 fullSize;

    public LerpType lerpType;
    public enum LerpType
    {
        lerp,
        linearMove
    }

    public bool clamp = false;

    public void SetValues(float v, float mv)
    {
        value = v;
        maxValue = mv;
    }

    public const bool doWhiteWhenLerping = true;

    public Image gradientOverlayIfApplicable;
    public Color gradientColor;

    public void Awake()
    {
        gradientColor = gradientOverlayIfApplicable == null ? Color.black : gradientOverlayIfApplicable.color;
    }

    AudioSource clp;
    private void OnDestroy()
    {
        if (clp != null)
        {
            clp.Stop();
            Destroy(clp);
            clp = null;
        }
    }

    public void HardSet(float v, float mv = 1f)
    {
        this.value = v;
        this.maxValue = mv;
        valueAsDecimal = v / mv;
        if (clamp)
            valueAsDecimal = Mathf.Clamp(valueAsDecimal, 0, 1);
        SetFill();
    }

    public bool IsChanging()
    {
        // True while the shown ratio is more than 0.05 away from the target, e.g. 0.5 shown
        // against 0.6.
        return Mathf.Abs(valueAsDecimal - value / maxValue) > 0.05f;
    }

    void SetAudioSrc(AudioSource obj)
    {
        clp = obj;
    }

    public float overlayWhite = 0;

    void Update()
    {
        if (dynamicFullSizeRect != null)
        {
            fullSize.x = dynamicFullSizeRect.rect.size.x;
            fullSize.y = dynamicFullSizeRect.rect.size.y;
        }
        
        if(clp != null)
        {
            // A ratio from 0 to 1 maps the pitch from 2 to 4.
            clp.pitch = 2 + 2 * valueAsDecimal;
        }

        // SetAudioSrc, the only setter of clp, is handed over here as the callback.
        NewScrollingText.PlayAudio(sound, clp, SetAudioSrc, AudioLibrary.Get().ticktick);

        if (lerpSpeed > 0.01f)
        {
            // Example with lerpSpeed 5 at 0.02 s per frame: lerp closes 10% of the gap, while
            // linearMove steps at most 0.1.
            valueAsDecimal = lerpType == LerpType.lerp ? Mathf.Lerp(valueAsDecimal, value / maxValue, Time.unscaledDeltaTime * lerpSpeed) : Mathf.MoveTowards(valueAsDecimal, value / maxValue, Time.unscaledDeltaTime * lerpSpeed);
        }
        else
        {
            valueAsDecimal = value / maxValue;
        }

        if (gradientOverlayIfApplicable != null)
        {
            // The overlay alpha uses the ratio before the optional clamp below.
            gradientColor.a = valueAsDecimal;
            gradientOverlayIfApplicable.color = gradientColor;
        }

        if (clamp)
            valueAsDecimal = Mathf.Clamp(valueAsDecimal, 0, 1);

        SetColor();

        if (!controlWidthInstead)
            SetFill();
        else
            SetWidth();

        if (rotateToMatch)
            transform.localEulerAngles = new Vector3(0, 0, eulerOffset + valueAsDecimal * 360 * 0.5f);
    }

    public void SetWidth()
    {
        if (!butActuallyHeight)
            meterImg.rectTransform.sizeDelta = new Vector2(fullSize.x * valueAsDecimal, fullSize.y);
        else
            meterImg.rectTransform.sizeDelta = new Vector2(fullSize.x, fullSize.y * valueAsDecimal);
    }

    public void SetFill()
    {
        meterImg.fillAmount = valueAsDecimal;
    }

    void SetColor()
    {
        if (colors == null || colors.Length == 0)
            return;

        float lerpT;
        // Example with 3 colours at ratio 0.75: p is 1.5, so a is 1 and lerpT is 0.5, halfway
        // between colors[1] and colors[2]. At ratio 1, a is pulled back to 1 with lerpT 1, giving
        // colors[2]. A single colour always yields colors[0].
        float p = Mathf.Clamp(valueAsDecimal, 0, 1) * (colors.Length - 1);
        int a = Mathf.FloorToInt(p);

        if (a > colors.Length - 2)
        {
            a = Mathf.Max(colors.Length - 2, 0);
            lerpT = 1;
        }
        else
        {
            lerpT = p % 1;
        }

        int b = Mathf.Min(a + 1, colors.Length - 1);

        Color chosen = Color.Lerp(colors[a], colors[b], lerpT);
        // overlayWhite from 0 to 1 fades the chosen colour toward white.
        meterImg.color = Color.Lerp(chosen, Color.white, overlayWhite);
    }
}
