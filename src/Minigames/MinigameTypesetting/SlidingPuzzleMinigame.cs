/*
 * Runs one sliding puzzle and holds its saved state. Configure loads the current difficulty's
 * pieces and sizes the slot array. PieceRender fills one UI slot per piece, and StartPuzzle either
 * restores the layout from currentPositions or shuffles it with random moves of the empty slot.
 * Each UI slot stays at the fixed grid position of the piece with the same index, and only the
 * piece it shows is swapped. A player's move animates, swaps, and raises OnSolved once every slot
 * shows its own piece.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OobSave;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Minigames.MinigameTypesetting
{
	[System.Serializable]
	public class SlidingPuzzleMinigame : SaveableClass
	{
		public int savedIndex { get; set; }
		public bool isSaved { get; set; }

		public string puzzleID;
		public MinigameSlidingPuzzleData puzzleData;
		public int[] currentPositions; // This stores where the pieces are. Mainly used for restore system

		public event System.Action OnSolved;

		List<Vector2> possPos = new List<Vector2>();
		List<Vector2> possPosFallback = new List<Vector2>();
		List<Vector2> pickedPos = new List<Vector2>();

		/// <summary>
		/// emptySlot is the grid position of the slot whose piece is hidden; CanMove, RandomPos and
		/// MovePiece all read it.
		/// </summary>
		PuzzlePiece[] piecesData;
		Vector2 emptySlot;
		UI_MinigameTypesettingGridObj[] pieceUIs;
		/// <summary>
		/// Non-null while a move animation runs; PieceSubmit ignores input until MovePiece clears
		/// it.
		/// </summary>
		IEnumerator mIEMovePiece;

		#region Save Logic
		public bool isImportantInstance
		{
			get { return true; }
		}

		public void Save(NewSaveManager saveManager)
		{
			new MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save().Save(saveManager, this);
		}

		#endregion

		#region Puzzle Core

		public void Configure(MinigameSlidingPuzzleData pdata)
		{
			puzzleData = pdata;
			piecesData = puzzleData.GetPieces();
			pieceUIs = new UI_MinigameTypesettingGridObj[piecesData.Length];
		}

		public void StartPuzzle()
		{
			// Restores only when the saved array matches the piece count; otherwise a fresh
			// shuffle replaces it.
			if (currentPositions != null && currentPositions.Length == piecesData.Length)
			{
				// Just sync from loaded data
				Vector2 puzzleSize = puzzleData.GetSize();
				for (int i = 0; i < pieceUIs.Length; i++)
				{
					UI_MinigameTypesettingGridObj ui = pieceUIs[i];
					int positionIndex = currentPositions[i];
					ui.Init(positionIndex, piecesData[positionIndex]);

					// Hide Empty pieface
					if (positionIndex == pieceUIs.Length - 1)
					{
						// The piece with the last index is the hidden one; its slot i is at column
						// i % width and row floor(i / width), so for width 4, i = 6 gives (2, 1).
						emptySlot = new Vector2(i % puzzleSize.x, Mathf.FloorToInt(i / puzzleSize.x));
						Debug.Log(emptySlot);
						ui.TogglePieceActive(false);
					}
					else
					{
						ui.TogglePieceActive(true);
					}
				}
			}
			else //  We need to re-roll
			{
				currentPositions = new int[piecesData.Length];
				// The shuffle runs on the UI manager because this class is not a MonoBehaviour and
				// cannot start coroutines itself.
				ManagerSingleton<UIManager>.I().StartCoroutine(ShufflePuzzle(20));
			}
		}

		// Rerolls the puzzle
		IEnumerator ShufflePuzzle(int shuffleAmount)
		{
			pickedPos.Clear();

			for (int i = 0; i < shuffleAmount; i++)
			{
				MovePieceToRandomDirection();
			}

			Vector2 size = puzzleData.GetSize();
			GetUIAtPosition(emptySlot); // This is the empty piece
			// With shuffleAmount 20 this adds one move, for 21 in total; an odd amount is left as
			// is.
			if (shuffleAmount % 2 == 0)
			{
				MovePieceToRandomDirection();
			}

			// Now set empty piece to bottom right
			var rand = GetUIAtPosition(emptySlot);
			var target = GetUIAtPosition(size - Vector2.one);
			// Swaps the piece at the empty slot into the bottom-right slot, which then becomes
			// emptySlot and is hidden.
			SwitchPieces(rand, target);

			emptySlot = size - Vector2.one;
			Debug.Log(emptySlot);
			GetUIAtPosition(emptySlot).TogglePieceActive(false); // Empty piece. Turn off anything related to it

			// Store into positions
			for (int i = 0; i < pieceUIs.Length; i++)
			{
				// Entry i now holds the piece index shown by slot i, the form that StartPuzzle's
				// restore branch reads.
				currentPositions[i] = pieceUIs[i].currentIndex;
			}
			yield return null;
		}

		// Move the empty piece to a new slot then switch the two pieces 
		void MovePieceToRandomDirection()
		{
			UI_MinigameTypesettingGridObj UIAtEmptySlot = GetUIAtPosition(emptySlot);
			Vector2 randomPos = RandomPos(emptySlot);
			UI_MinigameTypesettingGridObj UIAtTargetSlot = GetUIAtPosition(randomPos);
			SwitchPieces(UIAtEmptySlot, UIAtTargetSlot);
			emptySlot = randomPos;
		}

		// Switches two pieces (could also be empty piece)
		void SwitchPieces(UI_MinigameTypesettingGridObj PieceUI, UI_MinigameTypesettingGridObj TargetUI)
		{
			// Exchanges the pieces shown by two slots; each slot keeps its solvedIndex, and the
			// two currentPositions entries at those solved indices are swapped to match.
			int indexA = PieceUI.currentIndex;
			int indexB = TargetUI.currentIndex;

			TargetUI.Init(indexA, piecesData[indexA]);
			PieceUI.Init(indexB, piecesData[indexB]);

			int oldPos = currentPositions[PieceUI.solvedIndex];
			int newPos = currentPositions[TargetUI.solvedIndex];

			currentPositions[PieceUI.solvedIndex] = newPos;
			currentPositions[TargetUI.solvedIndex] = oldPos;
		}

		// Jank random position generator. Could probably be done better
		Vector2 RandomPos(Vector2 origin)
		{
			// Collects the in-bounds neighbours of emptySlot, preferring ones not yet picked in
			// this shuffle and falling back to any in-bounds neighbour. On a 4x3 grid with the
			// empty slot at (3, 2), right and up fall outside, which leaves (2, 2) and (3, 1).
			possPos.Clear();
			possPosFallback.Clear();

			Vector2 size = puzzleData.GetSize();

			for (int i = 0; i < 4; i++)
			{
				Vector2 pos;
				if (i == 0)
				{
					pos = emptySlot + Vector2.right;
				}
				else if (i == 1)
				{
					pos = emptySlot + Vector2.left;
				}
				else if (i == 2)
				{
					pos = emptySlot + Vector2.up;
				}
				else
				{
					pos = emptySlot + Vector2.down;
				}

				// Range check
				if (pos.x < 0 || pos.x >= size.x || pos.y < 0 || pos.y >= size.y) { continue; }

				// Exclude tiles already picked.
				if (!pickedPos.Contains(pos))
				{
					possPos.Add(pos);
				}
				// Fall back list
				possPosFallback.Add(pos);
			}

			Vector2 picked = possPos.Count > 0 ? possPos[UnityEngine.Random.Range(0, possPos.Count)] : possPosFallback[UnityEngine.Random.Range(0, possPosFallback.Count)];
			pickedPos.Add(picked);
			return picked;
		}
		#endregion

		#region UI
		public void PieceRender(int index, Transform root)
		{
			UI_MinigameTypesettingGridObj ui = root.GetComponent<UI_MinigameTypesettingGridObj>();
			ui.Init(index, piecesData[index]);

			// Needs to remain in same order index
			pieceUIs[index] = ui;

			// The last piece starts as the hidden one, so its fixed position is the initial empty
			// slot.
			if (index == piecesData.Length - 1)
			{
				emptySlot = piecesData[index].position;
			}
		}

		public void PieceSubmit(int index, Transform root)
		{
			if (mIEMovePiece != null) { return; }
			if (!CanMove(piecesData[index])) { return; }
			UI_MinigameTypesettingGridObj ui = pieceUIs[index];

			mIEMovePiece = MovePiece(index);
			ManagerSingleton<UIManager>.I().StartCoroutine(mIEMovePiece);
		}

		IEnumerator MovePiece(int indexOfMovedPiece)
		{
			UI_MinigameTypesettingGridObj ui = pieceUIs[indexOfMovedPiece];
			int currentIndexOfUIActor = ui.currentIndex;

			UI_MinigameTypesettingGridObj targetUI = GetUIAtPosition(emptySlot);
			int currentIndexOfUITarget = targetUI.currentIndex;

			// The piece image slides to the empty slot first; the slot contents are swapped only
			// after the animation ends.
			yield return ManagerSingleton<UIManager>.I().StartCoroutine(ui.MovePiece(targetUI.transform.position));

			SwitchPieces(ui, targetUI);

			// After the swap the tapped slot shows the hidden piece, so it is switched off and the
			// target slot is switched on.
			ui.TogglePieceActive(false);
			targetUI.TogglePieceActive(true);

			// The tapped slot's fixed position becomes the new empty slot.
			emptySlot = piecesData[indexOfMovedPiece].position;

			mIEMovePiece = null;

			if (IsPuzzleSolved())
			{
				Solve();
			}
		}

		public void Solve()
		{
			if (OnSolved != null) { OnSolved(); }
		}
		#endregion

		#region Helpers

		UI_MinigameTypesettingGridObj GetUIAtPosition(Vector2 pos)
		{
			for (int i = 0; i < pieceUIs.Length; i++)
			{
				PuzzlePiece piece = piecesData[i];
				if (piece.position.x == pos.x && piece.position.y == pos.y)
				{
					return pieceUIs[i];
				}
			}
			return null;
		}

		bool CanMove(PuzzlePiece targetPiece)
		{
			// True only when emptySlot is one step right, left, up or down from the piece's
			// position; diagonals do not count.
			for (int i = 0; i < 4; i++)
			{
				Vector2 newPos;
				if (i == 0)
				{
					newPos = targetPiece.position + Vector2.right;
				}
				else if (i == 1)
				{
					newPos = targetPiece.position + Vector2.left;
				}
				else if (i == 2)
				{
					newPos = targetPiece.position + Vector2.up;
				}
				else
				{
					newPos = targetPiece.position + Vector2.down;
				}

				if (newPos == emptySlot)
				{
					return true;
				}
			}
			return false;
		}
		bool IsPuzzleSolved()
		{
			for (int i = 0; i < pieceUIs.Length; i++)
			{
				if (!pieceUIs[i].IsSolved()) { return false; }
			}
			return true;
		}
		#endregion
	}
}
