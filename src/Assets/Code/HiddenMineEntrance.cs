/*
 * Runs a hidden mine door that can be opened once, then entered to load the mine scene. Awake
 * reads the saved event-chain state, and button 0 picks Open or GoInside depending on mIsOpen.
 * Opening advances the chain to openMine, starts a cutscene, waits, plays the door animation and
 * shakes the camera for 3 seconds. Entering walks the player through two legs while a parallel
 * watchdog compares unscaled time with routineTimer_timeBegan, which each leg resets. Whichever
 * reaches RoutineComplete first (both legs done, or 3.5 seconds without a reset) stops every
 * coroutine on this object and starts the scene load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code
{
    public class HiddenMineEntrance : MonoBehaviour, IInteractable
    {
        [SerializeField] private Animator animator;
        [SerializeField] private CutsceneTemplate openFirstTimeCutscene;
        [SerializeField] private Transform enterFromHere;
        [SerializeField] private Transform goIntoHere;

        bool mIsOpen = false;
        private float routineTimer_timeBegan;

        void Awake()
        {
            // Only the done state counts as already open; openMine leaves the door closed here.
            mIsOpen = EventChain_Oobnet.GetES() == EventChain_Oobnet.EventState.done;
            if (mIsOpen)
                animator.SetTrigger("opened");
        }

        #region public behaviour

        public string[] FetchHeaders () => new string[]{};


        /// <summary>
        /// Relies on enum order, so every state from openMine onward allows interaction.
        /// </summary>
        public bool CanBeInteractedWith() => EventChain_Oobnet.GetES() >= EventChain_Oobnet.EventState.openMine;

        public void DetermineAction(PlayerInteraction i)
        {
            // Only button 0 adds an action; other presses leave the interaction empty.
            if (i.btnPress == 0)
            {
                if (IsOpen())
                    i.completeAction += GoInside;
                else
                   i.completeAction += Open;

            }

            
        }

        
        bool IsOpen()
        {
            return mIsOpen;
        }
        #endregion

      
        void GoInside(PlayerInteraction o)
        {
            StartCoroutine(FullOpenRoutine_Player());
        }
        
        void Open(PlayerInteraction o)
        {
            StartCoroutine(_OpenCutscene());


        }

        private IEnumerator _OpenCutscene()
        {
            EventChain_Oobnet.instance.SetES(EventChain_Oobnet.EventState.openMine);

            NewCutsceneSystem.StaticGO(openFirstTimeCutscene);
            // mIsOpen stays false for these 3 seconds, so an interaction in that window still
            // chooses Open.
            yield return new WaitForSeconds(3);
            animator.SetTrigger("open");
            mIsOpen = true;
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().secretDoorOpen);
           

            // Shakes the camera every frame until the 3-second timer reports finished.
            var mTimer = new Timer();
            mTimer.StartTimer(3);
            while (!mTimer.IsFinished())
            {
                mTimer.OnTick();
                CameraLerp.instance.Shake(0.5f, 2f);
                yield return null;
            }
        }



        IEnumerator FullOpenRoutine_Player()
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

            // The watchdog runs alongside the movement instead of being awaited, so a stuck walk
            // still ends in a scene load.
            StartCoroutine(TimeOutCheck());

            yield return StartCoroutine(TimeoutRoutine(MoveToEnterFromHere()));
            yield return StartCoroutine(TimeoutRoutine(MoveInside())); 
            RoutineComplete();
        }

        private IEnumerator TimeOutCheck()
        {

            routineTimer_timeBegan = Time.unscaledTime;
            while (true)
            {
                // Unscaled time keeps the 3.5-second limit independent of the time scale.
                if (Time.unscaledTime - routineTimer_timeBegan > 3.5f)
                {
                    RoutineComplete();
                    yield break;
                }

                yield return null;
            }
        }

        void RoutineComplete()
        {
            // This stops the watchdog or the movement chain, whichever is still running, so the
            // load is begun from a single caller.
            StopAllCoroutines();


            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.bungleMine, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
            ServiceSingleton<GameManager>.I().BeginLoadScene();
        }
        private IEnumerator TimeoutRoutine(IEnumerator Routine)
        {
            // Resetting the shared start time gives each leg its own 3.5 seconds before the
            // watchdog fires.
            routineTimer_timeBegan = Time.unscaledTime;
            yield return StartCoroutine(Routine);
        }


        IEnumerator MoveToEnterFromHere()
        {
            Player.instance.SetPathTargetWithFixedOrientation(enterFromHere.position, enterFromHere.position + enterFromHere.forward);
            
            // The leg ends once FlattenedDistance is 0.2 or less.
            while (HelperMonkey.FlattenedDistance(Player.instance.transform.position, enterFromHere.transform.position) > 0.2f)
            {
                yield return null;
            }
        }

        IEnumerator MoveInside()
        {
            yield return new WaitForSeconds(0.25f);
            Player.instance.SetPathTarget(goIntoHere.position);
            while (HelperMonkey.FlattenedDistance(Player.instance.transform.position, goIntoHere.transform.position) > 0.2f)
            {
                yield return null;
            }
        }
    }
}
