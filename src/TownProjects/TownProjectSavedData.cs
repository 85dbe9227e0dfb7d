/*
 * Three enums describe town projects: the status a project moves through, a tag naming each
 * project, and the kind of requirement that unlocks one. All three use implicit zero-based values,
 * so hidden, openTownHall and badgeQuantity are each the default 0.
 */
namespace TownProjects
{
    public enum TownProjectStatus
    {
        hidden,
        available,
        active,
        activeSeen,
        doneTimer,
        done,
        custom,
        locked
    }

    /// <summary>
    /// The legacy_ members still hold their positions, and removing one would renumber every later
    /// tag, such as tippyTopTower, which is 41.
    /// </summary>
    public enum TownProjectTag
    {
        openTownHall,
        printyPress,
        legacy_cleanupTrash,
        mimpins,
        hankerbot,
        threePlennysOrders,
        legacy_farmExpansion0,
        houseFixUp0,
        legacy_houseExpansion1,
        legacy_houseExpansion2,
        badgetownOobnetTower,
        wildlands,
        frunbuns,
        scanner,
        peaksnubs,
        dancebarn,
        legacy_treabieAltar,
        balloon,
        mamooniaTower,
        scanSixOoblets,
        legacy_exportCrateA,
        legacy_cleanupTrashB,
        legacy_exportCrateB,
        scanTwelveOoblets,
        legacy_exportCrateC,
        reconstitooterNew,
        mossprouts,
        giftBasketA,
        giftBasketB,
        nullwhereTower,
        level2Wildlands,
        level6Wildlands,
        level10Wildlands,
        portforwardTower,
        balloonUpgrade,
        moreTrash,
        openTheDmv,
        pantsabearHillTower,
        pantsabearRelic,
        dirigible,
        playerShop,
        tippyTopTower
    }
    /// <summary>
    /// The five custom_ requirements take 4 to 8, after wip at 3.
    /// </summary>
    public enum TownProjectUnlockRequirement
    {
        badgeQuantity, otherTownProject, playerLevel,
        wip,
        custom_nullwhereTower, custom_mamooniaTower, custom_portforwardTower, custom_pantsabearHillTower, custom_tippyTopTower
    }
}
