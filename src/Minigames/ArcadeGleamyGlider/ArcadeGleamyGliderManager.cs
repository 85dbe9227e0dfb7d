/*
 * Runs the spinning-light arcade cabinet game: a spinner rotates past a ring of targets, and the
 * player stops it to land on one. Landing on a target's objective type decides the outcome: lose a
 * life, advance a level, or roll again. Update waits for the stop input and, while the spinner
 * moves, keeps swapping objective types between targets. StopSpinner is the single coroutine that
 * settles each stop, and its handle doubles as the "stopped" flag. Score, lives and level are
 * shared state, reset by CleanUpLastGame and shown on the cabinet's digital displays through a
 * restartable flash coroutine. StartGame must run after ShowStartScreen has reset that state,
 * because it locates the objective that the stop and reset paths use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using Rewired;

#pragma warning disable 0649

namespace Minigames.ArcadeGleamyGlider
{
    public class ArcadeGleamyGliderManager : MonoBehaviour
    {
        /// <summary>
        /// When true, hit tests in WithInTargetAngle compare Y rotations; when false they compare X
        /// positions.
        /// </summary>
        public bool USE_ROTATION = true;
        /// <summary>
        /// Number of light slots in a full circle; GetLightAngle divides 360 by it, so 50 gives 7.2
        /// degrees per light.
        /// </summary>
        private const int LIGHT_COUNT = 50;
        /// <summary>
        /// Used in two ways: as the half-width of the X-position hit window, and as the seconds
        /// taken off the swap interval per level.
        /// </summary>
        private const float mLightOffset = 0.1f;

        [SerializeField] private Transform cameraPositionGame;
        [SerializeField] private Transform cameraPositionScreen;
        [SerializeField] private Transform camera;
        [SerializeField] private TMP_Text[] digitalDisplayTxts;
        public AudioSequence soundGameOver;
        public AudioSequence soundMachineLoop;
        public AudioSequence soundTargetNone;
        public AudioSequence soundTargetRollagain;
        public AudioSequence soundTargetNextLevel;
        private AudioSource mSrcMachineLoop;

        [SerializeField] private LevelData[] levelTargets;
        [SerializeField] private GameObject lightPrefab;
        [System.Serializable]
        public class LevelData
        {
            public TargetData[] targets;
        }
        [System.Serializable]
        public class TargetData
        {
            public ObjectiveType objective;
        }
        public enum ObjectiveType
        {
            None = -1,
            NextLevel = 0,
            RollAgain = 1,
        }

        public MusicTag gameMusicA = MusicTag.battleC;
        public MusicTag menuMusicA = MusicTag.arcade;

        List<ArcadeGleamyGlider_Light> lights = new List<ArcadeGleamyGlider_Light>();
        List<ArcadeGleamyGlider_Target> targets = new List<ArcadeGleamyGlider_Target>();
        /// <summary>
        /// Assigned only in StartGame, so it is null until the first game starts; CleanUpLastGame
        /// checks for that.
        /// </summary>
        private ArcadeGleamyGlider_Objective objective;
        private Animator mCameraAnim;

        private int mLives = 1;
        private bool mIsPlaying;
        private bool mGameOver;
        private int mScore;
        private int mLevel = 1;
        /// <summary>
        /// Counts consecutive RollAgain hits on the current layout; the third one forces a new
        /// layout.
        /// </summary>
        private int mRollAgainThisLevel;
        /// <summary>
        /// Tracks which camera view is active so ShowGame and ShowUI fire their animator triggers
        /// only on a real change.
        /// </summary>
        private bool mIsShowingUI = true;

        /// <summary>
        /// Holds the Time.time when the current level began, despite the name; the stop cooldown
        /// and the swap delay are measured from it.
        /// </summary>
        private float mTimeSinceLevelStart;
        private const float mPlayerStopCooldown = 3f;
        private float mTargetSwapRate = 5f; //rate in sec for swapping target objective types
        private float mLastTargetSwapTime;

        public static float GetLightAngle { get { return 360f / LIGHT_COUNT; } }
        public static ArcadeGleamyGliderManager instance;
        public bool IsPlaying { get { return mIsPlaying; } }
        private const string MINIGAMEID = "arcadeGleamyGlider";

        /// <summary>
        /// The first manager becomes the static instance and any later copy destroys itself. It
        /// then collects the scene's lights and targets and subscribes to the scene-loaded event.
        /// </summary>
        void Awake()
        {
            if(instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;

            lights = new List<ArcadeGleamyGlider_Light>(FindObjectsOfType<ArcadeGleamyGlider_Light>());
            targets = new List<ArcadeGleamyGlider_Target>(FindObjectsOfType<ArcadeGleamyGlider_Target>());
            mCameraAnim = camera.GetComponent<Animator>();

            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action += SceneLoadedComplete;

            ManagerSingleton<ArcadeMinigamesManager>.I().AddRandomNPCScore(GetMinigameID());
        }

        /// <summary>
        /// Unsubscribes itself after the first call, so the switch to the minigame state happens
        /// once per load.
        /// </summary>
        void SceneLoadedComplete()
        {
            ServiceSingleton<GameManager>.instance.TransitionState(GameManager.GameState.minigame, 0f);
            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action -= SceneLoadedComplete;
        }

        /// <summary>
        /// Opening the cabinet panel before ShowStartScreen gives ShowGame and ShowUI the cabinet
        /// animator they trigger.
        /// </summary>
        void Start()
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_Cabinet>(null, 0);
            ShowStartScreen();
        }

        /// <summary>
        /// Input is ignored for mPlayerStopCooldown (3 s) after each level start and while the quit
        /// menu exists. A click or the arcade button then starts a stop, and the null check keeps a
        /// second press from starting another while one is still settling.
        /// </summary>
        void Update()
        {
            if(!mIsPlaying) return;
            InputController input;
            Rewired.Player player;
            InputController.GetInputObjects(out input, out player); //gets screen input object player and the input object
            if(Time.time - mTimeSinceLevelStart > mPlayerStopCooldown && UI_QuitMinigame.instance == null)
            {
                if(Input.GetMouseButtonDown(0) || input.Arcade1Btn(player))
                {
                    if(mIEStopSpinner == null)
                    {
                        mIEStopSpinner = StopSpinner();
                        StartCoroutine(mIEStopSpinner);
                    }
                }
            }
            UpdateSwappingTargets();
        }

        /// <summary>
        /// Runs only while the spinner moves. Example at level 3: the interval is max(5 - 3*0.1,
        /// 0.1) = 4.7 s, and swapping may begin 3/3 = 1 s after the level starts. Higher levels
        /// swap faster, never more often than every 0.1 s.
        /// </summary>
        void UpdateSwappingTargets()
        {
            if(!mIsStopped && mLevel > 0)
            {
                float time = Time.time;
                float rate = Mathf.Max(mTargetSwapRate - (mLevel*mLightOffset), mLightOffset);
                if(time - mTimeSinceLevelStart > (mPlayerStopCooldown / mLevel)
                    && time - mLastTargetSwapTime > rate)
                {
                    mLastTargetSwapTime = time;
                    var allTargets = new List<ArcadeGleamyGlider_Target>(targets);
                    var swapable = new List<ArcadeGleamyGlider_Target>(targets);
                    // Removes targets that refuse to change type; the index is stepped back after
                    // each removal so no element is skipped.
                    for(int i=0;i<swapable.Count;i++)
                    {
                        if(!swapable[i].CanChangeObjectiveType())
                        {
                            swapable.RemoveAt(i); i--;
                        }
                    }

                    if(swapable.Count > 0)
                    {
                        var randIndex = UnityEngine.Random.Range(0,swapable.Count);
                        var firstTarget = swapable[randIndex];

                        // The second candidate must have a different type than the first and must
                        // itself be changeable. If every other target shares the first one's type,
                        // nothing is swapped this tick.
                        for(int i=0;i<allTargets.Count;i++)
                        {
                            var t = allTargets[i];
                            if(t.objectiveType == firstTarget.objectiveType
                                || !t.CanChangeObjectiveType())
                            {
                                allTargets.RemoveAt(i); i--;
                            }
                        }

                        if(allTargets.Count > 0)
                        {
                            randIndex = UnityEngine.Random.Range(0,allTargets.Count);
                            var secondTarget = allTargets[randIndex];
                            // The two types are exchanged, so the count of each objective type on
                            // the ring stays the same.
                            var firstType = secondTarget.objectiveType;
                            var secondType = firstTarget.objectiveType;
                            firstTarget.ChangeObjectiveType(firstType, false, false);
                            secondTarget.ChangeObjectiveType(secondType, false, false);
                        }
                    }
                }
            }
        }

        //=======PUBLICS==========
        public static string GetMinigameID()
        {
            return MINIGAMEID;
        }
        public void ShowGame()
        {
            if(!mIsShowingUI) return;
            mIsShowingUI = false;
            mCameraAnim.SetTrigger("game");
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_Game>(null, 0).ToggleGameHUD(true);
            UI_ArcadeGleamyGlider_Cabinet.instance.Anim.SetTrigger("game");
        }
        public void ShowUI()
        {
            if(mIsShowingUI) return;
            mIsShowingUI = true;
            mCameraAnim.SetTrigger("screen");
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_Game>(null, 0).ToggleGameHUD(false);
            UI_ArcadeGleamyGlider_Cabinet.instance.Anim.SetTrigger("screen");
        }
        /// <summary>
        /// True from the moment a stop is requested until StopSpinner finishes its two-second pause
        /// and clears the handle.
        /// </summary>
        bool mIsStopped
        {
            get
            {
                return mIEStopSpinner != null;
            }
        }
        public void StopSpin()
        {
            if(mIEStopSpinner == null)
            {
                mIEStopSpinner = StopSpinner();
                StartCoroutine(mIEStopSpinner);
            }
        }

        //======PRIVATE
        IEnumerator mIEStopSpinner;
        /// <summary>
        /// Waits for the end of the frame, then resets the snake lights and halts the objective. It
        /// reads the target under the spinner between the stopped and start notifications to the
        /// targets. A miss costs a life and rerolls the layout. NextLevel gives +10 and level+1.
        /// RollAgain gives +5 and level+1, turns the hit target to None, and rerolls the layout on
        /// the third hit. After two seconds it restarts the spinner only if the game is still
        /// running.
        /// </summary>
        IEnumerator StopSpinner()
        {
            yield return new WaitForEndOfFrame();
            foreach(ArcadeGleamyGlider_Light l in ArcadeGleamyGlider_Light.allSnakeLights)
            {
                l.SetDefaultColor();
            }

            objective.Stop();

            for(int i=0;i<targets.Count;i++)
            {
                targets[i].OnPlayerStopped();
            }

            // A null target means the spinner stopped between targets and is scored as a miss.
            var hit = objective.CurrentTarget;
            var objectiveType = hit != null ? hit.objectiveType : ObjectiveType.None;

            for(int i=0;i<targets.Count;i++)
            {
                targets[i].OnPlayerStart();
            }

            switch(objectiveType)
            {
                case ObjectiveType.None:
                // SetLives also refreshes the digital display and the HUD lives, so the life
                // counter updates before GameOver runs.
                SetLives(mLives-1);
                if(mLives <= 0)
                {
                    GameOver();
                }
                else
                {
                    mRollAgainThisLevel = 0;
                    ChangeLevelTargets();
                    mTimeSinceLevelStart = Time.time;
                }
                ServiceSingleton<AudioManager>.I().PlaySequence(soundTargetNone);
                break;
                case ObjectiveType.NextLevel:
                mScore += 10;
                mLevel++;
                mTimeSinceLevelStart = Time.time;
                mRollAgainThisLevel = 0;
                UpdateDigitalDisplay();
                ChangeLevelTargets();
                ServiceSingleton<AudioManager>.I().PlaySequence(soundTargetNextLevel);
                break;
                case ObjectiveType.RollAgain:
                mScore += 5;
                mLevel++;
                mTimeSinceLevelStart = Time.time;
                mRollAgainThisLevel++;
                if(mRollAgainThisLevel == 3)
                {
                    mRollAgainThisLevel = 0;
                    ChangeLevelTargets();
                }
                UpdateDigitalDisplay();
                // Turning the hit target to None stops the same target from being hit again on the
                // next spin.
                if(hit != null)
                    hit.ChangeObjectiveType(ObjectiveType.None, false, true);
                ServiceSingleton<AudioManager>.I().PlaySequence(soundTargetRollagain);
                break;
            }


            yield return new WaitForSeconds(1f);
            yield return new WaitForSeconds(1f);
            // Checked so that a game that has ended during the pause does not set the spinner
            // going again.
            if(mIsPlaying)
                objective.Go();

            //unblink lights
            for(int i=0;i<ArcadeGleamyGlider_Light.allSnakeLights.Count;i++)
            {
                ArcadeGleamyGlider_Light.allSnakeLights[i].StopBlink();
            }

            // Clearing the handle re-enables stop input and target swapping.
            mIEStopSpinner = null;
        }

        /// <summary>
        /// Picks a random layout and gives target i the objective of layout entry i. Each LevelData
        /// therefore needs at least as many entries as there are targets in the scene. The
        /// immediately flag is passed straight to each target.
        /// </summary>
        void ChangeLevelTargets(bool immediately = false)
        {
            int levelIndex = UnityEngine.Random.Range(0, levelTargets.Length);
            LevelData level = levelTargets[levelIndex];
            for(int i=0;i<targets.Count;i++)
            {
                targets[i].ChangeObjectiveType(level.targets[i].objective, immediately, true);
            }
        }

        /// <summary>
        /// Returns to menu music, seeds the high-score table, switches the camera to the screen and
        /// resets all game state for a new run.
        /// </summary>
        public void ShowStartScreen()
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(menuMusicA, 0f);
            HighScores();
            var game = ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_Game>(null, 0);
            var start = ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_StartScreen>(null, 0);
            ShowUI();
            CleanUpLastGame();
        }
        /// <summary>
        /// With no stored scores, a placeholder entry with score -1 is added so the table is not
        /// empty.
        /// </summary>
        void HighScores()
        {
            var context = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(GetMinigameID());
            if(context == null || context.Length == 0)
            {
                var high = new ArcadeHighScoreContext ();
                high.score = -1;
                ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), high, false);
            }

            ManagerSingleton<ArcadeMinigamesManager>.I().CheckForNewNPCScores();
        }
        public ArcadeHighScoreContext[] GetHighScores()
        {
            return ManagerSingleton<ArcadeMinigamesManager>.instance.GetHighScores(GetMinigameID());
        }
        public bool IsPlayersBestScore()
        {
            return ManagerSingleton<ArcadeMinigamesManager>.instance.IsPlayersBestScore(GetMinigameID(),mScore);
        }
        public bool IsGameOver()
        {
            return mGameOver;
        }
        public int GetLives()
        {
            return mLives;
        }
        public void SetLives(int newLives)
        {
            mLives = newLives;
			UpdateDigitalDisplay();
            UI_ArcadeGleamyGlider_Game.instance.ShowLives();
        }

        /// <summary>
        /// Stops any flash still running before starting a new one, so two flashes never write to
        /// the displays at once.
        /// </summary>
        private void UpdateDigitalDisplay()
        {
            if(mIEShowDigitalLives != null)
            {
                StopCoroutine(mIEShowDigitalLives);
            }
            mIEShowDigitalLives = _ShowDigitalLives();
            StartCoroutine(mIEShowDigitalLives);
        }

        private IEnumerator mIEShowDigitalLives;
        /// <summary>
        /// Flashes three times, 0.15 s realtime per phase, alternating a placeholder pattern with
        /// the real values. Display 1 is blanked and then gets a space-padded lives value. The
        /// other displays get lives zero-padded to two digits, so 3 lives shows "03" and 12 shows
        /// "12". Realtime waits keep the flash running when the time scale changes.
        /// </summary>
        private IEnumerator _ShowDigitalLives()
        {
            string doubleDigitLivesString = "";
            string livesString = mLives.ToString();
            if(mLives < 10)
            {
                doubleDigitLivesString = "0" + livesString;
            }
            else
            {
                doubleDigitLivesString = livesString;
            }

            for(int i=0;i<3;i++)
            {
                TMP_Text txt;
                if(digitalDisplayTxts != null)
                {
                    for(int x=0;x<digitalDisplayTxts.Length;x++)
                    {
                        txt = digitalDisplayTxts[x];
                        if(x == 1)
                        {
                            txt.text = "";
                        }
                        else
                        {
                            txt.text = @"00000: 00" + "\n" + @"00000:0000";
                        }
                    }
                }

                yield return new WaitForSecondsRealtime(.15f);

                string scoreString = mScore.ToString();
                if(digitalDisplayTxts != null)
                {
                    for(int x=0;x<digitalDisplayTxts.Length;x++)
                    {
                        txt = digitalDisplayTxts[x];

                        if(x == 1)
                        {
                            TextObject liveText = TextObject.Create("UI_ArcadeGames/lives", "lives: {0}");
                            TextObject scoreText = TextObject.Create("UI_ArcadeGames/score", "score: {0}");
                            if(mLives < 10)
                            {
                                
                                txt.text = liveText.ToString(" " + livesString) + "\n" + 
                                            scoreText.ToString(scoreString);
                            }
                            else
                            {
                                txt.text = liveText.ToString(livesString) + "\n"+
                                            scoreText.ToString(scoreString);
                            }
                        }
                        else
                        {
                            TextObject liveText = TextObject.Create( "UI_ArcadeGames/lives", "lives: {0}");
                            TextObject scoreText = TextObject.Create("UI_ArcadeGames/score", "score: {0}");
                            txt.text = liveText.ToString(doubleDigitLivesString) + "\n"+
                                        scoreText.ToString(scoreString);
                        }
                    }
                }

                yield return new WaitForSecondsRealtime(.15f);
            }
            mIEShowDigitalLives = null;
        }

        public int GetScore()
        {
            return mScore;
        }

        public int GetLevel()
        {
            return mLevel;
        }

        /// <summary>
        /// Lives go through SetLives so the displays and HUD show 3 straight away.
        /// </summary>
        void CleanUpLastGame()
        {
            mIsPlaying = false;
            mGameOver = false;
            mScore = 0;
            SetLives(3);
            mLevel = 1;
            mRollAgainThisLevel = 0;
            if(objective != null)
            {
                objective.Stop();
                objective.ResetRotation();
            }
        }

        /// <summary>
        /// The objective is looked up here and used by StopSpinner and CleanUpLastGame. The light
        /// list is rebuilt, the first layout is applied immediately, and the machine loop sound
        /// starts; its source is kept so _GameOver can destroy it.
        /// </summary>
        public void StartGame()
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(gameMusicA, 0f);
            objective = FindObjectOfType<ArcadeGleamyGlider_Objective>();
            lights = new List<ArcadeGleamyGlider_Light>(FindObjectsOfType<ArcadeGleamyGlider_Light>());
            UI_ArcadeGleamyGlider_Game.instance.ShowLevel();
            UI_ArcadeGleamyGlider_Game.instance.ShowLives();
            mIsPlaying = true;
            mTimeSinceLevelStart = Time.time;
            ChangeLevelTargets(true);

            ShowGame();
            objective.Go();

            mSrcMachineLoop = ServiceSingleton<AudioManager>.I().Play2D(soundMachineLoop.chain[0], 1f, 1f); 
        }

        /// <summary>
        /// In rotation mode the signed angle from target to spinner must fall in (-3.6, 3.6]
        /// degrees, half a light slot. Example: target at 90 and spinner at 93 give a delta of 3, a
        /// hit; a spinner at 94 is a miss. In position mode the spinner's X must lie in (target -
        /// 0.1, target + 0.1].
        /// </summary>
        public static bool WithInTargetAngle(Transform target, Transform spinner)
        {
            if(instance.USE_ROTATION)
            {
                float angle1 = spinner.rotation.eulerAngles.y % 360f;
                float target1 = target.rotation.eulerAngles.y;
                float halfLightAngle = GetLightAngle * .5f;
                float delta = Mathf.DeltaAngle(target1, angle1);
                return delta > -halfLightAngle && delta <= halfLightAngle;
            }
            else {
                float angle1 = spinner.position.x;
                float target1 = target.position.x;
                return angle1 > target1 - mLightOffset && angle1 <= target1 + mLightOffset;
            }
        }

        IEnumerator mIEGameOver;
        /// <summary>
        /// The handle keeps a second game-over call from starting another sequence.
        /// </summary>
        void GameOver()
        {
            if(mIEGameOver != null) return;
            mIEGameOver = _GameOver();
			StartCoroutine(mIEGameOver);
        }
        /// <summary>
        /// Stops the machine loop and shows the game-over HUD, then switches to the screen view
        /// after 1 s. After another 0.6 s it converts the score to owed tickets, opens the
        /// game-over panel and saves the score under the player's name. mIsPlaying is cleared only
        /// at the end, so the panel's Awake still sees the game as playing.
        /// </summary>
        IEnumerator _GameOver()
        {
			mGameOver = true;

            if(mSrcMachineLoop != null)
            {
                Destroy(mSrcMachineLoop.gameObject);
                mSrcMachineLoop = null;
            }

			UI_ArcadeGleamyGlider_Game.instance.GameOver();
            ServiceSingleton<AudioManager>.I().PlaySequence(soundGameOver);
			yield return new WaitForSecondsRealtime(1f);
            instance.ShowUI();
            yield return new WaitForSecondsRealtime(.6f);


            ArcadeMinigamesManager.SetTicketsOwed(ManagerSingleton<ArcadeMinigamesManager>.instance.ScoreToTickets(GetMinigameID(), mScore), true);
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_GameOver>(null, 0);
            var high = new ArcadeHighScoreContext ();
            high.name = ManagerSingleton<InventoryManager>.I().PlayerName;
            high.score = mScore;
            ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), high, true);
            mIsPlaying = false;
			mGameOver = false;
			mIEGameOver = null;
        }
    }
}
