/*
 * Runs one session of a scrolling dig-down arcade game and acts as its single shared hub. Its
 * camera renders into a lazily created render texture, which the HUD panel displays. While a run
 * is active, Update raises the difficulty, takes the score from the player's depth and spawns
 * floors ahead of the player. The flow runs ShowStartScreen, then StartGame, whose coroutine
 * builds the level, then GameOver, which the player triggers. The shared floorYOffset ties floor
 * spawning, the background colour and the start layout together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static GameManager;

namespace Minigames.ArcadeBittleBurrow
{
    public class ArcadeBittleBurrowManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later manager destroys itself, so the player and the panels
        /// can read this freely.
        /// </summary>
        public static ArcadeBittleBurrowManager instance;

        /// <summary>
        /// With spdRate 0.1 and baseSpeed 50, GetGameSpeed returns 5 at the start and 6 ten seconds
        /// later.
        /// </summary>
        [SerializeField] private float spdRate = 0.1f;
        [SerializeField] private float baseSpeed = 50f;

        [SerializeField] private Camera gameCamera;
        [SerializeField] private Transform cameraGrp;
        [SerializeField] private Transform playerPrefab;
        [SerializeField] private Transform levelPrefab;
        [SerializeField] private Transform killplanePrefab;
        [SerializeField] private Gradient bgGradient;

        [Header("Audio")]
        [SerializeField] private AudioSequence soundGameOver;

        /// Music
        public MusicTag gameMusicA = MusicTag.battleC;
        public MusicTag menuMusicA = MusicTag.arcade;

        /// Tracking
        private bool mIsPlaying;
        private int mScore;
        private float mDifficulty;
        private float mStartTime;
        private RenderTexture mRendererTexture;
        private const string MINIGAMEID = "arcadeBittleBurrow";
        /// <summary>
        /// Holds the running start coroutine; while it is non-null, StartGame ignores further
        /// calls.
        /// </summary>
        private IEnumerator mIEStartGame;
        private Transform levelGrp;
        /// <summary>
        /// World y at which the next floor is placed. CleanUpLastGame resets it to 50, each
        /// SpawnFloor lowers it by the current spacing, and the background colour is derived from
        /// it.
        /// </summary>
        private float floorYOffset;
        /// <summary>
        /// Floors still alive. They are parented under levelGrp, so destroying that group destroys
        /// them too.
        /// </summary>
        private List<ArcadeBittleBurrowFloor> spawnedFloors = new List<ArcadeBittleBurrowFloor>();
        public bool IsPlaying
        {
            get { return mIsPlaying; }
        }

        /// Render Texture
        public RenderTexture RenderText
        {
            get
            {
                if (mRendererTexture == null)
                {
                    // 1920x1440 with a 24-bit depth buffer. It is created on first read, either by
                    // Awake when it points the camera at the texture or by the HUD panel, and both
                    // get the same texture.
                    mRendererTexture = new RenderTexture(1920, 1440, 24);
                    mRendererTexture.name = "createdByArcadeManager";
                    mRendererTexture.filterMode = FilterMode.Bilinear;
                }
                return mRendererTexture;
            }
        }

        private void HighScores()
        {
            var newHighscores = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(GetMinigameID());
            // With no saved scores, a single placeholder entry with score -1 is added so the table
            // is never empty.
            if ((newHighscores == null) || (newHighscores.Length == 0))
            {                 ///// Used to seed the original arcade store with default data if no highscores are saved.
                ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), new ArcadeHighScoreContext { score = -1 }, false);
            }
       
            ManagerSingleton<ArcadeMinigamesManager>.I().CheckForNewNPCScores();
        }

        public int GetScore()
        {
            return mScore;
        }

        public float GetGameSpeed()
        {
            // Speed grows linearly with seconds since mStartTime. Example: 20 s in gives 0.1 * (50
            // + 20) = 7.
            var speed = baseSpeed + Time.time - mStartTime;
            return spdRate * speed;
        }

        #region Init
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            instance = this;
       
            // The handler unsubscribes itself, so only the first scene-loaded event switches the
            // game into the minigame state.
            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action += SceneLoadedComplete;
            ManagerSingleton<ArcadeMinigamesManager>.I().AddRandomNPCScore(GetMinigameID());
            gameCamera.targetTexture = RenderText;
        }

        private void SceneLoadedComplete()
        {
            ServiceSingleton<GameManager>.instance.TransitionState(GameState.minigame);
            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action -= SceneLoadedComplete;
        }

        private void Start()
        {
            // Requesting the cabinet panel starts the menu flow, because the cabinet's Awake calls
            // ShowStartScreen.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_Cabinet>();
        }
        #endregion

        public float GetDifficulty()
        {
            return mDifficulty;
        }

        public Color GetBackgroundColor()
        {
            // The colour cycles once every 100 units of depth. Example: floorYOffset -250 gives
            // 250 / 100 % 1 = 0.5. C# % keeps the dividend's sign, so a positive offset yields a
            // negative argument.
            return bgGradient.Evaluate((-floorYOffset / 100f) % 1f);
        }

        private void Update()
        {
            if (!mIsPlaying)
            {
                return;
            }

            // Difficulty is seconds of play that wrap back to 0 after 60. Floor spacing therefore
            // tightens and then returns to 10 in a repeating cycle.
            mDifficulty += Time.deltaTime;
            if (mDifficulty > 60f)
                mDifficulty = 0f;

            if (ArcadeBittleBurrowPlayer.instance != null)
            {
                // Score is depth below y = 0, truncated. A player at y -37.8 scores 37.
                mScore = -(int)ArcadeBittleBurrowPlayer.instance.transform.position.y;
                UI_ArcadeBittleBurrow_Game.instance.UpdateScore(mScore);

                var yPos = ArcadeBittleBurrowPlayer.instance.transform.position.y;
                var safetyOffset = 50f;
                // Keeps floors at least 50 units below the player, adding at most one per frame.
                // Example: player y -100 and floorYOffset -140 gives -150 < -140, so a floor is
                // spawned.
                if (yPos - safetyOffset < floorYOffset)
                {
                    SpawnFloor();
                }
            }
        }

        #region Flow
        public void ShowStartScreen()
        {
            // Returns early if a start screen already exists, so a second call creates no
            // duplicate panels and does not clear the current run.
            if (UI_ArcadeBittleBurrow_StartScreen.instance != null) return;
            HighScores();
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_StartScreen>();
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_Game>();
            CleanUpLastGame();
        }

        public static string GetMinigameID()
        {
            return MINIGAMEID;
        }

        public ArcadeHighScoreContext[] GetHighScores()
        {
            return ManagerSingleton<ArcadeMinigamesManager>.instance.GetHighScores(GetMinigameID());
        }

        public bool IsPlayersBestScore()
        {
            return ManagerSingleton<ArcadeMinigamesManager>.instance.IsPlayersBestScore(GetMinigameID(), mScore);
        }

        private void CleanUpLastGame()
        {
            // Destroying the group also removes the floors, player and kill plane parented under
            // it.
            if (levelGrp != null)
            {
                Destroy(levelGrp.gameObject);
                levelGrp = null;
            }

            spawnedFloors.Clear();
            floorYOffset = 50f;

            // Clearing mIsPlaying here stops Update before the next run sets it again.
            mIsPlaying = false;
            mScore = 0;
            mDifficulty = 0f;
            if (ArcadeBittleBurrowPlayer.instance != null)
            {
                Destroy(ArcadeBittleBurrowPlayer.instance.gameObject);
            }

           
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_Game>().DisableGameHUD();
        }

        public void StartGame()
        {
            if (mIEStartGame != null) return;

            mIEStartGame = _StartNewGame();
            StartCoroutine(mIEStartGame);
        }
      
        private IEnumerator _StartNewGame()
        {
            ManagerSingleton<MusicManager>.I().CancelLostBattlePitchAndMusic();
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(gameMusicA, 0.5f);

            CleanUpLastGame();

            // Set before the level exists. Update only acts once a player instance exists, so it
            // does nothing until then.
            mIsPlaying = true;

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_Game>().OnStartGame();
            UI_ArcadeBittleBurrow_Game.instance.UpdateScore(mScore);

            yield return StartCoroutine(_StartNewLevel());

            // The player starts at y 50 and is parented under levelGrp. With difficulty 0, the
            // four spawns below place floors at 50, 40, 30 and 20 and leave floorYOffset at 10.
            var playerObj = Instantiate(playerPrefab);

            playerObj.transform.SetParent(levelGrp);
            var pos = playerObj.transform.position;
            pos.x = 0;
            pos.y = floorYOffset;
            playerObj.transform.position = pos;

            yield return null;
            SpawnFloor();
            SpawnFloor();
            SpawnFloor();
            SpawnFloor();

            // After the first floors are placed, the player is moved to y 0, below them. Update
            // then keeps spawning floors until floorYOffset is 50 below the player.
            pos = playerObj.transform.position;
            pos.y = 0f;
            playerObj.transform.position = pos;

            var killplane = Instantiate(killplanePrefab);
            killplane.SetParent(levelGrp);
            // The kill plane goes 10 above the spawn line, at y 20 in the traced start.
            killplane.transform.position = new Vector3(0, floorYOffset + 10f, 0);

            // Resets the speed clock only after setup, so speed counts from baseSpeed at this
            // point.
            mStartTime = Time.time;

            // Clearing the handle lets StartGame be called again for the next run.
            mIEStartGame = null;
        }

        private IEnumerator _StartNewLevel()
        {
            yield break;
        }

        private void SpawnFloor()
        {
            if (levelGrp == null)
            {
                levelGrp = new GameObject("levelGrp").transform;
            }

            var levelObj = Instantiate(levelPrefab);
            levelObj.SetParent(levelGrp);

            var floor = levelObj.GetComponent<ArcadeBittleBurrowFloor>();

            // Init runs only when more than five floors are already listed, which means from the
            // seventh floor of a run onward.
            if (spawnedFloors.Count > 5)
            {
                floor.Init();
            }

            float xOffset = floor.GetSpawnXOffset();
            
            levelObj.transform.localPosition = new Vector3(xOffset, floorYOffset, 0);

            float ySpacing = 100f;
            // The spacing depends on difficulty: 10 up to 30, 8 above 30, 6 above 45 and 4 above
            // 55. The starting 100 is always overwritten.
            if (mDifficulty > 55)
                ySpacing = 4f;
            else if (mDifficulty > 45)
                ySpacing = 6f;
            else if (mDifficulty > 30)
                ySpacing = 8f;
            else
                ySpacing = 10f;

            floorYOffset += -ySpacing;

            spawnedFloors.Add(floor);
        }

        public void RemoveFloor(ArcadeBittleBurrowFloor floor)
        {
            spawnedFloors.Remove(floor);
            Destroy(floor.gameObject);
        }


        public void GameOver()
        {
            // Only the first call per run takes effect. The player's Kill can call this again on
            // later frames.
            if (!mIsPlaying)
                return;

            ServiceSingleton<AudioManager>.I().PlaySequence(soundGameOver);
            // Tickets are owed according to the score the minigame manager converts.
            ArcadeMinigamesManager.SetTicketsOwed(ManagerSingleton<ArcadeMinigamesManager>.instance.ScoreToTickets(GetMinigameID(), mScore), true);
            // The results panel reads IsPlaying and IsPlayersBestScore when it is created, so it
            // is requested before the high score is added and before mIsPlaying is cleared.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_GameOver>();

            var newHighscoreContext = new ArcadeHighScoreContext
            {
                name = ManagerSingleton<InventoryManager>.I().PlayerName,
                score = mScore
            };
            Debug.Log("Score: " + mScore);
            ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), newHighscoreContext, true);

            mIsPlaying = false;
        }
        #endregion
    }

}
