/*
 * Shows a developer news panel. On wake it picks the first news entry in array order whose
 * condition holds and writes that entry's header, body and image into its carousel rect. Each
 * entry pairs a shared news asset with its rect and a display condition. A carousel coroutine can
 * slide the three rects left by 700 units at a time, wrapping off-screen ones back to the right.
 * The buttons either close the panel to go on to the main menu or open the full text of the
 * current entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_DevNews : UI_Panel, IRecordInstance
{
	#region Declarations etc...
	public static UI_DevNews instance;

	public NewsItem[] newsItems;
	public ContainedText readMoreBtn;

	[Serializable]
	public class NewsItem
	{
		public UnityEngine.RectTransform carouselRt;
		public global::NewsItem ni;
		public NewsCondition condition;

		public GameObject prefabForNewsItem { get { return ni.prefabForNewsItem; } }
		public float imageOffset { get { return ni.imageOffset; } }

		public string GetHeader()
		{
			// The localization key is built from the asset's name, and the asset's header is
			// passed as the second argument.
			return TextObject.Create("UI_DevNews/newsItemHeader_" + ni.name, ni.header).ToString();
		}
    }

	public enum NewsCondition
	{
		none, festive, halloween, localizationExperimentalBuild, spring, halloweenAndSwitch, halloweenAndEGS, halloweenAndXbox, halloweenAndSteam
	}

	const int numberOfItemsInCarousel = 3;
	bool somethingMoving;

	public Prime31.ZestKit.EaseType ease;

	public float waitTime = 3f;
	public float transSpeed = 0.3f;

	/// <summary>
	/// Conditions with no case default to true, and halloweenAndSwitch always returns false.
	/// </summary>
	public bool ConditionMet(NewsCondition c)
    {
		switch (c)
		{
			case NewsCondition.spring:
				return GameManager.SpringDate();
			case NewsCondition.none:
				return true;

			case NewsCondition.festive:
				return GameManager.FestiveDate(false);

			case NewsCondition.halloween:
				return GameManager.HalloweenDate(false);

			case NewsCondition.localizationExperimentalBuild:
				return BuildProperties.experimental && GameManager.Date(false).Year == 2023 && GameManager.Date(false).Month <= 3;

			case NewsCondition.halloweenAndEGS:
				return BuildProperties.epic && GameManager.HalloweenDate(false);
			case NewsCondition.halloweenAndSteam:
				return BuildProperties.steam && (GameManager.HalloweenDate(false) || GameManager.Date(false).Year == 2023);
			case NewsCondition.halloweenAndSwitch:
				return false;
			case NewsCondition.halloweenAndXbox:
				return BuildProperties.xbox && GameManager.HalloweenDate(false);

			default:
				return true;
		}
	}

	public void RecordInstance()
    {
		instance = this;
    }

	#endregion

	#region Constructors etc...
	void Awake()
	{
		for (int i = 0; i < newsItems.Length; i++)
		{
			// Content and header are requested once for each entry before the current entry is
			// drawn.
			newsItems[i].ni.GetContent();
			newsItems[i].ni.GetHeader();
		}

		readMoreBtn.text = TextObject.Create("UI_DevNews/readMoreBtn", "Read the rest!").ToString();

		Draw(CurNewsItem());

	}

	/// <summary>
	/// Array order sets priority: the first entry whose condition holds wins, and null comes back
	/// when none does.
	/// </summary>
	public NewsItem CurNewsItem()
    {
		for(int i = 0; i <newsItems.Length; i++)
        {
			var c = newsItems[i].condition;
			if (ConditionMet(c)) return newsItems[i];
        }

		return null;
	}

	void Draw(NewsItem ni)
	{
		ni.carouselRt.Find("header").GetComponent<TMP_Text>().text = ni.GetHeader();
		ni.carouselRt.Find("body").GetComponent<TMP_Text>().text = ni.ni.GetContent();
		ni.carouselRt.Find("mask/image").GetComponent<Image>().sprite = ni.ni.image;

		RectTransform image = ni.carouselRt.Find("mask/image").transform as RectTransform;
		// Shifts the image up by the asset's offset, relative to its current position.
		image.anchoredPosition += Vector2.up * ni.imageOffset;
	}
	#endregion

	#region Mechinisms & Machinations...

	IEnumerator Carousel()
	{
		yield return new WaitForSecondsRealtime(5f);

		for (int j = 0; j < 1000; j++)
		{
			for (int i = 0; i < numberOfItemsInCarousel; i++)
			{
				StartCoroutine(Animating());

				Move(i);
			}

			yield return new WaitForSecondsRealtime(waitTime);
		}
	}

	IEnumerator Animating()
	{
		// Stays true for transSpeed seconds after each move starts.
		somethingMoving = true;
		yield return new WaitForSecondsRealtime(transSpeed);
		somethingMoving = false;
	}

	void Move(int index)
	{
		RectTransform rt = newsItems[index].carouselRt;
		Vector2 pos = rt.anchoredPosition;
		// For example, a rect at x = -700 jumps to 1400 and then tweens to 700, while one at 700
		// tweens to 0.
		if (pos.x < -600f)
		{
			pos.x = 1400f;
		}

		rt.anchoredPosition = pos;

		rt.ZKanchoredPositionTo(pos + Vector2.left * 700f, transSpeed).setEaseType(ease).start();

	}
	#endregion

	#region User Interactions ...
	public void Play()
	{
		BeginClose();
		NewMMController.MainMenuPanelsB();
	}

	public void OpenNewsItem()
	{
		// Opens the detail panel for the same entry that CurNewsItem picks.
		ManagerSingleton<UIManager>.I().GetPanel<UI_NewDevNews_NewsItem>().Init(CurNewsItem().prefabForNewsItem, CurNewsItem().ni, 28f);
	}

	#endregion
}
