/*
 * Shows queued alert messages one at a time in a sliding box. NewAlert_B hands messages to
 * UIManager, which owns alertQueue; Update starts AlertRoutine for the head of that queue when
 * nothing is running and ShouldAlert allows it, and closes the panel when it does not. The routine
 * writes the message, counts its duration only while alerts are allowed, slides the box back, then
 * removes the alert so Update can start the next one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Prime31.ZestKit;
using System;

public class UI_QueuedAlert : UI_Panel, IRecordInstance
{

    public static UI_QueuedAlert instance;

    /// <summary>
    /// True from the start of AlertRoutine until its alert is removed; stops Update from starting a
    /// second routine.
    /// </summary>
    bool alerting;

    public override float fontSizeScale { get { return 1.2f; } }

    public override int panelSizeScale { get { return 115; } } // fixed heights

    public NumberLibrary.ColourPairing[] colors;

    public const float width = 1000f;
    public const float heightPadding = 40f;

    public RectTransform container;

    public static TextObject recipePieceAlert;
    public static TextObject recipeLearned;
    public static TextObject youvEarnedNewBadge;
    public static TextObject unlockPrefix;

    public EaseType easeType1, easeType2;
    public float tweenTime1, tweenTime2, waitTime2;

    /// <summary>
    /// Queue entry: durationSoFar builds up toward duration, and began marks an alert that has
    /// already been shown, so a replay skips the sound and animations.
    /// </summary>
    [System.Serializable]
    public class Alert
    {
        public string msg;
        public float duration;
        public float durationSoFar;
        public NumberLibrary.ColourPairing colour;
        public bool began;
        public AudioSequence sound;

        public Alert(string a, float d, NumberLibrary.ColourPairing cp)
        {
            colour = cp;
            msg = a;
            duration = d;
            durationSoFar = 0;
        }
        /// <summary>
        /// Returns the same alert so a sound can be chained onto the call that created it.
        /// </summary>
        public Alert AddSound(AudioSequence clip)
        {
            sound = clip;
            return this;
        }
    }

    public void RecordInstance()
    {
        instance = this;
    }

    // wrapper that always goes through the ui manager now
    public static Alert NewAlert_B(string alert, float duration = 1.3f, bool durationAsMultiplierOfMessageLength = false, int color = 0)
    {
        return ManagerSingleton<UIManager>.I().AlertWhenAppropriate(alert, duration, durationAsMultiplierOfMessageLength, color);

    }

    public static new void LocalizeStrings()
    {


        string qa = "UI_QueuedAlert";
        recipePieceAlert = TextObject.Create(qa + "/recipePieceAlert", "You have collected {0} recipe pieces!\nAssemble them in your inventory using {1}");
        recipeLearned = TextObject.QuickObj("Recipe for {0} learned!", qa, 20, "", "");
        youvEarnedNewBadge = TextObject.QuickObj("You've earned a new badge! Incoming...", qa, 20, "", "");
        unlockPrefix = TextObject.QuickObj("Unlock: {0}", qa);
    }

    private void Update()
    {

        // the only way to close this is if you trip the ShouldAlert function
        if (closing)
        {
            return;
        }

        // Closing returns here. An alert already running keeps its coroutine and pauses its
        // timer.
        if (!ShouldAlert())
        {
            BeginClose();
            return;
        }

        if (alerting)
        {
            return;
        }


        if (ManagerSingleton<UIManager>.I().alertQueue.Count > 0)
        {

            StartCoroutine(AlertRoutine());
        }
    }

    /// <summary>
    /// Check if all conditions are met to allow the alert box to show
    /// </summary>
    public static bool ShouldAlert()
    {
        // Alerts wait while a modal is open, outside the normal game state, or when the queue is empty.
        if (ManagerSingleton<UIManager>.I().modalOpen || ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal
            || ManagerSingleton<UIManager>.I().alertQueue == null || ManagerSingleton<UIManager>.I().alertQueue.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the queue head without removing it, so the entry stays queued while shown. A replayed
    /// alert gets no sound, jumps straight into place and shows its full text at once instead of
    /// typing it. The timer only advances in frames where ShouldAlert holds, e.g. a 2 second alert
    /// interrupted after 1.5 seconds has 0.5 seconds left.
    /// </summary>
    IEnumerator AlertRoutine()
    {
        Alert alert = ManagerSingleton<UIManager>.I().alertQueue[0];
        bool a = false;
        if (alert.began)
        {
            a = true;
        }
        alert.began = true;
       
        PlaySound(alert, a);


        alerting = true;
        container.anchoredPosition = new Vector2(0f, 144f);
        if (!a)
        {
            container.ZKanchoredPositionTo(new Vector2(0f, -112f), tweenTime1).setEaseType(easeType1).start();
        }
        else
        {
            container.anchoredPosition = new Vector2(0f, -112f);
        }
        // The pairing's A colours the frame, B the inner bg image and C, set below, the text.
        container.GetComponent<Image>().color = alert.colour.A;
        container.transform.Find("bg").GetComponent<Image>().color = alert.colour.B;

        CalculateHeight(alert.msg);

        ScrollingText().GetComponent<TMP_Text>().color = alert.colour.C;
        if(!a)
        {
            ScrollingText().BeginWrite(ManagerSingleton<UIManager>.I().alertQueue[0].msg);
        }
        else
        {
            ScrollingText().WriteFinished(ManagerSingleton<UIManager>.I().alertQueue[0].msg);
        }


        while (alert.durationSoFar < alert.duration)
        {
            if (ShouldAlert())
            {
                alert.durationSoFar += Time.deltaTime;
            }
            yield return null;
        }

        container.ZKanchoredPositionTo(new Vector2(0f, 144f), tweenTime2).setEaseType(easeType2).start();

        yield return new WaitForSeconds(waitTime2);

        // Removes by reference after the exit slide and wait, then clears alerting so the next
        // entry can start.
        ManagerSingleton<UIManager>.I().alertQueue.Remove(alert);

        alerting = false;

    }

    /// <summary>
    /// A replayed alert stays silent; a fresh one plays its own sound or the generic alert sound.
    /// </summary>
    void PlaySound(Alert alert, bool alreadyBegan)
    {
        if(!alreadyBegan)
        {
            if (alert.sound != null)
            {
                ServiceSingleton<AudioManager>.I().PlaySequence(alert.sound);
            }
            else
            {
                ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().genericAlert);
            }
        }
    }
    NewScrollingText sc;
    /// <summary>
    /// Finds the child scrolling text on first use and reuses it afterwards.
    /// </summary>
    NewScrollingText ScrollingText()
    {
        if (sc != null)
        {
            return sc;
        }
        else
        {
            sc = GetComponentInChildren<NewScrollingText>();
            return sc;
        }
    }
    internal static string figurineSetComplete;

    /// <summary>
    /// Fixed width 1000 and the text's measured height plus 40, e.g. text 60 tall gives a 1000 by
    /// 100 box.
    /// </summary>
    public void CalculateHeight(string text)
    {
        float height = ScrollingText().CalculateHeight(text).y;
        Vector2 dims = new Vector2(width, height + heightPadding);
        GetComponentInChildren<WobbleDriver2>().OverrideDims(dims);
    }
}
