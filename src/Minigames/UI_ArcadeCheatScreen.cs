/*
 * Arcade cheat screen panel that records itself as a static instance. It closes on Cancel when it
 * is the top modal and not opening or closing, and CloseIfOpen lets other code close it.
 */
using TMPro;
using UnityEngine;

namespace Minigames
{
	public class UI_ArcadeCheatScreen : UI_Panel, IRecordInstance
	{
		public static UI_ArcadeCheatScreen instance;

		public void RecordInstance()
		{
			instance = this;
		}

		private void Awake()
		{
			// Resets the dialogue flag for the hacked minigame each time the screen is created.
			DialogueConditionChecker.miniGameHacked = "";
		}

		private void Update()
		{
			if (opening || closing || ManagerSingleton<UIManager>.I().highestModal != this)
			{
				return;
			}

			if (ManagerSingleton<InputController>.I().Controller().GetButtonDown(RewiredConsts.Action.Cancel))
			{
				BeginClose();
			}
		}

		internal static void CloseIfOpen()
		{
			if (instance != null)
			{
				if (!instance.closing)
				{
					instance.BeginClose();
				}
			}
		}
	}
}
