/*
 * On Awake, sets the TMP_Text font size from size_ifA when its condition holds, otherwise from
 * size_else. A negative size, the default -1, leaves the font size unchanged. Auto builds this
 * pair at runtime and applies it at once.
 */
using UnityEngine;
using TMPro;

public class ContextualFontSizeComponent : MonoBehaviour
{
    [System.Serializable]
    public class ConditionSize
    {
        public Condition condition;
        public float size = -1;
        public bool isTrue
        {
            get
            {
                // none is always true, and unknown values are false.
                switch (condition)
                {
                    case Condition.none:
                        return true;
                    case Condition.normalUI:
                        return !MetaManager.I().UserPrefs().EnlargedUIToggled();
                    case Condition.enlargedUI:
                        return MetaManager.I().UserPrefs().EnlargedUIToggled();
                    default:
                        return false;
                }
            }
        }
    }

    public enum Condition
    {
        none,
        enlargedUI,
        normalUI,
    }

    public ConditionSize size_ifA;
    public ConditionSize size_else;

    private void Awake()
    {
        // With no first entry configured, the font is left alone.
        if(size_ifA == null) { return; }
        Go();
    }

    private void Go()
    {
        float size = GetSize();
        if(size < 0) { return; }
        GetComponent<TMP_Text>().fontSize = size;
    }

    private float GetSize()
    {
        if (size_ifA.isTrue)
        {
            return size_ifA.size;
        }
        else
        {
            return size_else.size;
        }
    }

    internal void Auto(float scale)
    {
        size_ifA = new ConditionSize();
        size_ifA.condition = Condition.enlargedUI;
        // Example: font size 20 and scale 1.5 give 30 with enlarged UI. size_else keeps -1, so
        // normal UI leaves 20.
        size_ifA.size = (GetComponent<TMP_Text>().fontSize) * scale;

        size_else = new ConditionSize();
        Go();
    }
}
