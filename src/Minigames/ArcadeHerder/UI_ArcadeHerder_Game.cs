/*
 * In-game HUD for the Herder arcade. It holds score, lives, level, crate and cleared-percent
 * readouts, each text paired with a background copy that receives the same string. It stays
 * invisible through canvas alpha until OnStartGame. It also shows the level-transition banner,
 * which tells the manager to start the next level partway through.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Minigames.ArcadeHerder
{
    public class UI_ArcadeHerder_Game : UI_Panel, IRecordInstance
    {
        public GameObject levelCompletePanel;
        public TMP_Text txtScore;
        public TMP_Text txtScoreBg1;
        public TMP_Text txtHealth;
        public TMP_Text txtHealthBg1;
        public TMP_Text txtLevel;
        public TMP_Text txtLevelBg1;
        public TMP_Text txtCrate;
        public TMP_Text txtCrateBg1;
        public TMP_Text txtClearedPercent;
        public Image clearedBarFill;
        public UI_LinearMeter meter;
        public UI_LinearMeter quickMeter;
        public CanvasGroup canvasGroup;
        public GameObject levelTransition;
        public TMP_Text txtLevelTransitionNum;
        public TMP_Text txtLevelTransitionNumBg1;
        [SerializeField] private AudioSequence soundNextLevel;
        [SerializeField] private RawImage gameRenderer;

        public static UI_ArcadeHerder_Game instance;
        /// <summary>
        /// Besides registering the instance, this hides the HUD and points the raw image at the
        /// manager's render texture.
        /// </summary>
        public void RecordInstance()
        {
            instance = this;
            DisableGameHUD();
            gameRenderer.texture = ArcadeHerderManager.instance.RenderText;
        }

        void Awake()
        {
            levelTransition.SetActive(false);
        }

        public void DisableGameHUD()
        {
            canvasGroup.alpha = 0f;
        }

        public void OnStartGame()
        {
            canvasGroup.alpha = 1f;
        }

        public void UpdateHp(int health)
        {
            txtHealth.text = string.Format("lives: {0}", health);
            txtHealthBg1.text = string.Format("lives: {0}", health);
        }

        /// <summary>
        /// With crates left, the text gains a control-prompt token that is replaced per input mode
        /// and then turned into sprites on both texts. At zero crates it shows only the count.
        /// </summary>
        public void UpdateCrates(int crates)
        {
            string crateInfo = string.Format(crates == 0 ? "crates: {0}" : "*ctrl_minigameSecondaryBtn* crates: {0}", crates);
            crateInfo = DialogueHelper.CtrlModeSpecificReplacements(crateInfo);
            txtCrate.text = crateInfo;
            txtCrateBg1.text = crateInfo;
            ControlsLibrary.SpawnControlsSpriteText(txtCrateBg1);
            ControlsLibrary.SpawnControlsSpriteText(txtCrate);
        }

        public void UpdateLevel(int level)
        {
            txtLevel.text = string.Format("level: {0}", level);
            txtLevelBg1.text = string.Format("level: {0}", level);
        }

        public void UpdateScore(int score)
        {
            txtScore.text = string.Format("score: {0}", score);
            txtScoreBg1.text = string.Format("score: {0}", score);
        }
        
        /// <summary>
        /// Percent is a 0-1 fraction: 0.42 shows "42%". The main meter animates unless immediately
        /// is set, while the quick meter is always hard-set.
        /// </summary>
        public void UpdateClearedPercent(float percent, bool immediately = false)
        {
            if (txtClearedPercent != null)
                txtClearedPercent.text = string.Format("{0}%", (percent * 100f).ToString("0"));

            if(immediately)
            {
                meter.HardSet(percent, 0.75f);
                quickMeter.HardSet(percent, 0.75f);
            }
            else
            {
                meter.SetValues(percent, 0.75f);
                quickMeter.HardSet(percent, 0.75f);
            }
        }

        public void LevelComplete()
        {
            StartCoroutine(NextLevel());
        }

        /// <summary>
        /// Shows the next level number (current + 1) and plays the sound. The next level starts 0.5
        /// s in, and the banner hides 0.75 s after that; both waits are realtime.
        /// </summary>
        IEnumerator NextLevel()
        {
            levelTransition.SetActive(true);
            
            string nextLevel = (ArcadeHerderManager.instance.CurrentLevel() + 1).ToString();
            txtLevelTransitionNum.text = nextLevel;
            txtLevelTransitionNumBg1.text = nextLevel;

            ServiceSingleton<AudioManager>.I().PlaySequence(soundNextLevel);
            yield return new WaitForSecondsRealtime(.5f);
            ArcadeHerderManager.instance.StartNextLevel();
            yield return new WaitForSecondsRealtime(.75f);
            levelTransition.SetActive(false);
        }

    }
}
