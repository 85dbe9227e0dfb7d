/*
 * Plays the statue-assembly cutscene. Awake chooses which statue visuals to show from the
 * Pantsabear Hill event state, and each public method runs one beat: camera warmup, rumble, piece
 * shake, impact, dissolve with a white-out, and the final assembled reveal. The shake ramp,
 * dissolve and white-out each last for the time left in the Animator's current layer-0 state, so
 * their length follows whichever clip is playing when they are called. Finished waits, swaps to
 * the assembled statue, advances the current dialogue and fades the music back in. The effects
 * share the instance material mMat and keep one timer each.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using static SceneInfo;

public class PantsabearHillStatueAssemble : MonoBehaviour
{
    /// <summary>
    /// Set at the end of Awake. WarmupCutscene and _Finished read their camera settings through it.
    /// </summary>
    public static PantsabearHillStatueAssemble instance;

    #region Fields

    [SerializeField]
    private float shakeMagnitude = 0.5f;
    [SerializeField]
    private AnimationCurve curve;
    [SerializeField]
    private Material srcMaterial;
    [SerializeField]
    private GameObject assembledObj;
    [SerializeField]
    private GameObject piecesGrpObj;
    [SerializeField]
    private CanvasGroup fullWhiteCanvasGrp;
    [SerializeField]
    private CameraSetting camCloseUpStart;
    [SerializeField]
    private CameraSetting camCloseUpEnd;
    [SerializeField]
    private AudioSequence impactSound;
    [SerializeField]
    private AudioSequence rumbleSound;
    [SerializeField]
    private ParticleSystem finalExplodeParticle;

    private Animator mAnim;
    private MeshRenderer[] mMshs;
    private Transform[] mMshTrs;
    /// <summary>
    /// One yield instruction reused by every coroutine here.
    /// </summary>
    private WaitForEndOfFrame mWaitFrame = new();

    private Material mMat;
    private int dissovlePropID = Shader.PropertyToID("_DisAmount");

    private IEnumerator mIEAnimate;

    private Timer increaseMagTimer = new();
    private Timer dissolveTimer = new();

    private float mCurrentShakeMag;

    private Timer mOverallShakeTimer = new();
    private Timer mShakeTimer = new();
    private Timer whiteFXTimer = new();

    #endregion

    #region Init

    void Awake()
    {
        mAnim = GetComponentInChildren<Animator>(true);
        mMshs = piecesGrpObj.GetComponentsInChildren<MeshRenderer>(true);

        mMshTrs = mMshs.Select(o => o.transform).ToArray();

        // A copy of srcMaterial, so the dissolve values written below change only these statue
        // pieces and not the shared asset.
        mMat = new(srcMaterial);
        for (var i = 0; i < mMshs.Length; i++)
        {
            // Only pieces whose object name begins with "statue" get the dissolvable material.
            // Other renderers in the group keep their own.
            if (mMshTrs[i].name.StartsWith("statue"))
            {
                mMshs[i].material = mMat; 
            }
        }

        mMat.SetFloat(dissovlePropID, 0f);

        fullWhiteCanvasGrp.alpha = 0f;

        // Before assembly the loose pieces show. From turnOn onward the finished statue shows. At
        // earlier states both objects are hidden.
        if (EventChain_PantsabearHill.GetES() == EventChain_PantsabearHill.EventState.assembleStatuePieces)
        {
            ToggleAssembledVisuals(false);
        }
        else if (EventChain_PantsabearHill.GetES() >= EventChain_PantsabearHill.EventState.turnOn)
        {
            ToggleAssembledVisuals(true);
        }
        else
        {
            assembledObj.SetActive(false);
            piecesGrpObj.SetActive(false);
        }

        instance = this;
    }

    public void Begin()
    {
        // Plays only the first clip of the rumble sequence, as a 2D sound.
        ServiceSingleton<AudioManager>.I().Play2D(rumbleSound.chain[0]);

        CameraLerp.instance.SwitchState(camCloseUpStart);

        ToggleAssembledVisuals(false);
    }

    void ToggleAssembledVisuals(bool b)
    {
        assembledObj.SetActive(b);
        piecesGrpObj.SetActive(b == false);
    }

    public void WarmupCutscene()
    {
        CameraLerp.instance.SwitchState(instance.camCloseUpStart);

        // Fades out whatever track is currently playing. _Finished fades the same track back in.
        ManagerSingleton<MusicManager>.I().BeginFadeout((int)ManagerSingleton<MusicManager>.I().currentMusic);
    }

    #endregion

    #region Shake

    public void BeginShake()
    {
        mIEAnimate = _BeginShake();
        StartCoroutine(mIEAnimate);
    }

    void EndShake()
    {
        // EndShake also runs from OnDisable, when no shake may be running, hence the null check.
        if (mIEAnimate != null)
        {
            StopCoroutine(mIEAnimate);
        }

        for (var i = 0; i < mMshTrs.Length; i++)
        {
            // Shake offsets are written as absolute local positions, so zero is the rest position
            // this snaps back to.
            mMshTrs[i].localPosition = Vector3.zero;
        }

        fullWhiteCanvasGrp.alpha = 0f;
    }

    IEnumerator _BeginShake()
    {
        mCurrentShakeMag = 0f;
        StartCoroutine(ShakeMagIncrease());

        // The shake lasts for the rest of the current animator clip. The magnitude ramp started
        // above reads the same length, so both end together.
        mOverallShakeTimer.StartTimer(GetClipTimeLeft());

        while (!mOverallShakeTimer.IsFinished())
        {
            mShakeTimer.OnTick();
            // Pieces get new random offsets every 0.066 s, about every four frames at 60 fps. The
            // camera shake is refreshed every frame.
            if (mShakeTimer.IsFinished())
            {
                for (var i = 0; i < mMshTrs.Length; i++)
                {
                    var tr = mMshTrs[i];
                    var reshake = Shake();
                    tr.localPosition = reshake;
                }

                mShakeTimer.StartTimer(0.066f);
            }

            CameraLerp.instance.Shake(mCurrentShakeMag, 4f);

            mOverallShakeTimer.OnTick();
            yield return mWaitFrame;
        }

        // Cleared before EndShake so that EndShake does not try to stop the coroutine that is
        // calling it.
        mIEAnimate = null;
        EndShake();
    }

    float GetClipTimeLeft()
    {

        var clipInfo = mAnim.GetCurrentAnimatorStateInfo(0);
        // Seconds left in the layer-0 state. For a 4 s clip at normalizedTime 0.25 this gives 4 −
        // 1 = 3 s.
        return clipInfo.length - (clipInfo.length * clipInfo.normalizedTime);
    }

    IEnumerator ShakeMagIncrease()

    {
        increaseMagTimer.StartTimer(GetClipTimeLeft());
        while (!increaseMagTimer.IsFinished())
        {
            // Linear ramp from 0 to shakeMagnitude. Halfway through it is 0.25 with the default
            // magnitude of 0.5.
            mCurrentShakeMag = Mathf.Lerp(0f, shakeMagnitude, increaseMagTimer.GetCompletePercent());
            increaseMagTimer.OnTick();
            yield return mWaitFrame;
        }
    }

    Vector3 Shake()
    {
        Vector3 shake = Vector3.zero;
        // Each axis gets an independent offset in [-mag, mag], so the jitter grows as the ramp
        // does.
        shake.x += UnityEngine.Random.Range(-1f, 1f) * mCurrentShakeMag;
        shake.y += UnityEngine.Random.Range(-1f, 1f) * mCurrentShakeMag;
        shake.z += UnityEngine.Random.Range(-1f, 1f) * mCurrentShakeMag;
        return shake;
    }

    #endregion

    #region End

    public void Impact()
    {
        CameraLerp.instance.Shake(0.5f, 4f);

        ServiceSingleton<AudioManager>.I().PlaySequence(impactSound);
    }

    public void Dissolve()
    {
        StartCoroutine(_Dissolve());
        // Both coroutines run in parallel, but the white-out starts 1.5 s later.
        StartCoroutine(_ScreenWhite());
    }

    IEnumerator _Dissolve()
    {
        mMat.SetFloat(dissovlePropID, 0f);

        dissolveTimer.StartTimer(GetClipTimeLeft());
        while (!dissolveTimer.IsFinished())
        {
            // curve maps progress 0..1 to the dissolve amount. The value is reset to 0 once the
            // time is up.
            mMat.SetFloat(dissovlePropID, curve.Evaluate(dissolveTimer.GetCompletePercent()));
            dissolveTimer.OnTick();
            yield return mWaitFrame;
        }
        mMat.SetFloat(dissovlePropID, 0f);
    }

    IEnumerator _ScreenWhite()
    {
        yield return new WaitForSeconds(1.5f);
        // The duration is read after the 1.5 s wait, so it is the clip time remaining at that
        // moment.
        whiteFXTimer.StartTimer(GetClipTimeLeft());
        while (!whiteFXTimer.IsFinished())
        {
            fullWhiteCanvasGrp.alpha = whiteFXTimer.GetCompletePercent();
            whiteFXTimer.OnTick();
            yield return mWaitFrame;
        }
        // The screen snaps back to clear once it has faded fully white.
        fullWhiteCanvasGrp.alpha = 0f;
    }

    public void Finished()
    {
        StartCoroutine(_Finished());
    }

    IEnumerator _Finished() {

        // There are two 2 s pauses: the first comes before the explosion and the assembled swap,
        // the second before the dialogue moves on.
        yield return new WaitForSeconds(2f);
        finalExplodeParticle.Play();

        CameraLerp.instance.SwitchState(instance.camCloseUpEnd);

        ToggleAssembledVisuals(true);

        yield return new WaitForSeconds(2f);
        var cDG = DialogueGroup.currentDialogue;
        // Moves the active dialogue to the next item of its current node, using index 0.
        cDG.dg.SetNextDialogueItem(cDG.dg.GetNode(cDG.node), 0);


        ManagerSingleton<MusicManager>.I().BeginFadein((int)ManagerSingleton<MusicManager>.I().currentMusic);
    }

    #endregion

    void OnDisable()
    {
        // If the object is disabled mid-cutscene, this stops an unfinished shake and resets the
        // pieces.
        EndShake();
    }
}
