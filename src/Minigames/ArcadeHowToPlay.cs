/*
 * Fills a how-to-play panel for one arcade cabinet each time it is enabled. Each header gets the
 * localized title wrapped in dashes. The body gets the game's localized instructions, with control
 * placeholders swapped for the current input mode and then drawn as control sprites. The UI object
 * that was selected when the panel opened is stored and handed back to the input controller on
 * disable, so focus returns to it.
 */
using TMPro;
using UnityEngine;

namespace Minigames
{
    public class ArcadeHowToPlay : MonoBehaviour
    {
        [SerializeField] private TMP_Text howToPlayTxt;
        public string arcadeID;
        public TMP_Text[] howToPlay_Header;

        private GameObject mLastSelectedButton;

        private void OnEnable()
        {
            TextLibrary.FontCaseHelper(transform);

            foreach (var header in howToPlay_Header)
                header.text = string.Format("- {0} -", ArcadeMinigamesManager.howToPlay.ToString());

            mLastSelectedButton = ManagerSingleton<InputController>.I().GetEventSystem()
                                                                        .currentSelectedGameObject;

            howToPlayTxt.text = DialogueHelper.CtrlModeSpecificReplacements(GetHowToPlay());

            ControlsLibrary.SpawnControlsSpriteText(howToPlayTxt);
        }

        /// <summary>
        /// Maps arcadeID to its instruction text, and IDs must match exactly. An unknown ID logs an
        /// error and returns the literal "err".
        /// </summary>
        private string GetHowToPlay()
        {
            Debug.Log(arcadeID);
            switch(arcadeID)
            {
                case "arcadeWeave":
                    return ArcadeMinigamesManager.howToPlay_weave.ToString();

                case "arcadeGleamyGlider":
                    return ArcadeMinigamesManager.howToPlay_glider.ToString();
            
                case "arcadeBittleBurrow":
                    return ArcadeMinigamesManager.howToPlay_bittleBurrow.ToString();

                case "arcadeLegsyRunnerA":
                    return ArcadeMinigamesManager.howToPlay_legsyRunner.ToString();

                case "arcadeLegsyRunnerB":
                    return ArcadeMinigamesManager.howtoPlay_legsyRunnerB.ToString();

                case "arcadePlobpen":
                    return ArcadeMinigamesManager.howToPlay_plobPen.ToString();

                default:
                    Debug.LogError(arcadeID);
                    return "err";
            }
        }

        private void OnDisable()
        {
            ManagerSingleton<InputController>.I().SelectThis(mLastSelectedButton);
        }
    }
}
