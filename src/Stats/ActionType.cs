/*
 * Lists the kinds of player activity that stats can track, from tool use and farming to shopping,
 * battles and minigame high scores. Members have no explicit values, so each takes its zero-based
 * position: notApplicable is 0, and openDoor, the last of 88, is 87.
 */
namespace Stats
{
    public enum ActionType
    {
        /// <summary>
        /// notApplicable is 0, which is also the default value of an uninitialised ActionType
        /// field.
        /// </summary>
        notApplicable,
        toolUsed,
        scanOoblet,
        tileWeeded,
        tileTilled,
        plantedSeed_all,
        plantedSeed_specific,
        wildOobletDefeated,
        npcDefeated,
        plantedOobletSeed,
        taughtMove,
        raiseOoblet,
        harvestCrop,
        sellItem,
        winBattle,
        friendStickerGot,
        craftItem_specific,
        wateringCanFilled,
        moneyEarned,
        npcMet,
        plennysOrderComplete,
        cleanedUpTrash,
        wateredTile,
        fedOoblet,
        reconstitootedACan,
        forageableCollected,
        raiseOoblet_gleamy,
        craftItem_edible,
        collectedClothing,
        collectedAccessory,
        friendshipPointsEarned,
        badgetownBuildingEntered,
        fish,
        forageableCollected_nullwhere,
        forageableCollected_portForward,
        forageableCollected_mamoonia,
        forageableCollected_badgetown,

        /// <summary>
        /// Blank lines do not affect numbering, so wonTournament continues the sequence as 37 after
        /// forageableCollected_badgetown at 36.
        /// </summary>
        wonTournament,
        tinstleTaskCompleted,
        sellCraftedItem,

        /// <summary>
        /// Inserting a member anywhere above shifts every later value by one, so sellItem_specific,
        /// now 40, would become 41, which matters wherever these values are stored or compared as
        /// integers.
        /// </summary>
        sellItem_specific,
        forageableCollected_specific,
        friendshipPointsEarned_specific,
        reconstitootedAmItem,
        discovery,
        buyClothing,
        earnedBadge,
        sellItem_meed,
        sellItem_dubble,
        collectOobletSeed,
        giftItem,
        harvestCrop_specific,
        talkedToBadgetownResident,
        buyFromDubble,
        buyFromMeed,
        buyFromClubhouse,
        craftItem_sprinkler,
        breakRock,
        collectUncommonSeed,
        collectGleamySeed,
        buildOobCoop,
        buyFurniture,
        levelUpOoblet,
        assembleARecipe,
        earnedAnyBadge,
        changeClothing,
        talkedToNPC_specific,
        increasedHouseSize,
        placedFurniture,
        depositedAnOoblet,
        raiseOoblet_specific,
        snowOccured,
        mine,
        achievedHighScore_legit,
        achievedHighScore_letloose,
        achievedHighScore_weave,
        achievedHighScore_herder,
        achievedHighScore_burrow,
        achievedHighScore_glider,
        graveOobletFound,
        sellItem_playerShop,
        buyFromOobnet,
        pickaxeBoulder,
        heardMusic,
        tookNap,
        petAnOoblet,
        loseTournament,
        openDoor
    }
}
