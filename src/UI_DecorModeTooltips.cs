/*
 * Each frame, this panel follows the decor placement helper. It moves a root of tooltips to the
 * helper's snapped cursor or hovered selection candidate. It shows the move and store hints while
 * selecting, or the rotate and place hints while placing or moving. When no helper exists, a press
 * of the decorate button enters select mode. LocalizeStrings fills the four static text objects,
 * so it has to run before any tooltip is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class UI_DecorModeTooltips : UI_Panel, IRecordInstance
{
	public static UI_DecorModeTooltips instance;//init
	[System.NonSerialized] public bool doingSomethingInWorld;
	
	public RectTransform tooltipsRoot;
	
	public static TextObject move;
	public static TextObject store;
	public static TextObject rotate;
	public static TextObject place;
	
	public GameObject moveTooltip;
	public GameObject storeTooltip;
	public GameObject rotateTooltip;
	public GameObject placeTooltip;
	public void RecordInstance() {
		instance = this;
	}
	void Start ()
	{
	}
	
	void Update ()
	{
		// After closing starts, positioning and input handling stop, so a closing panel does not
		// start select mode again.
		if (closing) return;
		Vector3 thisIsWhereTheToolTipGoes = WorldTooltipPosition();
		// When nothing is targeted, the far-off fallback point from WorldTooltipPosition is
		// converted in the same way as a real target.
		tooltipsRoot.anchoredPosition = UIManager.I().ScreenPosition(thisIsWhereTheToolTipGoes, true, GetComponent<Canvas>());
		
		// The decorate button is read only while no helper exists. A press then calls
		// EnterSelectMode through PlaceItemHelper.I().
		if (!PlaceItemHelper.HasInstance) {
			InputController ic;
			Rewired.Player player;
			InputController.GetInputObjects(out ic, out player);
			if (ic.DecorateBtn(player)) {
				PlaceItemHelper.I().EnterSelectMode();
			}
		}
		ToggleTooltips();
	}
	public static void LocalizeStrings() {
		move = TextObject.QuickObj("move", "UI_Furniture", 20, "", "");
		store = TextObject.QuickObj("store", "UI_Furniture", 20, "", "");
		rotate = TextObject.QuickObj("rotate", "UI_Furniture", 20, "", "");
		place = TextObject.QuickObj("place", "UI_Furniture", 20, "", "");
	}
	void ToggleTooltips() {
		// All four tooltips are hidden first, so only the pair for the current mode stays visible.
		// With no helper, all four stay hidden.
		moveTooltip.SetActive(false);
		storeTooltip.SetActive(false);
		rotateTooltip.SetActive(false);
		placeTooltip.SetActive(false);
		if (!PlaceItemHelper.HasInstance) return;
		switch (PlaceItemHelper.I().mode) {
			case PlaceItemHelper.EditMode.select:
				// The move and store pair needs a hovered candidate. In select mode with no
				// candidate, nothing is shown.
				if (PlaceItemHelper.I().selectionCandidate != null) {
					moveTooltip.SetActive(true);
					ContainedText.SetAndContainIfPossible(moveTooltip, move);
					storeTooltip.SetActive(true);
					ContainedText.SetAndContainIfPossible(storeTooltip, store);
				}
			break;
			case PlaceItemHelper.EditMode.place:
			case PlaceItemHelper.EditMode.move:
				rotateTooltip.SetActive(true);
				ContainedText.SetAndContainIfPossible(rotateTooltip, rotate);
				placeTooltip.SetActive(true);
				ContainedText.SetAndContainIfPossible(placeTooltip, place);
			break;
		}
	}
	/// <summary>
	/// Place and move modes return the snapped cursor position. Select mode returns the candidate's
	/// position. In any other case, including place or move with no cursor, the result falls
	/// through to (-1000, -1000, -1000).
	/// </summary>
	Vector3 WorldTooltipPosition() {
		if (PlaceItemHelper.HasInstance) {
			switch(PlaceItemHelper.instance.mode) {
				case PlaceItemHelper.EditMode.place:
				case PlaceItemHelper.EditMode.move:
					if (PlaceItemHelper.instance.unSnappedCursor != null) {
						return PlaceItemHelper.instance.SnappedPosition(PlaceItemHelper.instance.unSnappedCursor.position);
					}
					break;
				case PlaceItemHelper.EditMode.select:
					if (PlaceItemHelper.instance.selectionCandidate != null) {
						return PlaceItemHelper.instance.selectionCandidate.position;
					}
				break;
			}
		}
		return Vector3.one * -1000f;
	}
	/// <summary>
	/// This is static so callers need no reference. The closing check keeps BeginClose from running
	/// a second time.
	/// </summary>
	public static void Close() {
		if (instance != null) {
			if (!instance.closing) {
				instance.BeginClose();
			}
		}
	}
}
