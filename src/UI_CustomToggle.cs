/*
 * Polls toggleEnabled each frame. When it changes, the Image sprite and text colour are swapped
 * and the scale is tweened to 1.05 (on) or 0.95 (off) over 0.25 s, independent of time scale.
 */
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CustomToggle : MonoBehaviour
{
    bool lastState = false;
    public bool toggleEnabled = true;

    Image image;
    public Sprite enabledSprite;
    public Sprite disabledSprite;

    public Color enabled_textColor;
    public Color disabled_textColor;

    public TMP_Text text;

    void Start()
    {
        image = GetComponent<Image>();
        StateChanged();
    }

    void Update()
    {
        // lastState starts false, so a toggle that is on at start runs StateChanged in Start and
        // again on the first Update.
        if (toggleEnabled != lastState)
            StateChanged();

        lastState = toggleEnabled;
    }

    void StateChanged()
    {
        if(toggleEnabled)
        {
            OnBecameEnable();
        }
        else
        {
            OnBecameDisable();
        }
    }

    void OnBecameEnable()
    {
        image.sprite = enabledSprite;

        if (text)
            text.color = enabled_textColor;

        transform
        .ZKlocalScaleTo( Vector3.one * 1.05f, 0.25f)
        .setIsTimeScaleIndependent()
        .start();
    }

    void OnBecameDisable()
    {
        image.sprite = disabledSprite;

        if(text)
            text.color = disabled_textColor;

        transform
        .ZKlocalScaleTo(Vector3.one * 0.95f, 0.25f)
        .setIsTimeScaleIndependent()
        .start();
    }
}
