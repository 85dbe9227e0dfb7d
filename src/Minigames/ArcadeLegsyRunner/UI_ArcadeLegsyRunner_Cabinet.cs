/*
 * On Awake, the cabinet panel shows the sprite for the current game mode and asks the runner
 * manager to show its start screen. RecordInstance publishes the panel as the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeLegsyRunner
{
	public class UI_ArcadeLegsyRunner_Cabinet : UI_Panel, IRecordInstance
	{
		public static UI_ArcadeLegsyRunner_Cabinet instance;

		[SerializeField]
		private Image image;
		[SerializeField]
		private Sprite gameModeASprite;
		[SerializeField] 
		private Sprite gameModeBSprite;

		public void RecordInstance()
		{
			instance = this;
		}

		private void Awake()
		{
			image.sprite = ArcadeLegsyRunnerManager.IsDefaultGameMode() ? gameModeASprite : gameModeBSprite;
			ArcadeLegsyRunnerManager.instance.ShowStartScreen();
		}
	}
}
