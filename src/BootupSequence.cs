/*
 * Plays a scrolling boot log. On Start it localizes the inspector entries once, expands each entry
 * flagged for percentages into several copies with rising random percentages appended, and stores
 * the result in finalEntries. A coroutine then walks that array. For each entry it clones the
 * hidden template line, sets its text and color, scrolls to the bottom, and waits the entry's time
 * in real seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BootupSequence : MonoBehaviour
{
    [System.Serializable]
    public class StringEntry
    {
        public bool translated;
        public string entryText = "Empty";
        public float entryTime = 0.2f;
        public Color entryColor = Color.white;
        public bool addPercentage;
        public int numOfPercentEntries;

        /// <summary>
        /// Copies are built from entries that are already localized, so the copy is marked
        /// translated straight away.
        /// </summary>
        public StringEntry(StringEntry newEntry)
        {
            translated = true;
            entryText = newEntry.entryText;
            entryTime = newEntry.entryTime;
            entryColor = newEntry.entryColor;
            addPercentage = newEntry.addPercentage;
            numOfPercentEntries = newEntry.numOfPercentEntries;
        }
    }
    public GameObject bootupObject;
    public StringEntry[] bootupEntries;

    ScrollRect scrollRect;

    StringEntry[] finalEntries;

    void Start()
    {
        LocalizeEntries();
        // The template is hidden so only its clones, activated one by one in BootUp, appear.
        bootupObject.SetActive(false);
        scrollRect = GetComponent<ScrollRect>();

        List<StringEntry> entries = new List<StringEntry>();

        foreach (StringEntry bootupEntry in bootupEntries)
        {
            if (!bootupEntry.addPercentage)
            {
                entries.Add(bootupEntry);
            }
            else
            {
                // With numOfPercentEntries 4 this is 25, so copy i gets a random value between
                // 25·i and 25·(i+1), e.g. 50–75 for i = 2, and the percentages climb. With 0 the
                // loop never runs and the entry adds no lines.
                float percentDig = 100f / bootupEntry.numOfPercentEntries;

                for (int i = 0; i < bootupEntry.numOfPercentEntries; i++)
                {
                    StringEntry newEntry = new StringEntry(bootupEntry);

                    // The format "##0.0" gives at least one whole digit and one decimal, e.g.
                    // "7.3" or "42.0".
                    newEntry.entryText += (UnityEngine.Random.Range(i * percentDig,(i+1) * percentDig)).ToString("##0.0") + "%";

                    entries.Add(newEntry);
                }
            }
        }

        finalEntries = entries.ToArray();
        StartCoroutine(BootUp());
    }
    void LocalizeEntries()
    {
        if (bootupEntries != null)
        {
            for (int i = 0; i < bootupEntries.Length; i++)
            {
                if (!bootupEntries[i].translated)
                {
                    // The key is built from the GameObject name and the array index, so reordering
                    // entries or renaming the object changes which key each entry uses.
                    bootupEntries[i].entryText = TextObject.Create("UI_TerminalSequence/bs_" + gameObject.name + "_entryText_bootup_" + i, bootupEntries[i].entryText, "");
                    bootupEntries[i].translated = true;
                }
            }
        }
    }
    IEnumerator BootUp()
    {
        foreach (StringEntry bootupSequenceEntry in finalEntries)
        {
            GameObject bootupSeqTextObject = Instantiate(bootupObject, transform);
            bootupSeqTextObject.SetActive(true);

            TMP_Text bootupSeqText = bootupSeqTextObject.GetComponent<TMP_Text>();

            bootupSeqText.text = bootupSequenceEntry.entryText;
            bootupSeqText.color = bootupSequenceEntry.entryColor;

            // The canvas layout is rebuilt first, so the new line is counted before the scroll
            // position is set. A value of 0 pins the view to the bottom.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 0f;

            // Realtime waits keep the log running even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(bootupSequenceEntry.entryTime);
        }
    }
}
