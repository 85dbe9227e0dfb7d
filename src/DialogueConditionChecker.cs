using Patoots;
using UnityEngine;

public class DialogueConditionChecker : MonoBehaviour
{
	//helper class for dialogue trees - a trunk for all generic and repeatable trigger/or check conditions
	//instead of hardcoding things specific scripted to that trigger specifically

	public static bool balloonPersonTalkedToviaBell = false; //this is a frame-by-frame disposable thing
	public static string miniGameHacked = ""; //the last hacked mini game


	/// <summary>
	/// Unknown names return false instead of throwing, so a misspelled condition just makes the
	/// branch fail.
	/// </summary>
	public static bool CheckCustomCondition(string text, DialogueGroup dg)
	{
		// Any text with a pipe goes to the parameter path, even when its first part matches one of
		// the simple names below.
		if (text.Contains("|")) {return CheckCustomCondition_Parameter(text);} //a split param may be used to define more complex conditions

		//Simple kroppredies without params ones
		if (text == "ShouldTriggerKropredy")
		{ return (!ManagerSingleton<QuestManager>.I().CustomEventOccured("mamoonia_opponentD") && ManagerSingleton<QuestManager>.I().mamoonia_state == EventChain_Mamoonia.EventState.goCollect); }
		if (text == "PatootTokensAvailableToCollect")
		{ return (ManagerSingleton<PatootManager>.I().listOfQuestsCompleted != null && (ManagerSingleton<PatootManager>.I().listOfQuestsCompleted.Count != 0)); }
		if (text == "RehomeWasCancelled") { return OobletDepositInteractor.playerCanceledRehome; }
		if (text == "HouseIsSizeZero") { return ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize == 0; }
		if (text == "HouseIsSizeOne") { return ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize == 1; }
		if (text == "HouseIsSizeTwo") { return ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize == 2; }
		if (text == "PlayerBelongsToClubhouse") { return ManagerSingleton<InventoryManager>.I().playerClub != Clubhouse.none; }
		// Compares against the club of whoever is currently talking, so it only makes sense while
		// a dialogue is running.
		if (text == "BelongsToSameClubhouse") {	return ManagerSingleton<InventoryManager>.I().playerClub == StaticNPCData.Get(DialogueGroup.whoIsCurrentlyTalking).clubhouse; }
		if (text == "PlayerIsClubMossprouts") { return ManagerSingleton<InventoryManager>.I().playerClub == Clubhouse.mossprouts; }
		if (text == "PlayerIsClubFrunbuns") { return ManagerSingleton<InventoryManager>.I().playerClub == Clubhouse.frunbuns; }
		if (text == "PlayerIsClubPeaksnubs") { return ManagerSingleton<InventoryManager>.I().playerClub == Clubhouse.peaksnubs; }
		if (text == "PlayerIsClubMimpins") { return ManagerSingleton<InventoryManager>.I().playerClub == Clubhouse.mimpins; }
		if (text == "PlayerHasNewOoblet") { return WorldManager.ResearchOoblet.PlayerHasANonResearchedOoblet(); }
		if (text == "FigurinesHaveNeverBeenExplained") { return !ManagerSingleton<WorldManager>.I().figurinesExplained; }
		if (text == "IsCutscene") { return NewCutsceneSystem.instance != null; }
		if (text == "PlayerCouldSellItemToMerchant") { return SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).merchant.GetItems().Count >= 1; }
		if (text == "QuestHasReward")
		{
			if (dg.associatedQuest != null) { return dg.associatedQuest.HasReward(); }
			else
			{
				Debug.LogError("needs to pass parameter to refer to which quest");
				return false;
			}
		}
		// Unlike QuestHasReward, this has no null check on dg.associatedQuest and throws if no
		// quest is attached.
		if (text == "QuestHasItemToStart") { return dg.associatedQuest.questData.preQuestItemRecieve != null && dg.associatedQuest.questData.preQuestItemRecieve.Length > 0; }
		if (text == "BalloonPersonTalkedToViaBell")
        {
			// Reading the flag also clears it, so only the first check after it is set returns
			// true.
			bool temp = balloonPersonTalkedToviaBell;
			balloonPersonTalkedToviaBell = false;
			return temp;
		}

		if (text == "PlayerIsOwedBadge")
		{
			return ManagerSingleton<Badges.BadgeManager>.I().PlayerIsOwedBadge();
		}
		if (text == "PlayerDidBuyHighscore")
		{
			// miniGameHacked is set in MinigameWasHacked and never cleared here, so this stays
			// true once any game has been hacked.
			return !string.IsNullOrEmpty(miniGameHacked);
		}
		if (text == "PlayerIsPbhMember")
		{
			return EventChain_PantsabearHill.IsSocietyMember();
		}
		if (text == "bungleMine_playerWearingUniform")  //the param to send to "check custom condition, if you will
		{
			return EventChain_BungleMine.PlayerIsWearingUniform();
		}


		//Does not get complex - return dialogue trees
		if (text == "GetLicense_Cancelled") { return DMVCounter.playerCancelled; }

		return false; //security
	}

	static bool CheckCustomCondition_Parameter(string text)
    {
		// Splits on the pipe character; the first part names the condition and the rest are its
		// parameters.
		string[] split = text.Split("|"[0]);
		if (split[0] == "PlayerHasMoney") //ex, "PlayerHasMoney|30"
		{
			// int.Parse throws if the parameter is missing or not a number; for
			// "PlayerHasMoney|30" it gives 30, and exactly 30 money passes.
			int amount = int.Parse(split[1]);
			return ManagerSingleton<InventoryManager>.I().money >= amount;
		}

		return false;
	}


	internal static void MinigameWasHacked(string minigameID)
    {
		// Registers the highlighted game name as the replacement for "[minigameName]" so later
		// dialogue lines can mention it.
		string readable = Minigames.ArcadeMinigamesManager.PlayerFacingNameOfGame(minigameID); //what kind of game should kropredy say
		readable = GraphicsLibrary.Get().HighlightRichText(readable, ""); //the minigame name might not be highlighted. you will need to highlight it
		miniGameHacked = minigameID;
		DialogueHandler.I().AddStringReplacer("[minigameName]", readable);
	}
}
