/*
 * News entry asset whose header and content are looked up by localization keys built from the
 * asset's name.
 */
using UnityEngine;

public class NewsItem : ScriptableObject
{
	public string header;

	public RectTransform carouselRt;

	public GameObject prefabForNewsItem;

	[TextArea(10, 100)]
	public string content;

	public Sprite image;

	public float imageOffset;

	public string GetHeader()
	{
		return (string)TextObject.Create("UI_DevNews/newsItemHeader_" + name, header);
	}

	public string GetContent()
	{
		TextObject textObject = TextObject.Create("UI_DevNews/newsItemContent_" + name, content);
		// Untranslated content for the current language yields an empty string instead of the
		// default text; translated text gets two highlight passes.
		if (!textObject.IsTranslated(MetaManager.lang))
		{
			return "";
		}
		return GraphicsLibrary.Highlight_Col(GraphicsLibrary.Highlight_Col((string)textObject, "#000000", "hl1"), "#FF4800", "hl");
	}
}
