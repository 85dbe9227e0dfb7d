/*
 * Lists mystery can prefabs for the badgetown and wildlands scenes, each tagged with the spawn
 * events it belongs to.
 */
using System;
using UnityEngine;

public class WorldLibrary : ScriptableObject {
	public MysteryCanPrefab[] badgetownMysteryCans;
	public MysteryCanPrefab[] wildlandsMysteryCans;

	public static WorldLibrary Get() {
		return DataLibrary.Get().worldLibrary;
	}

	[Serializable]
	public class MysteryCanPrefab {
		public string[] spawnEvents;
		public GameObject prefab;
		public string specialTag;

		public bool DayOne() {
			return ContainsSpawnEvent("dayOne");
		}
		/// <summary>
		/// Exact, case-sensitive string match over spawnEvents; DayOne and DailySpawn test the
		/// fixed tags "dayOne" and "normal".
		/// </summary>
		public bool ContainsSpawnEvent(string sp) {
			for(int i = 0; i < spawnEvents.Length; i++) {
				if(spawnEvents[i] == sp) {
					return true;
				}
			}
			return false;
		}
		public bool DailySpawn() {
			return ContainsSpawnEvent("normal");
		}
		internal static MysteryCanPrefab GetCanData(SceneTag scene, int index) {
			return HelperMonkey.SafeFetch<MysteryCanPrefab>(index, GetCanDatas(scene));
		}

		internal static MysteryCanPrefab[] GetCanDatas(SceneTag scene) {
			// From the finale's celebration state onward no scene has cans, and any scene other
			// than the two listed also gives null.
			if(EventChain_StoryFinale.GetES() >= EventChain_StoryFinale.EventState.celebration) {
				return null;
			}
			switch(scene) {

				case SceneTag.badgetownWilds:
					return WorldLibrary.Get().wildlandsMysteryCans;
				case SceneTag.newBadgetown_whitebox:
					return WorldLibrary.Get().badgetownMysteryCans;
				default:
					return null;
			}
		}
	}
}
