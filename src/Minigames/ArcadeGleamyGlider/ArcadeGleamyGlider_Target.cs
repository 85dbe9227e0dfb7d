/*
 * Holds one target's objective type and shows the matching visual; every instance registers in
 * allTargets, which the objectives scan on Stop. A type change either applies at once, or plays a
 * switch animation and sounds and applies after 1.2 s, with only one change pending at a time.
 * OnPlayerStopped cancels a pending change and keeps the old type. The sibling light is tinted by
 * type once, in Start.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    public class ArcadeGleamyGlider_Target : MonoBehaviour
    {
        public static System.Collections.Generic.List<ArcadeGleamyGlider_Target> allTargets = new System.Collections.Generic.List<ArcadeGleamyGlider_Target>();

        public ArcadeGleamyGliderManager.ObjectiveType objectiveType;
        public GameObject[] rollagainVisuals;
        public GameObject nextLevelVisuals;
        public GameObject emptyVisuals;
        public AudioSequence soundUp;
        public AudioSequence soundDown;

        private static float mLastTargetSwapTime;
        
        private ArcadeGleamyGlider_Light mLight;
        private Animator mAnim;
        private WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame();
        private System.Collections.IEnumerator mIEChangeObjectiveType;
        private bool mCanChangeObjectiveType = true;

        private void Awake()
        {
            allTargets.Add(this);

            mLight = GetComponent<ArcadeGleamyGlider_Light>();
            mAnim = GetComponentInChildren<Animator>();
            var state = mAnim.GetCurrentAnimatorStateInfo(0);
            // Each target starts its current animation at a random point, so targets do not move
            // in step.
            mAnim.Play(state.fullPathHash, 0, Random.Range(0.0f, 1.0f));

            DisableAllVisuals();
        }

        private void OnDestroy()
        {
            allTargets.Remove(this);
        }

        private void DisableAllVisuals()
        {
            for (int i = 0; i < rollagainVisuals.Length; i++)
            {
                rollagainVisuals[i].SetActive(false);
            }
            nextLevelVisuals.SetActive(false);
            emptyVisuals.SetActive(false);
        }

        private void Start()
        {
            mLight.SetColorByType(objectiveType);

            SetVisuals();
        }

        public void SetVisuals()
        {
            DisableAllVisuals();

            switch (objectiveType)
            {
                case ArcadeGleamyGliderManager.ObjectiveType.NextLevel:
                    nextLevelVisuals.SetActive(true); 
                    break;
                case ArcadeGleamyGliderManager.ObjectiveType.RollAgain:
                    // RollAgain shows one of its visuals chosen at random; types without a case
                    // show nothing after DisableAllVisuals.
                    rollagainVisuals[Random.Range(0, rollagainVisuals.Length)].SetActive(true); 
                    break;
                case ArcadeGleamyGliderManager.ObjectiveType.None:
                    emptyVisuals.SetActive(true);
                    break;
            }
        }

        public void OnPlayerStopped()
        {
            mAnim.SetTrigger("abort");
            if (mIEChangeObjectiveType != null)
            {
                // The coroutine is killed before it can reset the flag itself, so the flag is
                // restored here; otherwise the target would refuse every later change.
                StopCoroutine(mIEChangeObjectiveType);
                mIEChangeObjectiveType = null;
                mCanChangeObjectiveType = true;
            }
        }
        public void OnPlayerStart()
        {
            // Animator triggers stay set until consumed, so a leftover abort is cleared here.
            mAnim.ResetTrigger("abort");
        }

        public bool CanChangeObjectiveType()
        {
            return mCanChangeObjectiveType;
        }

        public void ChangeObjectiveType(ArcadeGleamyGliderManager.ObjectiveType newType, bool immediately = false, bool force = false)
        {
            // Without force, a change is dropped while another is pending; with force, the pending
            // one is cancelled and replaced.
            if (!force)
            {
                if (!mCanChangeObjectiveType)
                {
                    return;
                }
            }
            if (mIEChangeObjectiveType != null)
            {
                StopCoroutine(mIEChangeObjectiveType);
                mIEChangeObjectiveType = null;
                mCanChangeObjectiveType = true;
            }
            if (immediately)
            {
                // An immediate change only swaps the type and the visuals, with no animation or
                // sound.
                objectiveType = newType;
                SetVisuals();
                return;
            }
            mIEChangeObjectiveType = _ChangeObjectiveType(newType);
            StartCoroutine(mIEChangeObjectiveType);
        }

        private System.Collections.IEnumerator _ChangeObjectiveType(ArcadeGleamyGliderManager.ObjectiveType newType)
        {
            // Blocking changes for the whole wait keeps other callers from overlapping this switch
            // unless they force it or the player stops.
            mCanChangeObjectiveType = false;
            mAnim.SetTrigger("switch");
            mAnim.ResetTrigger("abort");
            
            ServiceSingleton<AudioManager>.I().PlaySequence(soundUp);

            ServiceSingleton<AudioManager>.I().PlaySequence(soundDown);
            
            yield return new WaitForSeconds(1.2f);

            objectiveType = newType;
            SetVisuals();
            mAnim.ResetTrigger("switch");
            mAnim.ResetTrigger("abort");
            mCanChangeObjectiveType = true;
            mIEChangeObjectiveType = null;
        }
    }
}
