/*
 * A ScriptableObject reached through DataLibrary by Get. It holds shared NPC data: templates,
 * status templates, animation clips and dialogue groups, plus small lookups. LocalizeStrings fills
 * the static post-tournament arrays, which stay null until it runs. GetBefriendableNPCs builds a
 * list from every NPCName value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPCLibrary : ScriptableObject
{
	public StaticNPCData[] npcTemplates;
	public NPCStatus[] npcStatuses;
	public AnimationClip fallbackAnimationClip;
	public AnimationClip fallbackAnimationClip2;
	public AnimationClip npcBattleClip;
	public AnimationClip tinstleCelebrate;
	public AnimationClip goofyRunInPlace;
	public DialogueGroup passoutDialogue;
	public DialogueGroup fallbackDialogue;
	public DialogueGroup[] dancebarnDialogues;
	public DialogueGroup autoReplaceDialogue, autoReplaceDialogue_player, autoReplaceDialogue_player_shooable, postBattleReward_player, postTournament_npc,shopReplaceDialogue;
	public DialogueGestureLibrary gestureLib;

	public NPCName[] justFallbackNPCs;

	public DialogueGroup giftThanks, giftNoThanks;
	public DialogueGroup giftThanks_replacer, giftNoThanks_replacer;
	public DialogueGroup hereSticker;
	public DialogueGroup[] tinstleBadgeDialogues;


	public static TextObjectArray postTournamentDialogues_win;
	public static TextObjectArray postTournamentDialogues_lose;

	public static NPCLibrary Get()
	{
		return DataLibrary.Get().npcLibrary;
	}

	public static void LocalizeStrings()
	{
		// Each call passes a localization key and English fallback lines to
		// TextObject.CreateArray.
		postTournamentDialogues_win = TextObject.CreateArray("MiscDialogue/tournament_win", new string[] {
			"That was exhilarating! Nice moves out there. Sliiick...",
			"I thought I had that one but oh well, nice work!",
			"I feel like I won the moral victory in all that, but yes, you technically got the other type of victory." }, null);

		postTournamentDialogues_lose = TextObject.CreateArray("MiscDialogue/tournament_lose", new string[] {
			"Better luck next time... If there’ll BE a next time! But there should be. I don’t see why there wouldn’t.",
			"There’s always tomorrow’s tournament for you to try again.",
			"You did your best I guess!" }, null);




	}

	public NPCStatus GetNPCStatusTemplate(NPCName whose)
	{
		// Status templates are looked up by the enum's integer value, so the array order must
		// follow NPCName.
		return HelperMonkey.SafeFetch<NPCStatus>((int)whose, npcStatuses);
	}
	public DialogueGroup[] genericsToAssign;
	public DialogueGroup.DialogueGesture[] dailyoGestures;
	public ItemLibrary.ItemAndAmountGroup[] hankers;
	public GameObject dailyoIndicator;
	public StickerRewardLibrary stickerRewardLibrary;
	public StickerItem[] stickers;

	public NPCName[] allowedShopNPCS;
	public static bool NotNPC(NPCName npc)
	{
		// Only nobody and playersOwnThoughts count as not being an NPC.
		switch (npc)
		{
			case NPCName.nobody:
			case NPCName.playersOwnThoughts:
				return true;
		}
		return false;
	}

	public string[] fallbackCustomerResponses;

	/// <summary>
	/// Each read builds a new localized array from the serialized fallbackCustomerResponses.
	/// </summary>
	public string[] fallbackCustomerResponses_obj
	{
		get
		{
			return TextObject.CreateArray("Dialogue_Misc/playerShop_fallbackResponses", fallbackCustomerResponses, null).ToStrings();
		}
	}

	public List<NPCName> GetBefriendableNPCs(bool filterOutUnmet = false)
	{
		List<NPCName> result = new List<NPCName>();
		// Casting 0..count-1 to NPCName covers every member only when the enum values run from 0
		// without gaps. NPCs with no static data, unmet NPCs when filtering, and NPCs that are not
		// dailyo NPCs are skipped.
		for (int i = 0; i < Enum.GetNames(typeof(NPCName)).Length; i++)
		{
			NPCName n = (NPCName)i;
			StaticNPCData data = StaticNPCData.Get((NPCName)i);
			if (data == null)
				continue;

			if (filterOutUnmet)
			{
				if (!NPCStatus.Get(n).met)
					continue;
			}

			if (data.IsDailyoNPC())
			{
				result.Add(n);
			}
		}
		return result;
	}
}
