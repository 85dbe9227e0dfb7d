/*
 * One grid slot of the typesetting puzzle. The first Init fixes the slot's solved piece index and
 * sprite, and later Init calls only change the piece it shows, so IsSolved compares the two.
 * MovePiece slides the piece image toward a target in a short animation driven by unscaled time.
 * TogglePieceActive turns a slot into the empty one by showing the solved sprite tinted with the
 * background color, without the piece material or number labels.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Minigames.MinigameTypesetting
{
	public class UI_MinigameTypesettingGridObj : MonoBehaviour
	{
		[SerializeField] Image pieceImage;
		[SerializeField] Image bgSolvedImage;
		[SerializeField] Canvas backingCanvas;
		CanvasGroup backingCanvasGrp;

		TMP_Text[] txtIds;
		Canvas canvas;
		public int currentIndex { get; private set; }
		public int solvedIndex { get; private set; }
		bool isInitialized;

		AltButtonJuice2 btn;
		Color bgColor;
		Material mInvertMat;

		Sprite solvedSprite;
		Sprite currentSprite;
		float transitionSpd = 0.15f;

		WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame();

		bool mIsActive;

		void Awake()
		{
			txtIds = GetComponentsInChildren<TMP_Text>();
			canvas = GetComponentInChildren<Canvas>();
			btn = GetComponentInChildren<AltButtonJuice2>();
			btn.OnSelect += OnSelect;
			btn.OnDeselect += OnDeselect;
			backingCanvasGrp = backingCanvas.GetComponent<CanvasGroup>();

			mInvertMat = pieceImage.material;
			bgColor = bgSolvedImage.color;

			SetUISelected(false);
		}

		void OnSelect()
		{
			SetUISelected(true);
		}

		void OnDeselect()
		{
			SetUISelected(false);
		}

		/// <summary>
		/// A selected slot draws above its neighbours and shows the backing canvas; an unselected
		/// slot hides the backing canvas behind it.
		/// </summary>
		void SetUISelected(bool selected)
		{
			canvas.sortingOrder = selected ? 2 : 1;
			backingCanvasGrp.alpha = (selected ? 1f : 0f);
			backingCanvas.sortingOrder = (selected ? 3 : -1);
		}

		public void Init(int index, PuzzlePiece piece)
		{
			// Setup Our Meta (This helps keep track of our piece order when moved/sorted)
			currentIndex = index;

			// Setup Texts
			string indxStr = (index+1).ToString();
			// Labels show the index plus one, so piece 0 reads 1.
			for (int i = 0; i < txtIds.Length; i++)
			{
				txtIds[i].text = indxStr;
			}

			currentSprite = piece.sprite;
			pieceImage.sprite = currentSprite;

			// Only the first Init gets past this check, so solvedIndex and solvedSprite are set
			// once for the slot's lifetime.
			if (isInitialized)
			{
				return;
			}

			// If we are here then we haven't been configured yet, so this point should be considered the data for solved pieces
			solvedSprite = piece.sprite;
			bgSolvedImage.sprite = solvedSprite;
			isInitialized = true;
			solvedIndex = index;
		}

		public IEnumerator MovePiece(Vector3 targetPiecePos)
		{
			// Unscaled time keeps the animation running when the time scale is zero.
			float startT = Time.unscaledTime;
			var rTr = pieceImage.rectTransform;
			Vector3 startPos = rTr.position;

			SetUISelected(false);
			canvas.sortingOrder = 2;

			while (true)
			{
				float curT = transitionSpd - (Time.unscaledTime - startT);
				// lrpT is the elapsed time over transitionSpd; with 0.15 and 0.075 s elapsed it is
				// 0.5, and the loop stops once it reaches 1.
				float lrpT = (transitionSpd - curT) / transitionSpd;
				rTr.position = Vector3.Slerp(startPos, targetPiecePos, lrpT);

				if (lrpT >= 1)
				{
					break;
				}
				yield return mWaitFrame;
			}

			// Fix selection if it was selected
			if (EventSystem.current.currentSelectedGameObject == btn.gameObject)
			{
				ManagerSingleton<UIManager>.I().SelectAButton(btn.transform);
				SetUISelected(true);
			}

			canvas.sortingOrder = 1;
			// The image returns to its local origin because the caller then swaps slot contents,
			// so the target slot shows this piece.
			rTr.localPosition = Vector3.zero;
		}

		public void TogglePieceActive(bool active)
		{
			mIsActive = active;
			pieceImage.sprite = active ? currentSprite : solvedSprite;
			pieceImage.material = active ? mInvertMat : null;
			pieceImage.color = active ? Color.white : bgColor;

			for (int i = 0; i < txtIds.Length; i++)
			{
				txtIds[i].enabled = active;
			}
		}

		public bool IsSolved()
		{
			return currentIndex == solvedIndex;
		}
	}
}
