/*
 * Animates a character's face by swapping mouth, eyebrow and eye meshes from a FaceData asset and
 * easing their transforms toward target values. The FaceRoutine in currentRoutine holds index
 * sequences; three looping coroutines step through them at the routine's frame rate, while another
 * randomly blinks by setting targetBlink. The Show methods set target positions, rotations and
 * scales, and Update lerps the transforms toward them, skipping all work while a distance culler
 * reports the face as culled. Freezing stops the coroutines and pins the eyes open, and justBlink
 * limits the component to blinking.
 */
using UnityEngine;
using System.Collections;


public class FaceAnimator : MonoBehaviour {

    /// <summary>
    /// targetBlink is 0 for closed and 1 for open; lerpedBlink follows it in Update and becomes the
    /// Y scale of both eye groups.
    /// </summary>
    float targetBlink, lerpedBlink;

    public Transform leftEye_scaleGroup;
    public Transform rightEye_scaleGroup;

    public MeshFilter mouthMesh;
    public MeshFilter leftEyebrowMesh, rightEyebrowMesh, leftEyeMesh,rightEyeMesh;
    Vector3 scale;
    public FaceData faceData;

    public Vector3 rightEyeOriginalScale;
    public Vector3 leftEyeOriginalScale;

    public bool characterHasNoEyebrows = false; 

    public bool justBlink;

    public bool testMe;

    bool frozen;

    public float eyeScaleOffset = 0f;

    CameraDistanceCulling distanceCulling;

    /// <summary>
    /// UI characters keep animating even when the distance culler marks them culled.
    /// </summary>
    bool isUICharacter = false; 

    FaceRoutine currentRoutine;

    public void FreezeBlink()
    {
        frozen = true; 
    }

    /// <summary>
    /// PlayThisFace passes playNeutral false so the routine it just set is not replaced by the
    /// neutral one.
    /// </summary>
    private void Begin(bool playNeutral = true, bool randomStart = false)
    {
        if (frozen)
            return; 
        if (playNeutral)
            StartNeutral();
        StartCoroutine(AnimateMouth(randomStart));

        if (characterHasNoEyebrows == false)
        {
            StartCoroutine(AnimateEyebrows(randomStart));
        }
        StartCoroutine(AnimateEyes(randomStart));
        StartCoroutine(BlinkRoutine());
    }
    void Awake()
    {
        if (!justBlink)
        {
            // The holder is first placed at the mouth's pose, then moved under the mouth's parent
            // keeping that world pose, and the mouth is put inside it. Positions later written to
            // the mouth's localPosition are therefore offsets from its original placement.
            Transform mouthHolder = new GameObject("mouthHolder").transform;
            mouthHolder.SetParent(mouthMesh.transform, false);
            mouthHolder.SetParent(mouthMesh.transform.parent, true);
            mouthMesh.transform.SetParent(mouthHolder, true);

        }
        if (mouthMesh != null)
            mouthMesh.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        if (leftEyebrowMesh != null)
            leftEyebrowMesh.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        if (rightEyebrowMesh != null)
            rightEyebrowMesh.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        if (leftEyeMesh != null)
            leftEyeMesh.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        if (rightEyeMesh != null)
            rightEyeMesh.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // Shows eye frame 0 at once so the eyes have a mesh and scale before any routine runs.
        ShowEyes(0, true);
    }

    void Start()
    {
        distanceCulling = GetComponentInParent<CameraDistanceCulling>();

        if(distanceCulling == null)
        {
            // When no culler exists above, one is added with a wider range than the default 35
            // units: 60 on console, 100 otherwise.
            distanceCulling = gameObject.AddComponent<CameraDistanceCulling>();

            if (BuildProperties.console)
                distanceCulling.distanceToEnable = 60;
            else
                distanceCulling.distanceToEnable = 100;
        }

        // The Unity object converts to a bool, so this is true when a UINPC exists in a parent.
        isUICharacter = GetComponentInParent<UINPC>(); 
    }
    void OnEnable()
    {
        if (frozen)
            return; 
        if (!justBlink)
        {
            Begin();
            return;
        }
        // Blink-only faces start just the blink loop.
        StartCoroutine(BlinkRoutine());
    }

    public void StartTalking(NewScrollingText sc, DialogueGroup.DialogueEmote emote)
    {
        if (!this.gameObject.activeInHierarchy)
            return;
        // Shows the conversation routine now; the coroutine switches to the emote's routine after
        // the text finishes.
        currentRoutine = faceData.conversationRoutine;
        StartCoroutine(StopTalkingWhenScrollingTextIsFinished(sc, emote));
    }
    public void StartNeutral()
    {
        if (!justBlink)
            if (faceData != null)
                currentRoutine = faceData.neutralRoutine;
    }
    public void TestThisFace(FaceRoutine fr)
    {
        if (testMe == false)
            return;
        PlayThisFace(fr);
    }
    public void PlayThisFace(FaceRoutine fr, bool randomizeStart = false)
    {
        // Stops every coroutine, blinking included, before Begin restarts them, so repeated calls
        // do not stack loops.
        StopAllCoroutines();
        currentRoutine = fr;
        Begin(false, randomizeStart);
    }

    public static void GetNPCTalkersForDialogue(NPCName whoIsTalking, UI_NewDialogueBubble forPanel, out FaceAnimator fa, out Transform neckJoint)
    {
        if(forPanel.GetType() == typeof(UI_DialogueBubble_WithinModal))
        {
            UINPC npc = UINPC.Gat(whoIsTalking);
            fa = npc == null ? null : npc.GetComponentInChildren<FaceAnimator>();
            neckJoint = npc == null ? null : npc.head; 
            return;
        }

        NPCController entity = NPCController.Get(whoIsTalking);
        fa = entity == null ? null : entity.GetComponentInChildren<FaceAnimator>();
        neckJoint = entity == null ? null : entity.neck; 
    }
    public void PlayEmotion(DialogueGroup.DialogueEmote emote, bool randomizeStart = false)
    {
        try
        {
            // The emote's enum value is used directly as an index into faceData.emotion, so that
            // array must follow the enum's order.
            PlayThisFace(faceData.emotion[(int)emote], randomizeStart);
        }
        catch (System.Exception e)
        {
            if(faceData == null)
            {
                Debug.LogError("No face data");
                return; 
            }
            Debug.LogError(string.Format("Failed to get emote. Facedata: {0} index: {1} {2}",faceData.name, (int)emote, e)); 
        }
    }
    float timeTime { get { return unscaledTime ? Time.unscaledTime : Time.time; } }
    IEnumerator StopTalkingWhenScrollingTextIsFinished(NewScrollingText sc, DialogueGroup.DialogueEmote emote)
    {
        float startTime = timeTime;
        while (sc.IsComplete() == false)
            yield return null;

        // Keeps the talking face for two seconds after the text completes before switching to the
        // emote.
        while (timeTime < startTime + 2f)
            yield return null; 
        currentRoutine = faceData.emotion[(int)emote];
    }
    IEnumerator AnimateMouth(bool randomStart = false)
    {
        while (true)
        {
            if (currentRoutine == null || currentRoutine.mouthRoutine.Length == 0)
            {
                yield return null;
                continue;
            }
            // With randomStart only the first pass starts at a random index; for a 4-frame routine
            // starting at 2 it plays 2, 3, then wraps to 0, 1, 2, 3.
            for (int i = 0; i < currentRoutine.mouthRoutine.Length; i++)
            {
                if(randomStart)
                {
                    randomStart = false;
                    i = UnityEngine.Random.Range(0, currentRoutine.mouthRoutine.Length);
                }
                ShowMouth((int)currentRoutine.mouthRoutine[i]);
                yield return StartCoroutine(WaitForTime(currentRoutine.frameRate));
            }
        }
    }

    public void DisplayFreezeFrame(int brow, FaceData.EyeType eye, FaceData.MouthType mouth)
    {
        // Clearing the routine means the Show calls apply no eyebrow offsets and no eye scale
        // multiplier.
        currentRoutine = null; 
        ShowMouth((int)mouth, true);
        ShowEyebrows(brow, true);
        ShowEyes((int)eye, true);
        // frozen blocks Begin and OnEnable from restarting the animation, and Update then pins the
        // eyes fully open.
        frozen = true; 
        StopAllCoroutines();
    }

    IEnumerator AnimateEyebrows(bool randomStart = false)
    {
        while (true)
        {
            if (currentRoutine == null ||currentRoutine.browRoutine.Length == 0)
            {
                yield return null;
                continue;
            }
            for (int i = 0; i < currentRoutine.browRoutine.Length; i++)
            {
                if (randomStart)
                {
                    randomStart = false;
                    i = UnityEngine.Random.Range(0, currentRoutine.browRoutine.Length);
                }
                ShowEyebrows(currentRoutine.browRoutine[i]);
                yield return StartCoroutine(WaitForTime(currentRoutine.frameRate));
            }
        }
    }
    IEnumerator AnimateEyes(bool randomStart = false)
    {
        while (true)
        {
            if (currentRoutine == null || currentRoutine.eyeRoutine.Length == 0)
            {
                yield return null;
                continue;
            }
            for (int i = 0; i < currentRoutine.eyeRoutine.Length; i++)
            {
                if (randomStart)
                {
                    randomStart = false;
                    i = UnityEngine.Random.Range(0, currentRoutine.eyeRoutine.Length);
                }
                ShowEyes((int)currentRoutine.eyeRoutine[i]);
                yield return StartCoroutine(WaitForTime(currentRoutine.frameRate));
            }
        }
    }

    void Update()
    {
        if (isUICharacter == false)
        {
            if (distanceCulling.IsCulled)
                return;
        }
        if(frozen)
        {
            targetBlink = 1;
            lerpedBlink = 1;
            scale.x = 1;
            scale.y = lerpedBlink;
            scale.z = 1;
            rightEye_scaleGroup.localScale = scale;
            leftEye_scaleGroup.localScale = scale;
            return; 
        }
        float deltaTime = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // At 60 fps the factor is 1/60 × 20 ≈ 0.33, so each frame closes about a third of the
        // remaining gap and a blink completes in a few frames.
        lerpedBlink = Mathf.Lerp(lerpedBlink, targetBlink, deltaTime * 20f);
        scale.x = 1;
        scale.y = lerpedBlink;
        scale.z = 1;
        rightEye_scaleGroup.localScale = scale;
        leftEye_scaleGroup.localScale = scale;
        // Blink-only faces stop here and never move eyebrows, mouth or eye meshes.
        if (justBlink)
            return;

        if (characterHasNoEyebrows == false)
        {
            if(leftEyebrowMesh)
            {
                leftEyebrowMesh.transform.localPosition = Vector3.Lerp(leftEyebrowMesh.transform.localPosition, targetEyebrowPosition, deltaTime * 20f);
                leftEyebrowMesh.transform.localRotation = Quaternion.Lerp(leftEyebrowMesh.transform.localRotation, targetEyebrowRotation, deltaTime * 20f);

            }
            if (rightEyebrowMesh)
            {
                rightEyebrowMesh.transform.localPosition = Vector3.Lerp(rightEyebrowMesh.transform.localPosition, targetEyebrowPosition, deltaTime * 20f);
                rightEyebrowMesh.transform.localRotation = Quaternion.Lerp(rightEyebrowMesh.transform.localRotation, targetEyebrowRotation, deltaTime * 20f);
            }
            
        }

            mouthMesh.transform.localPosition = Vector3.Lerp(mouthMesh.transform.localPosition, targetMouthPosition, deltaTime * 20f);

        // Each eye's scale is the uniform target factor times that eye's authored original scale.
        rightEyeMesh.transform.localScale = Vector3.Lerp(rightEyeMesh.transform.localScale, targetEyeScale * rightEyeOriginalScale, deltaTime * 20f);
        leftEyeMesh.transform.localScale = Vector3.Lerp(leftEyeMesh.transform.localScale, targetEyeScale* leftEyeOriginalScale, deltaTime * 20f);
    }

    public IEnumerator BlinkRoutine()
    {
        yield return null;
        while (true)
        {
            // About 20% of cycles double blink and the rest single blink, each followed by a 1 to
            // 3 second pause.
            if (HelperMonkey.PercentBasedChance(20, 100))
                yield return StartCoroutine(DoubleBlink());
            else
                yield return StartCoroutine(Blink());
            float randomTime = UnityEngine.Random.Range(1f, 3f);
            yield return StartCoroutine(WaitForTime(randomTime));
        }
    }
    IEnumerator WaitForTime(float seconds)
    {
        if (unscaledTime)
            yield return new WaitForSecondsRealtime(seconds);
        else
            yield return new WaitForSeconds(seconds);
    }

    /// <summary>
    /// A face with no mouth or a mouth on layer 5, Unity's UI layer, uses unscaled time so it keeps
    /// animating while the time scale is zero.
    /// </summary>
    bool unscaledTime { get { return mouthMesh == null || mouthMesh.gameObject.layer == 5; } }
    public IEnumerator Blink()
    {
        targetBlink = 0;
        yield return StartCoroutine(WaitForTime(.1f));
        targetBlink = 1;
    }
    public IEnumerator DoubleBlink()
    {
        targetBlink = 0;
        yield return StartCoroutine(WaitForTime(.1f));
        targetBlink = 1;
        yield return StartCoroutine(WaitForTime(.2f));
        targetBlink = 0;
        yield return StartCoroutine(WaitForTime(.1f));
        targetBlink = 1;
    }

    Vector3 targetMouthPosition;
    Quaternion targetMouthRotation;
    Vector3 targetEyebrowPosition;
    Quaternion targetEyebrowRotation;
    public void ShowMouth(int mouthIndex, bool instant = false)
    {
        mouthMesh.sharedMesh = faceData.mouths[mouthIndex].mesh;
        targetMouthPosition = faceData.mouths[mouthIndex].localPosition;
        if (instant)
            mouthMesh.transform.localPosition = targetMouthPosition;
    }
    public bool dontReplaceEyebrowMesh = false; 
    public void ShowEyebrows(int index, bool instant = false)
    {
        if (characterHasNoEyebrows)
            return; 
        if (!dontReplaceEyebrowMesh)
        {
            leftEyebrowMesh.sharedMesh = faceData.eyebrows[index].mesh;
            rightEyebrowMesh.sharedMesh = faceData.eyebrows[index].mesh;
        }
        // Both eyebrows share one target: the frame's position and rotation combined with the
        // current routine's global offsets.
        targetEyebrowPosition = faceData.eyebrows[index].localPosition + (currentRoutine == null ? Vector3.zero : currentRoutine.globalEyebrowPositionOffset);
        targetEyebrowRotation = Quaternion.Euler( faceData.eyebrows[index].localEulerAngles) * (currentRoutine == null ? Quaternion.identity : Quaternion.Euler( currentRoutine.globalEyebrowRotationOffset)); 
         if (instant && characterHasNoEyebrows == false)
        {
            if (leftEyebrowMesh)
            {
                leftEyebrowMesh.transform.localPosition = targetEyebrowPosition;
                leftEyebrowMesh.transform.localRotation = targetEyebrowRotation;

            }
            if (rightEyebrowMesh)
            {
                rightEyebrowMesh.transform.localPosition = targetEyebrowPosition;
                rightEyebrowMesh.transform.localRotation = targetEyebrowRotation;
            }

        }
    }

    public float targetEyeScale = 1f;

    public void ShowEyes(int index, bool instant = false)
    {
        // An out-of-range eye index leaves the eyes unchanged.
        if (HelperMonkey.OutOfRange(index, faceData.eyes.Length))
            return; 

        leftEyeMesh.sharedMesh = faceData.eyes[index].mesh;
        rightEyeMesh.sharedMesh = faceData.eyes[index].mesh;
        // For example, an eye frame scale of 1.2, a routine multiplier of 0.5 and eyeScaleOffset
        // 0.1 give 1.2 × 0.5 × 1.1 = 0.66.
        targetEyeScale = faceData.eyes[index].localScale * (currentRoutine == null ? 1f : (currentRoutine.eyeScaleMultiplier));
        targetEyeScale *= 1 + eyeScaleOffset;
        if(instant)
        {
            rightEyeMesh.transform.localScale = targetEyeScale * rightEyeOriginalScale;
            leftEyeMesh.transform.localScale = targetEyeScale * leftEyeOriginalScale;
        }
    }

    public void ForceFace()
    {
        // Applies the first frame of each part of the current routine and resets both blink groups
        // to open; currentRoutine must be set and its sequences non-empty.
        ShowEyes((int)currentRoutine.eyeRoutine[0]);
        if(characterHasNoEyebrows == false)
            ShowEyebrows(currentRoutine.browRoutine[0]);
        ShowMouth((int)currentRoutine.mouthRoutine[0]);
        rightEye_scaleGroup.localScale = Vector3.one;
        leftEye_scaleGroup.localScale = Vector3.one; 
    }
}
