/*
 * Highlights the tab of the open grumboire page. PageUpdate goes through every page in UILibrary's
 * grumboirePages and places, tints and scales the tab at the same index, depending on whether that
 * page is the one given. The matching tab is also passed to HelperMonkey's PopThis.
 */
using UnityEngine;
using TMPro;

public class GrumboireTabs : MonoBehaviour
{
	public Transform[] tabs;
	public TMP_Text[] texts;

	public Color[] colors;
	public float[] scale;
	public float scale2;

	public float xOffset;
	public float yOffset;
	public float zOffset;

	/// <summary>
	/// Holds the last drawn page as an int, so calling again with the same page returns before
	/// anything is moved or recoloured.
	/// </summary>
	int currentPage = -1;
	public void PageUpdate(UILibrary.GrumboirePage page)
	{
		if ((int)page == currentPage) return;
		currentPage = (int)page;

		// tabs, texts and the two-entry colors and scale arrays are indexed by page position, so
		// tabs and texts need at least as many entries as grumboirePages.
		for (int i = 0; i < UILibrary.Get().grumboirePages.Length; i++)
		{
			bool isPage = false;
			if (UILibrary.Get().grumboirePages[i] == page) isPage = true;

			// Each tab steps out by (i+1) times each offset, and only the selected tab drops its y
			// offset to 0; for example, an unselected third tab (i=2) sits at 3*yOffset.
			tabs[i].transform.localPosition = new Vector3((i+1)*xOffset, isPage ? 0f : (i+1)*yOffset, (i+1)*zOffset);
			texts[i].color = colors[isPage?0:1];
			tabs[i].localScale = Vector3.one * scale2 * scale[isPage?0:1];
			if (isPage) HelperMonkey.I().PopThis(tabs[i] as RectTransform);
		}
	}
}
