/*
 * Types a list of text entries onto the screen one character at a time. Each entry goes into its
 * own activated clone of bootupObject, as a colored rich-text span followed by a white underscore
 * cursor, and the same string is copied to a shadow text child. Start localizes the entries and
 * hides the template before the BootUp coroutine runs. After each line the cursor blinks for that
 * entry's delay, and earlier lines lose their cursor. Once every entry is typed, sequenceDone is
 * raised and the last line's cursor blinks until the coroutine is stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TerminalSequence : MonoBehaviour
{
    [Serializable]
    public class StringEntry
    {
        public bool translated;
        public string entryText = "Empty";
        /// <summary>
        /// Pause after the entry is typed, spent as whole blinks of blinkSpeed plus the remainder;
        /// with 0.25 and blinkSpeed 0.1 that is 2 blinks and then a 0.05 second wait.
        /// </summary>
        public float entryNextrDelay = .2f;
        public Color entryColor = Color.white;
    }

    public GameObject bootupObject;
    public StringEntry[] bootupEntries;
    public bool includeOtherEntries;
    public StringEntry[] otherEntries;
    public float typeSpeed = 0.1f;
    public float blinkSpeed = 0.1f;
    ScrollRect scrollRect;
    StringEntry[] finalEntries = null;

    /// <summary>
    /// Cursor suffix: it closes the entry's color span, then draws a white underscore;
    /// BlinkDashChar removes or appends exactly this string to toggle the cursor.
    /// </summary>
    const string whiteDash = "</color><color=white>_</color>";

    public delegate void DoThis();

    public event DoThis sequenceDone;

    // Start is called before the first frame update
    void Start()
    {
        LocalizeEntries();
        bootupObject.SetActive(false);
        scrollRect = GetComponent<ScrollRect>();
        StartCoroutine(BootUp());
    }

    void LocalizeEntries()
    {
        for (int i = 0; i < bootupEntries.Length; i++)
        {
            if (!bootupEntries[i].translated)
            {
                // The key combines the GameObject name and the index, so two sequences with the
                // same object name share keys; the translated flag keeps a second call from
                // passing already-replaced text as the default.
                bootupEntries[i].entryText = TextObject.Create("UI_TerminalSequence/" + gameObject.name + "_entryText_bootup_" + i,bootupEntries[i].entryText);
                bootupEntries[i].translated = true;
            }
        }

        for (int i = 0; i < otherEntries.Length; i++)
        {
            if (!otherEntries[i].translated)
            {
                otherEntries[i].entryText = TextObject.Create("UI_TerminalSequence/" + gameObject.name + "_entryText_other_" + i, otherEntries[i].entryText);
                otherEntries[i].translated = true;
            }
        }

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator BootUp()
    {
        TMP_Text textComponent = null;
        TMP_Text bgTextComponent = null;

        // Bootup entries always come first; other entries follow only when includeOtherEntries is
        // set.
        List<StringEntry> allEntries = new List<StringEntry>(bootupEntries);
        
        if (includeOtherEntries)
        {
            allEntries.AddRange(new List<StringEntry>(otherEntries));
        }
    
        for (int j = 0; j < allEntries.Count; j++)
        {
            GameObject go = Instantiate(bootupObject, transform);
            go.SetActive(true);
            textComponent = go.GetComponent<TMP_Text>();
            // Each clone must have a child named bootupEntryShadow with a TMP_Text, which always
            // mirrors the main text.
            bgTextComponent = go.transform.Find("bootupEntryShadow").GetComponent<TMP_Text>();
            string textColorString = "<color=#" + ColorUtility.ToHtmlStringRGBA(allEntries[j].entryColor) + ">";
            textComponent.text = whiteDash;
            bgTextComponent.text = textComponent.text;
            string fullString = "";
            for (int i = 0; i < allEntries[j].entryText.Length; i++)
            {
                // Realtime waits keep typing going while Time.timeScale is zero; the wait comes
                // before each character, so an empty entry shows only the cursor.
                yield return new WaitForSecondsRealtime(typeSpeed);
                fullString += allEntries[j].entryText[i];
                textComponent.text = textColorString + fullString + whiteDash;
                bgTextComponent.text = textComponent.text;
                AudioManager.I().PlaySequence(AudioLibrary.Get().terminalBeep);
            }

            int blinkCount = Mathf.FloorToInt(allEntries[j].entryNextrDelay / blinkSpeed);
            bool lineBlink = true;
            // lineBlink starts true, so the first blink removes the cursor and the next one puts
            // it back.
            for (int i = 0; i < blinkCount; i++)
            {
                yield return new WaitForSecondsRealtime(blinkSpeed);
                BlinkDashChar(textComponent, bgTextComponent, lineBlink);
                lineBlink = !lineBlink;
            }
            yield return new WaitForSecondsRealtime(allEntries[j].entryNextrDelay - (blinkSpeed * blinkCount));
            // An even number of blinks leaves the cursor showing, so it is removed here and only
            // the line still being written keeps one; the final entry keeps it for the endless
            // blink.
            if (lineBlink && j + 1 < allEntries.Count)
            {
                BlinkDashChar(textComponent, bgTextComponent, true);
            } 
        }

        if (sequenceDone != null)
        {
            sequenceDone();
        }
        // Starts true when the last line still shows the cursor, so the first toggle hides it and
        // removing and appending alternate from there.
        bool endBlink = textComponent == null || textComponent.text.Contains(whiteDash);
        while (true)
        {
            yield return new WaitForSecondsRealtime(blinkSpeed);
            BlinkDashChar(textComponent, bgTextComponent, endBlink);
            endBlink = !endBlink;
        }
    }

    /// <summary>
    /// With blinkOn true the text must contain whiteDash, since IndexOf returns -1 otherwise and
    /// Remove throws; with false another cursor is appended even if one is already there.
    /// </summary>
    public void BlinkDashChar(TMP_Text textComponent, TMP_Text bgTextComponent, bool blinkOn)
    {
        if (blinkOn)
        {
            int dashIndex = textComponent.text.IndexOf(whiteDash);
            textComponent.text = textComponent.text.Remove(dashIndex, whiteDash.Length);

        }
        else
        {
            textComponent.text = textComponent.text + whiteDash;
        }
        bgTextComponent.text = textComponent.text;
    }
}
