/*
 * Plays a typewriter-style reveal on a TextMeshPro text by scaling each character's quad from zero
 * to full size in turn, while a tick sound plays. BeginWrite sets the text and zeroes time, and
 * Update advances time each frame. The coroutine started in Start reads time every frame, derives
 * each character's scale through the curve, and pushes the rewritten vertices to the mesh. The
 * reveal ends on its own when the last character nears full size, or at once through End or
 * WriteFinished, which push time far past every character's start. The text-changed handler flags
 * when the cached vertex copy must be rebuilt.
 */
using TMPro;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;

public class NewScrollingText : MonoBehaviour {
    /// <summary>
    /// Time advances speed × textSpeedMultiplier per second, and character i starts at i ×
    /// characterInterval / textSpeedMultiplier. At a multiplier of 1, a new character starts every
    /// 0.2 / 6 ≈ 0.033 s, and each one takes 1/6 s to reach full input.
    /// </summary>
    public const float speed = 6f;
    public const float characterInterval = 0.2f;

    TMP_Text m_TextComponent;
    AnimationCurve curve;
    public float time;
    bool animating, complete;

    bool hasTextChanged;

    public bool reset;
    public float textSpeedMultiplier = 1;

    Transform _transform;


    AudioSource clp;
    /// <summary>
    /// Replaces the component's text and forces a mesh rebuild so GetPreferredValues reflects it.
    /// It returns the rect's current width paired with the preferred height.
    /// </summary>
    public Vector2 CalculateHeight(string text) {
        TMP_Text tC = GetComponent<TMP_Text>();
        tC.text = text;
        tC.ForceMeshUpdate();
        float height = tC.GetPreferredValues().y;
        float width = ((RectTransform)tC.transform).sizeDelta.x;
        return new Vector2(width, height);
    }


    void Awake() {
        _transform = transform;
        curve = GraphicsLibrary.Get().textAnimationCurve;
        m_TextComponent = GetComponent<TMP_Text>();
    }


    public void End() {
        // This time is far beyond any character's start, so every character's input clamps to 1.
        time = 1e9f;
        animating = false;
        complete = true;
    }

    public bool Scrolling() {
        return animating;
    }
    public bool IsComplete() {
        return complete;
    }


    public void BeginWrite(string text, bool resizeRect = false) {
        if (resizeRect) {
            Vector2 newRectSize = CalculateHeight(text);
            ((RectTransform)_transform).sizeDelta = newRectSize;
        }
        complete = false;
        // The coroutine runs to its first yield immediately. The rect is parked at -10000 now,
        // which hides the text for the frame in which it is set. On the next frame the rect gets
        // back its position and the size captured after any resize.
        StartCoroutine(MoveMeOutOfView(m_TextComponent));
        m_TextComponent.text = text;
        ControlsLibrary.SpawnControlsSpriteText(m_TextComponent);

        // Zeroing time together with complete = false restarts the reveal from the first
        // character.
        time = 0;
        animating = true;
    }


    public void WriteFinished(string text) {
        m_TextComponent.text = text;
        animating = false;
        complete = true;
        // Shows the whole text with no reveal, because this time makes every character's scale
        // clamp to 1.
        time = 100000000;
    }

    // Kill children
    public void DestroyChildren() {
        if (_transform.childCount == 0)
            return;

        HelperMonkey.DestroyAnyChildren(_transform);
    }



    /// <summary>
    /// Restores both the anchored position and the size saved before the move.
    /// </summary>
    IEnumerator MoveMeOutOfView(TMP_Text component) {
        RectTransform rect = (RectTransform)component.transform;
        Vector3 pos = rect.anchoredPosition3D;
        Vector2 size = rect.sizeDelta;
        rect.anchoredPosition3D = new Vector3(-10000, -10000, -10000);
        yield return null;
        rect.anchoredPosition3D = pos;
        rect.sizeDelta = size;
    }

    private void OnEnable() {
        // Subscribing in OnEnable and removing in OnDisable ties the handler to the component's
        // enabled lifetime.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(ON_TEXT_CHANGED);
    }

    private void OnDisable() {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(ON_TEXT_CHANGED);
    }

    void Start() {
        StartCoroutine(AnimateVertexColors());
    }

    private void ON_TEXT_CHANGED(UnityEngine.Object obj) {
        // TMP raises this event for every text object, so only this component's changes set the
        // flag.
        if (obj == m_TextComponent) {
            hasTextChanged = true;
        }
    }

    private void OnDestroy() {
        // Stops the tick source so the sound does not outlive the text.
        if (clp != null) {
            clp.Stop();
        }
    }

    void SetSrc(AudioSource set) {
        Debug.Log("setting");
        clp = set;
    }

    void Update() {
        // The sound runs while animating is true and is stopped otherwise. SetSrc stores the
        // source that PlayAudio creates on first use.
        PlayAudio(animating, clp, SetSrc, AudioLibrary.Get().ticktick);
        // Unscaled time keeps the reveal running while Time.timeScale is zero.
        time += Time.unscaledDeltaTime * speed * textSpeedMultiplier;
        // Rewinds time and clears animating, but leaves complete as it is.
        if (reset) {
            animating = false;
            reset = false;
            time = 0;
        }
    }


    /// <summary>
    /// currentAudio is passed by value, so a newly created unpooled source is handed back through
    /// setAudioAction. The caller passes it in on later calls and no second source is created. A
    /// source that has stopped is restarted while toggle stays true.
    /// </summary>
    public static void PlayAudio(bool toggle, AudioSource currentAudio, Action<AudioSource> setAudioAction, AudioProperties toPlay) {
        if (!toggle) {
            if (currentAudio) {
                currentAudio.Stop();
            }
            return;
        }

        if (currentAudio == null)
        {
            AudioSource result = ServiceSingleton<AudioManager>.I().Play2D_SrcSupplied(ServiceSingleton<AudioManager>.I().UnPooled2D(), toPlay, 1f, 1f);
            setAudioAction.Invoke(result);
            currentAudio = result;
        }
        if (!currentAudio.isPlaying) {
            currentAudio.Play();
        }
    }

    public int debug_i;
    public int debug_characterCount;
    /// <summary>
    /// Method to animate the scale of each character of a TMP Text object.
    /// </summary>
    IEnumerator AnimateVertexColors() {
        // Force the text object to be generated
        try {
            m_TextComponent.ForceMeshUpdate();
        } catch {
            Debug.LogError("font error");
        }


        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        // The cached copy holds the unscaled vertices. Each frame the destination vertices are
        // rebuilt from it, so scaling never compounds across frames.
        TMP_MeshInfo[] cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();

        List<float> modifiedCharScale = new List<float>();
        List<int> scaleSortingOrder = new List<int>();

        // Forces the cache to be rebuilt on the first pass through the loop.
        hasTextChanged = true;

        while (true) {

            // In cn, the mesh info is cleared and regenerated on every frame, not only when the
            // text changes.
            if (MetaManager.lang == LocalizedGroup.Language.cn) {
                m_TextComponent.textInfo.ClearAllMeshInfo();
                m_TextComponent.ForceMeshUpdate();
            }


            if (hasTextChanged) {

                m_TextComponent.ForceMeshUpdate();

                cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();
                
                hasTextChanged = false;
            }

            int characterCount = textInfo.characterCount;

            // If No Characters then just yield and wait for some text to be added
            if (characterCount == 0) {
                yield return null;
            }

            modifiedCharScale.Clear();
            scaleSortingOrder.Clear();

            Matrix4x4 matrix;

            // Iterate through all the characters of the text object

            for (int i = 0; i < characterCount; i++) {

                TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
                // Worked example with time 1.0 and multiplier 1: character 0 gets 1.0, character 3
                // gets 1.0 − 0.6 = 0.4, and character 5 clamps to 0. The curve then maps each
                // value to a scale.
                float val = time - i * (characterInterval) * (1f / textSpeedMultiplier);
                val = Mathf.Clamp(val, 0, 1);
                val = curve.Evaluate(val);
                // This check runs before the visibility skip, so the last character counts even if
                // it is a space. Once it passes, End sets complete, which holds every character at
                // full size on later frames.
                if (i == characterCount - 1 && val > .9f) {
                    End();
                }
                // complete pins every character to full size after End, WriteFinished or the
                // automatic finish.
                if (complete) {
                    val = 1;
                }
                // Skip characters that are not visible and thus have no geometry to manipulate.
                if (!charInfo.isVisible || charInfo.isUsingAlternateTypeface || charInfo.elementType != TMP_TextElementType.Character) continue;


                // Get the index of the material / sub text object used by this character.
                int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

                // Get the index of the first vertex of this character.
                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                // Get a reference to the vertices array.
                Vector3[] sourceVertices = cachedMeshInfoVertexData[meshIndex].vertices;


                // Determine the center point of each character.
                Vector3 characterMidpoint = (Vector2)((sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2);


                // 1 // Get a reference to the vertices array of the mesh used by this text element (character or sprite).
                Vector3[] destinationVertices = textInfo.meshInfo[meshIndex].vertices;

                // Move the source vertices around the character's center.
                destinationVertices[vertexIndex + 0] = sourceVertices[vertexIndex + 0] - characterMidpoint;
                // Vertices 0 and 2 are opposite corners of the quad, so their average is its
                // centre. Shifting the corners to be relative to that centre lets the scale grow
                // the glyph in place.
                destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] - characterMidpoint;
                destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] - characterMidpoint;
                destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] - characterMidpoint;

                // Records each visible character's scale, with its position in the list used as
                // its sort key.
                modifiedCharScale.Add(val);
                scaleSortingOrder.Add(modifiedCharScale.Count - 1);

                // Uniform scale about the origin, which is now the character's centre because of
                // the shift above.
                matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, Vector3.one * val);


                //Scale character
                if (true) {
                    destinationVertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 0]);
                    destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
                    destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
                    destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);
                }

                // Moves the scaled corners back to the character's original position.
                destinationVertices[vertexIndex + 0] += characterMidpoint;
                destinationVertices[vertexIndex + 1] += characterMidpoint;
                destinationVertices[vertexIndex + 2] += characterMidpoint;
                destinationVertices[vertexIndex + 3] += characterMidpoint;



                // 2 //
                Vector2[] sourceUVs0 = cachedMeshInfoVertexData[meshIndex].uvs0;
                Vector2[] destinationUVs0 = textInfo.meshInfo[meshIndex].uvs0;

                // UVs are copied back from the cache every frame, so the cached values overwrite
                // any change made elsewhere.
                destinationUVs0[vertexIndex + 0] = sourceUVs0[vertexIndex + 0];
                destinationUVs0[vertexIndex + 1] = sourceUVs0[vertexIndex + 1];
                destinationUVs0[vertexIndex + 2] = sourceUVs0[vertexIndex + 2];
                destinationUVs0[vertexIndex + 3] = sourceUVs0[vertexIndex + 3];


                // 3 //
                Color32[] sourceColors32 = cachedMeshInfoVertexData[meshIndex].colors32;
                Color32[] destinationColors32 = textInfo.meshInfo[meshIndex].colors32;

                // Colors are likewise reset from the cache every frame.
                destinationColors32[vertexIndex + 0] = sourceColors32[vertexIndex + 0];
                destinationColors32[vertexIndex + 1] = sourceColors32[vertexIndex + 1];
                destinationColors32[vertexIndex + 2] = sourceColors32[vertexIndex + 2];
                destinationColors32[vertexIndex + 3] = sourceColors32[vertexIndex + 3];
            
            }

            // Update Mesh Vertex Data
            for (int i = 0; i < textInfo.meshInfo.Length; i++) {
                if (textInfo.meshInfo[i].mesh == null) continue;

                // Sorting indices by ascending scale and passing them to SortGeometry reorders the
                // quads, so characters that have grown more draw after smaller ones.
                scaleSortingOrder.Sort((int a, int b) => { return modifiedCharScale[a].CompareTo(modifiedCharScale[b]); });
                textInfo.meshInfo[i].SortGeometry(scaleSortingOrder);

                // Assigns the edited arrays to the mesh, then UpdateGeometry pushes it to the
                // renderer for this sub-mesh index.
                textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                textInfo.meshInfo[i].mesh.uv = textInfo.meshInfo[i].uvs0;
                textInfo.meshInfo[i].mesh.colors32 = textInfo.meshInfo[i].colors32;

                m_TextComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
            }

            // One pass per frame.
            yield return null;
        }
    }
}
