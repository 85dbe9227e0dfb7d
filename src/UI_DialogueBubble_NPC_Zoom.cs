/*
 * Zoomed NPC bubble that registers itself as the static instance and closes through a guarded
 * CloseIfInstanced. FollowMouth is overridden empty, so the bubble stays put.
 */
using Prime31.ZestKit;
using UnityEngine;

public class UI_DialogueBubble_NPC_Zoom : UI_NewDialogueBubble, IRecordInstance
{
    public static UI_DialogueBubble_NPC_Zoom instance;
    public RectTransform dialogueBubble;

    public void RecordInstance()
    {
        instance = this;
    }

    public static void CloseIfInstanced()
    {
        if (instance == null)
        {
            return;
        }

        if (instance.closing)
        {
            return;
        }

        instance.BeginClose();
    }

    public override void FollowMouth()

    {
    }

    public override void OffsetIfResponsesEnabled(bool toggle)
    {
        // Shown responses raise the bubble to y 70 and hidden ones return it to 0. Within 1 unit
        // nothing moves; otherwise running tweens stop and a 0.3-second slide starts.
        Vector2 desiredPos = new Vector2(0, toggle ? 70 : 0);
        if (Vector2.Distance(dialogueBubble.anchoredPosition, desiredPos) < 1f)
        {
            return;
        }

        dialogueBubble.StopOn();
        dialogueBubble.ZKanchoredPositionTo(desiredPos, .3f).start();
    }
}
