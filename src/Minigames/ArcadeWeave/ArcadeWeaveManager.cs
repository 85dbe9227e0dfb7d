/*
 * Runs one endless-runner round: a single instance keeps lives, score, difficulty and scroll
 * speed, pushes the speed into shared materials each frame, and streams level sections onto a
 * board object. ShowStartScreen resets state, and StartGame builds the board, the player and three
 * chained sections; each RemoveLevelSection call replaces the removed section with a new one.
 * Pickups and obstacles feed back through ChangeScore, ModifyHealth and SetTargetSpeed. When
 * health drops to zero, GameOver records tickets and a high score.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeaveManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later instances destroy themselves. Pickup components
        /// reach the manager through this field.
        /// </summary>
        public static ArcadeWeaveManager instance;

        [SerializeField]
        private GameObject playerPrefab;
        [SerializeField]
        private Transform playerSpawnLocation;

        [SerializeField]
        private GameObject[] levelSectionPrefabs;
        [SerializeField]
        private GameObject firstLevelSectionPrefab;

        [SerializeField]
        private Material[] gameSpeedMaterials;

        [SerializeField]
        private AudioSequence soundGameOver;

        [SerializeField]
        private Camera gameCamera;

        public MusicTag gameMusic = MusicTag.battleC;
        public MusicTag menuMusic = MusicTag.arcade;

        /// <summary>
        /// These are the counts of distinct pickup and obstacle spawn points filled in each new
        /// section, limited by how many points the section holds.
        /// </summary>
        private const int SPAWNS_PER_LVL_SECTION = 4;
        private const int OBSTACLES_PER_LVL_SECTION = 4;
        private const string MINIGAMEID = "arcadeWeave";

        private int mCurrentHp;
        private int mScore;
        private float mGameTime;
        private float mLastScoreTick;
        private float mGameDifficulty = 1f;
        private int mLastHpScore;

        private bool mIsPlaying;

        private float mCurrentSpeed;
        private float mTargetSpeed;
        /// <summary>
        /// Zero means no override. A nonzero value from SetTargetSpeed takes precedence over the
        /// difficulty-driven target until its coroutine clears it.
        /// </summary>
        private float mTargetSpeedOverride;

        /// <summary>
        /// Only x is written, carrying the scroll speed into the _Anim vector of every speed
        /// material.
        /// </summary>
        private Vector4 shaderAnimSpd;
        public bool isOverridingSpeed;
        public float CurrentSpeed;

        private Transform boardTr;
        public Transform BoardTransform => boardTr;

        public bool IsPlaying => mIsPlaying;

        private RenderTexture mRendererTexture;
        public RenderTexture RenderText
        {
            // Created on first read at 1920×1440 with a 24-bit depth buffer and point filtering,
            // then reused as the camera target.
            get
            {
                if (mRendererTexture == null)
                {
                    mRendererTexture = new RenderTexture(1920, 1440, 24);
                    mRendererTexture.name = "createdByArcadeManager";
                    mRendererTexture.filterMode = FilterMode.Point;
                }

                return mRendererTexture;
            }
        }

        private System.Collections.Generic.List<ArcadeWeave_LevelSection> mLevelSections = new System.Collections.Generic.List<ArcadeWeave_LevelSection>();
        private AudioListener mListener;
        private void Awake()
        {
            // A second manager removes its whole GameObject and returns before subscribing or
            // touching the camera.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;

            // The handler removes itself after the first scene load, so the transition to the
            // minigame state happens once.
            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action += SceneLoadedComplete;
            ManagerSingleton<ArcadeMinigamesManager>.I().AddRandomNPCScore(GetMinigameID());

            mListener = gameObject.AddComponent<AudioListener>();

            gameCamera.targetTexture = RenderText;            
        }

        private void SceneLoadedComplete()
        {
            ServiceSingleton<GameManager>.instance.TransitionState(GameManager.GameState.minigame, 0.0f);
            ServiceSingleton<GameManager>.instance.sceneWasLoaded_action -= SceneLoadedComplete;
        }

        void Start()
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_Cabinet>(null);
        }        

        private void Update()
        {
            // This runs even when no round is playing, keeping the listener enabled exactly while
            // ArcadeWeavePlayer.instance is null.
            mListener.enabled = ArcadeWeavePlayer.instance == null;

            if (!mIsPlaying)
                return;

            var time = Time.time;
            // Awards one point per whole second of play; mLastScoreTick stores the time of the
            // last award.
            if (time - mLastScoreTick >= 1f)
            {
                ChangeScore(1);
                mLastScoreTick = time;
            }

            // Every 10 s, difficulty rises by 1 and the base target speed by 0.15, so from a start
            // of 6 the target reaches 6.6 after 40 s.
            if(time - mGameTime >= 10f)
            {
                mGameTime = time;
                ++mGameDifficulty;

                mTargetSpeed += 0.15f;
            }

            var targetSpeed = mTargetSpeedOverride != 0 ? mTargetSpeedOverride : mTargetSpeed;
            if(mCurrentSpeed != targetSpeed)
                mCurrentSpeed = Mathf.Lerp(mCurrentSpeed, targetSpeed, 1f * Time.deltaTime);

            CurrentSpeed = mCurrentSpeed;

            shaderAnimSpd.x = mCurrentSpeed;
            for (int i = 0; i < gameSpeedMaterials.Length; ++i)
                gameSpeedMaterials[i].SetVector("_Anim", shaderAnimSpd);
        }

        public void DebugSetSpeed(float spd)
        {
            mTargetSpeed = spd;
        }

        public void SetTargetSpeed(float speed, float length)
        {
            // Stopping the previous coroutine keeps an earlier, shorter override from clearing the
            // new one when its wait ends.
            if (mIESpeedOverride != null)
                StopCoroutine(mIESpeedOverride);

            mTargetSpeedOverride = speed;
            mIESpeedOverride = _SpeedOverride(length);
            StartCoroutine(mIESpeedOverride);
        }

        IEnumerator mIESpeedOverride = null;
        private IEnumerator _SpeedOverride(float length)
        {
            isOverridingSpeed = true;
            yield return new WaitForSeconds(length);
            // Clearing to zero hands control back to mTargetSpeed, and Update then lerps the
            // current speed toward it.
            mTargetSpeedOverride = 0f;
            isOverridingSpeed = false;
        }

        public float GetGameDifficutly()
        {
            return mGameDifficulty;
        }

        public int GetScore()
        {
            return mScore;
        }

        public void ChangeScore(int delta)
        {
            mScore += delta;
            UI_ArcadeWeave_Game.instance.UpdateScore(mScore);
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

        void HighScores()
        {
            var scores = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(GetMinigameID());

            // With no stored scores, a placeholder entry with score -1 is added, passing false as
            // the third argument, before NPC scores are checked.
            if (scores == null || scores.Length == 0)
                ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), new ArcadeHighScoreContext { score = -1 }, false);

            ManagerSingleton<ArcadeMinigamesManager>.I().CheckForNewNPCScores();
        }

        void CleanUpLastGame()
        {
            mIsPlaying = false;
            isOverridingSpeed = false;
            // Only the list is cleared here. The section objects go away when the board they were
            // reparented to is destroyed below.
            mLevelSections.Clear();

            if (mIESpeedOverride != null)
            {
                StopCoroutine(mIESpeedOverride);
                mIESpeedOverride = null;
            }

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_Game>(null).DisableGameHUD();

            // These are the new-round defaults: 3 lives, speed 6 with no override, difficulty 1,
            // and the 10 s difficulty timer starting now.
            mCurrentHp = 3;
            mScore = 0;
            mGameTime = Time.time;
            mGameDifficulty = 1f;
            mCurrentSpeed = 6f;
            mTargetSpeed = mCurrentSpeed;
            mTargetSpeedOverride = 0f;

            if (boardTr != null)
                Destroy(boardTr.gameObject);
        }

        public void ShowStartScreen()
        {
            // High scores are prepared before the reset. The listener is then switched on, since
            // no board or player remains.
            HighScores();        
            CleanUpLastGame();

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_StartScreen>(null);
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_Game>(null);

            mListener.enabled = true;
        }

        public void StartGame()
        {
            StartCoroutine(_StartNewGame());
        }

        private IEnumerator _StartNewGame()
        {
            ServiceSingleton<GameManager>.I().SetDesiredTimeScale(1f);

            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(gameMusic, 0.5f, 1f, 0f);

            UI_ArcadeWeave_Game.instance.UpdateLives(mCurrentHp);

            // A fresh board parents the player and all sections, so destroying it in
            // CleanUpLastGame removes the whole round.
            boardTr = new GameObject("board").transform;
            boardTr.SetParent(transform, false);

            mListener.enabled = false;

            var playerGo = Instantiate(playerPrefab);
            playerGo.transform.parent = boardTr;
            playerGo.transform.position = playerSpawnLocation.position;

            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_Game>(null).OnStartGame();

            mIsPlaying = true;
            // Each call adds its section to mLevelSections before its first yield, so the second
            // and third calls see the previous section and chain to its right. The first section
            // of a round comes from firstLevelSectionPrefab.
            SpawnLevelSection();
            SpawnLevelSection();
            SpawnLevelSection();
            yield break;
        }

        public void ModifyHealth(int delta)
        {
            if (delta < 0)
            {
                // Damage is ignored while the player reports it cannot be hurt. Positive deltas
                // skip this check and are not capped.
                if (!ArcadeWeavePlayer.instance.CanHurt())
                    return;

                ArcadeWeavePlayer.instance.OnHurt();
            }

            mCurrentHp += delta;
            UI_ArcadeWeave_Game.instance.UpdateLives(mCurrentHp);

            if (mCurrentHp <= 0)
            {
                // Clamped so the lives display and GetLives stay at zero or above.
                mCurrentHp = 0;
                ArcadeWeavePlayer.instance.OnDeath();

                GameOver();
            }
        }

        public int GetLives()
        {
            return mCurrentHp;
        }

        private void GameOver()
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(soundGameOver);
            // Tickets are derived from the final score before the high-score entry, tagged with
            // the player's name, is added.
            ArcadeMinigamesManager.SetTicketsOwed(ManagerSingleton<ArcadeMinigamesManager>.instance.ScoreToTickets(GetMinigameID(), mScore), true);
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_GameOver>(null);

            var hsc = new ArcadeHighScoreContext { name = ManagerSingleton<InventoryManager>.I().PlayerName, score = mScore };
            ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), hsc, true);

            mIsPlaying = false;
        }

        public float GetMoveSpeed()
        {
            return mCurrentSpeed;
        }

        public void SpawnLevelSection()
        {
            StartCoroutine(_SpawnLevelSection());
        }

        private int mLastSpawned = 0;
        private IEnumerator _SpawnLevelSection()
        {
            GameObject prefab = null;
            if (mLevelSections.Count == 0)
                prefab = firstLevelSectionPrefab;
            else
            {
                // Passing the last index as restricted steers the pick away from repeating the
                // previous prefab.
                var index = RandomNumber(new int[] { mLastSpawned }, levelSectionPrefabs.Length);
                mLastSpawned = index;
                prefab = levelSectionPrefabs[index];
            }

            var go = Instantiate(prefab);
            var lvlSection = go.GetComponent<ArcadeWeave_LevelSection>();


            if (mLevelSections.Count > 0)
            {
                var secondToLastLvlSection = mLevelSections[mLevelSections.Count - 1];
                // The new section goes under the previous section's "right" child, offset by its
                // own half width, so its centre sits half a width beyond that point.
                go.transform.parent = secondToLastLvlSection.transform.Find("right");
                go.transform.localPosition = Vector3.right * lvlSection.GetHalfWidth();
            }

            mLevelSections.Add(lvlSection);

            yield return new WaitForEndOfFrame();

            // At the end of the frame the section moves to the board. SetParent keeps its world
            // position by default, so the placement made above stays.
            go.transform.SetParent(boardTr);

            yield return new WaitForEndOfFrame();

            var spawnLocations = go.GetComponentsInChildren<ArcadeWeaverPickup>();
            var chosenIndicies = new List<int>();

            // Each pick excludes earlier picks, so up to four distinct spawn points are chosen.
            // Any index for which SafeFetch returns null is skipped below.
            for (int i = 0; i < SPAWNS_PER_LVL_SECTION; ++i)
                chosenIndicies.Add(RandomNumber(chosenIndicies.ToArray(), spawnLocations.Length));

            for (int i = 0; i < chosenIndicies.Count; ++i)
            {
                var pickup = HelperMonkey.SafeFetch(chosenIndicies[i], spawnLocations);

                if (pickup == null)
                    continue;

                pickup.GetComponent<ArcadeWeaverPickupSpawner>().Spawn();
            }

            // OBSTACLESS
            var obstacleAndSpawners = go.GetComponentsInChildren<ArcadeWeaverObstacle>();
            var chosenObstacles = new List<int>();
            for (int i = 0; i < OBSTACLES_PER_LVL_SECTION; ++i)
            {
                var num = RandomNumber(chosenObstacles.ToArray(), obstacleAndSpawners.Length);
                // A negative result means every obstacle is already chosen, so a section with
                // fewer than four obstacles gets all of them.
                if (num < 0)
                    continue;

                chosenObstacles.Add(num);
            }

            for (int i = 0; i < chosenObstacles.Count; ++i)
            {
                var index = chosenObstacles[i];
                obstacleAndSpawners[index].GetComponent<ArcadeWeaverPickupSpawner>().Spawn();
            }
        }

        /// <summary>
        /// Returns a random index in [0, length) that is not in restricted, or -1 when restricted
        /// has at least length entries. It draws up to 11 times and returns 0 if every draw
        /// collides. For example, with length 4 and {0,1,2} restricted, a draw succeeds only when
        /// it picks 3.
        /// </summary>
        private int RandomNumber(int[] restricted, int length)
        {
            if (restricted.Length >= length)
                return -1;

            var pick = -1;
            var tries = 0;
            do
            {

                pick = UnityEngine.Random.Range(0, length);

                var found = false;
                for (int i = 0; i < restricted.Length; ++i)
                {
                    if(restricted[i] == pick)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    break;

                ++tries;
            }
            while (tries <= 10);

            // tries passes 10 only when the eleventh draw has also collided.
            if (tries > 10)
                pick = 0;

            return pick;
        }

        public void RemoveLevelSection(ArcadeWeave_LevelSection section)
        {
            mLevelSections.Remove(section);
            Destroy(section.gameObject);

            // Each removal is paired with a new spawn, so the number of sections set up by
            // StartGame is kept.
            SpawnLevelSection();
        }
    }
}
