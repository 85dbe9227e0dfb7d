/*
 * A ScriptableObject asset that gathers designer-set item references: recipe arrays per processor,
 * currency tokens, bait tables, character-creator data, footprints and mannequin prefabs. Code
 * reaches it through the static Get, which resolves it from the DataManager service only while the
 * game is running. Its methods answer lookup questions against those arrays: which recipe group to
 * show, why a recipe is locked, which prize to offer in a tournament, and what kind of item
 * something is. The nested RandomizationHelper draws weighted random picks from parallel arrays.
 * ItemAndAmount and ItemAndAmountGroup describe item costs that can be checked against an
 * inventory, consumed, described as text, turned into rewards and saved.
 */
using Badges;
using OobSave;
using Stats;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BundleItem : CollectableItem
{
    /// <summary>
    /// The single item this bundle stands for; ContainsIncludingProxy matches a bundle through this
    /// field, not through the bundle itself.
    /// </summary>
    public CollectableItem bundleOf;
    public int bundleSize;
}

public class ItemLibrary : ScriptableObject
{
    public FigurineLibrary figurineLibrary;

    public CraftingRecipe[] allRecipes;
    public CraftingRecipe[] partialRecipes;

    public CraftingRecipe[] danceBarnRecipes;
    public CollectableItem[] danceBarnClothing;
    public CollectableItem[] foods;

#region Processors
    public CraftingRecipe[] fabricuterRecipes;
    public CraftingRecipe[] hotplateRecipes;
    public CraftingRecipe[] crunchsterRecipes;
    public CraftingRecipe[] swooshlerRecipes;
    public CraftingRecipe[] kettleRecipes;
    public CollectableItem[] oobcoops;
    public CraftingRecipe[] oobCoops_recipes;
#endregion

    public GotsaponData[] gotsapons;
    public CollectableItem[] appropriateForBunglebeeMove;
    public RandomizationHelperGrp[] halloweenPotionItems;

    /// <summary>
    /// A const, so Unity does not serialize it and it cannot be changed per asset, unlike
    /// seedItemValueMultiplier below.
    /// </summary>
    public const float itemValueMultiplierPerCraftingStep = 1.25f;
    public float seedItemValueMultiplier = 3;

    public bool[] describeMe;
    public Color[] tagColors;

    public CollectableItem[] baits;
    public int[] baits_slurryCost;
    public RandomizationHelper lowQualityBait;
    public RandomizationHelper highQualityBait;
    public RandomizationHelper superBait;
    public RandomizationHelper oobletBait;

    [System.Serializable]
    public class PlayerBaseSkin
    {
        public Texture2D texture;
        public NumberLibrary.ColourPairing asColour;
        public int matchingEyebrow;
    }
    /// <summary>
    /// Character-creator skin choices; the playerCreator_possibleSkinColours and
    /// playerCreator_possibleHairColours arrays further down hold ints rather than references.
    /// </summary>
    public PlayerBaseSkin[] playerSkins;
    public GameObject[] playerSkinnedMeshes;
    public Material characterMaterial;
    public GameObject headMannequin;
    public GameObject headMannequin_forHair;
    public GameObject headMannequin_forIcons;
    public GameObject torsoMannequin;

    public FaceData[] faceDatas;

    [System.Serializable]
    public class PlayerVisPreset
    {
        public string description;

        public CollectableItem[] wornItems;
        public int skinIndex;
        public HairMeshItem hair;
        public HairMeshItem facialHair;
        public int hairColor;
        public int eyebrowBeardColor;
    }
    public PlayerVisPreset[] playerVisPresets;

    public PlaceableItem[] rocks;
    public PlaceableItem[] branches;

    public RandomizationHelper helper1;

    public Mesh[] fallenTreeBranches;

    public Mesh[] trashMeshes;

    /// <summary>
    /// GetFootprint casts a value of this enum straight to an index into futureFootprints. That
    /// array must therefore follow this declaration order exactly, and inserting a value anywhere
    /// but the end shifts every later mapping.
    /// </summary>
    public enum Footprint
    {
        _2x2, _2x4, _4x2, _4x6, _6x4, _4x4, _6x2, _8x8, _6x8,
        _3x4, _4x3, _5x7, _3x6, _6x3, _3x2, _3x3, _5x3, _2x3,
        _7x3, _5x2, _1x2, _2x1, _1x1, _2x2plus1,
        _8x10, _7x10,
        _8x12
    }

    [System.Serializable]
    public class ItemFootprintData
    {
        public Vector2[] relativeTilePositions;
        public Vector3 footprintSize;
        public bool small;
        public bool seemsToBeUsed;
        public Vector2 offset;

        /// <summary>
        /// Half the footprint size, shrunk by 0.4 on x and z with y untouched. For example, a
        /// footprintSize of (4,2,6) gives (2,1,3) minus (0.4,0,0.4), which is (1.6,1,2.6).
        /// </summary>
        public Vector3 GetWorldSize()
        {
            return footprintSize * 0.5f - new Vector3(0.4f, 0, 0.4f);
        }
    }
    public ItemFootprintData[] futureFootprints;

    public GameObject[] mannequins;

    public Mesh cakeStand;

    public NumberLibrary.ColourPairing[] hairColours;
    public int[] playerCreator_possibleHairColours;
    public int[] playerCreator_possibleSkinColours;
    public HairMeshItem[] playerCreator_possibleHairs;
    public PlayerVisPreset[] playerCreator_possibleOutfits;

    [System.Serializable]
    public class ItemCollection
    {
        public string collectionName;
        public Reward[] itemsAsReward;
    }
    public ItemCollection[] itemCollections;

    public Mesh[] hairPoops;

    public WearableItem[] stuffForWearables;

    public CollectableItem[] almanacFoundItems;

    public OobletsItem planklet;
    public OobletsItem nurny;
    public OobletsItem gummy;
    public OobletsItem trash;
    public OobletsItem sparkle;
    public OobletsItem zowie;

    public CollectableItem frunbunsToken;
    public CollectableItem mimpinsToken;
    public CollectableItem peaksnubsToken;
    public CollectableItem mossproutsToken;
    public CollectableItem gember;
    public CollectableItem halloweenCandy;
    public CollectableItem floppyDisk;
    public CollectableItem arcadeTicket;
    public CollectableItem oobsidian;
    public CollectableItem droostral;

    public WateringCanItem wateringCan_level0;
    public WateringCanItem wateringCan_level1;
    public WateringCanItem wateringCan_level2;


    public LayerMask furnitureRaycastMask;

    public ShopLibrary shopLibrary;
    public RandomizationHelperLibrary randomizationHelperLibrary;

    public GameObject arcadeTokenMachinePrefab;

    /// <summary>
    /// Chooses an entry from the localized recDontKnow string list by where the recipe can be
    /// obtained. The checks run in order: partial recipes give entry 1, a recipe offered as a
    /// wishies reward gives 2, and a dance barn recipe gives 3. The first match wins, and anything
    /// else falls back to entry 0. It calls Get() without a null check, so it is only meant to run
    /// while the game is running.
    /// </summary>
    public static string RecipeLockedMessage(CraftingRecipe recipe)
    {
        string messageToUse = UI_Oven.recDontKnow.ToStrings()[0];

        if (ItemLibrary.Get().partialRecipes.Contains(recipe))
        {
            messageToUse = UI_Oven.recDontKnow.ToStrings()[1];
        }
        else if (WishiesStore.Get().wishies.Any(x => x.reward.item == recipe))
        {
            messageToUse = UI_Oven.recDontKnow.ToStrings()[2];
        }
        else if (ItemLibrary.Get().danceBarnRecipes.Contains(recipe))
        {
            messageToUse = UI_Oven.recDontKnow.ToStrings()[3];
        }

        return messageToUse;
    }

    /// <summary>
    /// Concatenates the five processor arrays in this order: hotplate, crunchster, swooshler,
    /// fabricuter, kettle. The coop, dance barn and partial recipe arrays are not included. A
    /// recipe listed in two arrays appears twice in the result.
    /// </summary>
    internal List<CraftingRecipe> AllUsedRecipes()
    {
        List<CraftingRecipe> result = new List<CraftingRecipe>();

        foreach (CraftingRecipe r in hotplateRecipes)
        {
            result.Add(r);
        }
        foreach (CraftingRecipe r in crunchsterRecipes)
        {
            result.Add(r);
        }
        foreach (CraftingRecipe r in swooshlerRecipes)
        {
            result.Add(r);
        }
        foreach (CraftingRecipe r in fabricuterRecipes)
        {
            result.Add(r);
        }
        foreach (CraftingRecipe r in kettleRecipes)
        {
            result.Add(r);
        }

        return result;
    }

    /// <summary>
    /// With filterUnlearned false this returns the library's own array, so changes the caller makes
    /// to it reach the asset. With filterUnlearned true it builds a new array of only the unlocked
    /// recipes, kept in their original order.
    /// </summary>
    public CraftingRecipe[] GetRecipeGroup(Items.RecipeGroup grp, bool filterUnlearned)
    {
        var grpGoing = GetRecipeGroup(grp);
        if (filterUnlearned == false)
        {
            return grpGoing;
        }
        else
        {
            var toReturn = new List<CraftingRecipe>();
            for (int i = 0; i < grpGoing.Length; i++)
            {
                if (grpGoing[i].IsUnlocked())
                {
                    toReturn.Add(grpGoing[i]);
                }
            }
            return toReturn.ToArray();
        }
    }

    /// <summary>
    /// Maps each group to its processor array. Any group not listed, including coops, falls through
    /// to null.
    /// </summary>
    public CraftingRecipe[] GetRecipeGroup(Items.RecipeGroup grp)
    {
        switch (grp)
        {
            case Items.RecipeGroup.fabricuter:
                return fabricuterRecipes;
            case Items.RecipeGroup.hotplate:
                return hotplateRecipes;
            case Items.RecipeGroup.crunchster:
                return crunchsterRecipes;
            case Items.RecipeGroup.swooshler:
                return swooshlerRecipes;
            case Items.RecipeGroup.kettle:
                return kettleRecipes;
        }

        return null;
    }

    /// <summary>
    /// Shuffles the dance barn clothing, then walks it and returns the first piece the player has
    /// never owned that is not already in currentPrizes. The shuffle keeps repeated calls from
    /// always offering the same piece. It returns null once every piece is owned or already taken,
    /// so callers can fill several prize slots without duplicates.
    /// </summary>
    public OobletsItem RandomClothingForTournament(List<OobletsItem> currentPrizes)
    {
        var items = danceBarnClothing;
        items = HelperMonkey.RandomizeBuiltinArray(items,true);

        for (int i = 0; i < items.Length; i++)
        {
            if (ManagerSingleton<Statistics>.I().PlayerHasOwnedThis(items[i]) == false)
            {
                var toReturn = (OobletsItem)items[i];

                if (currentPrizes.Contains(toReturn) == false)
                {
                    return toReturn;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Works the same way as RandomClothingForTournament, but the candidates are dance barn recipes
    /// the player has not unlocked yet.
    /// </summary>
    internal OobletsItem RandomRecipeForTournament(List<OobletsItem> currentPrizes)
    {
        var items = danceBarnRecipes;
        items = HelperMonkey.RandomizeBuiltinArray(items, true);

        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].IsUnlocked() == false)
            {
                var toReturn = (OobletsItem)items[i];

                if (currentPrizes.Contains(toReturn) == false)
                {
                    return toReturn;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A linear search by exact, case-sensitive name. It returns the first matching collection, or
    /// null if none matches.
    /// </summary>
    public ItemCollection GetItemCollection(string n)
    {
        for (int i = 0; i < itemCollections.Length; i++)
        {
            if (itemCollections[i].collectionName == n)
            {
                return itemCollections[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null before the services are up or once the game is not running. Many methods here
    /// call Get() and dereference the result directly, so they depend on that condition being true.
    /// </summary>
    public static ItemLibrary Get()
    {
        if (!QuestLibrary.servicesAndGameRunning)
            return null;

        return ServiceSingleton<DataManager>.I().ItemLibrary();
    }

    /// <summary>
    /// A weighted pick table. vals holds integer weights that line up index by index with items,
    /// and with quantities_ifApplicable when that array is used.
    /// </summary>
    [System.Serializable]
    public class RandomizationHelper
    {
        public string groupName;
        /// <summary>
        /// NonSerialized, so Unity does not store this flag in the asset and it resets on load.
        /// </summary>
        [NonSerialized]
        public bool toggle;

        public int[] vals;
        public UnityEngine.Object[] items;
        public int[] quantities_ifApplicable;

        public class ObjectHolder
        {
            public UnityEngine.Object obj;
            public int quantity;
        }

        /// <summary>
        /// Indexes quantities_ifApplicable with the same random index as items, so that array must
        /// be at least as long as the index that is drawn.
        /// </summary>
        public ObjectHolder GetObjectHolder()
        {
            var idx = GetRandomIndex();
            return new ObjectHolder{obj = items[idx], quantity = quantities_ifApplicable[idx] };
        }

        /// <summary>
        /// Gives the weight of one entry as a percentage of all the weights. For example, vals
        /// {1,3} with index 1 gives 3/4*100 = 75. It returns -1 as a signal when vals and items
        /// differ in length.
        /// </summary>
        public float GetPercentChance(int index)
        {
            if (vals.Length != items.Length)
            {
                return -1;
            }
            else
            {
                float total = 0;
                for (int i = 0; i < vals.Length; i++)
                {
                    total += (float)vals[i];
                }

                return (float)vals[index] / total * 100f;
            }
        }

        public int Total()
        {
            int total = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                total += vals[i];
            }

            return total;
        }

        public UnityEngine.Object GetRandom()
        {
            var index = GetRandomIndex();

            return items[index];
        }

        /// <summary>
        /// Uses this helper's own weights, so the index is valid for items only while the two
        /// arrays have the same length.
        /// </summary>
        public int GetRandomIndex()
        {
            return GetRandomIndex(vals);
        }

        /// <summary>
        /// Adds each index to a list as many times as its weight, then picks uniformly from that
        /// list. Integer Random.Range excludes its upper bound. For example, vals {2,1} builds
        /// {0,0,1}, so index 0 comes back two times in three. Zero or negative weights add no
        /// entries. If no weight is positive, the list is empty and the indexing throws.
        /// </summary>
        public static int GetRandomIndex(int[] vals)
        {
            List<int> possibles = new List<int>();

            for (int i = 0; i < vals.Length; i++)
            {
                for (int j = 0; j < vals[i]; j++)
                {
                    possibles.Add(i);
                }
            }

            return possibles[UnityEngine.Random.Range(0, possibles.Count)];
        }

        internal bool Contains(CollectableItem item)
        {
            return HelperMonkey.ArrayContains(items, item);
        }

        /// <summary>
        /// Flattens the table before searching it: a proxy contributes every item in its proxyFor,
        /// a bundle contributes its bundleOf, and any other entry counts as itself. This lets a
        /// search for a plain item find tables that only list it through a proxy or bundle.
        /// </summary>
        internal bool ContainsIncludingProxy(CollectableItem item)
        {
            List<UnityEngine.Object> rs = new List<UnityEngine.Object>();

            foreach (var v in items)
            {
                if (v is ProxyItem)
                {
                    ProxyItem vs = v as ProxyItem;
                    rs.AddRange(vs.proxyFor);
                }
                else if (v is BundleItem)
                {
                    BundleItem vs = v as BundleItem;
                    rs.Add(vs.bundleOf);
                }
                else
                {
                    rs.Add(v);
                }
            }

            return HelperMonkey.ArrayContains(rs.ToArray(), item);
        }
    }

    #region ItemAndAmount
    [System.Serializable]
    public class ItemAndAmount : SaveableClass
    {
        public CollectableItem itm;
        public int amount;

        #region SaveableClass
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }

        public bool isImportantInstance { get { return true; } }

        /// <summary>
        /// Hands this instance to its dedicated saver, which writes the fields.
        /// </summary>
        public void Save(NewSaveManager saveManager)
        {
            new ItemLibraryItemAndAmount_Save().Save(saveManager, this);
        }
        #endregion

        /// <summary>
        /// Parameterless so that BuildFrom and Clone can construct an instance first and then set
        /// its fields.
        /// </summary>
        public ItemAndAmount() { }
        public ItemAndAmount(CollectableItem _itm, int _amt)
        {
            itm = _itm;
            amount = _amt;
        }

        /// <summary>
        /// Wraps AsReward in a one-element array; that element is null when itm is null.
        /// </summary>
        public Reward[] AsRewards()
        {
            Reward[] toReturn = new Reward[] { AsReward() };
            return toReturn;
        }
        
        public Reward AsReward()
        {
            if(itm == null)
            {
                return null;
            }

            var itemToUse = itm;
            // Checks for the exact ProxyItem type, so a subclass of ProxyItem is not resolved
            // here. Each time a proxy is resolved, GetItem supplies the concrete item the reward
            // will use.
            if(itemToUse.GetType() == typeof(ProxyItem))
            {
                itemToUse = ((ProxyItem)itemToUse).GetItem();
            }

            Reward toReturn = new Reward { rewardType = itemToUse.name == "GummiesItem" ? Reward.RewardType.money : Reward.RewardType.item };

            Reward.RewardType type = toReturn.rewardType;
            //dirty because in the past I didn't make money rewards but instead money items.
            toReturn.item = type == Reward.RewardType.money ? null : itemToUse;

            // For a money reward, quantity is the sum of money, since item is left null.
            toReturn.quantity = amount;

            return toReturn;
        }

        /// <summary>
        /// A non-null container is asked directly, and it treats even the money item as an ordinary
        /// item. Only the player path compares the money item against the money total.
        /// </summary>
        public bool DoHave(InventoryContainer checkThisInstead)
        {
            if(checkThisInstead != null)
            {
                return checkThisInstead.HasItem(itm, amount);
            }
            else
            {
                if (itm.name == "GummiesItem")
                {
                    return ManagerSingleton<InventoryManager>.I().money >= amount;
                }
                return InventoryManager.PlayerInv().HasItem(itm, amount);
            }
        }

        /// <summary>
        /// An entry with a missing item, or with a count of zero or less, counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return itm == null || amount <= 0;
        }

        /// <summary>
        /// Removes one unit per loop pass. On each pass it looks up a fresh cell containing the
        /// item, so a count spread over several stacks is drained across them. If no cell holds the
        /// item, that unit is skipped without any error, and money is decremented without checking
        /// the balance. It always acts on the player inventory, not on a container passed to
        /// DoHave.
        /// </summary>
        public void Consume()
        {
            for (int i = 0; i < amount; i++)
            {
                if (itm.name == "GummiesItem")
                {
                    ManagerSingleton<InventoryManager>.I().money--;
                }
                else
                {
                    InventoryCell cellToUse = InventoryManager.PlayerInv().GetCellContainingItem(itm);
                    if (cellToUse != null)
                    {
                        cellToUse.ConsumeOne();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the placeholders in a template. With doColor, the count is wrapped in green if the
        /// inventory has enough and red if it does not; without doColor, inv is never read. The
        /// plural display name is used only when the count is above 1. For example, amount 3 gives
        /// "3 " followed by the plural name.
        /// </summary>
        public string Description(bool doColor = false, InventoryContainer inv = null)
        {
            if(doColor && inv == null)
            {
                inv = InventoryManager.PlayerInv();
            }
            
            string toReturn = "[n] [itemName]";
            if (doColor)
            {
                toReturn = "<color=[color]>[n]</color> [itemName]";

                if (inv.HasItem(itm,amount))
                {
                    toReturn = toReturn.Replace("[color]", NumberLibrary.greenColor);
                }
                else
                {
                    toReturn = toReturn.Replace("[color]", NumberLibrary.redColor);
                }
            }

            toReturn = toReturn.Replace("[n]", amount.ToString());
            bool isPlural = amount > 1;
            toReturn = toReturn.Replace("[itemName]", itm.DisplayName(isPlural));


            return toReturn;
        }
    }
    #endregion

    #region ItemandAmountGroup
    /// <summary>
    /// A list of ItemAndAmount entries treated as one combined cost.
    /// </summary>
    [System.Serializable]
    public class ItemAndAmountGroup : SaveableClass
    {
        public ItemAndAmount[] items;

        #region SaveableClass
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }

        public bool isImportantInstance { get { return true; } }

        public void Save(NewSaveManager saveManager)
        {
            new ItemLibraryItemAndAmountGroup_Save().Save(saveManager, this);
        }
        #endregion

        /// <summary>
        /// Consumes each entry in array order through ItemAndAmount.Consume, with no check first
        /// that the player has them; PlayerHas is the separate check for that.
        /// </summary>
        public void Consume()
        {
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Consume();
            }
        }

        /// <summary>
        /// Only checks that the array exists and is non-empty. Entries whose own IsEmpty is true
        /// still make the group count as non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            if(items == null || items.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// itms and amts are read in parallel, so amts must be at least as long as itms. This
        /// replaces any existing entries and returns this so the call can be chained after a
        /// constructor.
        /// </summary>
        public ItemAndAmountGroup BuildFrom(CollectableItem[] itms, int[] amts)
        {
            this.items = new ItemAndAmount[itms.Length];
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i] = new ItemAndAmount();
                this.items[i].itm = itms[i];
                this.items[i].amount = amts[i];
            }

            return this;
        }

        /// <summary>
        /// Keeps one slot per entry; an entry with a null item leaves a null in its slot.
        /// </summary>
        public Reward[] AsRewards()
        {
            Reward[] toReturn = new Reward[items.Length];
            for (int i = 0; i < toReturn.Length; i++)
            {
                toReturn[i] = items[i].AsReward();
            }
            return toReturn;
        }

        /// <summary>
        /// A null array counts as affordable, and so does an empty one, since the loop never runs.
        /// Otherwise it stops at the first entry that DoHave reports missing.
        /// </summary>
        public bool PlayerHas(InventoryContainer checkThisInstead)
        {
            if (this.items == null)
            {
                return true;
            }
            
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].DoHave(checkThisInstead) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the entry descriptions in English list form: two entries become "A and B", and
        /// three become "A, B, and C". The result is then passed by reference to LocalizeItemList,
        /// which may rewrite it.
        /// </summary>
        public string GetItemList(bool doColor, InventoryContainer inv)
        {
            string toReturn = "";
            for (int i = 0; i < items.Length; i++)
            {
                toReturn += items[i].Description(doColor,inv);

                if (items.Length == 2 && i == 0)
                {
                    toReturn += " and ";
                }
                if (items.Length >= 3)
                {
                    if (i == items.Length - 2)
                    {
                        toReturn += ", and ";
                    }
                    else if (i != items.Length - 1)
                    {
                        toReturn += ", ";
                    }
                }
            }

            LocalizedGroup.LocalizeItemList(ref toReturn);
            return toReturn;
        }

        public bool IncludesThis(CollectableItem template)
        {
            // A null array is treated as zero entries, so this returns false instead of throwing.
            for (int i = 0; i < (items == null ? 0 : items.Length); i++)
            {
                if(items[i].itm == template)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the amount of the last entry that matches rather than a total. For example,
        /// entries (X,2) and (X,5) give 5. It returns 0 when nothing matches or items is null.
        /// </summary>
        public int NumberOfThisItem(CollectableItem template)
        {
            int toReturn = 0;
            for (int i = 0; i < (items == null ? 0 : items.Length); i++)
            {
                if (items[i].itm == template)
                {
                    toReturn = items[i].amount;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Repeats each item once per unit of its count. For example, (A,2) and (B,1) give A, A, B.
        /// A count of zero or less adds nothing for that entry.
        /// </summary>
        public List<CollectableItem> AsFlatItemList()
        {
            List<CollectableItem> toReturn = new List<CollectableItem>();
            for (int i = 0; i < items.Length; i++)
            {
                for (int j = 0; j < items[i].amount; j++)
                {
                    toReturn.Add(items[i].itm);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Makes new ItemAndAmount entries, so changing an amount in the copy leaves the original
        /// alone. The item assets themselves are shared by reference.
        /// </summary>
        public ItemAndAmountGroup Clone()
        {
            var toReturn = new ItemAndAmountGroup();
            toReturn.items = new ItemAndAmount[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                toReturn.items[i] = new ItemAndAmount();
                toReturn.items[i].itm = items[i].itm;
                toReturn.items[i].amount = items[i].amount;
            }

            return toReturn;
        }
    }
#endregion

    /// <summary>
    /// Picks uniformly among the NPC's favourite items, since integer Random.Range excludes its
    /// upper bound. An empty favourites array makes the indexing throw.
    /// </summary>
    public CollectableItem GetRandomQuestItem(StaticNPCData npc)
    {
        return npc.favouriteItems[UnityEngine.Random.Range(0, npc.favouriteItems.Length)];
    }

    public ItemFootprintData GetFootprint(Footprint i)
    {
        return futureFootprints[(int)i];
    }

    /// <summary>
    /// Finds the mannequin prefab whose name is skinName followed by "_mannequin" and instantiates
    /// it. It then copies the shared cutout material so that setting the clothing texture does not
    /// change every other user of that material. The copy goes on the "clothingMesh" child only
    /// when that child exists. It returns null when no prefab matches.
    /// </summary>
    public GameObject MakeMannequin(string skinName, Texture2D clothingTexture)
    {
        for (int i = 0; i < mannequins.Length; i++)
        {
            string keyToUse = mannequins[i].gameObject.name;

            if (keyToUse == skinName + "_mannequin")
            {
                GameObject toReturn = Instantiate(mannequins[i]);

                Material clothingToUse = GraphicsLibrary.Get().biggerSwatchCutout;
                clothingToUse = Instantiate(clothingToUse);
                clothingToUse.mainTexture = clothingTexture;

                var clothParent = toReturn.transform.Find("clothingMesh");

                if (clothParent != null)
                {
                    clothParent.GetComponent<MeshRenderer>().sharedMaterial = clothingToUse;
                }

                return toReturn;
            }
        }

        return null;
    }

    /// <summary>
    /// This and the other ItemIs checks that compare with GetType require an exact type, so
    /// subclasses of the tested type return false. All of them dereference itm, so it must not be
    /// null.
    /// </summary>
    public static bool ItemIsOobletHat(CollectableItem itm)
    {
        return itm.GetType() == typeof(OobletAccessory) && ((OobletAccessory)itm).type == OobletAccessory.AccessoryType.hat;
    }

    public static bool ItemIsOobletGlasses(CollectableItem itm)
    {
        return itm.GetType() == typeof(OobletAccessory) && ((OobletAccessory)itm).type == OobletAccessory.AccessoryType.glasses;
    }

    public static bool ItemIsOobletFancy(CollectableItem itm)
    {
        return itm.GetType() == typeof(OobletAccessory) && ((OobletAccessory)itm).type == OobletAccessory.AccessoryType.neck;
    }

    public static bool ItemIsOobletShoes(CollectableItem itm)
    {
        return itm.GetType() == typeof(OobletAccessory) && ((OobletAccessory)itm).type == OobletAccessory.AccessoryType.shoes;
    }

    public static bool ItemIsOobletAccessory(CollectableItem itm)
    {
        return itm.GetType() == typeof(OobletAccessory);
    }

    public static bool ItemIsBoots(CollectableItem itm)
    {
        return (itm.GetType() == typeof(WearableItem)) && ((WearableItem)itm).wearableProperties.wearableType == WearableType.boots;
    }

    public static bool ItemIsOuterWalls(CollectableItem itm)
    {
        return (itm.GetType() == typeof(DecorativeItem)) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.outerWalls;
    }

    /// <summary>
    /// Uses as-casts instead of an exact type check, so subclasses of HairMeshItem or WearableItem
    /// also count here.
    /// </summary>
    public static bool ItemIsWearableItemOrHairItem(CollectableItem itm)
    {
        return ((itm as HairMeshItem) != null || (itm as WearableItem) != null);
    }

    public static bool ItemIsBackpack(CollectableItem itm)
    {
        return (itm.GetType() == typeof(WearableItem)) && ((WearableItem)itm).wearableProperties.wearableType == WearableType.backpack;
    }

    public static bool ItemIsPlayerAccessory(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).wearableProperties.wearableType == WearableType.accessory;
    }

    public static bool ItemIsPlayerTop(CollectableItem itm)
    {
        return (itm.GetType() == typeof(WearableItem)) && ((WearableItem)itm).wearableProperties.wearableType == WearableType.top;
    }

    public static bool ItemIsPlayerBottoms(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).wearableProperties.wearableType == WearableType.bottoms;
    }

    public static bool ItemIsSellable(CollectableItem itm)
    {
        return itm.IsTaggedAs(ItemTag.canBeSold);
    }

    public static bool ItemIsInteriorDecor(CollectableItem itm)
    {
        return itm.GetType() == typeof(DecorativeItem) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.interiorDecor;
    }

    public static bool ItemIsWallpaper(CollectableItem itm)
    {
        return itm.GetType() == typeof(DecorativeItem) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.innerWalls;
    }

    public static bool ItemIsFlooring(CollectableItem itm)
    {
        return itm.GetType() == typeof(DecorativeItem) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.flooring;
    }

    /// <summary>
    /// Tests the same outerWalls decor type as ItemIsOuterWalls, so the two always give the same
    /// answer.
    /// </summary>
    public static bool ItemIsPaint(CollectableItem itm)
    {
        return itm.GetType() == typeof(DecorativeItem) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.outerWalls;
    }

    public static bool ItemIsExteriorDecor(CollectableItem itm)
    {
        return itm.GetType() == typeof(DecorativeItem) && ((DecorativeItem)itm).decorData.type == PlayerBuildingDecor.DecorType.exteriorDecor;
    }

    public static bool ItemIsFurniture(CollectableItem itm)
    {
        return (itm.GetType() == typeof(PlaceableItem));
    }

    public static bool ItemIsSeed(CollectableItem itm)
    {
        return (itm.GetType() == typeof(SeedItem));
    }

    /// <summary>
    /// Looks for a processor recipe with exactly one input entry, where that input is this item. A
    /// hit is cached on the item, so later calls return without scanning. Misses are not cached, so
    /// an item with no such recipe scans allRecipes on every call.
    /// </summary>
    public static CraftingRecipe GetProcessorRecipeForItem(CollectableItem itm)
    {
        if(itm.cachedProcessorRecipe != null)
        {
            return itm.cachedProcessorRecipe;
        }

        for (int i = 0; i < ItemLibrary.Get().allRecipes.Length; i++)
        {
            if(ItemLibrary.Get().allRecipes[i].inItems.Length != 1)
            {
                continue;
            }

            if (ItemLibrary.Get().allRecipes[i].inItems[0].itm == itm)
            {
                if (ItemLibrary.Get().allRecipes[i].isProcessorRec == true)
                {
                    itm.cachedProcessorRecipe = ItemLibrary.Get().allRecipes[i];
                    return ItemLibrary.Get().allRecipes[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a currency to the item that represents it. Baubles have no field here and are looked up
    /// in the full library by a fixed identifier. Unlisted currencies log an error and return null.
    /// </summary>
    public CollectableItem CurrencyToToken(PurchaseHook.Currency currency)
    {
        switch(currency)
        {
            case PurchaseHook.Currency.frunbunsToken:
                return frunbunsToken;
            case PurchaseHook.Currency.mimpinsToken:
                return mimpinsToken;
            case PurchaseHook.Currency.mossproutsToken:
                return mossproutsToken;
            case PurchaseHook.Currency.peaksnubsToken:
                return peaksnubsToken;
            case PurchaseHook.Currency.gember:
                return gember;
            case PurchaseHook.Currency.candies:
                return halloweenCandy;
            case PurchaseHook.Currency.arcadeTickets:
                return arcadeTicket;
            case PurchaseHook.Currency.baubles:
                return FullItemLibrary.Get().GetItemByUUID("fdb240eac1fd3bf408d26c109d700fab");
        }

        Debug.LogError("Clubhouse case not defined.");
        return null;
    }

    /// <summary>
    /// Only the four clubhouses listed have tokens; any other value logs an error and returns null.
    /// </summary>
    public CollectableItem ClubhouseToToken(Clubhouse cb)
    {
        switch (cb)
        {
            case Clubhouse.frunbuns:
                return frunbunsToken;
            case Clubhouse.mimpins:
                return mimpinsToken;
            case Clubhouse.mossprouts:
                return mossproutsToken;
            case Clubhouse.peaksnubs:
                return peaksnubsToken;
        }

        Debug.LogError("Clubhouse case not defined.");
        return null;
    }

    /// <summary>
    /// Renders the item as a world object, scales it by height and width to the requested size, and
    /// returns whatever FakeCenterPivot gives back for it.
    /// </summary>
    public static GameObject CollectableItem_RenderInWorld(CollectableItem itm, float size)
    {
        var toReturn = itm.RenderInWorld();
        GraphicsLibrary.ResizeGameObject(toReturn, RenderUIMesh.SizeAdjusterMethod.heightAndWidth, size);
        return HelperMonkey.FakeCenterPivot(toReturn);
    }
}
