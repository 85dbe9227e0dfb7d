/*
 * Keeps one 3D footstep sound playing while its animator state is active. The clip is chosen from
 * the ground tag and move mode found on parents of the animated object. The clip is re-chosen on
 * state entry and then at most once per updateRate real seconds, and the source follows the
 * animator's position each update. On exit the source is handed to a coroutine on the GameManager
 * that fades it out and destroys it.
 */
using System.Collections;
using UnityEngine;

public class SMB_FootSteps : StateMachineBehaviour
{
    [SerializeField]
    private string footStepSpecialID = "";
    [SerializeField]
    private float fadeOutTime = 0.5f;
    [SerializeField]
    private float updateRate = 0.3f;

    private FootSteps ftComp;
    private IMoveMode modeComp;
    private AudioSource source;
    private float lastUpdateTime;
    /// <summary>
    /// Cached so the fade loop reuses one wait object every frame.
    /// </summary>
    private WaitForEndOfFrame mWait = new WaitForEndOfFrame();

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        UpdateSound(animator);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        // With updateRate 0.3, the clip is re-checked at most about every 0.3 seconds of unscaled
        // time.
        if (Time.realtimeSinceStartup - lastUpdateTime > updateRate)
        {
            lastUpdateTime = Time.realtimeSinceStartup;
            UpdateSound(animator);
        }

        if (source != null)
        {
            source.transform.position = animator.transform.position;
        }
    }

    private void UpdateSound(Animator animator)
    {
        if (ftComp == null)
        {
            ftComp = animator.gameObject.GetComponentInParent<FootSteps>();
        }

        if (modeComp == null)
        {
            // The search starts from the FootSteps object, so ftComp must be found first; both
            // lookups are cached after they succeed.
            modeComp = ftComp.gameObject.GetComponentInParent<IMoveMode>();
        }

        FootTag tag = ftComp.CheckGroundTag();
        MoveMode mode = modeComp.GetMoveMode();

        AudioProperties props = AudioLibrary.Get().GetRandomFootStepSound(mode, tag, footStepSpecialID);
        // When no sound matches, the current source is left as it is.
        if (props == null) { return; }

        // A finished source is destroyed so that a fresh one is started below.
        if (source != null && !source.isPlaying)
        {
            Destroy(source.gameObject);
            source = null;
        }

        // The same clip name keeps the current sound playing instead of restarting it; a different
        // name replaces it.
        if (source != null && source.clip.name == props.clip.name) { return; }
        else if (source != null && source.clip.name != props.clip.name)
        {
            Destroy(source.gameObject);
            source = null;
        }

        source = AudioManager.Play3DClip(props, ftComp.transform.position, ftComp.volume, 1f);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (source != null)
        {
            // StateMachineBehaviour cannot run coroutines itself, so the fade is hosted on the
            // GameManager.
            ServiceSingleton<GameManager>.I().StartCoroutine(FadeOutAudio());
        }
    }

    private IEnumerator FadeOutAudio()
    {
        // Clearing the field first lets a new state entry start its own source without touching
        // the one fading out.
        AudioSource src = source;
        source = null;

        // When fadeOutTime is 0 or less, the source is destroyed at once.
        if (fadeOutTime > 0f)
        {
            float startTime = Time.realtimeSinceStartup;
            float startVol = src.volume;
            while (src != null)
            {
                // This holds the time left, not the time passed: with fadeOutTime 0.5 and 0.2s
                // gone it is 0.3, the fraction is 0.4, and the volume is 60% of its starting
                // value.
                float elapsed = fadeOutTime - (Time.realtimeSinceStartup - startTime);
                float characteristicTime = (fadeOutTime - elapsed) / fadeOutTime;
                src.volume = Mathf.Lerp(startVol, 0, characteristicTime);
                if (characteristicTime >= 1f) { break; }
                yield return mWait;
            }
        }
        Destroy(src.gameObject);
    }
}
