/*
 * Resizes a RectTransform to the rendered size of a TextMeshPro text plus padding, along the
 * height only, the width only, or both, as vertical and andHorizontal choose. SetText writes the
 * string, forces a mesh rebuild so the rendered sizes are current, and then writes the new
 * sizeDelta. Update calls SetText whenever refreshNow is set. That flag is set from the inspector,
 * by the lifecycle callbacks when autoRefresh is on, or each frame the text properties change. The
 * static helpers send text through a ContainedText on the text object or its parent.
 */
using UnityEngine;
using TMPro;


/// <summary>
/// Makes Update run in the editor too, where it refreshes every frame.
/// </summary>
[ExecuteInEditMode]
public class ContainedText : MonoBehaviour
{
    public TMP_Text textComponent;
    public RectTransform container;
    /// <summary>
    /// Added on the single axis being fitted. The two-axis mode uses paddingIfBothDimensions
    /// instead.
    /// </summary>
    public float padding;
    public Vector2 paddingIfBothDimensions;
    public bool refreshNow;
    public bool vertical;
    public bool andHorizontal;
    public bool autoRefresh;
    /// <summary>
    /// -1 turns the floor off. Otherwise the floor applies after padding, and also to empty text.
    /// Example: height 20 plus padding 8 gives 28, which a minimum of 40 raises to 40.
    /// </summary>
    public int minimumDimension = -1;

    /// <summary>
    /// Setting this resizes the container, while assigning textComponent.text directly does not.
    /// </summary>
    public string text { get { return textComponent.text; } set { SetText(value); } }

    public void SetText(string text)
    {
        textComponent.text = text;
        //ForceMeshUpdate can throw errors when the font's atlas is out of space.
        //To avoid freezing the game when this happens, we wrap the call in a mini try/catch block.
        try
        {
            textComponent.ForceMeshUpdate();
        }
        catch
        {
            Debug.LogError("font error");
        }
        float dim = 0;

        Vector2 curSize = container.sizeDelta;

        // The combination !vertical with andHorizontal matches none of the three branches, so
        // nothing is resized.
        if (vertical && !andHorizontal)
        {
            dim = textComponent.renderedHeight;
            // Empty text collapses the axis to 0 and ignores padding, unless the minimum raises
            // it.
            curSize.y = text == "" ? 0 : dim + padding;
            if (minimumDimension != -1)
            {
                if (curSize.y <= minimumDimension)
                {
                    curSize.y = minimumDimension; 
                }
            }
            container.sizeDelta = curSize;
        }
        if (!vertical && !andHorizontal)
        {
            dim = textComponent.renderedWidth;
            curSize.x = text == "" ? 0 : dim + padding;
            if (minimumDimension != -1)
            {
                if (curSize.x <= minimumDimension)
                {
                    curSize.x = minimumDimension;
                }
            }
            container.sizeDelta = curSize;
        }
        if (vertical && andHorizontal)
        {
            Vector2 currentRendered = new Vector2(textComponent.renderedWidth, textComponent.renderedHeight);
            curSize = text == "" ? Vector2.zero : currentRendered + paddingIfBothDimensions;
            if (minimumDimension != -1)
            {
                if (curSize.x <= minimumDimension)
                {
                    curSize.x = minimumDimension;
                }
                if (curSize.y <= minimumDimension)
                {
                    curSize.y = minimumDimension;
                }
            }
            container.sizeDelta = curSize;
        }
    }

    internal static void SetAndContainIfPossible(GameObject obj, string v)
    {
        TMP_Text textcomp = obj.GetComponent<TMP_Text>();
        if (textcomp == null) { textcomp = obj.GetComponentInChildren<TMP_Text>(true); }

        if (textcomp != null)
        {
            SetAndContainIfPossible(textcomp, v);
        }
    }

    internal static void SetAndContainIfPossible(TMP_Text txt, string v)
    {
        ContainedText ct = null;
        ct = txt.GetComponent<ContainedText>();
        if (ct == null)
        {
            // The ContainedText may sit on the text's parent, the container itself, instead of on
            // the text object.
            ct = txt.transform.parent.GetComponent<ContainedText>();
        }
        if (ct == null)
        {
            // Without a ContainedText the text is still set, but no container is resized.
            Debug.LogError("err");
            txt.text = v;
        }
        else
        {
            ct.text = v;
        }
    }

    void Awake()
    {
        if (autoRefresh) { refreshNow = true; }
    }

    void OnEnable()
    {
        if (autoRefresh) { refreshNow = true; }
    }

    void Start()
    {
        if (autoRefresh) { refreshNow = true; }
    }

    public void Update()
    {
        if (autoRefresh)
        {
            // In edit mode this is true every frame, so the layout follows inspector edits live.
            if (textComponent.havePropertiesChanged || !Application.isPlaying)
            {
                refreshNow = true;
            }
        }
        if (refreshNow)
        {
            // Cleared before SetText, so each request resizes once.
            refreshNow = false;
            SetText(textComponent.text);
        }
    }
}
