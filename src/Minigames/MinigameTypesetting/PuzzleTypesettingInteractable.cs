using System.Collections.Generic;
using UnityEngine;
using OobSave;

namespace Minigames.MinigameTypesetting
{
	public class PuzzleTypesettingInteractable : MonoBehaviour, IInteractable
	{
		[SerializeField] string puzzleID;
		[SerializeField] MinigameSlidingPuzzleData[] puzzleDefinitions;
		SlidingPuzzleMinigame puzzle;

		public string[] FetchHeaders()
		{
			return new string[]
			{
				"simple",
				"Typesetting"
			};
		}

		public bool CanBeInteractedWith()
		{
			return true;
		}

		public void DetermineAction(PlayerInteraction i)
		{
			if (i.btnPress == 0)
			{
				i.completeAction += LookCloser;
			}
		}

		/// <summary>
		/// Plays are capped at three per in-game day. The count resets when the day changes.
		/// </summary>
		void LookCloser(PlayerInteraction interact)
		{
			// First check if we need to reset the counter
			if (ManagerSingleton<WorldManager>.I().typeSettingMinigameLastPlayedDay != ServiceSingleton<GameManager>.I().day)
			{
				ManagerSingleton<WorldManager>.I().typeSettingMinigameTimesPlayed = 0;
			}

			// Check if max has been played
			if (ManagerSingleton<WorldManager>.I().typeSettingMinigameTimesPlayed >= 3)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.workAllDone.ToString());
				return;
			}

			int index = -1;

			if (ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame == null)
			{
				ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame = new List<SlidingPuzzleMinigame>();
			}

			// Get current times you've played and then cast to difficulty
			MinigameSlidingPuzzleData.Difficulty difficulty = (MinigameSlidingPuzzleData.Difficulty)ManagerSingleton<WorldManager>.I().typeSettingMinigameTimesPlayed;

			// Get the saved minigame if available
			for (int i = 0; i < ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame.Count; i++)
			{
				SlidingPuzzleMinigame saved = ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame[i];
				if (saved.puzzleID == puzzleID)
				{
					index = i;
					puzzle = saved;
					break;
				}
			}

			// We found it!
			if (puzzle != null)
			{
				// Check if we have the same difficulty, else we need to create a new one
				var pData = puzzle.puzzleData;
				// Difficulty must be set before GetPieces, so the length check below uses the
				// current grid.
				if (pData != null) { pData.SetRuntimeDifficulty(difficulty); }

				// A saved puzzle is dropped when its data is gone, when it was started on another
				// day, or when its stored positions no longer match the piece count.
				if (pData == null || ManagerSingleton<WorldManager>.I().typeSettingMinigameLastPlayedDay != ServiceSingleton<GameManager>.I().day
					|| puzzle.currentPositions == null || puzzle.currentPositions.Length != pData.GetPieces().Length)
				{
					// Something isn't right, so lets clear this and reroll
					ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame.RemoveAt(index);
					puzzle = null;
				}
			}

			// We didn't find it
			if (puzzle == null)
			{
				// Create the new puzzle
				puzzle = new SlidingPuzzleMinigame();
				puzzle.puzzleID = puzzleID;

				List<MinigameSlidingPuzzleData> defCtxs = new List<MinigameSlidingPuzzleData>();
				// Add to list based off if contexts has difficulty
				for (int i = 0; i < puzzleDefinitions.Length; i++)
				{
					if (puzzleDefinitions[i].GetDifficultyContext(difficulty) != null)
					{
						defCtxs.Add(puzzleDefinitions[i]);
					}
				}

				// Doesnt exist
				if (defCtxs.Count == 0)
				{
					DebugGUI.OobletsException("No puzzle found for diffculity: " + difficulty.ToString(), new System.Exception());
					defCtxs.Add(puzzleDefinitions[0]);
				}

				// Pick one from list
				puzzle.puzzleData = defCtxs[Random.Range(0, defCtxs.Count)];
				puzzle.puzzleData.SetRuntimeDifficulty(difficulty);
				ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame.Add(puzzle);

				// Record last time we did this
				ManagerSingleton<WorldManager>.I().typeSettingMinigameLastPlayedDay = ServiceSingleton<GameManager>.I().day;
			}

			puzzle.Configure(puzzle.puzzleData);
			// OnSolve clears puzzle, so OnDestroy only unsubscribes from a puzzle left unsolved.
			puzzle.OnSolved -= OnSolve;
			puzzle.OnSolved += OnSolve;
			ManagerSingleton<UIManager>.I().GetPanel<UI_MinigameTypesetting>().Init(puzzle);
		}

		void OnSolve()
		{
			for (int i = 0; i < ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame.Count; i++)
			{
				SlidingPuzzleMinigame saved = ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame[i];
				if (saved.puzzleID == puzzleID)
				{
					Reward reward = saved.puzzleData.GetRandomReward();
					StartCoroutine(ManagerSingleton<WorldManager>.I().GiveTypesettingReward(reward));

					// Increment times played and remove from world so we can re-roll
					ManagerSingleton<WorldManager>.I().typeSettingMinigameTimesPlayed++;
					ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame.RemoveAt(i);
					break;
				}
			}
			puzzle = null;
		}

		void OnDestroy()
		{
			if (puzzle != null) { puzzle.OnSolved -= OnSolve; }
		}
	}
}
