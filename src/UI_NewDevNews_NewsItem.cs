/*
 * Panel that shows one dev news entry. It instantiates the given prefab under instanceHere and
 * fills its optional header, txt and img children from a NewsItem, applying one font size to both
 * texts. RecordInstance stores the static instance.
 */
using UnityEngine;

public class UI_NewDevNews_NewsItem : UI_Panel, IRecordInstance
{
    public static UI_NewDevNews_NewsItem instance;
    public Transform instanceHere;

    public void RecordInstance () {
        instance = this;
    }

	internal void Init (GameObject prefabForNewsItem, NewsItem ni, float fontSize) {
        // Each Init call adds another copy under instanceHere; nothing here removes earlier ones.
        GameObject newsItem = Instantiate(prefabForNewsItem, instanceHere);
        Transform header = newsItem.transform.Find("header");
        Transform txt = newsItem.transform.Find("txt");
        Transform img = newsItem.transform.Find("img");

        if (header != null) {
            header.GetComponent<TMPro.TMP_Text>().text = ni.GetHeader();
            header.GetComponent<TMPro.TMP_Text>().fontSize = fontSize;
        }

        if (txt != null) {
            txt.GetComponent<TMPro.TMP_Text>().text = ni.GetContent();
            txt.GetComponent<TMPro.TMP_Text>().fontSize = fontSize;
        }

        if (img != null) {
            img.GetComponent<UnityEngine.UI.Image>().sprite = ni.image;
        }
    }
}
