/*
 * Per-species record of the player's ooblets: which rarities they have owned, how many they have
 * logged, and whether the species was ever seen in the world. Statistics owns the records. The
 * static helpers look records up by species and treat a missing record as never owned or seen.
 */
using System;
using System.Collections.Generic;
using OobSave;

namespace Stats
{
	[Serializable]
	public class LoggedOoblet : SaveableClass
	{
		public static void Seen(OobletStats stats)
		{
			// Sightings while a modal is open or outside the normal game state are ignored
			// entirely, so they neither raise the alert nor set the seen flag.
			if (ManagerSingleton<UIManager>.I().modalOpen)
			{
				return;
			}
			if (!ServiceSingleton<GameManager>.I().InNormalState())
			{
				return;
			}
			LoggedOoblet loggedOoblet = ManagerSingleton<Statistics>.I().GetLoggedOoblet(stats.oobletType.species, true);
			// The alert and sound fire only on the first sighting of a species; later calls just
			// set the flag again.
			if (!loggedOoblet.everSeenInWorld)
			{
				string breaks = TextObject.Create("UI_misc/oobletSpotted", "New ooblet spotted: [hl]{0}[/hl]", "").ToString(new string[]
				{
					stats.oobletType.visualName_obj
				});
				breaks = GraphicsLibrary.Highlight(breaks);
				ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>(null, 0, -1).Go(breaks, 100f, "", 4, 20f, null, false);
				ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().newOobletSeen);
			}
			loggedOoblet.everSeenInWorld = true;
		}

		public static bool OobletHasOwned(OobletSpecies species)
		{
			LoggedOoblet loggedOoblet = ManagerSingleton<Statistics>.I().GetLoggedOoblet(species, false);
			// A record can exist with a zero count, for example one created by a sighting, so the
			// count is checked as well.
			return loggedOoblet != null && loggedOoblet.totalCount != 0;
		}

		public bool RarityHasOwned(OobletStats stats)
		{
			return this.rarities != null && this.rarities.Contains(stats.rarity);
		}

		public static bool OobletHasResearched(OobletStats stats)
		{
			return WorldManager.ResearchOoblet.OobletHasBeenResearched(stats);
		}

		public static bool OobletWasSeen(OobletSpecies species)
		{
			LoggedOoblet loggedOoblet = ManagerSingleton<Statistics>.I().GetLoggedOoblet(species, false);
			return loggedOoblet != null && loggedOoblet.everSeenInWorld;
		}

		public int savedIndex { get; set; }

		public bool isSaved { get; set; }

		public bool isImportantInstance
		{
			get
			{
				return true;
			}
		}

		public void Save(NewSaveManager saveManager)
		{
			new StatsLoggedOoblet_Save().Save(saveManager, this);
		}

		public static int numberOfUniques_cached = -1;

		public OobletSpecies species;

		public List<OobletSpeciesData.SpeciesVariation.Rarity> rarities;

		public int totalCount;

		public bool everSeenInWorld;
	}
}
