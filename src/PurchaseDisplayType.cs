using UnityEngine;

/// <summary>
/// Values are positional from notDefined as 0, so inserting or reordering members renumbers every
/// later kind wherever it is stored as an integer.
/// </summary>
public enum PurchaseDisplayType {

    notDefined,

    // clothing
    mannequin,
    headgear,
    shoes,

    // 1x1x1 only
    simple,

    // 1x1 square, or tiny spread out stuffs
    seeds,

    onebyoneFurniture,

    // large decorative/other objects
    bed,
    dresserOrTable,
    chair,
    armchair,
    sofa,
    chest,

    accessoryMannequin,

    cake,

    // walls/floors
    paint,
    wallpaper,
    flooring,
    decor,

    // machines
    machine,

    hair,
    facialhair,
    hat,
    otug,
    potion,

    special_pail,
    special_meltilizer,
    arcadeTokenMachine,

    rug,

    lamp,
    kitchenStuff,

    recipe,
    oobletShoes,

    playerShopDisplay,

    simple_smarterScale
}
