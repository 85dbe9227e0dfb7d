/*
 * Keeps each arcade minigame's high-score table, the player's personal bests, the tickets owed
 * from the last play and the selected game mode. It also runs the exit from a minigame back to the
 * portForward scene. Tables are built lazily: the first use seeds a table from the
 * MinigameDefaultScores asset. After that, every added score is merged in, the table is sorted
 * high to low and cut to five rows, and the game is saved. Only player rows and bests are written
 * to the save, and Loaded rebuilds the rest from defaults. Exiting loads the scene, finds the
 * matching cabinet and waits for its ticket cutscene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using OobSave;
using LaundryBear;

namespace Minigames
{
    public class ArcadeMinigamesManager : ManagerSingleton<ArcadeMinigamesManager>, SaveableClass
    {
        /// <summary>
        /// Number of high scores saved per minigame at a time
        /// </summary>
        const int HIGHSCORE_COUNT = 5;

        /// <summary>
        /// Holds one table per minigame, sorted by descending score with 1-based ranks and trimmed
        /// to HIGHSCORE_COUNT rows by each AddHighScore call.
        /// </summary>
        private Dictionary<string, List<ArcadeHighScoreContext>> mHighScores = new Dictionary<string, List<ArcadeHighScoreContext>>();
        /// <summary>
        /// Holds the player's best score per minigame. A missing key reads as 0 and is inserted on
        /// lookup.
        /// </summary>
        private Dictionary<string, int> mPlayersBest = new Dictionary<string, int>();

        /// <summary>
        /// These flat lists exist for serialization: Save fills them from the dictionaries and
        /// Loaded replays them back in.
        /// </summary>
        public List<ArcadeHighScoreContext> highscores = new List<ArcadeHighScoreContext>();
        public List<ArcadeHighScoreContext> playerBests = new List<ArcadeHighScoreContext>();
        /// <summary>
        /// Records the game day on which each minigame last received an NPC score, which limits
        /// AddRandomNPCScore to one added NPC row per day per minigame.
        /// </summary>
        private Dictionary<string, int> mLastNpcUpdatedScore = new Dictionary<string, int>();

        /// <summary>
        /// Pool of names for generated NPC scores. Names are picked uniformly at random, so repeats
        /// can occur.
        /// </summary>
        private readonly string[] NPCNames = new string[]
        {
            "Brubuh",
            "Jatsam",
            "Bardge",
            "Futhum",
            "Persimmy",
            "Ehrid",
            "Dreek",
            "KibbonCub12",
            "Froddlebomzz",
            "LuckyPlopX",
            "GemberHunter7",
            "Fairyfurter",
            "TuffguySmiler",
            "BrubuhStan11",
            "BeanJuiceGuzzler"
        };

        /// <summary>
        /// Counts paid cheats and sets the price tier in CostOfCheat.
        /// </summary>
        public int minigamesCheated;

        #region lifecyle
        /// <summary>
        /// Default scores are loaded at startup so the first table can be seeded from them.
        /// </summary>
        protected override void Init()
        {
            LoadDefaultScores();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Releases the asset loaded in LoadDefaultScores.
            Addressables.Release(mDefaultScores);
        }
        #endregion lifecycle

        #region High Score methods

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }

        public bool isImportantInstance { get { return true; } }

        public void Save(NewSaveManager saveManager)
        {
            // Keeps only rows flagged isPlayerScore; NPC and default rows are rebuilt from the
            // defaults asset on load. Each kept row is stamped with its table key so Loaded knows
            // which table to put it back in.
            highscores = new List<ArcadeHighScoreContext>();
            foreach (KeyValuePair<string, List<ArcadeHighScoreContext>> pair in mHighScores)
            {
                string key = pair.Key;
                List<ArcadeHighScoreContext> highscore = pair.Value;

                for (int i = 0; i < highscore.Count; i++)
                {
                    highscore[i].minigameID = key;
                    if (highscore[i].isPlayerScore)
                        highscores.Add(highscore[i]);
                }
            }

            // Each best is stored as a score context with only minigameID and score set.
            playerBests = new List<ArcadeHighScoreContext>();
            foreach (KeyValuePair<string, int> pair in mPlayersBest)
            {
                ArcadeHighScoreContext context = new ArcadeHighScoreContext
                {
                    minigameID = pair.Key,
                    score = pair.Value
                };
                playerBests.Add(context);
            }

            new MinigamesArcadeMinigamesManager_Save().Save(saveManager, this);
        }

        public void Loaded()
        {
            // The ?. makes a null list act like an empty one, because comparing an int with a null
            // int? gives false.
            for (int i = 0; i < highscores?.Count; i++)
            {
                ArcadeHighScoreContext context = highscores[i];
                string minigameID = context.minigameID;
                int score = context.score;

                // Cheated rows are recreated by CheatMinigame without charging money, so their
                // score is recomputed from the current defaults rather than read from the save.
                // Each AddHighScore call made here also saves the game.
                if (context.isCheated)
                    CheatMinigame(minigameID, false);
                else
                    AddHighScore(minigameID, context, true);

                // Makes sure the day entry exists, since VerifyScores adds it only when it creates
                // a new table.
                if (!mLastNpcUpdatedScore.ContainsKey(minigameID))
                    mLastNpcUpdatedScore.Add(minigameID, ServiceSingleton<GameManager>.I().day);
            }

            for (int i = 0; i < playerBests?.Count; i++)
            {
                ArcadeHighScoreContext pbContext = playerBests[i];
                string minigameID = pbContext.minigameID;

                // A saved best overwrites whatever is in memory for that minigame.
                if (!mPlayersBest.ContainsKey(minigameID))
                    mPlayersBest.Add(minigameID, 0);

                mPlayersBest[minigameID] = pbContext.score;
            }
        }

        /// <summary>
        /// The count is static, so it survives the scene change between the minigame and the scene
        /// where ArcadeInteractable pays it out.
        /// </summary>
        private static int ticketsOwed;
        /// <summary>
        /// Sets the tickets owed for an arcade play.
        /// </summary>
        /// <param name="tickets">The amount of tickets to set.</param>
        /// <param name="isDelta">If set to <c>true</c> is delta.</param>
        public static void SetTicketsOwed(int tickets, bool isDelta = true)
        {
            // With isDelta the value is added; for example, owing 5 and calling SetTicketsOwed(3)
            // gives 8. Otherwise the value replaces the count, which is how the end cutscene
            // resets it to 0.
            if (isDelta)
                ticketsOwed += tickets;
            else
                ticketsOwed = tickets;
        }

        /// <summary>
        /// Gets the tickets owed for an arcade play.
        /// </summary>
        /// <returns>The tickets owed.</returns>
        public static int GetTicketsOwed()
        {
            return ticketsOwed;
        }

        // arcade game mode (a or b variant)
        static string minigameMode;
        public static void SetGameMode(string mode)
        {
            // The mode is stored lowercased, so "B" becomes "b". This is the form compared with
            // cabinet modes and used in the exit entrance name.
            minigameMode = mode.ToLower();
        }

        public static string GetGameMode()
        {
            return minigameMode;
        }

        public static CollectableItem GetArcadeTicketItem()
        {
            // The item is looked up by a fixed UUID on every call and is not cached.
            return FullItemLibrary.Get().GetItemByUUID("8d568f3cf5234a8498dcac5f95c6eb03");
        }

        public static CollectableItem GetArcadeTokenItem()
        {
            return FullItemLibrary.Get().GetItemByUUID("27d2fd9bba65e584f919df5a836bf76c");
        }

        /// <summary>
        /// Removes an arcade token from your inventory for playing and arcade game
        /// </summary>
        /// <returns><c>true</c>, if user has an arcade token, <c>false</c> otherwise.</returns>
        /// <param name="amt">Numer of tokens to use</param>
        public static bool TakeArcadeToken(int amt = 1)
        {
            // When the player holds fewer than amt tokens, an error tip naming the token is shown
            // and nothing is consumed.
            if (!InventoryManager.PlayerInv().HasItem(GetArcadeTokenItem(), amt))
            {
                string itemName = GetArcadeTokenItem().DisplayName(true);
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 2).Init(UI_ErrorTip.youDontHaveAny.ToString(itemName));
                return false;
            }

            InventoryManager.PlayerInv().ConsumeThis(GetArcadeTokenItem(), amt);
            return true;
        }

        public bool IsPlayersBestScore(string minigameID, int score)
        {
            // The comparison is strictly greater, so equalling the best does not count. The lookup
            // inserts a best of 0 for a minigame not seen before.
            return score > GetPlayerBestScore(minigameID);
        }

        public int GetPlayerBestScore(string minigameID)
        {
            if (!mPlayersBest.ContainsKey(minigameID))
            {
                mPlayersBest.Add(minigameID, 0);
            }

            return mPlayersBest[minigameID];
        }

        public void SetPlayerBestScore(string minigameID, int score )
        {
            if (!mPlayersBest.ContainsKey(minigameID))
            {
                mPlayersBest.Add(minigameID, 0);
            }

            mPlayersBest[minigameID] = score;
        }

        /// <summary>
        /// Gets the high scores for a particular minigame.
        /// </summary>
        /// <returns>The high scores.</returns>
        /// <param name="minigameID">Minigame I.</param>
        public ArcadeHighScoreContext[] GetHighScores(string minigameID)
        {
            // Runs VerifyScores first, so an unseen minigame is created and seeded before the copy
            // is taken. The returned array is new, but its rows are the live objects.
            VerifyScores(minigameID);
            return mHighScores[minigameID].ToArray();
        }

        /// <summary>
        /// Creates the table on first use. The key is added before AddHighScore is called because
        /// that method calls back here; with the key present, the second call does not recurse. The
        /// placeholder row with score -1 makes AddHighScore seed defaults into the empty list, and
        /// it sorts below every non-negative score.
        /// </summary>
        private void VerifyScores(string minigameID)
        {
            if (!mHighScores.ContainsKey(minigameID))
            {
                mHighScores.Add(minigameID, new List<ArcadeHighScoreContext>());

                if (!mLastNpcUpdatedScore.ContainsKey(minigameID))
                    mLastNpcUpdatedScore.Add(minigameID, ServiceSingleton<GameManager>.I().day);

                ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(minigameID, new ArcadeHighScoreContext { score = -1 });
            }
        }

        /// <summary>
        /// Adds the high score for this minigame.
        /// </summary>
        /// <param name="minigameID">Minigame I.</param>
        /// <param name="scoreCtx">Score context.</param>
        public void AddHighScore(string minigameID, ArcadeHighScoreContext scoreCtx, bool isPlayerScore = false)
        {
            AddHighScore(minigameID, new ArcadeHighScoreContext[] { scoreCtx }, isPlayerScore);
        }

        public void AddHighScore(string minigameID, ArcadeHighScoreContext[] scoreCtx, bool isPlayerScore = false)
        {
            VerifyScores(minigameID);

            // Tracks the highest incoming score. Because it starts at 0, negative scores never
            // update the player's best.
            int bestScore = 0;
            List<ArcadeHighScoreContext> localScores = mHighScores[minigameID];
            // An empty table is seeded with copies of the default rows, so rank changes never
            // touch the asset's own entries.
            if (localScores.Count == 0)
            {
                ArcadeHighScoreContext[] defaults = GetDefaultScores(minigameID);
                for (int i = 0; i < defaults.Length; i++)
                {
                    ArcadeHighScoreContext defaultCtx = new ArcadeHighScoreContext()
                    {
                        name = defaults[i].name,
                        score = defaults[i].score
                    };

                    localScores.Add(defaultCtx);
                }
            }

            for (int i = 0; i < scoreCtx.Length; i++)
            {
                // The isPlayerScore argument can only set the flag; passing false leaves an
                // already-true flag alone.
                if (isPlayerScore)
                    scoreCtx[i].isPlayerScore = true;

                localScores.Add(scoreCtx[i]);
                if (scoreCtx[i].score > bestScore)
                    bestScore = scoreCtx[i].score;
            }

            // Reversing list trick because list.OrderBy() is ascending by default, and .OrderByDescending() causes logic to mix match player name when there are duplicates
            var playerName = InventoryManager.I().PlayerName;
            // The second OrderBy replaces the first as the main key. LINQ ordering is stable,
            // though, so among equal scores the rows with the player's name stay last, and after
            // Reverse they come first. For example, an NPC row and a player row both at 300 end up
            // as player rank 1 and NPC rank 2.
            localScores = localScores
                .OrderBy(o => o.name == playerName)
                .OrderBy(o => o.score)
                .ToList();
            localScores.Reverse();

            for (int i = 0; i < localScores.Count; i++)
            {
                localScores[i].rank = i + 1;
            }

            // Keeps exactly HIGHSCORE_COUNT rows. With 7 rows, RemoveRange(5, 2) drops indices 5
            // and 6.
            if (localScores.Count > HIGHSCORE_COUNT)
            {
                int start = HIGHSCORE_COUNT;
                int finish = localScores.Count - HIGHSCORE_COUNT;
                localScores.RemoveRange(start, finish);
            }
    
            mHighScores[minigameID] = localScores;

            // The personal best changes only for player calls, and only when the highest new score
            // beats it.
            if (isPlayerScore && IsPlayersBestScore(minigameID, bestScore))
            {
                SetPlayerBestScore(minigameID, bestScore);
            }

            // Every added score saves the game, including the seeding call from VerifyScores and
            // each row replayed in Loaded.
            NewSaveManager.I().SaveGame();
        }

        // re-sorts the high scores, ensuring position is calculated correctly!
        private void SortAndTrimScores(string minigameID)
        {
            List<ArcadeHighScoreContext> localScores = mHighScores[minigameID];

            localScores = localScores.OrderBy(o => o.score).ToList();
            localScores.Reverse();

            for (int i = 0; i < localScores.Count; i++)
            {
                localScores[i].rank = i + 1;
            }
            if (localScores.Count > HIGHSCORE_COUNT)
            {
                int start = HIGHSCORE_COUNT;
                int finish = localScores.Count - (HIGHSCORE_COUNT + 1);
                localScores.RemoveRange(start, finish);
            }
        }


        /// <summary>
        /// Adds at most one NPC score per minigame per game day, placed just under the player's
        /// row. It does nothing when today matches the last update, when no row carries the
        /// player's name, or when the player's row is last.
        /// </summary>
        public void AddRandomNPCScore(string minigameID)
        {
            VerifyScores(minigameID);

            // bail early if it's not a new day!
            if (ServiceSingleton<GameManager>.I().day == mLastNpcUpdatedScore[minigameID])
                return;

            ArcadeHighScoreContext[] existingScores = GetHighScores(minigameID);

            // determine the players current rank
            string playerName = InventoryManager.I().PlayerName;

            int playerIndex = -1; // Not found by default
            for (int i = 0; i < existingScores.Length; i++)
            {
                if (existingScores[i].name == playerName)
                {
                    playerIndex = i;
                    break;
                }
            }

            if (playerIndex < 0)
                return;

            // A row below the player is needed as the lower bound for the random score.
            if (playerIndex == existingScores.Length - 1)
                return;

            // Random.Range with ints excludes the upper bound, so the score lands strictly between
            // the two neighbours. For example, a player at 500 above a 300 row gives 301 to 499.
            int randomScore = UnityEngine.Random.Range(existingScores[(playerIndex + 1)].score + 1, existingScores[playerIndex].score);

            // Add random NPC score
            ArcadeHighScoreContext randomNPCContext = new ArcadeHighScoreContext()
            {
                name = GetRandomNPCName(),
                score = randomScore
            };
            AddHighScore(minigameID, randomNPCContext);

            // The day is recorded only after a score was actually added. The early returns leave
            // it unchanged, so a later call on the same day can try again.
            mLastNpcUpdatedScore[minigameID] = ServiceSingleton<GameManager>.I().day;
        }

        private string GetRandomNPCName()
        {
            return NPCNames[UnityEngine.Random.Range(0, NPCNames.Length)];
        }

        /// <summary>
        /// Cheats the minigame.
        /// </summary>
        /// <param name="minigameID">Minigame I.</param>
        public void CheatMinigame(string minigameID, bool takeMoney = true)
        {
            // In paying mode, money is checked first; too little shows an error tip and leaves the
            // table untouched. Loaded calls this with takeMoney false, which rebuilds saved cheats
            // without cost or the dialogue condition.
            if (takeMoney)
            {
                int cost = CostOfCheat();

                if (InventoryManager.I().money < cost)
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(PhotoBooth.notEnoughGummies.ToString());
                    return;
                }

                InventoryManager.I().money -= cost;
                ++minigamesCheated;

                DialogueConditionChecker.MinigameWasHacked(minigameID);
            }

            // The hacked score is 100 above the first default row, so a top default of 2000 gives
            // 2100. It is added as a cheated player row, so it also counts toward the personal
            // best.
            int defaultScore = GetDefaultScores(minigameID)[0].score;
            int hackedScore = defaultScore + 100;

            // add high score to minigame
            ArcadeHighScoreContext cheatContext = new ArcadeHighScoreContext
            {
                name = InventoryManager.I().PlayerName,
                score = hackedScore,
                isCheated = true
            };
            ManagerSingleton<ArcadeMinigamesManager>.I().AddHighScore(minigameID, cheatContext, true);
        }

        public int CostOfCheat()
        {
            // Zero or one earlier cheats cost 300, two or three cost 400, and any more cost 500.
            switch (minigamesCheated)
            {
                case 0:
                case 1:
                    return 300;

                case 2:
                case 3:
                    return 400;

                default:
                    return 500;
            }
        }
        #endregion High Score methods

        #region MinigameDefaultScores methods
        /// <summary>
        /// Loaded through Addressables; the property below reloads it whenever the field is null.
        /// </summary>
        MinigameDefaultScores mDefaultScores;
        public MinigameDefaultScores DefaultScores
        {
            get 
            {
                if (mDefaultScores == null)
                    LoadDefaultScores();

                return mDefaultScores;
            }
        }

        /// <summary>
        /// Gets the SceneService from the service locator and loads the defaults asset from a fixed
        /// address.
        /// </summary>
        private void LoadDefaultScores()
        {
            SceneService sceneService;
            LaundryBear.ServiceLocator.TryGetService<SceneService>(out sceneService);

            AsyncOperationHandle<MinigameDefaultScores> op = sceneService.LoadAsset<MinigameDefaultScores>("Minigames/minigameDefaultScores");
            mDefaultScores = op.Result;
        }

        /// <summary>
        /// Returns the default rows for the ID, or null when the asset has no entry for it.
        /// </summary>
        public ArcadeHighScoreContext[] GetDefaultScores(string minigameID)
        {
            return DefaultScores.GetScores(minigameID);
        }

        /// <summary>
        /// Converts a score to tickets using the minigame's default table. The last default row is
        /// the low anchor and the first row the high one, and RemapInt maps the score between them
        /// onto the ticket bounds. An unknown ID logs an error and gives 0.
        /// </summary>
        public int ScoreToTickets(string minigameID, int score)
        {
            MinigameDefaultScores.ScoreContext context = DefaultScores.GetScoreContext(minigameID);
            if (context == null)
            {
                Debug.LogError("Failed to find score context for: " + minigameID);
                return 0;
            }

            int ticketsMin = context.ticketLowBounds;
            int ticketsMax = context.ticketHighBounds;

            ArcadeHighScoreContext[] scores = context.scores;
            int minScore = scores[scores.Length - 1].score;
            int maxScore = scores[0].score;

            // Calc the tickets based on the LAST score in the list
            int ticketsToGive = HelperMonkey.RemapInt(score, minScore, maxScore, ticketsMin, ticketsMax);
            // Low scores override the remap. With minScore 1000, a score of 500 or less gives 0,
            // and 501 to 999 gives 1. The float division keeps odd minimums exact, so minScore 5
            // cuts at 2.5.
            if (score <= (float)minScore / 2)
                ticketsToGive = 0;
            else if (score < minScore)
                ticketsToGive = 1;

            return ticketsToGive;
        }
        #endregion MinigameDefaultScores methods

        #region Minigames

        public void CheckForNewNPCScores()
        {
        }
        #endregion Minigames

        #region helpers
        /// <summary>
        /// Returns true only while a transition object exists and has not completed.
        /// </summary>
        public bool SceneTransitionRunning()
        {
            if (ServiceSingleton<GameManager>.I().sceneTransition == null)
                return false;

            if (ServiceSingleton<GameManager>.I().sceneTransition.complete)
                return false;

            return true;
        }
        #endregion helpers

        /// <summary>
        /// Maps a minigame ID to its on-screen name, mostly from the scene's SceneInfo. The two
        /// Legsy Runner variants share one scene, so each gets its own localized text.
        /// </summary>
        public static string PlayerFacingNameOfGame(string minigameID)
        {
            switch (minigameID)
            {
                case "arcadeWeave":
                    return SceneInfo.Get(SceneTag.arcade_weave).sceneVisualName_obj;

                case "arcadePlobpen":
                    return SceneInfo.Get(SceneTag.arcade_herder).sceneVisualName_obj;

                case "arcadeGleamyGlider":
                    return SceneInfo.Get(SceneTag.arcade_gleamyGlider).sceneVisualName_obj;

                case "arcadeLegsyRunnerA":
                    return TextObject.Create("sceneInfo/sceneName_arcade_arcadeLegsyRunnerA", "Leg It");

                case "arcadeLegsyRunnerB":
                    return TextObject.Create("sceneInfo/sceneName_arcade_arcadeLegsyRunnerB", "Let Loose");

                case "arcadeBittleBurrow":
                    return SceneInfo.Get(SceneTag.arcade_bittleBurrow).sceneVisualName_obj;

                default:
                    return "todo2";
            }
        }

        /// <summary>
        /// Stays true for the whole exit routine, from the start of the load until the end cutscene
        /// finishes.
        /// </summary>
        public static bool IsQuittingMiniGame = false;
        IEnumerator mIEExitMinigame;
        public void ExitMinigame()
        {
            // Ignores repeat calls while an exit is running; the routine clears the field when it
            // is done.
            if (mIEExitMinigame != null)
                return;

            mIEExitMinigame = _ExitMinigame();
            StartCoroutine(mIEExitMinigame);
        }

        WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        private IEnumerator _ExitMinigame()
        {
            IsQuittingMiniGame = true;

            // Read before the load so the cabinet search compares against the minigame being left.
            SceneTag currentMinigame = ServiceSingleton<GameManager>.I().currentScene;

            // The time scale is forced to 1 and locked during the load. The lock is lifted once
            // the transition completes.
            ServiceSingleton<GameManager>.I().dontChangeTimeScale = true;
            ServiceSingleton<GameManager>.I().SetDesiredTimeScale(1f);

            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.portForward, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
            ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
            // The entrance name joins the minigame's scene tag and the mode; for example,
            // arcade_weave with mode a gives "arcade_weave_a_entrance".
            ServiceSingleton<GameManager>.I().sceneTransition.SetCustomEntrance(string.Format("{0}_{1}_entrance", ServiceSingleton<GameManager>.I().currentScene.ToString(), GetGameMode()));
            ServiceSingleton<GameManager>.I().BeginLoadScene();

            while (SceneTransitionRunning())
            {
                yield return mWait;
            }

            ServiceSingleton<GameManager>.I().dontChangeTimeScale = false;

            ArcadeInteractable cabinetInScene = null;
            // Picks the cabinet that matches both the scene and the mode. If several match, the
            // last one found wins.
            ArcadeInteractable[] cabinets = FindObjectsOfType<ArcadeInteractable>();
            for (int i = 0; i < cabinets.Length; i++)
            {
                if (cabinets[i].leadsToScene == currentMinigame && cabinets[i].gameMode == GetGameMode())
                    cabinetInScene = cabinets[i];
            }
            // The reset comes after the search because the search and the entrance name both read
            // the mode.
            SetGameMode("a"); // Make sure we always clear the gameMode

            // Without a matching cabinet there is no ticket cutscene, so the camera and game state
            // are restored here directly.
            if (cabinetInScene != null)
            {
                cabinetInScene.PlayEndGameCutscene();

                while (cabinetInScene.DoingCutscene)
                    yield return mWait;
            }
            else
            {
                CameraLerp.InstantDefault();
                ServiceSingleton<GameManager>.I().GoToNormalState();
            }
            IsQuittingMiniGame = false;
            mIEExitMinigame = null;
        }
        #region Localization
        public static TextObject scoreResult,
                                 newBest,
                                 highscoresHeader,
                                 howToPlay,
                                 howToPlay_weave,
                                 lives,
                                 score,
                                 howToPlay_glider,
                                 gameOver,
                                 howToPlay_bittleBurrow,
                                 howToPlay_legsyRunner,
                                 howToPlay_plobPen,
                                 howtoPlay_legsyRunnerB;
        /// <summary>
        /// Creates the localized text objects with their keys and English fallbacks. The static
        /// fields are null until this runs, and ArcadeHowToPlay calls ToString on them. Instruction
        /// texts carry *ctrl_...* tokens, which are replaced per control mode there.
        /// </summary>
        public static void LocalizeStrings()
        {
            gameOver = TextObject.Create("UI_ArcadeGames/gameOver", "Game Over");
            lives = TextObject.Create("UI_ArcadeGames/lives", "lives: {0}");
            score = TextObject.Create("UI_ArcadeGames/score", "score: {0}");
            scoreResult = TextObject.Create("UI_ArcadeGames/scoreResult", "score: {0}");
            newBest = TextObject.Create("UI_ArcadeGames/newBest", "New Best!");
            highscoresHeader = TextObject.Create("UI_ArcadeGames/highScoresHeader", "High Scores");
            howToPlay = TextObject.Create("UI_ArcadeGames/howToPlay_header", "How to Play");
            howToPlay_plobPen = TextObject.Create("UI_ArcadeGames/howToPlay_plobPen", "Press *ctrl_primaryBtn* to fence off as much empty space as you can on the farm. If a plob runs into a fence while it's being built, you lose a life. Some levels let you build a crate by pressing *ctrl_minigameSecondaryBtn*");
            howToPlay_bittleBurrow = TextObject.Create("UI_ArcadeGames/howToPlay_bittleBurrow", "Move Bittle *ctrl_left* and *ctrl_right* to fit through the rocks and burrow deeper and deeper without hitting the top of the screen.");
            howToPlay_weave = TextObject.Create("UI_ArcadeGames/howToPlay_arcadeWeave", "Press *ctrl_primaryBtn* to go higher and let go to go lower. Avoid the obstacles, buildings, tree branches, and other ooblets. Fly through treabies to get extra points.");
            howToPlay_glider = TextObject.Create("UI_ArcadeGames/howToPlay_glider", "Try to stop on the gleamy Gullysplot by pressing *ctrl_primaryBtn*. If you land on an uncommon Gullysplot, you can go again. If you don't land on a Gullysplot, you lose.");
            howToPlay_legsyRunner = TextObject.Create("UI_ArcadeGames/howToPlay_legsyRunner", "Avoid obstacles by moving Legsy left or right, or jump with *ctrl_primaryBtn*.");
            howtoPlay_legsyRunnerB = TextObject.Create("UI_ArcadeGames/howToPlay_legsyRunnerB", "Run into as many obstacles (except pantsabears) as you can!");
        }
        #endregion Localization
    }
}
