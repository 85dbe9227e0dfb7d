/*
 * Shows short, self-closing message tips. Callers reach the panel through UIManager and call Init,
 * NonError or Init_CenterOfScreen; all three go through Init_Generic, which sets the shake, the
 * box layout and the text, then starts a timer that closes the panel. Static TextObjects built in
 * LocalizeStrings give callers shared localized messages.
 */
using UnityEngine;
using static AudioLibrary;
using static AudioManager;


public class UI_ErrorTip : UI_Panel, IRecordInstance
{
    public static UI_ErrorTip instance;
    public ContainedText textContainer;
    public static TextObject notEnoughEnergy;
    public static TextObject cantAffordThis;
    public static TextObject dontHaveBait;
    public static TextObject cantTakeItemOff;
    public static TextObject wrongItem;
    public static TextObject noMorePhotosToAdd;
    public static TextObject noMorePhotos;
    public static TextObject workAllDone;
    public static TextObject dontHaveOobletToBattleWith;
    public static TextObject removeOobletFirst;
    public static TextObject removeSeedsFirst;
    public static TextObject removeItemsFirst;
    public static TextObject youDontHaveAny;
    public static TextObject noDribbler;
    public static TextObject fileDoesntExist;
    public static TextObject pocketsFull;
    public static TextObject cantSummonGleamies;

    /// <summary>
    /// All messages share the "UI_Errors" group, and youDontHaveAny carries a {0} slot for the
    /// caller to fill.
    /// </summary>
    public static void LocalizeStrings()
    {
        string cb = "UI_Errors";

        notEnoughEnergy = TextObject.QuickObj("You don't have enough energy to restock items!", cb, -1, "", "");
        cantAffordThis = TextObject.QuickObj("You can't afford this!", cb, -1, "", "");
        dontHaveBait = TextObject.QuickObj("You don't have any bait!", cb, -1, "", "");
        cantTakeItemOff = TextObject.QuickObj("Cannot take this item off now", cb, -1, "", "");
        wrongItem = TextObject.QuickObj("Wrong item!", cb, -1, "", "");
        noMorePhotosToAdd = TextObject.QuickObj("You have no photos left to add!", cb, -1, "", "");
        noMorePhotos = TextObject.QuickObj("You have no more photos!", cb, -1, "", "");
        workAllDone = TextObject.QuickObj("Today's work is all done!", cb, -1, "", "");
        dontHaveOobletToBattleWith = TextObject.QuickObj("You don't have an Ooblet to battle with!", cb, -1, "", "");
        removeOobletFirst = TextObject.QuickObj("Remove ooblet first!", cb, -1, "", "");
        removeSeedsFirst = TextObject.QuickObj("Remove seeds first!", cb, -1, "", "");
        removeItemsFirst = TextObject.QuickObj("Remove items first!", cb, -1, "", "");
        youDontHaveAny = TextObject.QuickObj("You don't have any {0}", cb, -1, "", "");
        noDribbler = TextObject.QuickObj("No dribbler equipped!", cb, -1, "", "");
        fileDoesntExist = TextObject.QuickObj("This file doesn't seem to exist", cb, -1, "", "");
        pocketsFull = TextObject.QuickObj("Your pockets are too full to remove this!", cb, -1, "", "");
        cantSummonGleamies = TextObject.QuickObj("Can't summon gleamies here yet!", cb, -1, "", "");
    }

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// A long message gets a wide 600x100 box with word wrapping, and the layout becomes vertical.
    /// </summary>
    private void LongSentence()
    {
        textContainer.vertical = true;
        textContainer.container.sizeDelta = new Vector2(600f, 100f);
        textContainer.textComponent.enableWordWrapping = true;
    }

    private void ShortSentence()
    {
        textContainer.vertical = false;
        textContainer.container.sizeDelta = new Vector2(100f, 60f);
        textContainer.textComponent.enableWordWrapping = false;
    }

    /// <summary>
    /// This path plays no sound and ignores the last selection, placing the box in the centre.
    /// </summary>
    public void Init_CenterOfScreen(string msg, bool longSentence = false, int time = -1)
    {
        Init_Generic(msg, time, longSentence, true);
        textContainer.container.anchoredPosition = new Vector2(0f, 0f);
    }

    /// <summary>
    /// Places the tip over the UI element that has focus and pulls it forward to z -1200. With
    /// nothing selected it falls back to the centre.
    /// </summary>
    void PositionToLastSelected()
    {
        var v = ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject;
        if (v != null)
        {
            textContainer.transform.position = v.transform.position;
            Vector3 pos = ((RectTransform)textContainer.transform).anchoredPosition3D;
            ((RectTransform)textContainer.transform).anchoredPosition3D = new Vector3(pos.x, pos.y, -1200f);
            return;
        }
        textContainer.container.anchoredPosition = new Vector2(0f, 0f);
    }

    /// <summary>
    /// A quiet note with no sound or shake, lasting 3 seconds and shown 100 units below the usual
    /// position.
    /// </summary>
    public void NonError(string msg)
    {
        Init(msg, 3, false, false, false);
        textContainer.container.anchoredPosition = textContainer.container.anchoredPosition + new Vector2(0f, -100f);
    }

    public void Init(string msg, int overrideTimeoutInSeconds = -1, bool longSentence = false, bool playGenericSound = true, bool doShake = true)
    {
        Init_Generic(msg, overrideTimeoutInSeconds, longSentence, doShake);
        PositionToLastSelected();

        if (playGenericSound)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().genericErrorTip);
        }
    }

    void Init_Generic(string msg, int overrideTimeoutInSeconds = -1, bool longSentence = false, bool doShake = true)
    {
        // Short messages shake harder and faster (2 and 50) than long ones (1 and 20). With no
        // shake, both values are zero.
        if (doShake)
        {
            GetComponentInChildren<NewNewTest>().zMultiplier = longSentence ? 1f : 2f;
            GetComponentInChildren<NewNewTest>().ySpeed = longSentence ? 20f : 50f;
        }
        else
        {

            GetComponentInChildren<NewNewTest>().zMultiplier = 0;
            GetComponentInChildren<NewNewTest>().ySpeed = 0;
        }
        if (longSentence)
        {
            LongSentence();
        }
        else
        {
            ShortSentence();
        }
        textContainer.SetText(msg);
        // -1 means the 0.75-second default. Any other value is used in seconds, so 0 closes the
        // tip right after the first frame.
        float timeOut = overrideTimeoutInSeconds == -1 ? 0.75F : (float)overrideTimeoutInSeconds;
        StartCoroutine(EndRoutine(timeOut));
    }

    private System.Collections.IEnumerator EndRoutine(float timeOut)
    {
        // Realtime waiting lets the tip close even when the game's time scale is paused.
        yield return new WaitForSecondsRealtime(timeOut);
        this.BeginClose();
    }
}
