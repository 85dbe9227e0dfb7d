/*
 * Declares shared enums and interfaces for quests, scenes, wearables, retargeting, badges,
 * recipes, tweens, saving and arcade minigames, grouped by region and namespace, with no
 * executable logic. Most enums use implicit values, so each member's integer is its position
 * counted from zero. Inserting, deleting or reordering a member renumbers every member after it.
 * The interfaces only define contracts, and the code that calls them decides when saving,
 * tweening, trigger handling or pickups run.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Rewired;

using Items;
using Badges;
using OobSave;

#region NonObjective
/// <summary>
/// The unused member holds value 2, so doThing stays 3, plennys 4, randomClubhouse 5 and
/// plennysPlus 6.
/// </summary>
public enum QuestType {
    itemHave,
    itemFetch,
    unused,

    doThing,
    plennys,
    randomClubhouse,
    plennysPlus
}

/// <summary>
/// Values follow declaration order regardless of the grouping comments, so notApplicable is 0,
/// playerFarmExpansion 1 and playerHouse 2; scenes appended at the end leave earlier values
/// unchanged.
/// </summary>
public enum SceneTag {
    notApplicable,

    // houses
    playerFarmExpansion,
    playerHouse,
    playerFarm,
    farmEntrance,

    // shops
    
    seedShop,

    //trails
    pinkplaceTrail,
    mamoonia,

    //clubhouses
    frunbunsClubhouse,

    // townhall
    policeOffice,
    townhall,

    // trails
    badgetownTrail,
    badgetownTowerRoom,

    // legacy
    legacy_frasierHouse,
    legacy_mamooniaTrail,
    nullwhereTrail,

    badgetownRevised,
    clothingStore,

    nullwhere_legacy,
    vampireBento,
    shopKeepingShop,
    furnitureShop,

    overworld,
    peaksnubs,
    mossprouts,
    arahsHouse,
    cafe,
    gloffumsHouse,
    testingScene2,
    laboratory,
    residential_west,
    heavenlyHome,
    testscene,
    sprinsHouse,
    cozyHouse,
    legacy_stinkHouse,
    mimpins,
    mayorsOffice,
    tippytop,
    colouredSceneB,
    portForward,
    legacy_halloweenShop,
    portForwardSeedShop,
    legacy_decorShop,
    hairSalon,
    whiteboxingSceneC,
    pantsabearHill,

    danceBarn,
    testingScene1,
    oobcoop,
    residential_north,
    legacy_furnitureCircle,

    reuseableNonGameScenes,

    portforwardTowerRoom,
    badgetownWilds,

    newBadgetown_whitebox,
    mamoonia_towerRoom,
    figurineRoom,

    nullwhere_towerRoom,

    bunglecorp,

    // arcade trigger scenes
    arcade_weave,
    arcade_legsyRunner,
    arcade_gleamyGlider,
    arcade_herder,
    arcade_bittleBurrow,

    dmvOffice,
    pantsabearHillTowerRoom,
    dirigible,
    dirigibleExterior,
    playerShop,
    tippyTopTower,
    bungleMine,
    bungleFactory,
    bungleHQ,
    miniOobletIsland1,
    miniOobletIsland2,
    miniOobletIsland3,
    miniOobletIsland4,
}

public enum WearableHook {
    spine2,
    neck,
    head,
    leftFoot,
    leftLowerLeg,
    rightFoot,
    rightLowerLeg,
    spine0,
    rightHand

}
/// <summary>
/// Declared on one line with implicit values, so backpack is 0, notApplicable is 9 and mouth,
/// placed after it, is 10.
/// </summary>
public enum WearableType {
    backpack, wig, accessory, boots, top, bottoms, hat, face, holdable, notApplicable, mouth
}

public enum RetargetTag {
    body,
    leftLeg,
    leftArm,
    rightLeg,
    rightArm,

    leftLowerLeg,
    rightLowerLeg,
    rightFoot,
    leftFoot,
    /// <summary>
    /// The explicit 9 equals the value unknown would get anyway after leftFoot at 8, so numbering
    /// is unchanged: leftArmB is 10 and rightBackLeg ends at 15.
    /// </summary>
    unknown = 9,
    leftArmB,
    rightArmB,
    leftArmC,
    rightArmC,

    leftBackLeg,
    rightBackLeg,
}

#endregion


#region Other
namespace Rewired.Integration.UnityUI {
    /// <summary>
    /// Explicit values fix Mouse at 0 and Touch at 1 regardless of member order.
    /// </summary>
    public enum PointerEventType {
        Mouse = 0,
        Touch = 1
    }
}

namespace Rewired {
    public interface IFlightPedalsTemplate : IControllerTemplate {
        IControllerTemplateAxis leftPedal { get; }
        IControllerTemplateAxis rightPedal { get; }
        IControllerTemplateAxis slide { get; }
    }
}


/// <summary>
/// Implementers write themselves through Save with the manager passed in; savedIndex and isSaved
/// can be set by callers, while isImportantInstance is read-only.
/// </summary>
public interface SaveableClass {
    void Save(NewSaveManager saveManager);
    bool isImportantInstance { get; }
    int savedIndex { get; set; }
    bool isSaved { get; set; }
}


#endregion


#region Patoots
namespace Patoots {
    public enum PatootActionCondition {
        none,
        raining,
        wearingSpooky,
    }

    public enum PatootAction {
        none,

        takeANap,

        talkedToNPC,

        petAnOoblet,

        drankTea,

        buyFurniture,

        balloonGifted,

        winTournament,
        loseTournament,
        droppedItem,

        buyFromDubble_specific,
        sellToDubble_specific,

        openDoor,

        renameOoblet_specific
    }
}
#endregion


#region ZestKit
namespace Prime31.ZestKit {

    public enum SplineType {
        StraightLine,
        QuadraticBezier,
        CubicBezier,
        CatmullRom,
        Bezier
    }


    public enum LoopType {
        None = 0,
        RestartFromBeginning = 1,
        PingPong = 2
    }

    public enum TransformTargetType {
        Position,
        LocalPosition,
        LocalScale,
        EulerAngles,
        LocalEulerAngles
    }

    /// <summary>
    /// The struct constraint limits tweened values to value types such as float or Vector3; the
    /// getter and setter read and write the current value, and getTargetObject returns the target
    /// as a plain object.
    /// </summary>
    public interface ITweenTarget<T> where T : struct {
        void setTweenedValue( T value );
        T getTweenedValue();
        object getTargetObject();
    }


    /// <summary>
    /// waitForCompletion returns an IEnumerator, the type a Unity coroutine can yield on until the
    /// tween finishes; jumpToElapsedTime moves the tween to a given elapsed time.
    /// </summary>
    public interface ITweenControl : ITweenable {
        object context { get; }

        void jumpToElapsedTime( float elapsedTime );
        System.Collections.IEnumerator waitForCompletion();
        object getTargetObject();
    }
}
#endregion


#region Badges
namespace Badges {
    /// <summary>
    /// Implicit values follow declaration order, so exploringIV comes before craftingI, and
    /// exploringIII, declared last, has the highest value.
    /// </summary>
    public enum BadgeTag {
        nullBadge,
        harvest,
        oobletHerder,
        sticker,
        earner,
        gummyGatherer,
        oobletObtainer,
        friendFarmer,
        cropCollector,
        vendingMachineMerchant,
        pruneProdigy,
        foragingFanatic,
        gleamyGroupie,
        savorySmith,
        fashionFiend,
        homeImprover,
        accessoryAccumulator,
        choreographyChampion,
        yipYap,

        farmingA, 
        oobletingA, 
        dancingA, 
        friendshipA, 
        collectingA, 

        exploring1, 
        crafting1, 
        fashioning1, 
        gleamying1, 
        gummying1, 
        towning1, 
        homemaking1, 

        helpingI, 
        helpingII, 
        helpingIII,

        farmingI, 
        farmingII, 
        farmingIII,

        oobletingI, 
        oobletingII, 
        oobletingIII,

        dancingI, 
        dancingII, 
        dancingIII,

        collectingI, 
        collectingII, 
        collectingIII,

        friendshipI, 
        friendshipII, 
        friendshipIII,

        exploringI, 
        exploringII, 
        exploringIV,
        craftingI, 
        craftingII, 
        craftingIII,

        exploringV, 
        exploringVI, 
        exploringIII
    }
}
#endregion


#region Items
namespace Items {
    public enum RecipeGroup {
        notApplicable,

        fabricuter,
        hotplate,
        crunchster,
        swooshler,
        kettle
    }
}
#endregion

namespace Minigames {
    /// <summary>
    /// Unity invokes trigger messages only by their exact names, so these Custom-prefixed methods
    /// run only when other code calls them and passes the Collider along.
    /// </summary>
    public interface IArcadeTrigger {
        void CustomOnTriggerEnter(Collider col);
        void CustomOnTriggerExit(Collider col);
        void CustomOnTriggerStay(Collider col);
    }
}

namespace Minigames.ArcadeWeave {
    public interface IArcadeWeavePickup {
        void OnPickup();
    }
}
