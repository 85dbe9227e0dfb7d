/*
 * Bubble that tracks a custom transform instead of a speaker. It registers itself as the static
 * instance, and each FollowMouth call places it over customHk plus a scaled screen offset.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UI_DialogueBubble_WithinModal : UI_NewDialogueBubble, IRecordInstance
{
    public static UI_DialogueBubble_WithinModal instance;
    public Transform customHk;
    public Vector2 offset;
    public static Vector2 screenP;


    private Vector3 pos;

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
        // Without a hook the bubble stays where it is.
        if (customHk == null)
        {
            return;
        }

        Vector2 offsetFromScreen = HelperMonkey.ScaledScreenPointToScreenPoint(offset, mSos.mCachedScaler);

        Vector2 customPos =
            (Vector2)ManagerSingleton<UIManager>.I().UICam().WorldToScreenPoint(customHk.position) + offsetFromScreen;

        // UpdatePosition writes the target into bubbleRoot. SnapLerp then blends from the previous
        // position using unscaled time, so movement continues while the game is paused.
        Vector3 oldPos = bubbleRoot.anchoredPosition;
        mSos.UpdatePosition(customPos, null, keepBubbleOnScreen);
        bubbleRoot.anchoredPosition = SnapLerp(oldPos, bubbleRoot.anchoredPosition, Time.unscaledDeltaTime * 2);
    }
}
