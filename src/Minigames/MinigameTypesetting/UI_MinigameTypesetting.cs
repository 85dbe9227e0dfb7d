/*
 * Panel that shows a sliding puzzle. Init subscribes to the puzzle's solve event, sizes the grid
 * and its cells from the puzzle data, and fills one list entry per piece, with render and submit
 * forwarded to the puzzle, before starting it. On solve it opens the newspaper panel with the full
 * image and closes; Cancel also closes it.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Minigames.MinigameTypesetting
{
	public class UI_MinigameTypesetting : UI_Panel
	{
		Rewired.Player controller;
		[SerializeField] GridLayoutGroup gridGrp;
		[SerializeField] ListBehaviourHandler lstHandler;
		[SerializeField] AudioProperties openSound;

		// Data
		SlidingPuzzleMinigame puzzle;
		GridLayoutGroup mGridGrp;

		public Rewired.Player Controller()
		{
			// The Rewired player 0 is fetched on the first call and reused after that.
			if (controller == null)
			{
				controller = ReInput.players.GetPlayer(0);
			}
			return controller;
		}

		public void Init(SlidingPuzzleMinigame puzzleGame)
		{
			ServiceSingleton<AudioManager>.I().Play2D(openSound);
			puzzle = puzzleGame;
			puzzle.OnSolved += OnSolved;

			gridGrp.constraintCount = (int)puzzle.puzzleData.GetSize().x;

			lstHandler.Reset();
			lstHandler.renderDelegate += PieceRender;
			lstHandler.submitDelegate += PieceSubmit;
			lstHandler.FillList(puzzle.puzzleData.GetPieces().Length);

			mGridGrp = GetComponentInChildren<GridLayoutGroup>();
			// Cell size is the texture size divided by the grid size, scaled by 0.625; a 1024x768
			// texture on a 4x3 grid gives 160x160.
			Vector2 size = puzzle.puzzleData.GetTextureSize() / puzzle.puzzleData.GetSize() * 0.625f;
			mGridGrp.cellSize = size;

			puzzleGame.StartPuzzle();
		}

		public void PieceRender(int index, Transform root)
		{
			puzzle.PieceRender(index, root);
		}

		public void PieceSubmit(int index, Transform root)
		{
			puzzle.PieceSubmit(index, root);
		}

		void Update()
		{
			if (ManagerSingleton<InputController>.I().Controller().GetButtonDown(RewiredConsts.Action.Cancel))
			{
				BeginClose();
			}
		}

		void OnSolved()
		{
			// Spawn UI aspect for newspaper
			ManagerSingleton<UIManager>.I().GetPanel<UI_TypesettingNewspaper>().Init(puzzle.puzzleData.GetFullSprite());

			// Exit puzzle
			BeginClose();
		}

		void OnDestroy()
		{
			if (puzzle != null) { puzzle.OnSolved -= OnSolved; }
		}
	}
}
