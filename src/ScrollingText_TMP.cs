/*
 * Animates text one character at a time: each character pops in on its own floating copy, and the
 * real TMP text is then revealed up to that character. BeginWrite sets the text and measures every
 * character's centre into `helpers`. It then starts AnimateEm, which releases characters in order
 * as Update advances a fractional counter at `speed` characters per unscaled second. Each released
 * character runs Animate on a pooled copy of this object, which scales in, holds, then raises
 * `maxVisibleCharacters` and goes back to the pool. Complete pushes the counter past the end so
 * every remaining character starts at once, and IsComplete reports when the whole run has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Prime31.ZestKit;

public class ScrollingText_TMP : MonoBehaviour
{
    /// <summary>
    /// One entry per character in `textInfo` order, rebuilt by each FillCharacterData call; an
    /// entry's index is the character index used for `maxVisibleCharacters`.
    /// </summary>
    public List<ScrollingText_TMP.AnimateHelper> helpers;
    public TMP_Text textComponent;
    /// <summary>
    /// Template for every floating character: a copy of this object with this script removed,
    /// created once on the first BeginWrite and also the first pool entry.
    /// </summary>
    private GameObject singleChar;
    private bool animating;
    private bool forceEnd;
    /// <summary>
    /// Fractional count of characters released so far; AnimateEm starts character i only once this
    /// reaches i, so character 0 starts immediately.
    /// </summary>
    private float characterWeveAnimatedUpTo;
    public float speed = 35f; //up = faster
    public float tweenSpeed = .35f;
    public bool doDebug;
    public bool verticalCenter;
    public List<Transform> unusedCharPool;
    public float timeBegan;

    /// <summary>
    /// Skips to the end of the current run, but does nothing within 0.15 unscaled seconds of
    /// BeginWrite.
    /// </summary>
    public void Complete()
    {
        if(Time.unscaledTime > timeBegan + .15f)
        {
            // Shortens the scale tween and hold for every character started from now on, and the
            // final wait in AnimateEm.
            tweenSpeed = .15f;
            forceEnd = true;
            // Puts the counter past the last index, so the wait loop in AnimateEm releases all
            // remaining characters on its next check.
            characterWeveAnimatedUpTo = helpers.Count + 1;
        }
    }

    /// <summary>
    /// Joins the stored characters, with sprites appearing as spaces, and returns the literal
    /// "null" when nothing has been measured.
    /// </summary>
    private string HelpersToText()
    {
        string t = "";
        if(helpers == null)
        {
            return "null";
        }
        
        for(int i = 0; i < helpers.Count; i++)
        {
            t += helpers[i].character;
        }
        return t;
    }

    public bool IsComplete()
    {
        return !animating;
    }

    /// <summary>
    /// Starts a new run: it resets the timing state, makes sure the template and pool exist,
    /// measures the new text, then starts the coroutine that releases characters.
    /// </summary>
    public void BeginWrite(string text)
    {
        tweenSpeed = .35f;
        timeBegan = Time.unscaledTime;
        DestroyDebugRects();
        // Clears the reveal limit left by an earlier run; AnimateEm sets it to 0 once it starts.
        textComponent.maxVisibleCharacters = 99999;
        characterWeveAnimatedUpTo = 0;
        forceEnd = false;

        if(singleChar == null)
        {
            // The copy is parented to this object without keeping world position, so its local
            // position is in the same space as the measured character centres.
            singleChar = Instantiate(gameObject);
            singleChar.transform.SetParent(transform, false);
            // The copy must not carry this script, or it would be another writer instead of a
            // plain text holder.
            Destroy(singleChar.GetComponent<ScrollingText_TMP>());
            ((RectTransform)singleChar.transform).sizeDelta = new Vector2( 50, 50 );

            ((TMP_Text)singleChar.GetComponent<TMP_Text>()).text = "";
            ((TMP_Text)singleChar.GetComponent<TMP_Text>()).alignment = TextAlignmentOptions.Midline;
        }

        // The pool is created only once, seeded with the template itself, so the template is also
        // used as a floating character.
        if(unusedCharPool == null)
        {
            unusedCharPool = new List<Transform>();
            unusedCharPool.Add(singleChar.transform);
        }

        textComponent.text = text;
        // Measuring has to happen after the text is assigned and before AnimateEm reads `helpers`.
        FillCharacterData();
        StartCoroutine(AnimateEm());
    }

    /// <summary>
    /// Records the centre, colour, style and sprite index of each character from the TMP mesh and,
    /// when `verticalCenter` is set, moves the text by a top margin.
    /// </summary>
    private void FillCharacterData()
    {
        float printCharHeight = 0;
        // The margin is cleared before the forced mesh update so that measurements do not include
        // the offset from a previous centering pass.
        textComponent.margin = new Vector4(0,0,0,0);
        textComponent.ForceMeshUpdate(false, false);
        TMP_TextInfo ti = textComponent.textInfo;
        int characterCount = ti.characterCount;
        TMP_MeshInfo[] vData = ti.CopyMeshInfoVertexData();
        
        // Single-line text is never shifted, because both baselines would be the same line and the
        // offset would be zero.
        if(verticalCenter && ti.lineCount != 1)
        {
            //ti.lineInfo[0].baseline and so forth: baseline is the line N, where 1 is all the way at the bottom, and the max is 1 less than the number of lines being written
            //NOTE: this will probably NOT work if anything being put in the text component has non-zero margins, so try to keep it clean for that reason as well
            printCharHeight = ti.lineInfo[0].baseline - ti.lineInfo[ti.lineCount - 1].baseline;
            // Example: first baseline 40 and last baseline -20 give 60 * 0.5 = 30. The top margin
            // becomes -30, and 30 is added to each centre's y below.
            printCharHeight *= .5f;            
            textComponent.margin = new Vector4(0, -printCharHeight,0,0);
        }

        helpers = new List<AnimateHelper>();
        for(int i = 0; i < characterCount; ++i)
        {
            TMP_CharacterInfo planningChar = ti.characterInfo[i];
            int meshIndex = ti.characterInfo[i].materialReferenceIndex;
            int vertexIndex = ti.characterInfo[i].vertexIndex;
            Vector3[] sourceVertices = vData[meshIndex].vertices;
            if(doDebug && i == 0)
            {
                Debug.Log("sourceVertices.Length = " + sourceVertices.Length);
            }
            
            // Vertices 0 and 2 are opposite corners of the character's quad, so their average is
            // the quad's centre.
            Vector2 charMidBasline = (sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2; //this is the absolute position based on the text component's size, meaning that if the text is centered on the box, 0,0 would be directly in the center of the box
            
            // Applies the same shift as the margin above, so the floating copies land where the
            // moved text will draw.
            charMidBasline.y += printCharHeight;

            // Sprites store a space as their character and keep the sprite index; Animate turns
            // that index into a sprite tag.
            if(textComponent.textInfo.characterInfo[i].elementType == TMP_TextElementType.Sprite)
            {
                helpers.Add(new AnimateHelper(' ', charMidBasline, textComponent.textInfo.characterInfo[i].color, textComponent.textInfo.characterInfo[i].spriteIndex, textComponent.textInfo.characterInfo[i].style));
            }
            else
            {
                helpers.Add(new AnimateHelper(textComponent.textInfo.characterInfo[i].character, charMidBasline, textComponent.textInfo.characterInfo[i].color, -1, textComponent.textInfo.characterInfo[i].style));
            }
        }
       
        if(doDebug)
        {
            DrawPositions(Color.green);
        }

    }

    /// <summary>
    /// Debug view that marks every stored centre with a small square.
    /// </summary>
    public void DrawPositions(Color col)
    {
        //this function is supposed to draw UI objects in place of each letter in the text mesh now.
        Vector3[] poss = new Vector3[helpers.Count];
        for(int i = 0; i < poss.Length; i++)
        {
            poss[i] = helpers[i].center;
        }
        
        DrawPositions(poss, col, "");
    }

    /// <summary>
    /// Removes the squares made by DrawPositions; BeginWrite calls it so markers from an earlier
    /// run don't stay on screen.
    /// </summary>
    void DestroyDebugRects()
    {
        if(debugRects == null)
        {
            return;
        }
        for(int i = 0; i < debugRects.Count; i++)
        {
            Destroy(debugRects[i].gameObject);
        }
        debugRects.Clear();
    }
    
    List<Transform> debugRects;
    /// <summary>
    /// Places a 5x5 centre-anchored Image at each given local position, under the same parent as
    /// the character copies.
    /// </summary>
    public void DrawPositions( Vector3[] pos, Color col, string rename = "")
    {
        if(debugRects == null)
        {
            debugRects = new List<Transform>();
        }
        for(int i = 0; i < pos.Length; i++)
        {
            GameObject go = GameObject.Instantiate(singleChar);
            if(rename != "")
            {
                go.name = rename;
            }
            go.transform.SetParent(singleChar.transform.parent, false);
            // Unity allows one Graphic per GameObject and a plain Destroy is deferred to the end
            // of the frame, so the text must be removed immediately before the Image can be added.
            DestroyImmediate(go.GetComponent<TMP_Text>());
            go.AddComponent<Image>().color = col;
            go.transform.localPosition = pos[i];

            ((RectTransform)go.transform).sizeDelta = new Vector2(5, 5);
            ((RectTransform)go.transform).anchorMax = new Vector2(.5f, .5f);
            ((RectTransform)go.transform).anchorMin = new Vector2(.5f, .5f);
            debugRects.Add(go.transform);
        }        
    }

    [System.Serializable]
    public class AnimateHelper
    {
        public char character;
        public Vector2 center;
        public Color color;
        public int sprite;
        public FontStyles style;

        public AnimateHelper(char c, Vector3 centrePoint, Color col, int spriteIndex = -1, FontStyles fontStyle = FontStyles.Normal)
        {
            character = c;
            center = centrePoint;
            color = col;
            sprite = spriteIndex;
            style = fontStyle;
        }
    }

    public const EaseType easeType = EaseType.BackOut;

    /// <summary>
    /// Releases characters in order, waiting each frame until the counter from Update reaches the
    /// next index, then waits for the last holds before marking the run finished.
    /// </summary>
    IEnumerator AnimateEm()
    {
        animating = true;

        // Hides the whole real text; each Animate later reveals its part.
        textComponent.maxVisibleCharacters = 0;
        for(int i = 0; i < helpers.Count; ++i)
        {
            while(i > characterWeveAnimatedUpTo)
            {
                yield return null;
            }                 

            StartCoroutine(
                Animate(i)
                );
        }
        // Waits slightly longer than the 1.5x hold in Animate, then reveals the whole text
        // regardless of where the per-character reveals got to.
        yield return new WaitForSecondsRealtime(tweenSpeed * 1.6f);
        textComponent.maxVisibleCharacters = 99999999;
        animating = false;
    }

    /// <summary>
    /// Shows one character on a pooled copy: it sets the copy's position and content, scales it up
    /// from zero, holds it, clears it, then reveals the real text up to this index.
    /// </summary>
    IEnumerator Animate(int index)
    {
        Transform target;
        // When several characters are in flight at once, new copies are made under the template's
        // parent and join the pool when they are done.
        if(unusedCharPool.Count == 0)
        {
            target = Instantiate(singleChar).transform;
            target.SetParent(singleChar.transform.parent, false);
        }
        else
        {
            target = unusedCharPool[0];
            unusedCharPool.Remove(target);
        }
        target.localPosition = helpers[index].center + offset;
        TMP_Text t = target.GetComponent<TMP_Text>();
        // Non-sprite entries show their character; sprite entries become a TMP sprite rich-text
        // tag with the stored index.
        t.text = helpers[index].sprite == -1 ? helpers[index].character.ToString() : "<sprite=" + helpers[index].sprite + ">";
        t.color = helpers[index].color;
        t.fontStyle = helpers[index].style;

        target.transform.localScale = Vector3.zero;        
        // The tween ignores time scale, so the pop-in still plays while the game is paused through
        // timeScale.
        target.ZKlocalScaleTo(Vector3.one, tweenSpeed).setIsTimeScaleIndependent().setEaseType(easeType).start();

        // Holds for 1.5 tween lengths so the BackOut overshoot can settle before the real text
        // takes over.
        yield return new WaitForSecondsRealtime(tweenSpeed * 1.5f);
        
        t.text = "";
        if(!forceEnd)
        {
            // Characters finish in the order they started, so each one raises the visible count to
            // include itself.
            textComponent.maxVisibleCharacters = index + 1;            
        }
        else
        {
            // After Complete, any finishing character reveals the whole text.
            textComponent.maxVisibleCharacters = 999999;
        }
        yield return null;      //allows for some delay in the order of instantiation for now
        // The copy is only made available again after the extra frame above.
        unusedCharPool.Add(target);
    }

    void AnimatePoint()
    {
        // Example: with speed 35 and a 1/60 s frame, the counter rises by about 0.58, so a new
        // character starts roughly every other frame.
        characterWeveAnimatedUpTo += Time.unscaledDeltaTime * speed;
    }

    /// <summary>
    /// The counter advances only while a run is active.
    /// </summary>
    private void Update()
    {
        if(!animating)
        {
            return;
        }
        AnimatePoint();

        if(helpers == null)
        {
            return;
        }        
    }

    /// <summary>
    /// Added to every floating copy's position on top of the measured centre.
    /// </summary>
    public Vector2 offset;
}
