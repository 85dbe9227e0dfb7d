/*
 * Plays an intro animation for a logo panel: Start sets the seven letter transforms and the
 * background transforms to zero scale, then runs two coroutines that grow them one after another.
 * Init places the logo group, sets its pulse scale and, only for the main menu, turns on the
 * seasonal section with a language-matched image and a countdown text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;
using LaundryBear.PlatformServices;
using TMPro;
using UnityEngine.UI;

public class UI_AnimatedLogo : UI_Panel, IRecordInstance
{
	public static UI_AnimatedLogo instance;
	
	public RectTransform logoGrp;
	public Transform o1;
	public Transform o2;
	public Transform b;
	public Transform l;
	public Transform e;
	public Transform t;
	public Transform s;
	public Transform[] bgs;

	public float time;
	public float time2;

	public EaseType easetype;
	public EaseType easetype2;

	public TMP_Text halloweenDate;
	public GameObject halloweenSection;
	public GameObject halloweenLog_en;
	public GameObject halloweenLog_lat;

	public void RecordInstance()
	{
		// Lets the static calls below reach the live panel.
		instance = this;
	}

	public static void CloseIfInstanced()
	{
		if(instance == null)
		{
			return;
		}

		// Skips a panel that is already closing so that BeginClose is not started twice.
		if(instance.closing)
		{
			return;
		}

		instance.BeginClose ();
	}

	// Use this for initialization
	void Start () 
	{
		// Zero scale hides every piece until its tween grows it.
		o1.transform.localScale = Vector3.zero;
		o2.transform.localScale = Vector3.zero;
		b.transform.localScale = Vector3.zero;
		l.transform.localScale = Vector3.zero;
		e.transform.localScale = Vector3.zero;
		t.transform.localScale = Vector3.zero;
		s.transform.localScale = Vector3.zero;
	
		foreach(var i in bgs)
		{
			i.transform.localScale = Vector3.zero;
		}

		StartCoroutine (AnimateBGs());
		StartCoroutine (Animate());
	}

	public void Init(Vector2 anchoredPosition, float scale = 0.52f, bool forMainMenu = false)
	{
		logoGrp.anchoredPosition = anchoredPosition;

		var anim = logoGrp.GetComponent<SinScaleAnimate>();
		// The scale is written into the SinScaleAnimate offset, so the pulse runs around this
		// size.
		anim.offset = scale;

		if(forMainMenu == false)
		{
			// The null check applies only here; the main-menu branch expects all the seasonal
			// objects to be assigned.
			if(halloweenSection != null)
			{
				halloweenSection.SetActive(false);
			}
		}
		else
		{
			halloweenSection.SetActive(GameManager.HalloweenDate(false));
			halloweenLog_en.SetActive(MetaManager.lang == LocalizedGroup.Language.en);
			halloweenLog_lat.SetActive(MetaManager.lang == LocalizedGroup.Language.es ||
			                           MetaManager.lang == LocalizedGroup.Language.de ||
			                           MetaManager.lang == LocalizedGroup.Language.fr);

			// TimeSpan.Days keeps whole days only, so 2 days 20 hours left shows as 2.
			int daysUntilHalloweenEnds = (GameManager.HalloweenEndDate() - GameManager.Date(false)).Days;

			halloweenDate.text = TextObject.Create("UI_Misc/timedEventTimer", "ends in {0} days", "")
				.ToString(daysUntilHalloweenEnds.ToString());
		}
	}

	IEnumerator Animate()
	{
		// Each tween lasts time but the next one starts after time2, so with time 0.5 and time2
		// 0.1 several letters grow at once; realtime waits and time-scale independence keep it
		// running while the game is paused.
		o1.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		o2.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		b.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		l.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		e.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		t.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);

		s.transform.ZKlocalScaleTo(Vector3.one, time).setEaseType(easetype).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(time2);
	}

	IEnumerator AnimateBGs()
	{
		foreach(var i in bgs)
		{
			// The backgrounds grow to 1.25 rather than 1, using the same time2 stagger as the
			// letters.
			i.transform.ZKlocalScaleTo(Vector3.one * 1.25f, time).setEaseType(easetype2).setIsTimeScaleIndependent().start();

			yield return new WaitForSecondsRealtime(time2);
		}
	}
}
