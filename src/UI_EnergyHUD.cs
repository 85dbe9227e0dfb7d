/*
 * This HUD redraws the clock hand, day label, weather icon, energy and stamina meters and sleep
 * alerts every frame from GameManager. Awake sets the weather and hard-sets both meters. The
 * sleep-soon alert pops up once per day through a WorldManager flag, which is reset during the
 * no-sleep window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class UI_EnergyHUD : UI_Panel, IRecordInstance
{
	public static UI_EnergyHUD instance;//init
	public TMP_Text day;
	public Transform clockHand;
	public Image weather;
	public EnergyMeter energyMeterrr;
	public Sprite rainyNight;
	public Sprite rainyDay;
	public Sprite sunnyNight;
	public Sprite sunnyDay;
	public Sprite stormyNight;
	public Sprite stormyDay;
	
	public Sprite snowyDay;
	public Sprite snowyNight;
	
	public GameObject sleepSoonAlert;
	public GameObject sleepyAlert;
	public void RecordInstance() {
		instance = this;
	}
	public float timeOffset;
	/// <summary>
	/// Scales fonts by 1.3 and panel size by 130 for this HUD.
	/// </summary>
	public override float fontSizeScale {
		get {
			return 1.3f;
		}
	}
	public override int panelSizeScale {
		get {
			return 130;
		}
	}
	void Update() {
		// A day is 1440 ticks; while the game is not running, the stored time of day is used
		// instead. The fraction is reversed and offset before being turned into degrees. For
		// example, 360 ticks gives 0.25, then 0.75 and 270 degrees with no offset.
		float time = GameManager.I().ticksAsFloat / 1440f;
		if (!GameManager.I().gameRunning) {
			time = GameManager.I().timeOfDayInTicks * 1f;
			time /= 1440f;
		}
		time = (1 - time) + timeOffset;
		
		clockHand.transform.localEulerAngles = new Vector3(0, 0, 360 * time);
		DayIs(GameManager.I().day);
		
		WeatherIcon();
		
		EnergyMeter();
		StaminaMeter();
		
		bool sleepyNow = SleeperBed.SleepWindow_LateNight();
		// The drowsy alert shows in the late-night window only while the time of day is at most 60
		// ticks.
		if (sleepyNow && GameManager.I().timeOfDayInTicks > 60) sleepyNow = false;
		sleepyAlert.SetActive(sleepyNow);
		sleepSoonAlert.SetActive(SleeperBed.SleepSoon());
		
		if (SleeperBed.SleepSoon() && !WorldManager.I().alertedToday_sleepSoon) {
			WorldManager.I().alertedToday_sleepSoon = true;
			UIManager.I().GetPanel<UI_BetterLittleAlert>().Go(TextObject.Create("UI_HUD/energyAlert0", "Go to sleep soon so you won't be drowsy tomorrow").ToString());
		}
		
		if (SleeperBed.NoSleepWindow()) {
			WorldManager.I().alertedToday_sleepSoon = false;
		}
	}
	public static void CloseInstance() {
		if (instance != null) {
			instance.BeginClose();
		}
	}
	public void StaminaMeter (bool hardSet = false) {
		energyMeterrr.StaminaMeter(hardSet);
	}
	public void EnergyMeter(bool hardSet = false) {
		energyMeterrr.Refresh(hardSet);
	}
	/// <summary>
	/// Each weather tag has a day and a night sprite; any tag not listed uses the sunny pair.
	/// </summary>
	void WeatherIcon() {
		bool it = GameManager.I().IsNight();
		switch (GameManager.I().todayTag) {
			case GameManager.DayTag.rainy:
				weather.sprite = it ? rainyNight : rainyDay;
			break;
			case GameManager.DayTag.stormy:
				weather.sprite = it ? stormyNight : stormyDay;
			break;
			case GameManager.DayTag.snowy:
				weather.sprite = it ? snowyNight : snowyDay;
			break;
			default:
				weather.sprite = it ? sunnyNight : sunnyDay;
			break;
		}
	}
	void Awake() {
		WeatherIcon();
		StaminaMeter(true);
		EnergyMeter(true);
	}
	public void DayIs(int d) {
		day.text = HelperMonkey.DayToString(d);
	}
}
