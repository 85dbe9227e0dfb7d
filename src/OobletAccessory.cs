/*
 * Defines an equippable ooblet item with a slot type, walk style, display offsets, an optional
 * prefab, per-species transform overrides and a list of modifiers that feed battle and stat
 * queries. Per-species overrides can be borrowed wholesale from another accessory, and the lookup
 * returns the first entry whose species matches. Each aggregate query loops over
 * accessoryModifiers and either sums or ORs a per-modifier answer chosen by modifier type. A
 * static helper strips an oobmobile instance down to its enabled mesh renderers under a new pivot
 * placed at the bottom centre of their bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class OobletAccessory : CollectableItem
{
    public enum AccessoryType { hat, glasses, neck, wand, shoes, car }
    public enum OobletWalkType { DEFAULT, SKATE }

    public AccessoryType type;
    public OobletWalkType oobletShoesWalk;

    public float verticalOffset;

    public bool usesPrefab;
    public GameObject prefab;
    public Vector3 wandLook;

    public Vector3 posOffset;

    /// <summary>
    /// Values are numbered explicitly, and Unity serialises enums as their integer value, so
    /// existing numbers need to stay fixed.
    /// </summary>
    public enum AccessoryModifierType { none = 0, increaseGleamyChance = 1, EgoReplenish = 2, startWithHype = 3, startWithLingeringDoubt = 4, everyMoveStunChance = 5, immuneToLingeringDoubt = 6, AddEgo = 7, blockDamage = 8, immuneToFluster = 9, immuneToStun = 10, flusterOpponentsAtStartOfBattle = 11, EgoReplenishEntireTeam = 12, everyMoveStealEgo = 13 }

    [System.Serializable]
    public class IndividualOobletTransformOverride
    {
        public OobletSpecies species;
        public string prefabName;
        public NumberLibrary.TransformData transform;
        public float verticalOffset;
        public int swapRootMesh;
        public bool overrideTransform;
        public bool unPermittedOnThisOoblet;
        public bool overrideVerticalOffset;
    }

    [System.Serializable]
    public class AccessoryModifier
    {
        public AccessoryModifierType type;
        /// <summary>
        /// Its meaning depends on type, for example the block amount, the ego added, the extra
        /// gleamy chance or the stun chance value.
        /// </summary>
        public int number;
    }

    public IndividualOobletTransformOverride[] overrides;

    public OobletAccessory borrowOverridesFromOtherAccessory;

    public AccessoryModifier[] accessoryModifiers;

    public static string AccessoryTypeString(AccessoryType t)
    {
        // The labels are indexed by the enum's integer value, so their order must follow
        // AccessoryType; the sixth entry, used for car, is "ride".
        return TextObject.CreateArray("UI_General/accessorySlot_", new string[] { "hat", "glasses", "neck", "wand", "shoes", "ride" }).ToStrings()[(int)t];
    }

    IndividualOobletTransformOverride[] GetOverrides()
    {
        // When borrowing, this accessory's own overrides are ignored entirely, even when the
        // borrowed array is null.
        if (borrowOverridesFromOtherAccessory != null)
        {
            return borrowOverridesFromOtherAccessory.overrides;
        }

        return overrides;
    }

    public IndividualOobletTransformOverride CheckForTransformOverride(OobletStats s)
    {
        var arr = GetOverrides();
        OobletSpecies os = s.oobletType.species;

        // A null list means no override; the first entry for a species wins, and later duplicates
        // are never reached.
        if (arr == null)
            return null;

        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i].species == os)
            {
                return arr[i];
            }
        }

        return null;
    }

    public void OnTurnBegan(OobletStats onWhom, BattleOoblet onWhom_battleBoy)
    {

        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            OnTurnBegan(onWhom, accessoryModifiers[i], onWhom_battleBoy);
        }
    }

    public void OnBattleBegan(OobletStats onWhom, BattleOoblet onWhom_battleBoy)
    {
        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            OnBattleBegan(onWhom, accessoryModifiers[i], onWhom_battleBoy);
        }
    }

    public void OnTurnBegan(OobletStats onWhom, AccessoryModifier mod, BattleOoblet onWhom_battleBoy)
    {

    }

    public void OnBattleBegan(OobletStats onWhom, AccessoryModifier mod, BattleOoblet onWhom_battleBoy)
    {
        // Team 0 looks at the enemy team, and any other team value looks at the player team.
        switch (onWhom_battleBoy.team)
        {
            case 0:
                BattleHandler.I().enemyTeam.LivingMembers(false);
                break;
            default:
                BattleHandler.I().playerTeam.LivingMembers(false);
                break;
        }

        switch (mod.type)
        {
            case AccessoryModifierType.startWithLingeringDoubt:
                break;
            case AccessoryModifierType.startWithHype:
                break;
            case AccessoryModifierType.flusterOpponentsAtStartOfBattle:
                for (int i = 0; i < mod.number; i++)
                {
                }
                break;
        }
    }

    public bool HasImmunityTo(BattleMove_New.BattleMoveDo action)
    {
        // Stops at the first modifier that grants immunity to the action.
        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            if (HasImmunityTo(action, accessoryModifiers[i]))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasImmunityTo(BattleMove_New.BattleMoveDo action, AccessoryModifier mod)
    {
        // Only fluster and stun immunities are mapped here; other immunity types such as
        // immuneToLingeringDoubt return false in this check.
        if (mod.type == AccessoryModifierType.immuneToFluster && action == BattleMove_New.BattleMoveDo.fluster)
            return true;
        if (mod.type == AccessoryModifierType.immuneToStun && action == BattleMove_New.BattleMoveDo.stun)
            return true;

        return false;
    }

    /// <summary>
    /// Appends to the caller's list rather than returning a new one; unfriendlyMove decides whether
    /// stun chances apply.
    /// </summary>
    public void GetAdditionalMoveAction(List<BattleMove_New.BattleMoveAction> addto, bool unfriendlyMove)
    {

        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            GetAdditionalMoveAction(addto, accessoryModifiers[i], unfriendlyMove);
        }
    }

    void GetAdditionalMoveAction(List<BattleMove_New.BattleMoveAction> addto, AccessoryModifier mod, bool unFriendlyMove)
    {
        BattleMove_New.BattleMoveAction ba;

        switch (mod.type)
        {
            case AccessoryModifierType.everyMoveStunChance:
                // Each everyMoveStunChance modifier adds its own action, so two such modifiers add
                // two separate stun chances.
                if (unFriendlyMove)
                {
                    ba = new BattleMove_New.BattleMoveAction();
                    ba.moveAction = BattleMove_New.BattleMoveDo.chanceToStun;
                    ba.value = mod.number;
                    addto.Add(ba);
                }
                break;
        }
    }

    public int GetBlock()
    {
        int ret = 0;

        // Sums the blockDamage numbers, so modifiers of 2 and 3 give a block of 5.
        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            ret += GetBlock(accessoryModifiers[i]);
        }

        return ret;
    }

    public int GetBlock(AccessoryModifier mod)
    {
        switch (mod.type)
        {
            case AccessoryModifierType.blockDamage:
                return mod.number;
        }

        return 0;
    }

    public int GetMaxHPModifier()
    {
        int ret = 0;

        // Treats a null modifier array as empty; the AddEgo numbers are summed as the max HP
        // bonus.
        for (int i = 0; i < (accessoryModifiers == null ? 0 : accessoryModifiers.Length); i++)
        {
            ret += GetMaxHPModifier(accessoryModifiers[i]);
        }

        return ret;
    }

    public float GetAdditionalChanceOfGleamy()
    {
        float ret = 0;

        // Sums increaseGleamyChance numbers as a float, with the same null tolerance.
        for (int i = 0; i < (accessoryModifiers == null ? 0 : accessoryModifiers.Length); i++)
        {
            ret += GetAdditionalChanceOfGleamy(accessoryModifiers[i]);
        }

        return ret;
    }

    public float GetAdditionalChanceOfGleamy(AccessoryModifier mod)
    {
        switch (mod.type)
        {
            case AccessoryModifierType.increaseGleamyChance:
                return mod.number;
        }

        return 0;
    }

    public int GetMaxHPModifier(AccessoryModifier mod)
    {
        switch (mod.type)
        {
            case AccessoryModifierType.AddEgo:
                return mod.number;
        }

        return 0;
    }

    public void OnRemove(OobletStats fromWhom)
    {
        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            OnRemove(fromWhom, accessoryModifiers[i]);
        }
    }

    public void OnRemove(OobletStats fromWhom, AccessoryModifier mod)
    {

    }

    public void OnAdd(OobletStats toWhom)
    {
        // A null modifier list makes adding a no-op.
        if (accessoryModifiers == null)
            return;

        for (int i = 0; i < accessoryModifiers.Length; i++)
        {
            OnAdd(toWhom, accessoryModifiers[i]);
        }
    }

    public void OnAdd(OobletStats toWhom, AccessoryModifier mod)
    {

    }

    public string AccessoryPropertyDescription()
    {
        string desc = "";

        return desc;
    }

    public override string GetDescription(bool appendDetails = true)
    {

        // Only the car slot has a description; every other type returns an empty string.
        switch (type)
        {
            case AccessoryType.car:
                return TextObject.Create("oobletsItem/oobmobileDesc", "An oobmobile that can only be used by level 10 ooblets who have gotten a license");
        }
        return "";
    }

    public static GameObject Oobmobile_SimplifyInstanceForSimpleRender(GameObject obj)
    {
        Oobmobile oobmobile = obj.GetComponent<Oobmobile>();

        // The lights are destroyed first, before the component scan.
        if (oobmobile.lights != null)
            DestroyImmediate(oobmobile.lights);

        // Every MonoBehaviour in the hierarchy except the Oobmobile itself is destroyed
        // immediately, so none of them remain on the render copy.
        foreach (MonoBehaviour mb in oobmobile.GetComponentsInChildren<MonoBehaviour>())
        {
            if (oobmobile != mb)
                DestroyImmediate(mb);
        }

        GameObject parent = new GameObject("parent");
        parent.transform.position = obj.transform.position;

        // Only enabled renderers are moved out; everything left under obj, including disabled
        // renderers, is destroyed with it below.
        foreach (MeshRenderer r in obj.GetComponentsInChildren<MeshRenderer>())
        {
            if (r.enabled)
                r.transform.parent = parent.transform;
        }

        DestroyImmediate(obj);

        Bounds b = HelperMonkey.CalculateMergedBounds(parent);
        // The pivot sits at the bottom centre of the merged bounds, so placing the returned
        // grandparent puts the model's footprint centred on that point.
        Vector3 pos = new Vector3(b.center.x, b.min.y, b.center.z);
        GameObject parent2 = new GameObject("grandparent");
        parent2.transform.position = pos;
        parent.transform.parent = parent2.transform;

        return parent2;
    }
}
