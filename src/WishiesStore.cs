/*
 * Asset holding the wishies rewards, reached through BadgeLibrary.
 */
using Badges;
using UnityEngine;
public class WishiesStore : ScriptableObject {
	public BadgeLibrary.FlatReward_Sparkles[] wishies;

	public static WishiesStore Get() {
		return BadgeLibrary.Get().wishiesStore;
	}

}
