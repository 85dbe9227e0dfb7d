using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one day's tournament: three battle slots, the opponents for them and six generated
/// ooblets. Get() keeps one instance on WorldManager and rebuilds it whenever isNotNull is false.
/// </summary>
[Serializable]
public class Tournament : SaveableClass
{
	[SerializeField]
	public bool isNotNull;
	/// <summary>
	/// One slot per battle: -1 means not yet fought, 1 means won and 0 means lost, as written by
	/// ReturnedFromBattle.
	/// </summary>
	[SerializeField]
	public int[] state;
	[SerializeField]
	public NPCName[] battleWhom;
	[SerializeField]
	public bool lostABattle;
	[SerializeField]
	public OobletStats[] ooblets;

	public List<NPCName> FindNPCsWhoCanBeInTournament()
	{
		var tournamentCompetitors = new List<NPCName>();
		// Casts each index from 0 to the name count minus one to NPCName, so it treats the enum's
		// values as running from zero without gaps.
		for (var i = 0; i < Enum.GetNames(typeof(NPCName)).Length; i++)
		{
			var npc = (NPCName)i;
			var npcStatus = NPCStatus.Get(npc);
			if (npcStatus != null && npcStatus.canDanceBarn)
			{
				tournamentCompetitors.Add((NPCName)i);
			}
		}
		return tournamentCompetitors;
	}

	/// <summary>
	/// Both calls fill the shared seven-day lists first. Index 0 is the current day, because NewDay
	/// drops the front entry each day.
	/// </summary>
	public static OobletsItem GrandPrize (int tournamentIndex)
	{
		ValidatePrizes();
		GetSchedule();
		return WorldManager.I().tournamentPrizes_New[tournamentIndex];
	}

	private static void ValidatePrizes()
	{
		if (WorldManager.I().tournamentPrizes_New == null || WorldManager.I().tournamentPrizes_New.Count == 0)
		{
			WorldManager.I().tournamentPrizes_New = new List<OobletsItem>();
		}

		// Fills the list up to seven entries. The seed is the list count plus the current day. For
		// example, count 2 on day 10 gives 12, and RandomPrize takes 12 % 7 = 5. A prize that
		// throws is logged, and null is added so the loop still ends.
		while (WorldManager.I().tournamentPrizes_New.Count < 7)
		{
			OobletsItem newRandomPrize = null;
			try
			{
				newRandomPrize = RandomPrize(WorldManager.I().tournamentPrizes_New.Count + GameManager.I().day);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			WorldManager.I().tournamentPrizes_New.Add(newRandomPrize);
		}
	}

	public void Init()
	{
		state = new int[3];
		for (var i = 0; i < state.Length; i++)
		{
			state[i] = -1;
		}

		var npcs = FindNPCsWhoCanBeInTournament();
		// The first three NPCs of the shuffled list become the opponents. At least three eligible
		// NPCs are needed, or npcs[i] throws.
		HelperMonkey.RandomizeList(npcs);
		battleWhom = new NPCName[state.Length];
		for (var i = 0; i < battleWhom.Length; i++)
		{
			battleWhom[i] = npcs[i];
		}

		ooblets = new OobletStats[6];
		for (var i = 0; i < ooblets.Length; i++)
		{
			ooblets[i] = new BattleTestHelper.OobletTemplateHelper().RandForTournament().GetStats(false);
		}

		isNotNull = true;
	}

	/// <summary>
	/// Reads the shared instance from Get() and returns the first unfought slot, or -1 when all
	/// three are decided.
	/// </summary>
	public int NextBattle ()
	{
		var nextBattle = -1;
		var tournament = Get();
		for (var i = 0; i < tournament.state.Length; i++)
		{
			if (tournament.state[i] == -1)
			{
				nextBattle = i;
				break;
			}
		}
		return nextBattle;
	}

	public static Tournament Get()
	{
		if (WorldManager.I().todaysTournament == null || !WorldManager.I().todaysTournament.isNotNull)
		{
			WorldManager.I().todaysTournament = new Tournament();
			WorldManager.I().todaysTournament.Init();
		}
		return WorldManager.I().todaysTournament;
	}

	public static PlayStyle[] GetSchedule()
	{
		if (WorldManager.I().tournamentPlayStyles == null || WorldManager.I().tournamentPlayStyles.Length == 0)
		{
			WorldManager.I().tournamentPlayStyles = new PlayStyle[7];

			for (int i = 0; i < WorldManager.I().tournamentPlayStyles.Length; i++)
			{
				// Random.Range with int bounds excludes the upper bound, so every PlayStyle value
				// can be picked.
				WorldManager.I().tournamentPlayStyles[i] = (PlayStyle)UnityEngine.Random.Range(0, Enum.GetNames(typeof(PlayStyle)).Length);
			}
		}
		ValidatePrizes();
		return WorldManager.I().tournamentPlayStyles;
	}

	private static OobletsItem RandomPrize (int d)
	{
		var index = d % 7;

		OobletsItem prize = null;
		switch (index)
		{
		case 0: { prize = FullItemLibrary.Get().GetItemByUUID("ddee309ad10bc4e13bd7e91d29b6ad90"); } break;
		case 1: { prize = FullItemLibrary.Get().GetItemByUUID("f923306c9c74bf44bb303b3a5029e1a7"); } break;
		case 2: { prize = ItemLibrary.Get().RandomRecipeForTournament(WorldManager.I().tournamentPrizes_New); } break;
		case 3: { prize = ItemLibrary.Get().oobsidian; } break;
		case 4:
			var box00 = "c564f35d3dbf2ab4f99c793328d19f96";
			var box10 = "0d0597f6c9ca26c4c962147cf962416d";
			var box40 = "7331c659ec458e84da990413c976821b";
			var box80 = "34ad5111605497c43aed48a19ad09e8b";
			// Weighted pick from 11 entries: box00 6/11, box10 2/11, box40 2/11, box80 1/11.
			var uuids = new string [] {
				box00, box00, box00, box00, box00, box00,
				box10, box10,
				box40, box40,
				box80 };
			var uuid = uuids[UnityEngine.Random.Range(0,uuids.Length)];
			prize = FullItemLibrary.Get().GetItemByUUID(uuid);
			break;
		case 5: { prize = FullItemLibrary.Get().GetItemByUUID("37591f8f8ce3ee0478be7184ce2ffc26"); } break;
		case 6: { prize = ItemLibrary.Get().RandomClothingForTournament(WorldManager.I().tournamentPrizes_New); } break;
		}

		if (prize == null)
		{
			// A lookup that returns null is retried with a random index from 0 to 6.
			return RandomPrize(UnityEngine.Random.Range(0,7));
		} else
		{
			return prize;
		}
	}

	public static void NewDay ()
	{
		// Clearing this makes the next Get() build a fresh tournament.
		WorldManager.I().todaysTournament = null;

		// GetSchedule also tops up the prize list to seven, so RemoveAt(0) below has an entry to
		// drop. Both lists shift by one day, and a new entry is appended at the end.
		var s = GetSchedule();
		s = HelperMonkey.RemoveFromArray(s, 0);
		s = HelperMonkey.NewPushToArray(s, (PlayStyle)UnityEngine.Random.Range(0, Enum.GetNames(typeof(PlayStyle)).Length));

		WorldManager.I().tournamentPlayStyles = s;

		WorldManager.I().tournamentPrizes_New.RemoveAt(0);
		WorldManager.I().tournamentPrizes_New.Add(RandomPrize(WorldManager.I().tournamentPrizes_New.Count + GameManager.I().day));
	}

	public static void ReturnedFromBattle (BattlePlan.BattleType typeOfBattle, bool won)
	{
		if (typeOfBattle != BattlePlan.BattleType.tournament)
			return;

		if (!won) Get().lostABattle = true;

		// Records the result in the first slot still at -1.
		Get().state[Get().NextBattle()] = won ? 1 : 0;
	}

	public enum PlayStyle
	{
		defaultPlay,
		signaturesOnly,
		allMovesFree
	}

	#region Saveable Class

	public int savedIndex
	{
		get; set;
	}

	public bool isSaved
	{
		get; set;
	}

	public bool isImportantInstance
	{
		get
		{
			// Always true for this class.
			return true;
		}
	}

	public void Save(OobSave.NewSaveManager saveManager)
	{
		var save = new OobSave.Tournament_Save();
		save.Save(saveManager, this);
	}

	#endregion
}
