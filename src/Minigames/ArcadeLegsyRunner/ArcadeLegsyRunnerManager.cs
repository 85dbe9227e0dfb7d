/*
 * Runs an endless-runner arcade minigame with two modes chosen by
 * ArcadeMinigamesManager.GetGameMode(). In mode "a" the run is endless and the score follows
 * distance, while mode B builds levels that place a final piece after 45 seconds. ShowStartScreen
 * resets all run state through CleanUpLastGame, and StartGame then builds a fresh "board" object
 * holding the player and six chained track sections. After that, Update advances speed, distance
 * and difficulty each frame, and the difficulty sets how many obstacle spawners fire on each new
 * section. Lives, score and speed are held here as shared state that the player component and UI
 * panels read and change through the public methods, and GameOver files the score once lives reach
 * zero.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LaundryBear;

namespace Minigames.ArcadeLegsyRunner
{
    public class ArcadeLegsyRunnerManager : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance between lanes; the player's lane index from -1 to 1 is multiplied by
        /// it, giving x positions -2, 0 and 2.
        /// </summary>
        public const float LANE_OFFSET = 2;
        public const string MINIGAMEID = "arcadeLegsyRunner";

        [SerializeField] private GameObject playerPrefab;
        [SerializeField] private Transform playerSpawnLocation;
        [SerializeField] private GameObject firstPiece;
        [SerializeField] private GameObject lastPiece;
        [SerializeField] private GameObject[] levelSectionPrefabs;
        [SerializeField] private ParticleSystem speedParticles;

        [SerializeField] private GameObject startScreenBgPrefab;
        [SerializeField] private Color startScreenBgColorA;
        [SerializeField] private Color startScreenBgColorB;            
        [SerializeField] private Color fogA;
        [SerializeField] private Color fogB;

        [SerializeField] private Camera gameCamera;

        /// <summary>
        /// Single live manager; Awake destroys any later copy, and the player, UI and sections
        /// reach the manager through this field.
        /// </summary>
        public static ArcadeLegsyRunnerManager instance;

        /// <summary>
        /// Music tags picked by mode: the A pair when IsDefaultGameMode is true, the B pair
        /// otherwise.
        /// </summary>
        public MusicTag gameMusicA = MusicTag.battleC;
        public MusicTag menuMusicA = MusicTag.arcade;

        public MusicTag gameMusicB = MusicTag.battleC;
        public MusicTag menuMusicB = MusicTag.arcade;


        /// <summary>
        /// Lives; CleanUpLastGame sets this to 3, and ChangeLives clamps it at 0 before ending the
        /// game.
        /// </summary>
        private int mCurrentHp;           

        private int mScore;
        /// <summary>
        /// Score earned in the current level; only mode B adds to it, and there ChangeScore keeps
        /// it in step with mScore.
        /// </summary>
        private int mScoreThisLevel;

        /// <summary>
        /// Time.time at the last difficulty step; Update adds one step each time 10 seconds pass
        /// since this mark.
        /// </summary>
        private float mGameTime;
        private float mLastScoreTick;

        private int mCurrentLevel = 1;

        private bool mIsPlaying;

        /// <summary>
        /// mTargetSpeed is the cruising speed; a nonzero mTargetSpeedOverride, set while boosting,
        /// takes its place, and mCurrentSpeed eases toward whichever applies.
        /// </summary>
        private float mCurrentSpeed;
        private float mTargetSpeed;
        private float mTargetSpeedOverride;

        /// <summary>
        /// Step counter that section spawning reads to decide how many obstacles appear; it starts
        /// at 1, rises every 10 seconds, and a new level sets it to twice the level number.
        /// </summary>
        private float mGameDifficulty = 1;

        private float mLastHealthScore;   
        
        private float mLevelStartTime;
        /// <summary>
        /// Distance covered in this level, used as the score in the default mode.
        /// </summary>
        private float mLevelDistance;
        /// <summary>
        /// Once the final piece is placed, no more sections spawn until CleanUpLastGame clears
        /// this.
        /// </summary>
        private bool spawnedLastPiece;

        private GameObject mStartScreenBg;
        
        /// <summary>
        /// Reused yield instruction so waiting a frame allocates nothing.
        /// </summary>
        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();

        /// <summary>
        /// Parent of the player and of every settled section, so destroying it clears the whole
        /// run.
        /// </summary>
        private Transform boardTr;

        /// <summary>
        /// Sections in chain order; the last entry is where the next section attaches.
        /// </summary>
        private List<ArcadeLegsyRunner_LevelSection> mLevelSections = new List<ArcadeLegsyRunner_LevelSection>();

        public Transform BoardTransform
        {
            get { return boardTr; }
        }

        public bool IsPlaying
        {
            get
            {
                return mIsPlaying;
            }
        }

        private RenderTexture mRendererTexture;

        /// <summary>
        /// Created on first use as a 200x200 point-filtered texture with a 24-bit depth buffer, and
        /// shared as the target of both the game camera and the start-screen camera.
        /// </summary>
        public RenderTexture RenderText
        {
            get
            {
                if(mRendererTexture == null)
                {
                    mRendererTexture = new RenderTexture(200, 200, 24);

                    mRendererTexture.name = "createdByArcadeManager";
                    mRendererTexture.filterMode = FilterMode.Point;
                }

                return mRendererTexture;
            }
        }



        /// <summary>
        /// Mode "a" is the default endless mode; every other mode string takes the B branches
        /// throughout.
        /// </summary>
        public static bool IsDefaultGameMode()
        {
            return ArcadeMinigamesManager.GetGameMode() == "a";
        }

        public static string GetMinigameID()
        {
            // High scores, NPC scores and tickets are kept apart per mode through this id.
            return IsDefaultGameMode() ? "arcadeLegsyRunnerA" : "arcadeLegsyRunnerB";
        }

        /// <summary>
        /// Keeps one manager alive, builds the tinted start-screen background, sets the fog colour
        /// by mode, hooks the scene-loaded event and points the game camera at the shared render
        /// texture.
        /// </summary>
        void Awake()
        {
            if(instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;

            if(mStartScreenBg == null)
            {
                mStartScreenBg = Instantiate(startScreenBgPrefab);
                mStartScreenBg.GetComponentInChildren<SpriteRenderer>().color = IsDefaultGameMode() ? startScreenBgColorA : startScreenBgColorB;
                mStartScreenBg.GetComponentInChildren<Camera>().targetTexture = RenderText;
            }            

            RenderSettings.fogColor = IsDefaultGameMode() ? fogA : fogB;
            GameObject.Find("Directional Light").GetComponent<Light>().intensity = IsDefaultGameMode() ? 0.92f : 0.92f; 

            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action += SceneLoadedComplete;

            ManagerSingleton<ArcadeMinigamesManager>.I().AddRandomNPCScore(GetMinigameID());

            gameCamera.targetTexture = RenderText;            
        }      
        
        /// <summary>
        /// Moves the game into the minigame state once the scene has loaded, then unsubscribes so
        /// it runs only once.
        /// </summary>
        private void SceneLoadedComplete()
        {
            ServiceSingleton<GameManager>.instance.TransitionState(GameManager.GameState.minigame);

            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action -= SceneLoadedComplete;
        }

        private void Start()
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_Cabinet>();
        }       

        /// <summary>
        /// HighScores runs first so the table is filled before the start-screen panel reads it;
        /// CleanUpLastGame then resets state and destroys any previous board.
        /// </summary>
        public void ShowStartScreen()
        {
            HighScores();
            CleanUpLastGame();

            mStartScreenBg.SetActive(true);                        

            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(IsDefaultGameMode() ? menuMusicA : menuMusicB);

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_StartScreen>();            

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_Game>();
        }

        /// <summary>
        /// An empty table is seeded with a placeholder entry of score -1, so the table holds at
        /// least one record.
        /// </summary>
        private void HighScores()
        {
            ArcadeHighScoreContext[] scores = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(GetMinigameID());

            if(scores == null || scores.Length == 0)
            {
                ManagerSingleton<ArcadeMinigamesManager>.I().AddHighScore(GetMinigameID(), new ArcadeHighScoreContext() { score = -1 }, false);
            }

            ManagerSingleton<ArcadeMinigamesManager>.I().CheckForNewNPCScores();
        }

        public ArcadeHighScoreContext[] GetHighScores()
        {
            ArcadeHighScoreContext[] records = ManagerSingleton<ArcadeMinigamesManager>.instance.GetHighScores(GetMinigameID());            

            return records;
        }        

        public bool IsPlayersBestScore()
        {
            return ManagerSingleton<ArcadeMinigamesManager>.instance.IsPlayersBestScore(GetMinigameID(), mScore);
        }

        /// <summary>
        /// Resets every run value to its starting point: 3 lives, level 1, difficulty 1, and speed
        /// 10 in the default mode or 12 in mode B. The old board is passed to Destroy, and
        /// mLevelSections is emptied so the next spawn uses firstPiece.
        /// </summary>
        private void CleanUpLastGame()
        {
            mIsPlaying = false;
            spawnedLastPiece = false;

            mLevelSections.Clear();

            mCurrentHp = 3;

            mScore = 0;
            mScoreThisLevel = 0;
            mCurrentLevel = 1;
            // Starting the difficulty clock now keeps the first step 10 seconds away.
            mGameTime = Time.time;
            mGameDifficulty = 1;
            mCurrentSpeed = IsDefaultGameMode() ? 10 : 12;
            mLastHealthScore = 0;

            mLevelStartTime = 0;
            mLevelDistance = 0;
            
            mTargetSpeed = mCurrentSpeed;
            mTargetSpeedOverride = 0;            

            if (boardTr != null)
            {
                Destroy(boardTr.gameObject);
            }
            
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_Game>().DisableGameHUD();
        }

        public void StartGame()
        {
            StartCoroutine(_StartNewGame());
        }

        /// <summary>
        /// The order matters: the HUD gets the reset score and lives, the board and player are
        /// built, and mIsPlaying is set so Update runs. Only then are the sections spawned and the
        /// start background hidden.
        /// </summary>
        IEnumerator _StartNewGame()
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(IsDefaultGameMode() ? gameMusicA : gameMusicB);

            UI_ArcadeLegsyRunner_Game.instance.UpdateScore(mScore);
            UI_ArcadeLegsyRunner_Game.instance.UpdateLives(mCurrentHp);

            boardTr = new GameObject("board").transform;
            // Parenting under the manager with worldPositionStays false places the board at the
            // manager's local origin.
            boardTr.SetParent(transform, false);

            var player = Instantiate(playerPrefab);
            player.transform.parent = boardTr;
            player.transform.position = playerSpawnLocation.position;
                        
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_Game>().OnStartGame();

            mIsPlaying = true;

            yield return StartCoroutine(StartNewLevel());

            ServiceSingleton<GameManager>.I().SetDesiredTimeScale(1);

            mStartScreenBg.SetActive(false);
        }

        /// <summary>
        /// Six sections are started in one frame; each _SpawnLevelSection adds itself to
        /// mLevelSections before its first yield, so every call chains onto the one before it.
        /// </summary>
        IEnumerator StartNewLevel()
        {
            mLevelStartTime = Time.time;
            mLevelDistance = 0;

            SpawnLevelSection();
            SpawnLevelSection();
            SpawnLevelSection();
            SpawnLevelSection();
            SpawnLevelSection();
            SpawnLevelSection();

            yield break;
        }        

        public int GetScore()
        {
            return mScore;
        }

        public int GetLevelScore()
        {
            return mScoreThisLevel;
        }

        private void Update()
        {
            if (!mIsPlaying)
            {
                return;
            }

            float currentTime = Time.time;                    

            // The boost override wins when set; zero means no boost.
            float moveSpd = mTargetSpeedOverride != 0 ? mTargetSpeedOverride : mTargetSpeed;
            
            if(mCurrentSpeed != moveSpd)
            {
                // Lerp with factor deltaTime closes that share of the gap each frame; at 60 fps,
                // easing from 10 toward 11 gives about 10.0167 after one frame.
                mCurrentSpeed = Mathf.Lerp(mCurrentSpeed, moveSpd, (float)1 * Time.deltaTime);
            }

            if (IsDefaultGameMode())
            {
                // In the default mode the score is distance. Two seconds at speed 10 add 10*2*0.55
                // = 11, and ChangeScore sets the score to 11 outright, replacing the previous
                // value every frame.
                mLevelDistance += (mCurrentSpeed * Time.deltaTime) * .55f;
                ChangeScore(Mathf.RoundToInt(mLevelDistance), false);
            }

            // Every 10 seconds the difficulty rises by one; only the default mode also raises the
            // cruise speed by 1, so after 30 seconds it is 3 above the start.
            if (IsDefaultGameMode())
            {
                if (currentTime - mGameTime >= 10)
                {
                    mGameTime = currentTime;
                    mGameDifficulty++;

                    mTargetSpeed += 1;
                }
            }
            else
            {
                if (currentTime - mGameTime >= 10)
                {
                    mGameTime = currentTime;
                    mGameDifficulty++;
                }
            }
        }

        public float GetGameDifficulty()
        {
            return mGameDifficulty;
        }

        public float GetLevelActiveTime()
        {
            return Time.time - mLevelStartTime;
        }

        /// <summary>
        /// Seconds after the level start when the final piece is placed; this is infinity in the
        /// default mode, so that track never ends.
        /// </summary>
        private float GetLevelEndTime()
        {
            return IsDefaultGameMode() ? Mathf.Infinity : 45;
        }

        public int GetLives()
        {
            return mCurrentHp;
        }

        /// <summary>
        /// Ignored once lives are already zero, so this path ends a run only once. A negative delta
        /// calls the player's OnHurt after the new count is stored, which lets the player choose
        /// the death sound; reaching zero or below clamps to 0 and calls GameOver.
        /// </summary>
        public void ChangeLives(int delta)
        {
            if (GetLives() <= 0)
            {
                return;
            }

            mCurrentHp += delta;

            UI_ArcadeLegsyRunner_Game.instance.UpdateLives(mCurrentHp);

            if(delta < 0)
            {
                ArcadeLegsyRunnerPlayer.instance.OnHurt();
            }            

            if (mCurrentHp <= 0)
            {
                mCurrentHp = 0;
                GameOver();
            }
        }

        /// <summary>
        /// With isDelta true, val is added; otherwise it replaces the score. Mode B applies the
        /// same change to the level score, and the HUD is updated in every case.
        /// </summary>
        public void ChangeScore(int val, bool isDelta = true)
        {
            if (IsDefaultGameMode())
            {
                if (isDelta)
                {
                    mScore += val;
                }
                else
                {
                    mScore = val;
                }
            }
            else
            {
                if (isDelta)
                {
                    mScore += val;
                    mScoreThisLevel += val;
                }
                else
                {
                    mScore = val;
                    mScoreThisLevel = val;
                }
            }

            UI_ArcadeLegsyRunner_Game.instance.UpdateScore(mScore);
        }

        /// <summary>
        /// mIsPlaying guards against a second call. Tickets owed are derived from the final score,
        /// the game-over panel opens, and the score is filed under the player's name before play
        /// stops.
        /// </summary>
        private void GameOver()
        {
            if (!mIsPlaying)
            {
                return;
            }

            ArcadeMinigamesManager.SetTicketsOwed(ManagerSingleton<ArcadeMinigamesManager>.instance.ScoreToTickets(GetMinigameID(), mScore), true);
            
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_GameOver>();

            ArcadeHighScoreContext context = new ArcadeHighScoreContext();
            context.name = ManagerSingleton<InventoryManager>.I().PlayerName;
            context.score = mScore;

            ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), context, true);

            mIsPlaying = false;
        }

        public float GetMoveSpeed()
        {
            return mCurrentSpeed;
        }

        /// <summary>
        /// Sets the current speed directly; Update then eases it back toward the target, so an
        /// injury slowdown fades over time.
        /// </summary>
        public void ChangeMoveSpeed(float value)
        {
            mCurrentSpeed = value;
        }

        /// <summary>
        /// Boost state: goFastTime is the time of the latest GoFast call, and mIEGoFast holds the
        /// running boost so that only one exists.
        /// </summary>
        private bool mIsGoingFast;
        private float goFastTime;

        private IEnumerator mIEGoFast;

        /// <summary>
        /// The timestamp is refreshed on every call, even while a boost runs, so repeated calls
        /// keep the boost going until 3 seconds after the last one.
        /// </summary>
        public void GoFast(float spd = 3)
        {
            goFastTime = Time.time;

            if (mIEGoFast != null)
            {                
                return;
            }

            mIEGoFast = _GoFast(spd);
            StartCoroutine(mIEGoFast);
        }

        /// <summary>
        /// Ends a boost at once and clears the override, so the speed eases back to the cruise
        /// target.
        /// </summary>
        public void CancelGoFast()
        {
            if(mIEGoFast != null)
            {
                StopCoroutine(mIEGoFast);

                speedParticles.Stop(); 
                mTargetSpeedOverride = 0;

                mIEGoFast = null;
                mIsGoingFast = false;
            }
        }

        /// <summary>
        /// The override is the cruise target plus spd, for example 12 + 5 = 17, and it holds until
        /// 3 seconds pass with no GoFast call.
        /// </summary>
        private IEnumerator _GoFast(float spd)
        {
            mIsGoingFast = true;
            speedParticles.Play();

            mTargetSpeedOverride = mTargetSpeed + spd;

            while (true)
            {
                if(Time.time - goFastTime > 3)
                {
                    break;
                }

                yield return mWait;
            }

            speedParticles.Stop();

            mTargetSpeedOverride = 0;

            mIsGoingFast = false;
            mIEGoFast = null;
        }

        /// <summary>
        /// Index of the previous random section prefab, excluded from the next draw so the same
        /// prefab is not picked twice in a row.
        /// </summary>
        private int mLastSpawned;

        public void SpawnLevelSection()
        {
            StartCoroutine(_SpawnLevelSection());
        }

        /// <summary>
        /// Picks the prefab: firstPiece when the chain is empty, lastPiece once the level end time
        /// has passed, and a random section otherwise. Each new section attaches at the previous
        /// section's connector at local zero, while the very first is moved back along -Z by its
        /// half length.
        /// </summary>
        private IEnumerator _SpawnLevelSection()
        { 
            if(spawnedLastPiece)
            {
                yield break;
            }

            // Drawn before the prefab is chosen, so mLastSpawned changes even when firstPiece or
            // lastPiece is used.
            int next = RandomNumber(new int[] { mLastSpawned }, levelSectionPrefabs.Length);
            mLastSpawned = next;

            GameObject prefab = null;
            
            bool hasNoPieces = mLevelSections.Count == 0;
            bool isAtEnd = Time.time - mLevelStartTime >= GetLevelEndTime();
            if (hasNoPieces)
            {
                prefab = firstPiece;
            }
            else if (isAtEnd)
            {
                prefab = lastPiece;                
                spawnedLastPiece = true;
            }
            else
            {
                prefab = levelSectionPrefabs[next];
            }

            GameObject go = Instantiate(prefab);
           
            ArcadeLegsyRunner_LevelSection section = go.GetComponent<ArcadeLegsyRunner_LevelSection>();
                        
            if (!hasNoPieces){
                ArcadeLegsyRunner_LevelSection lastSection = mLevelSections[mLevelSections.Count - 1];
                go.transform.parent = lastSection.connectorTr;
                go.transform.localPosition = Vector3.zero;
            }
            else
            {
                go.transform.position = -Vector3.forward * section.GetHalfLength();
            }

            // Added before the frame wait, so a second spawn started in the same frame attaches to
            // this one.
            mLevelSections.Add(section);

            // After this frame the section leaves the connector and moves under the board, keeping
            // its world position. If the board was destroyed in the meantime, the coroutine stops
            // and no obstacles spawn.
            yield return new WaitForEndOfFrame();

            if(boardTr == null)
            {
                yield break;
            }

            go.transform.parent = boardTr;

            ArcadeLegsyRunner_ObstacleSpawner[] obSpawners = go.GetComponentsInChildren<ArcadeLegsyRunner_ObstacleSpawner>();
            if (obSpawners.Length > 0)
            {
                
                List<int> prev = new List<int>();
                // Number of distinct spawners fired: 1 below difficulty 2, 1 or 2 below 6, 2 or 3
                // below 10, and 3 from 10 up, since Random.Range on ints leaves out its upper
                // bound. Both modes use the same table.
                int spawnBalance = 1;
                if (IsDefaultGameMode())
                {
                    if (mGameDifficulty < 2)
                    {
                        spawnBalance = 1;
                    }
                    else if (mGameDifficulty < 6)
                    {
                        //max 2 per board
                        spawnBalance = Random.Range(1, 3);
                    }
                    else if (mGameDifficulty < 10)
                    {
                        spawnBalance = Random.Range(2, 4);
                    }
                    else
                    {
                        spawnBalance = 3;

                    }
                }
                else
                {
                    if (mGameDifficulty < 2)
                    {
                        spawnBalance = 1;
                    }
                    else if (mGameDifficulty < 6)
                    {
                        //max 2 per board
                        spawnBalance = Random.Range(1, 3);
                    }
                    else if (mGameDifficulty < 10)
                    {
                        spawnBalance = Random.Range(2, 4);
                    }
                    else
                    {
                        spawnBalance = 3;

                    }
                }

                for (int i = 0; i < spawnBalance; i++)
                {
                    // Each draw excludes the indices already chosen, so difficulty 10 with four
                    // spawners normally fires three different ones.
                    prev.Add(RandomNumber(prev.ToArray(), obSpawners.Length));
                }

                for (int i = 0; i < prev.Count; i++)
                {
                    int r = prev[i];
                    obSpawners[r].Spawn();
                }
            }
        }

        /// <summary>
        /// Draws from 0 to length-1 until it finds a value not in restricted; after more than ten
        /// rejected draws it returns 0, whether or not 0 is restricted.
        /// </summary>
        private int RandomNumber(int[] restricted, int length)
        {
            int rando = -1;
            int tries = 0;

            do
            {
                rando = Random.Range(0, length);

                bool isR = false;
                for (int i = 0; i < restricted.Length; i++)
                {
                    if (restricted[i] == rando)
                    {
                        isR = true;
                        break;
                    }
                }

                if (!isR)
                    break;
                else
                    tries++;

                if (tries > 10)
                {
                    rando = 0;
                    break;
                }
            } while (true);

            return rando;
        }

        /// <summary>
        /// Keeps the chain length steady by spawning a replacement for each removed section, until
        /// the final piece has been placed.
        /// </summary>
        public void RemoveLevelSection(ArcadeLegsyRunner_LevelSection section)
        {
            mLevelSections.Remove(section);
            Destroy(section.gameObject);

            SpawnLevelSection();
        }

        /// <summary>
        /// Does nothing after the player has died, so the level-end panel never opens over game
        /// over.
        /// </summary>
        public void EndLevel()
        {
            if(GetLives() <= 0)
            {
                return;
            }

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_LevelEnd>();
        }

        public void StartNextLevel()
        {
            StartCoroutine(_StartNextLevel());
        }

        /// <summary>
        /// Lives, total score and level are saved before CleanUpLastGame wipes them, then restored.
        /// Level 3, for example, gets difficulty 6 and a cruise target of 10 + 2*3 = 16, while the
        /// current speed restarts at the mode's base and eases up.
        /// </summary>
        IEnumerator _StartNextLevel()
        {
            int hp = mCurrentHp;
            int lvlScore = GetLevelScore();
            int score = GetScore();
            int level = mCurrentLevel;

            CleanUpLastGame();

            mCurrentHp = hp;
            mScore = score;
            mCurrentLevel = level + 1;
            mGameDifficulty = mCurrentLevel * 2;

            mTargetSpeed = 10 + ((mCurrentLevel - 1) * 3);

            // Destroy is carried out after the current update loop, so waiting one frame lets the
            // old board go before _StartNewGame builds a new one.
            yield return mWait;

            StartCoroutine(_StartNewGame());
        }
    }
}
