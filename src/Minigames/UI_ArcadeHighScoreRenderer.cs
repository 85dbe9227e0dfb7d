/*
 * Renders up to scoresToShow high-score rows, filling each row's rank, name and score texts from
 * the given entries.
 */
using UnityEngine;
using TMPro;

namespace Minigames {
    public class UI_ArcadeHighScoreRenderer : MonoBehaviour {
        [SerializeField] private ListBehaviourHandler lhbScores;
        [SerializeField] private int scoresToShow = 5;
        private ArcadeHighScoreContext[] mScores;

		public TMP_Text[] title;

		public void Init(ArcadeHighScoreContext[] pScores) {
			ArcadeMinigamesManager.highscoresHeader.SetText(title);
			mScores = pScores;

			lhbScores.renderDelegate += RenderHighScoreListItem;
			// With 8 entries and scoresToShow 5, five rows are drawn; with 3 entries, three rows
			// are drawn.
			lhbScores.FillList(Mathf.Min(mScores.Length, scoresToShow));
		}

		private void RenderHighScoreListItem(int index, Transform root) {
			// Each row needs children named txtRank, txtName and txtScore, each with a TMP_Text
			// component.
			TMP_Text rank = root.Find("txtRank").GetComponent<TMP_Text>();
			TMP_Text name = root.Find("txtName").GetComponent<TMP_Text>();
			TMP_Text score = root.Find("txtScore").GetComponent<TMP_Text>();

			ArcadeHighScoreContext ctx = mScores[index];
			rank.text = ctx.rank.ToString();
			name.text = ctx.name;
			score.text = ctx.score.ToString();
		}
    }
}
