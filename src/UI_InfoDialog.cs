using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A one-message popup with nothing to choose: confirm or cancel closes it. Whoever opened it can
/// hook action, which runs when it closes, and ask for the camera and game state to be put back.
/// </summary>
public class UI_InfoDialog : UI_Panel, IRecordInstance
{
    public static UI_InfoDialog instance;

    public TMP_Text text;
    public RectTransform box;

    public delegate void DoThis();

    // invoked once when the dialog closes
    public event DoThis action;

    public bool onClose_defaultCameraState;
    public bool onClose_normalGameMode;

    bool ready;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// A width above zero sets the text box width; forceRebuild refreshes the layout a frame later
    /// so the box fits the new text. Handlers already on action are kept.
    /// </summary>
    public UI_InfoDialog ShowText(string t, bool forceRebuild = true, float width = -1f)
    {
        if (text != null)
            text.text = t;

        if (box != null && width > 0f)
            box.sizeDelta = new Vector2(width, box.sizeDelta.y);

        if (forceRebuild)
            HelperMonkey.I().WaitOneFrameAndThen(() => { UIManager.RefreshLayoutGroups(this.gameObject); });

        ready = false;
        StartCoroutine(Ready());
        return this;
    }

    public void Reposition(float yPos)
    {
        if (box != null)
            box.anchoredPosition = new Vector2(box.anchoredPosition.x, yPos);
    }

    /// <summary>
    /// Input is ignored for a short real-time moment so the press that opened the dialog does not
    /// close it at once.
    /// </summary>
    IEnumerator Ready()
    {
        yield return new WaitForSecondsRealtime(0.25f);
        ready = true;
    }

    public void Update()
    {
        if (closing || !ready)
            return;

        InputController.GetInputObjects(out InputController ic, out Rewired.Player r);
        if (ic.CancelBtn(r) || ic.ConfirmButton(r, false))
            Done();
    }

    public void Done()
    {
        if (!ready)
            return;
        BeginClose();
    }

    public override void OnPanelIsClosing()
    {
        DoThis a = action;
        action = null;
        if (a != null)
            a();

        if (onClose_defaultCameraState && CameraLerp.instance != null)
        {
            CameraLerp.instance.ChangeTargetToPlayer();
            CameraLerp.instance.DefaultState();
        }

        if (onClose_normalGameMode)
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }

    /// <summary>
    /// A missing instance counts as closed.
    /// </summary>
    public static bool ClosingOrClosed()
    {
        if (instance == null)
            return true;
        return instance.closing;
    }
}
