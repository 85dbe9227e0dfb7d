/*
 * Runs the herding arcade minigame. It builds a rectangular grid of tiles with edge colliders,
 * spawns one ball per level number plus a player, and tracks health, crates, score and level. When
 * FindClearedTiles is called, it marks the cells of tile occupiers as cleared, flood-fills from
 * every ball, and clears any remaining tile no ball can reach; reaching WIN_PERCENT completes the
 * level. A single static instance is shared with balls and crates, which use SnapToGrid,
 * IsPositionCleared and ModifyCrates. StartGame resets state and builds level one, StartNextLevel
 * builds the next, and health reaching zero records the score and shows game over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
	public class ArcadeHerderManager : MonoBehaviour
	{
		/// <summary>
		/// The share of all tiles that must be cleared to finish a level; on the default 30 by 20
		/// board that is 450 of 600 tiles.
		/// </summary>
		public const float WIN_PERCENT = 0.75f;

		/// <summary>
		/// The world size of one grid cell. Tile placement, SnapToGrid and crate cell offsets scale
		/// by it, while the neighbour steps in FindClearedTiles move by one unit.
		/// </summary>
		public const float GRIDSCALE = 1f;

		private const string MINIGAMEID = "arcadePlobpen";

		[SerializeField]
		private Camera gameCamera;

		[SerializeField]
		private GameObject tilePrefab;

		[SerializeField]
		private GameObject ballPrefab;

		[SerializeField]
		private GameObject playerPrefab;

		[SerializeField]
		private GameObject EdgePrefab;

		public MusicTag gameMusicA = MusicTag.battleC;

		public MusicTag menuMusicA = MusicTag.arcade;

		[Header("Audio")]
		[SerializeField]
		private AudioSequence soundLoseHp;

		[SerializeField]
		private AudioSequence soundGameOver;

		private WaitForEndOfFrame mWait = new WaitForEndOfFrame();

		public int boardSizeX = 30;

		public int boardSizeY = 20;

		[HideInInspector]
		public List<ArcadeHerderBall> mBalls = new List<ArcadeHerderBall>();

		[HideInInspector]
		public List<ArcadeHerderTile> mTiles = new List<ArcadeHerderTile>();

		[HideInInspector]
		public ArcadeHerderBall[] Balls;

		[HideInInspector]
		public ArcadeHerderTile[] Tiles;

		private Vector2[] mCachedAllGridPositions;

		/// <summary>
		/// Maps each tile's local x,z position to its tile; FindClearedTiles uses the keys to tell
		/// whether a neighbouring cell lies on the board.
		/// </summary>
		private Dictionary<Vector2, ArcadeHerderTile> tileGridLookup = new Dictionary<Vector2, ArcadeHerderTile>();

		/// <summary>
		/// The cells counted as cleared in the current level: occupier cells plus enclosed cells.
		/// It is emptied at each level start.
		/// </summary>
		private List<Vector2> clearedPositions = new List<Vector2>();

		/// <summary>
		/// Scratch set for the flood fill, rebuilt on every FindClearedTiles call.
		/// </summary>
		private List<Vector2> searchedPositions = new List<Vector2>();

		public static ArcadeHerderManager instance;

		private bool mIsPlaying;

		private int mHealth;

		private int mCrates;

		private int mCurrentLevel;

		private int mScore;

		private int mTilesCreatedThisFrame;

		private Transform boardTr;

		public Transform BoardTransform => boardTr;

		public bool IsPlaying => mIsPlaying;

		private RenderTexture mRendererTexture;

		/// <summary>
		/// Created on first use at 1920 by 1440 with a 24-bit depth buffer; Awake points the game
		/// camera at it.
		/// </summary>
		public RenderTexture RenderText
		{
			get
			{
				if (mRendererTexture == null)
				{
					mRendererTexture = new RenderTexture(1920, 1440, 24);
					mRendererTexture.name = "createdByArcadeManager";
					mRendererTexture.filterMode = FilterMode.Bilinear;
				}
				return mRendererTexture;
			}
		}

		/// <summary>
		/// Works out to the cleared count over the total tile count, so 450 of 600 gives 0.75.
		/// CreateBoard must have run first, since the total comes from the cached grid positions.
		/// </summary>
		public float CurrentClearedPercent()
		{
			float unclearedCount = mCachedAllGridPositions.Length - clearedPositions.Count;
			return (float)(mCachedAllGridPositions.Length - unclearedCount) / (float)mCachedAllGridPositions.Length;
		}

		public int CurrentLevel()
		{
			return mCurrentLevel;
		}

		private void HighScores()
		{
			// When the table is empty, a score of -1 is added so the list has an entry before NPC
			// scores are checked.
			ArcadeHighScoreContext[] highScores = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(GetMinigameID());
			if (highScores == null || highScores.Length == 0)
			{
				ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), new ArcadeHighScoreContext
				{
					score = -1
				}, isPlayerScore: false);
			}
			ManagerSingleton<ArcadeMinigamesManager>.I().CheckForNewNPCScores();
		}

		public int GetScore()
		{
			return mScore;
		}

		private void Awake()
		{
			// Only the first manager survives; a later copy destroys its own object before
			// subscribing to anything.
			if (instance != null)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			instance = this;
			ServiceSingleton<GameManager>.instance.sceneWasLoaded_action += new GameManager.SceneLoadDelegate(SceneLoadedComplete);
			ManagerSingleton<ArcadeMinigamesManager>.I().AddRandomNPCScore(GetMinigameID());
			gameCamera.targetTexture = RenderText;
			// Moves the camera's parent to the scene root, so it is not among the manager's
			// children that CleanUpBoard destroys.
			gameCamera.transform.parent.SetParent(null);
		}

		private void SceneLoadedComplete()
		{
			ServiceSingleton<GameManager>.instance.TransitionState(GameManager.GameState.minigame, 0f);
			// Unsubscribes after the first scene load, so the switch to the minigame state happens
			// once.
			ServiceSingleton<GameManager>.instance.sceneWasLoaded_action -= new GameManager.SceneLoadDelegate(SceneLoadedComplete);
		}

		private void Start()
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerder_Cabinet>();
		}

		private void Update()
		{
			InputController inputController;
			Rewired.Player player;
			InputController.GetInputObjects(out inputController, out player);
			// Pause always asks for the quit menu, but Cancel only does so between games. The
			// start screen can veto the menu, and an open game over panel always blocks it.
			if (inputController.PauseBtn(player) || (!mIsPlaying && inputController.CancelBtn(player)))
			{
				bool canOpenQuitMenu = true;
				if (UI_ArcadeHerder_StartScreen.instance != null)
				{
					canOpenQuitMenu = UI_ArcadeHerder_StartScreen.instance.CanOpenQuitMenu();
				}
				if (UI_ArcadeHerderGameOver.instance != null)
				{
					canOpenQuitMenu = false;
				}
				if (canOpenQuitMenu)
				{
					ManagerSingleton<UIManager>.I().GetPanel<UI_QuitMinigame>();
				}
			}
		}

		public void ShowStartScreen()
		{
			// Does nothing while a start screen is already open, so repeated calls don't rebuild
			// the panels or reset the game again.
			if (!UI_ArcadeHerder_StartScreen.instance)
			{
				HighScores();
				ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerder_StartScreen>();
				ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerder_Game>();
				CleanUpLastGame();
			}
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
			// Zeroes every counter, so the first level's ModifyHP(1) leaves the player with one
			// health.
			mIsPlaying = false;
			mCurrentLevel = 0;
			mHealth = 0;
			mCrates = 0;
			mScore = 0;
			CleanUpBoard();
			ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerder_Game>().DisableGameHUD();
		}

		private IEnumerator mIEStartGame;

		public void StartGame()
		{
			// The stored coroutine is cleared only after the first level's setup finishes, so
			// calls made during setup are ignored.
			if (mIEStartGame == null)
			{
				mIEStartGame = _StartNewGame();
				StartCoroutine(mIEStartGame);
			}
		}

		private IEnumerator _StartNewGame()
		{
			// A zero delta only refreshes the crate display.
			ModifyCrates(0);
			ManagerSingleton<MusicManager>.I().TransitionToThisMusic(gameMusicA, 0.5f, 1f, 0f);
			CleanUpLastGame();
			mIsPlaying = true;
			ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerder_Game>().OnStartGame();
			UI_ArcadeHerder_Game.instance.UpdateScore(mScore);
			yield return StartCoroutine(_StartNewLevel());
			mIEStartGame = null;
		}

		public void StartNextLevel()
		{
			StartCoroutine(_StartNewLevel());
		}

		private IEnumerator _StartNewLevel()
		{
			mCurrentLevel++;
			// From level 6 on, crates are set rather than added: levels 6 to 8 give 1, levels 9
			// and 10 give 2, and level 11 and later give 3. Before level 6 the count is left as it
			// was.
			if (mCurrentLevel >= 6)
			{
				if (mCurrentLevel <= 8)
				{
					mCrates = 1;
				}
				else if (mCurrentLevel < 11)
				{
					mCrates = 2;
				}
				else
				{
					mCrates = 3;
				}
				UI_ArcadeHerder_Game.instance.UpdateCrates(mCrates);
			}
			UI_ArcadeHerder_Game.instance.UpdateScore(mScore);
			// Each new level adds one health to whatever remains.
			ModifyHP(1);
			CleanUpBoard();
			boardTr = new GameObject("board").transform.parent = base.transform;
			clearedPositions.Clear();
			UI_ArcadeHerder_Game.instance.UpdateClearedPercent(0f, true);
			UI_ArcadeHerder_Game.instance.UpdateLevel(mCurrentLevel);
			// Balls and the player are spawned only after every tile exists, because ball
			// positions are picked from mTiles.
			yield return StartCoroutine(CreateBoard());
			int num = mCurrentLevel;
			mBalls.Clear();
			// One ball per level number, each placed on a random tile.
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = Object.Instantiate(ballPrefab);
				gameObject.transform.SetParent(boardTr);
				int index = HelperMonkey.RandomIndexFromArray(mTiles.ToArray());
				gameObject.transform.position = mTiles[index].transform.position;
				int num2 = Random.Range(0, 4);
				// The yaw is 45, 135, 225 or 315 degrees, a diagonal heading of the kind Bounce
				// produces.
				gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, (float)num2 * 90f + 45f, 0f));
				mBalls.Add(gameObject.GetComponent<ArcadeHerderBall>());
			}
			Balls = mBalls.ToArray();
			GameObject gameObject2 = Object.Instantiate(playerPrefab);
			gameObject2.transform.SetParent(boardTr);
			gameObject2.transform.position = Vector3.zero;
		}

		/// <summary>
		/// Destroys every child of the manager, then looks for an object named board under it and
		/// destroys that as well.
		/// </summary>
		private void CleanUpBoard()
		{
			List<Transform> children = new List<Transform>();
			for (int i = 0; i < base.transform.childCount; i++)
			{
				children.Add(base.transform.GetChild(i));
			}
			for (int j = 0; j < children.Count; j++)
			{
				Object.Destroy(children[j].gameObject);
			}
			boardTr = base.transform.Find("board");
			if (boardTr != null)
			{
				Object.Destroy(boardTr.gameObject);
			}
		}

		private IEnumerator CreateBoard()
		{
			Vector3 pos = Vector3.zero;
			Vector3 offset = Vector3.zero;
			tileGridLookup.Clear();
			mTiles.Clear();
			List<Vector2> gridPos = new List<Vector2>();
			for (int i = 0; i < boardSizeX; i++)
			{
				for (int j = 0; j < boardSizeY; j++)
				{
					GameObject gameObject = Object.Instantiate(tilePrefab);
					gameObject.transform.SetParent(boardTr);
					pos.x = i;
					pos.z = j;
					// Integer halves centre the grid: with a 30 by 20 board, x runs from -15 to 14
					// and z from -10 to 9.
					offset.x = boardSizeX / 2;
					offset.z = boardSizeY / 2;
					gameObject.transform.localPosition = (pos - offset) * GRIDSCALE;
					gameObject.SetActive(value: true);
					ArcadeHerderTile component = gameObject.GetComponent<ArcadeHerderTile>();
					mTiles.Add(component);
					Vector2 item = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.z);
					tileGridLookup.Add(item, component);
					gridPos.Add(item);
					// Instantiation is spread over frames. Once more than boardSizeX tiles have
					// been made, the coroutine waits for the end of the frame and restarts the
					// count, which is about 31 tiles per frame by default.
					mTilesCreatedThisFrame++;
					if (mTilesCreatedThisFrame > boardSizeX)
					{
						yield return mWait;
						mTilesCreatedThisFrame = 0;
					}
				}
			}
			mCachedAllGridPositions = gridPos.ToArray();
			Tiles = mTiles.ToArray();
			// The four edge objects sit one unit outside the tile range on each side (x -16 and
			// 15, z -11 and 10 for a 30 by 20 board). Each carries ArcadeHerderEdge, so balls
			// bounce off it, and a BoxCollider whose length comes from the board size.
			GameObject leftEdge = new GameObject("leftEdge")
			{
				transform = 
				{
					position = new Vector3(-((float)boardSizeX / 2f) - 1f, 0f, 0f),
					parent = boardTr
				}
			};
			leftEdge.AddComponent<ArcadeHerderEdge>();
			BoxCollider boxCollider = leftEdge.AddComponent<BoxCollider>();
			Vector3 size = boxCollider.size;
			size.z = boardSizeY;
			boxCollider.size = size;
			GameObject rightEdge = new GameObject("rightEdge")
			{
				transform = 
				{
					position = new Vector3(boardSizeX / 2, 0f, 0f),
					parent = boardTr
				}
			};
			rightEdge.AddComponent<ArcadeHerderEdge>();
			BoxCollider boxCollider2 = rightEdge.AddComponent<BoxCollider>();
			size = boxCollider2.size;
			size.z = -boardSizeY;
			boxCollider2.size = size;
			GameObject botEdge = new GameObject("botEdge")
			{
				transform = 
				{
					position = new Vector3(0f, 0f, -((float)boardSizeY / 2f) - 1f),
					parent = boardTr
				}
			};
			botEdge.AddComponent<ArcadeHerderEdge>();
			BoxCollider boxCollider3 = botEdge.AddComponent<BoxCollider>();
			size = boxCollider3.size;
			size.x = boardSizeX;
			boxCollider3.size = size;
			GameObject topEdge = new GameObject("topEdge")
			{
				transform = 
				{
					position = new Vector3(0f, 0f, boardSizeY / 2),
					parent = boardTr
				}
			};
			topEdge.AddComponent<ArcadeHerderEdge>();
			BoxCollider boxCollider4 = topEdge.AddComponent<BoxCollider>();
			size = boxCollider4.size;
			size.x = -boardSizeX;
			boxCollider4.size = size;
		}

		/// <summary>
		/// Rounds each axis to the nearest cell; with a GRIDSCALE of 1, (2.4, 0, -3.6) becomes (2,
		/// 0, -4).
		/// </summary>
		public static Vector3 SnapToGrid(Vector3 v)
		{
			v.x = Mathf.Round(v.x / GRIDSCALE) * GRIDSCALE;
			v.y = Mathf.Round(v.y / GRIDSCALE) * GRIDSCALE;
			v.z = Mathf.Round(v.z / GRIDSCALE) * GRIDSCALE;
			return v;
		}

		public bool IsPositionCleared(Vector2 pos)
		{
			return clearedPositions.Contains(pos);
		}

		public void FindClearedTiles()
		{
			List<Vector2> possPositions = new List<Vector2>(mCachedAllGridPositions);
			// Each occupier cell is added to clearedPositions at most once.
			ArcadeHerderTileOccupier[] occupiers = Object.FindObjectsOfType<ArcadeHerderTileOccupier>();
			for (int i = 0; i < occupiers.Length; i++)
			{
				Vector2[] gridPositions = occupiers[i].GetGridPositions();
				if (gridPositions != null)
				{
					for (int j = 0; j < gridPositions.Length; j++)
					{
						Vector2 cell = gridPositions[j];
						if (!IsPositionCleared(cell))
						{
							clearedPositions.Add(cell);
						}
					}
				}
			}
			// possPositions starts as every tile and drops the cleared ones; whatever is still
			// left after the flood fill had no ball able to reach it.
			for (int k = 0; k < clearedPositions.Count; k++)
			{
				Vector2 item = clearedPositions[k];
				if (possPositions.Contains(item))
				{
					possPositions.Remove(item);
				}
			}
			// Seeding the searched set with cleared cells makes them act as walls that the fill
			// cannot cross.
			searchedPositions.Clear();
			for (int l = 0; l < clearedPositions.Count; l++)
			{
				searchedPositions.Add(clearedPositions[l]);
			}
			System.Action<Vector2> searchNeibhors = null;
			// A recursive fill through the four neighbours that exist in tileGridLookup, removing
			// each reached cell from possPositions.
			searchNeibhors = delegate(Vector2 pos)
			{
				if (!searchedPositions.Contains(pos))
				{
					if (possPositions.Contains(pos))
					{
						possPositions.Remove(pos);
					}
					searchedPositions.Add(pos);
					Vector2 key = pos + Vector2.right;
					if (tileGridLookup.ContainsKey(key))
					{
						searchNeibhors(key);
					}
					key = pos + Vector2.left;
					if (tileGridLookup.ContainsKey(key))
					{
						searchNeibhors(key);
					}
					key = pos + Vector2.up;
					if (tileGridLookup.ContainsKey(key))
					{
						searchNeibhors(key);
					}
					key = pos + Vector2.down;
					if (tileGridLookup.ContainsKey(key))
					{
						searchNeibhors(key);
					}
				}
			};
			// A ball whose GridPos is now cleared stops the fill at once, because that cell is
			// already marked as searched.
			for (int m = 0; m < Balls.Length; m++)
			{
				Vector2 gridPos = Balls[m].GridPos;
				searchNeibhors(gridPos);
			}
			searchNeibhors = null;
			// Leftover cells are enclosed with no ball inside: a 2 by 2 pocket fenced off by crate
			// cells, for example, becomes four newly cleared tiles.
			for (int n = 0; n < possPositions.Count; n++)
			{
				tileGridLookup[possPositions[n]].OnTileCleared();
				clearedPositions.Add(possPositions[n]);
			}
			float clearedPercent = CurrentClearedPercent();
			UI_ArcadeHerder_Game.instance.UpdateClearedPercent(clearedPercent, false);
			if (clearedPercent >= WIN_PERCENT)
			{
				LevelComplete();
			}
		}

		private void LevelComplete()
		{
			StartCoroutine(_LevelComplete());
		}

		/// <summary>
		/// Freezes every ball and the player, awards 100 points, then tells the UI that the level
		/// is complete.
		/// </summary>
		private IEnumerator _LevelComplete()
		{
			for (int i = 0; i < mBalls.Count; i++)
			{
				mBalls[i].Freeze();
			}
			ArcadeHerderPlayer.instance.Freeze();
			mScore += 100;
			UI_ArcadeHerder_Game.instance.LevelComplete();
			yield break;
		}

		private IEnumerator _MoveLevel()
		{
			Transform tr = base.transform;
			Vector3 targetPos = new Vector3(-50f, 0f, 0f);
			Vector3 startPos = tr.localPosition;
			float timer = 0f;
			float transitionOutLength = 1f;
			while (true)
			{
				float num = transitionOutLength - timer;
				float num2 = (transitionOutLength - num) / transitionOutLength;
				if (num2 >= 1f)
				{
					break;
				}
				tr.localPosition = Vector3.Slerp(startPos, targetPos, num2);
				timer += Time.deltaTime;
				yield return mWait;
			}
			UI_ArcadeHerder_Game.instance.LevelComplete();
			tr.localPosition = new Vector3(50f, 0f, 0f);
			targetPos = new Vector3(0f, 0f, 0f);
			startPos = tr.localPosition;
			timer = 0f;
			float transitionInLength = 1f;
			while (true)
			{
				float num3 = transitionInLength - timer;
				float num4 = (transitionInLength - num3) / transitionInLength;
				if (num4 >= 1f)
				{
					break;
				}
				tr.localPosition = Vector3.Slerp(startPos, targetPos, num4);
				timer += Time.deltaTime;
				yield return mWait;
			}
			tr.localPosition = targetPos;
		}

		public void ModifyHP(int delta)
		{
			// Health losses are ignored while the minigame is being quit. Any call that leaves
			// health at or below zero triggers GameOver, including a zero delta.
			if (delta < 0 && ArcadeMinigamesManager.IsQuittingMiniGame)
			{
				return;
			}
			mHealth += delta;
			UI_ArcadeHerder_Game.instance.UpdateHp(mHealth);
			if (delta < 0)
			{
				ServiceSingleton<AudioManager>.I().PlaySequence(soundLoseHp);
			}
			if (mHealth <= 0)
			{
				GameOver();
			}
		}

		public void ModifyCrates(int delta)
		{
			// Crates call this with -1 when placed; the HUD shows the new count on every call.
			mCrates += delta;
			UI_ArcadeHerder_Game.instance.UpdateCrates(mCrates);
		}

		public int GetCratesAmount()
		{
			return mCrates;
		}

		private void GameOver()
		{
			// Converts the score to tickets, opens the game over panel and records the player's
			// score, then marks play as stopped.
			ServiceSingleton<AudioManager>.I().PlaySequence(soundGameOver);
			ArcadeMinigamesManager.SetTicketsOwed(ManagerSingleton<ArcadeMinigamesManager>.instance.ScoreToTickets(GetMinigameID(), mScore), true);
			ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerderGameOver>();
			ArcadeHighScoreContext context = new ArcadeHighScoreContext
			{
				name = ManagerSingleton<InventoryManager>.I().PlayerName,
				score = mScore
			};
			// The player-score flag is set here. The placeholder entry added in HighScores leaves it
			// unset.
			ManagerSingleton<ArcadeMinigamesManager>.instance.AddHighScore(GetMinigameID(), context, isPlayerScore: true);
			mIsPlaying = false;
		}
	}
}
