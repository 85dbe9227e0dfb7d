/*
 * Shows a fading tooltip above the selected battle card. Init decides from the card's move whether
 * there is tooltip text and positions the anchor; Update drops the card once another is selected,
 * follows it while held, and fades alpha only when the wanted and shown visibility differ.
 */
using UnityEngine;
using TMPro;
using Prime31.ZestKit;

public class UI_BattleCardTooltip : UI_Panel, IRecordInstance
{
    public static UI_BattleCardTooltip instance;
    public ContainedText text;
    public RectTransform anchor;
    public float verticalOffset;
    private BattleCardInHand card;
    public bool shouldShow;
    public bool showing;
    public CanvasGroup alphaController;
    public void Init(BattleCardInHand cattleCard)
    {
        // Moves without a tooltip type only mark the tooltip as hidden and leave the stored card
        // unchanged.
        if (cattleCard.move.move.tooltip == BattleMove_New.BattleCardTooltip.none)
        {
            shouldShow = false;
            return;
        }
        shouldShow = true;
        card = cattleCard;
        text.SetText(BattleLibrary.Tooltip(cattleCard.move.move.tooltip));
        Position();
    }

    public void RecordInstance()
    {
        instance = this;
    }

    void Position()
    {
        // Follows the move renderer when there is one, otherwise the card itself.
        var area = card.moveRenderer == null ? card.transform : card.moveRenderer.transform;
        anchor.position = area.position;
        // verticalOffset is added in anchored space after the world position has been copied.
        anchor.anchoredPosition3D = new Vector3(anchor.anchoredPosition3D.x, anchor.anchoredPosition3D.y + verticalOffset, 0);
    }

    public void Update()
    {
        // Closes when the hand panel is gone; the closing check then stops all further work here.
        if (UI_BattleShowHand.instance == null)
        {
            BeginClose();
        }

        if (closing) { return; }

        if (card == null) { shouldShow = false; }

        if (card != null && BattleCardInHand.selectedCard != card)
        {
            shouldShow = false;
            card = null;
        }

        if (shouldShow != showing)
        {
            FadeAlpha(shouldShow ? 1 : 0);
            showing = shouldShow;
        }

        if (card == null) { return; }

        Position();
    }

    private void FadeAlpha(float to)
    {
        // Any running alpha tween is stopped first so the new fade replaces it; the 0.3 s tween
        // ignores time scale, so it still plays when time is paused.
        Prime31.ZestKit.ZestKit.StopOn(alphaController, true);
        alphaController.ZKalphaTo(to, .3f).setIsTimeScaleIndependent().start();
    }
}
