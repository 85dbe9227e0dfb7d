/*
 * Runs one arcade minigame's entry on the cheat screen: its dimmed or "haxed" state, a blinking
 * highlight while selected, and the purchase of a cheated high score. Awake wires the select and
 * deselect events and the button click, sets the idle look, then checks the stored high scores.
 * Selecting starts a coroutine that alternates two title images, and deselecting stops it and
 * restores the idle look. Clicking opens a confirmation dialog whose action calls Unlock, which
 * cheats the minigame and re-checks the scores.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames
{
    public class ArcadeCheatScreenAnim : MonoBehaviour
    {
        [SerializeField]
        private AltButtonJuice2 btnJuice;

        [SerializeField]
        private string minigameID;

        [SerializeField]
        private Image imgDoodleLine;

        [SerializeField]
        private Image imgDoodleColor;

        [SerializeField]
        private Image imgTitleLine;

        [SerializeField]
        private Image imgTitleColor1;

        [SerializeField]
        private Image imgTitleColor2;

        [SerializeField]
        private Image pointer;

        [SerializeField]
        private Image imgHaxed;

        /// <summary>
        /// Found among the children; its alpha dims the entry once it is locked.
        /// </summary>
        private CanvasGroup imgGrp;

        /// <summary>
        /// Handle of the running blink coroutine, kept so it can be stopped; it is null when none
        /// runs.
        /// </summary>
        private IEnumerator mIEAnim;

        private Button btn;

        /// <summary>
        /// Both flags are only ever set to true, so once an entry is locked it stays locked for
        /// this component's lifetime.
        /// </summary>
        private bool mHasHighscore;

        private bool mHasCheated;

        private void Awake()
        {
            btnJuice.OnSelect += Select;
            btnJuice.OnDeselect += Deselect;

            btn = GetComponentInChildren<Button>();
            btn.onClick.AddListener(OnClick);

            imgGrp = GetComponentInChildren<CanvasGroup>();

            imgHaxed.enabled = false;
            imgTitleLine.enabled = true;
            imgDoodleLine.enabled = true;
            imgDoodleColor.enabled = false;
            pointer.enabled = false;
            imgTitleColor1.enabled = false;
            imgTitleColor2.enabled = false;
            // Needs btn and imgGrp from the lines above, because it may disable and dim them.
            CheckUnlocked();
        }

        private void Select()
        {
            imgTitleLine.enabled = false;
            imgDoodleLine.enabled = false;
            imgDoodleColor.enabled = true;

            // Start playing animation
            if (mIEAnim != null)
                StopCoroutine(mIEAnim);

            // Stopping the previous run first keeps a repeated select from leaving two loops
            // toggling the same images.
            mIEAnim = IEAnim();
            StartCoroutine(mIEAnim);
        }

        private void Deselect()
        {
            imgTitleLine.enabled = true;
            imgDoodleLine.enabled = true;
            imgDoodleColor.enabled = false;
            pointer.enabled = false;
            imgTitleColor1.enabled = false;
            imgTitleColor2.enabled = false;

            // Stop doing animation
            if (mIEAnim != null)
                StopCoroutine(mIEAnim);
            mIEAnim = null;
        }

        private IEnumerator IEAnim()
        {
            // Init
            imgTitleLine.enabled = false;
            // The pointer is shown only when the mouse is not in use.
            pointer.enabled = !ManagerSingleton<InputController>.instance.UsingMouse();
            imgTitleColor1.enabled = true;
            // Colour 1 starts on and colour 2 starts off, so each toggle below swaps which one is
            // visible.
            imgTitleColor2.enabled = false;

            // The actual animation
            while (true)
            {
                // This is a real-time wait, so the blink keeps going while the game's time scale
                // is zero.
                yield return new WaitForSecondsRealtime(0.15f);

                imgTitleColor1.enabled = !imgTitleColor1.enabled;
                imgTitleColor2.enabled = !imgTitleColor2.enabled;
            }
        }

        private void CheckUnlocked()
        {
            ArcadeHighScoreContext[] highScores = ManagerSingleton<ArcadeMinigamesManager>.I()
                .GetHighScores(minigameID);

            // Only the top entry is checked. A cheated top score marks the entry haxed; otherwise
            // the entry counts as owned when that score's name matches the player's name.
            if (highScores != null && highScores.Length > 0)
            {
                if (highScores[0].isCheated)
                {
                    imgHaxed.enabled = true;
                    mHasCheated = true;
                }
                else if (highScores[0].name == ManagerSingleton<InventoryManager>.I().PlayerName)
                {
                    mHasHighscore = true;
                }
            }

            if (mHasHighscore || mHasCheated)
            {
                btn.interactable = false;
                imgGrp.alpha = 0.33f;
            }
        }

        private void OnClick()
        {
            string getREadableName = ArcadeMinigamesManager.PlayerFacingNameOfGame(minigameID);
            getREadableName =
                GraphicsLibrary.Get().HighlightRichText_Yellow(getREadableName);

            string getCostOfcheat =
                GraphicsLibrary.Get().HighlightRichText_Yellow(ManagerSingleton<ArcadeMinigamesManager>.I()
                    .CostOfCheat().ToString());
            // The argument order differs from the text order: {1} is the highlighted game name and
            // {0} the highlighted cost, giving "Unlock <game> highscore for <cost> gummies?".
            string text = string.Format("Unlock {1} highscore for {0} gummies?", getCostOfcheat, getREadableName);
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(text);
            // Unlock is attached to the dialog's action rather than called here.
            UI_ConfirmationDialog.instance.action += Unlock;
        }

        private void Unlock()
        {
            ManagerSingleton<ArcadeMinigamesManager>.I().CheatMinigame(minigameID, true);
            // Re-checks the stored scores right after the cheat call, so the entry's look matches
            // them before the screen closes.
            CheckUnlocked();

            UI_ArcadeCheatScreen.CloseIfOpen();
        }
    }
}
