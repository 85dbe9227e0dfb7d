/*
 * HUD clock updated every frame. It rotates the hand by the fraction of the day elapsed and shows
 * the day label and a weather sprite chosen by day tag and night. It also toggles two sleep alerts
 * from SleeperBed's windows. A one-time sleep-soon popup uses WorldManager's
 * alertedToday_sleepSoon flag. This class sets that flag when the popup fires and clears it
 * whenever NoSleepWindow returns true.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModularClock : MonoBehaviour
{
    public TMP_Text day;

    public Transform clockHand;

    public Image weather;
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

    public float timeOffset;
    void Update()
    {
        // 1440 ticks make a day here, so 720 ticks gives 0.5. While the game isn't running,
        // timeOfDayInTicks is used instead of ticksAsFloat.
        var a = ServiceSingleton<GameManager>.I().ticksAsFloat / 1440;
        if (!ServiceSingleton<GameManager>.I().gameRunning)
        {
            a = ServiceSingleton<GameManager>.I().timeOfDayInTicks;
            a *= 1f;
            a /= 1440;
        }
        
        // Inverted so the Z angle falls as the day advances. With offset 0, a quarter day gives
        // 0.75 × 360 = 270 degrees.
        a = 1 - a + timeOffset;
        clockHand.transform.localEulerAngles = new Vector3(0f, 0f, 360f * (a));
        DayIs(ServiceSingleton<GameManager>.I().day);

        WeatherIcon();


        var ssbefore = SleeperBed.SleepWindow_LateNight();
        // The late-night alert only shows during the first 60 ticks of the day, even while the
        // late-night window is still open.
        if (ssbefore && ServiceSingleton<GameManager>.I().timeOfDayInTicks > 60)
        {
            ssbefore = false;
        }

        sleepyAlert.SetActive(ssbefore);

        sleepSoonAlert.SetActive(SleeperBed.SleepSoon());

        // The flag stops the popup from repeating every frame; it re-arms only after NoSleepWindow
        // returns true.
        if(SleeperBed.SleepSoon()&& !ManagerSingleton<WorldManager>.I().alertedToday_sleepSoon)
        {
            ManagerSingleton<WorldManager>.I().alertedToday_sleepSoon = true;
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(TextObject.Create("UI_HUD/energyAlert0", "Go to sleep soon so you won't be drowsy tomorrow").ToString(), 100, "", 3,5); // hp gain stat id is hard coded sorry not sorry
        }

        if(SleeperBed.NoSleepWindow())
        {
            ManagerSingleton<WorldManager>.I().alertedToday_sleepSoon = false;
        }


    }

    void WeatherIcon()
    {
        bool a = ServiceSingleton<GameManager>.I().IsNight();
        switch (ServiceSingleton<GameManager>.I().todayTag)
        {
            case GameManager.DayTag.rainy:
                weather.sprite = (a ? rainyNight : rainyDay);
                break;
            case GameManager.DayTag.stormy:
                weather.sprite = (a ? stormyNight : stormyDay);
                break;
            case GameManager.DayTag.snowy:
                weather.sprite = (a ? snowyNight : snowyDay);
                break;
            // Any day tag other than rainy, stormy or snowy uses the sunny sprites.
            default:
                weather.sprite = (a ? sunnyNight : sunnyDay);
                break;
        }
    }

    void Awake()
    {
        // Sets the icon before the first Update runs.
        WeatherIcon();
    }

    public void DayIs(int d)
    {
        day.text = HelperMonkey.DayToString(d);
    }
}
