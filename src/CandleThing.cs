/*
 * Lights a row of candles during an eight-day yearly window read from the game's date. Update
 * calls Tick every 0.1 s; Tick shows the holder s and the candles c only inside the window and, at
 * night, lights one more candle for each day. BEDates turns a per-year start month and day into
 * the window, and Apply writes the lit pattern through Toggle, which switches each object's first
 * child.
 */
using System;
using UnityEngine;

public class CandleThing : MonoBehaviour
{
	private float lastTick;

	public GameObject s;

	public GameObject[] c;

	private bool[] cToggle;

	private void Start()
	{
	}

	private void Update()
	{
		if (Time.time > lastTick + 0.1f)
		{
			lastTick = Time.time;
			Tick();
		}
	}

	private void Tick()
	{
		DateTime currentDate = GameManager.Date(false);
		bool candleSeason = CandleDate(currentDate);
		if (candleSeason)
		{
			int day = this.Num(currentDate);
			// Outside the night hours, or for a day number out of range, -1 turns every flame off
			// while the objects themselves stay visible.
			if (day <= 0 || day > 8 || !this.IsNight())
			{
				day = -1;
			}
			this.Apply(day);
		}
		s.SetActive(candleSeason);
		foreach (GameObject candle in c)
		{
			candle.SetActive(candleSeason);
		}
	}

	private bool IsNight()
	{
		// Night spans the wrap of the day's tick count: above 1230 or below 300.
		return ServiceSingleton<GameManager>.I().timeOfDayInTicks > 1230f || ServiceSingleton<GameManager>.I().timeOfDayInTicks < 300f;
	}

	private void Apply(int litCount)
	{
		// Slots 0 to 7 hold candle states and slot 8 holds the state of s.
		if (cToggle == null || cToggle.Length != 9)
		{
			cToggle = new bool[9];
		}
		if (litCount == -1)
		{
			cToggle[8] = false;
			for (int i = 0; i < c.Length; i++)
			{
				cToggle[i] = false;
			}
		}
		else
		{
			cToggle[8] = true;
			for (int j = 0; j < c.Length; j++)
			{
				cToggle[j] = false;
			}
			for (int k = 0; k < litCount; k++)
			{
				cToggle[k] = true;
			}
		}
		for (int l = 0; l < c.Length; l++)
		{
			Toggle(c[l], cToggle[l]);
		}
		Toggle(s, cToggle[8]);
	}

	private void Toggle(GameObject s, bool v)
	{
		s.transform.GetChild(0).gameObject.SetActive(v);
	}

	private bool CandleDate(DateTime d)
	{
		DateTime[] span = this.BEDates(d);
		if (span.Length != 2)
		{
			return false;
		}
		return d >= span[0] && d < span[1];
	}

	private int Num(DateTime d)
	{
		// Days are counted from 17:00 on the start date: 23 hours after the start gives 0.96 and
		// day 1, while exactly 24 hours gives day 2.
		return Mathf.FloorToInt((float)(d - this.BEDates(d)[0]).TotalDays + 1f);
	}

	private DateTime[] BEDates(DateTime d)
	{
		int year = d.Year;
		// A January date belongs to a window that began in the previous December, so it uses the
		// previous year's start.
		if (d.Month == 1)
		{
			year--;
		}
		int[] start = this.CandleInit(year);
		if (start.Length != 2)
		{
			return new DateTime[0];
		}
		return new DateTime[]
		{
			new DateTime(year, start[0], start[1], 17, 0, 0),
			new DateTime(year, start[0], start[1], 17, 0, 0).AddDays(8.0)
		};
	}

	private int[] CandleInit(int year)
	{
		// Years earlier than the table reuse its first entry; years past it fall to the empty
		// default, and CandleDate then reports false.
		if (year < 2023)
		{
			return new int[]{ 12, 7 };
		}
		switch (year)
		{
			case 2023:
				return new int[]{ 12, 7 };
			case 2024:
				return new int[]{ 12, 25 };
			case 2025:
				return new int[]{ 12, 14 };
			case 2026:
				return new int[]{ 12, 4 };
			case 2027:
				return new int[]{ 12, 24 };
			case 2028:
				return new int[]{ 12, 12 };
			case 2029:
				return new int[]{ 12, 1 };
			case 2030:
				return new int[]{ 12, 20 };
			case 2031:
				return new int[]{ 12, 9 };
			case 2032:
				return new int[]{ 11, 27 };
			case 2033:
				return new int[]{ 12, 16 };
			default:
				return new int[0];
		}
	}
}
