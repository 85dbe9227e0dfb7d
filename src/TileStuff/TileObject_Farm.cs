/*
 * Tracks one farm plot's soil and crop state and turns the player's tool use into queued
 * interactions. DetermineAction and the tool-specific action methods inspect the held item and
 * attach a completion delegate, plus energy, animation and delay settings, to a PlayerInteraction.
 * Those delegates (Till, PlantSeed, WaterInteraction, Fertilize, Harvest and others) later change
 * the public fields, which hold the saved state. Tick advances growth, drying, wilting, freezing
 * and recovery by one step, and FetchHeaders, GetProgress and GetCropGrowthIndex read the same
 * fields for display. Neighbouring tiles are looked up lazily through TileManager and cached on
 * first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TileStuff
{
    /// <summary>
    /// The public fields are the plot's persisted state; neighbour references are marked
    /// NonSerialized and are rebuilt by lookup.
    /// </summary>
    [Serializable]
    public class TileObject_Farm : SaveableClass
    {
        //save data
        public TileData tile;
        /// <summary>
        /// Set by Till and cleared by UnTill; DetermineAction requires it for watering and
        /// planting, and PlantSeed checks it again.
        /// </summary>
        public bool tilled;
        /// <summary>
        /// Counts down by one on each regular Tick. Zero or more means wet, and -1440 or lower
        /// means super dry. Player watering sets 1440, sprinklers set 5, rain holds it at no less
        /// than 720, and untilling sets -1.
        /// </summary>
        public int wetness;
        public bool cropPlanted = false;
        /// <summary>
        /// A crop with either flag set doesn't grow and doesn't count as living.
        /// </summary>
        public bool cropWilted = false;
        public bool cropFrozen = false;
        /// <summary>
        /// Set to 1 by Warm and decremented on each non-bonus Tick after the freeze check. Freezing
        /// is allowed only once it drops below zero, so a single Warm covers the freeze checks of
        /// the next two regular ticks: 1, then 0, then -1.
        /// </summary>
        public int beingWarmed;
        /// <summary>
        /// Growth ticks, compared with crop.GetGrowTime(rarityIfOoblet) to decide the grown state.
        /// It isn't capped, so fertilizer can push it past the grow time.
        /// </summary>
        public int cropGrowthProgress = 0;
        /// <summary>
        /// Harvests taken from the current planting; RemoveCrop resets it to zero.
        /// </summary>
        public int numberOfHarvests = 0;
        public CropData crop;

        /// <summary>
        /// Set only when an ooblet bulb is planted, but every grow-time lookup in this class passes
        /// it.
        /// </summary>
        public OobletSpeciesData.SpeciesVariation.Rarity rarityIfOoblet;

        /// <summary>
        /// Ticks left before a wilted or frozen crop returns. It is set to 360 on wilting and 120
        /// on freezing, and counts down only while Recovering() is true.
        /// </summary>
        public int cropRecoveryTimer = 0;
        /// <summary>
        /// A percentage that shortens the days-left text in FetchHeaders; a value of 20 shows 80%
        /// of the remaining days.
        /// </summary>
        public int bonus = 0;
        public bool ignoreOobletBonus = false;
        /// <summary>
        /// Set by antifreeze items. It blocks ShouldBeFrozen and makes CanAntifreeze report -2.
        /// </summary>
        public bool antiFreeze = false;

        //other stuff
        [NonSerialized]
        private bool neighborsCached;

        /// <summary>
        /// The eight surrounding tiles in the XZ plane, filled by CacheNeighbors. Any of them can
        /// be null where TileManager finds no tile.
        /// </summary>
        [NonSerialized]
        private TileData rightNeighbor;
        [NonSerialized]
        private TileData leftNeighbor;
        [NonSerialized]
        private TileData forwardNeighbor;
        [NonSerialized]
        private TileData backNeighbor;
        [NonSerialized]
        private TileData frontRightNeighbor;
        [NonSerialized]
        private TileData frontLeftNeighbor;
        [NonSerialized]
        private TileData backRightNeighbor;
        [NonSerialized]
        private TileData backLeftNeighbor;

        /// <summary>
        /// The same eight tiles in a fixed order: right, left, forward, back, then the four
        /// diagonals.
        /// </summary>
        private TileData[] allNeighbours;

        /// <summary>
        /// Set by Tick when this object has no tile attached.
        /// </summary>
        public bool outOfSync = false;

        /// <summary>
        /// Each accessor triggers the one-time lookup before returning its neighbour, so callers
        /// never read an unfilled field.
        /// </summary>
        private TileData RightNeighbour()
        {
            CacheNeighbors();
            return rightNeighbor;
        }
        private TileData LeftNeighbour()
        {
            CacheNeighbors();
            return leftNeighbor;
        }
        private TileData ForwardNeighbour()
        {
            CacheNeighbors();
            return forwardNeighbor;
        }
        private TileData BackNeighbour()
        {
            CacheNeighbors();
            return backNeighbor;
        }
        private TileData FrontRightNeighbour()
        {
            CacheNeighbors();
            return frontRightNeighbor;
        }
        private TileData FrontLeftNeighbour()
        {
            CacheNeighbors();
            return frontLeftNeighbor;
        }
        private TileData BackRightNeighbour()
        {
            CacheNeighbors();
            return backRightNeighbor;
        }
        private TileData BackLeftNeighbour()
        {
            CacheNeighbors();
            return backLeftNeighbor;
        }
        private TileData[] GetNeighbours()
        {
            CacheNeighbors();
            return allNeighbours;
        }

        /// <summary>
        /// Runs the eight FindTile lookups only on the first call; the flag is set after the array
        /// is built, so later calls return at once. Offsets are whole units on X and Z: a tile at
        /// (3,0,5) gets (4,0,5) on the right and (2,0,6) front-left.
        /// </summary>
        private void CacheNeighbors()
        {
            if (neighborsCached)
                return;

            TileManager tileManager = ManagerSingleton<TileManager>.I();

            rightNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.right);
            leftNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.left);
            forwardNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.forward);
            backNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.back);
            frontRightNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.right + Vector3.forward);
            frontLeftNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.left + Vector3.forward);
            backRightNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.right + Vector3.back);
            backLeftNeighbor = tileManager.FindTile(tile.scene, tile.position + Vector3.left + Vector3.back);


            allNeighbours = new TileData[]
            {
                rightNeighbor,
                leftNeighbor,
                forwardNeighbor,
                backNeighbor,
                frontRightNeighbor,
                frontLeftNeighbor,
                backRightNeighbor,
                backLeftNeighbor
            };
            neighborsCached = true;
        }

        public void CalculateBonus()
        {
        }

        /// <summary>
        /// Counts tilled tiles reachable through orthogonal steps. The starting tile counts only if
        /// a tilled neighbour leads back to it, so a lone tilled tile gives 0 and two adjacent
        /// tilled tiles give 2.
        /// </summary>
        private int NumberOfConnectedTiles()
        {
            List<IntVector3> tilesLookedAt = new List<IntVector3>();
            List<IntVector3> tilesTilled = new List<IntVector3>();
            GetAllConnectedTiles(tilesLookedAt, tilesTilled);
            return tilesTilled.Count;
        }

        /// <summary>
        /// Depth-first flood fill over the four orthogonal neighbours, recursing into each tilled
        /// one through its own farm data. tilesLookedAt stops revisits, so the recursion ends even
        /// on loops of tiles, and tilesTilled collects the result. Both lists are shared by the
        /// whole recursion, so callers pass fresh empty ones.
        /// </summary>
        public void GetAllConnectedTiles(List<IntVector3> tilesLookedAt, List<IntVector3> tilesTilled)
        {
            TileData[] orthogonalNeighbours = new TileData[] { LeftNeighbour(), RightNeighbour(), ForwardNeighbour(), BackNeighbour() };

            for (int i = 0; i < orthogonalNeighbours.Length; i++)
            {
                if (orthogonalNeighbours[i] == null)
                    continue;

                // Positions are rounded to integers so float drift can't defeat the Contains
                // checks; the struct's default equality compares all three fields.
                IntVector3 intVector = new IntVector3(orthogonalNeighbours[i].position);

                if (tilesLookedAt.Contains(intVector))
                    continue;

                tilesLookedAt.Add(intVector);

                if (!tilesTilled.Contains(intVector) && NeighbourTilled(orthogonalNeighbours[i]))
                {
                    tilesTilled.Add(intVector);
                    orthogonalNeighbours[i].FarmData(true).GetAllConnectedTiles(tilesLookedAt, tilesTilled);
                }
            }
        }

        /// <summary>
        /// Missing tiles and tiles with empty status count as untilled without their farm data
        /// being read; otherwise the neighbour's tilled flag decides.
        /// </summary>
        private bool NeighbourTilled(TileData tile)
        {
            if (tile == null)
                return false;
            if (tile.status == TileStatus.empty)
                return false;
            return tile.FarmData(true).tilled;
        }

        /// <summary>
        /// True when at least one of the four orthogonal neighbours is missing or untilled.
        /// </summary>
        private bool OneNeighbourUntilled()
        {
            return !NeighbourTilled(RightNeighbour()) || !NeighbourTilled(ForwardNeighbour()) || !NeighbourTilled(LeftNeighbour()) || !NeighbourTilled(BackNeighbour());
        }

        /// <summary>
        /// An integer grid key, used here only for equality checks in the flood fill.
        /// </summary>
        public struct IntVector3
        {
            private int x;
            private int y;
            private int z;

            public IntVector3(int xx, int yy, int zz)
            {
                x = xx;
                y = yy;
                z = zz;
            }

            public IntVector3(Vector3 v)
            {
                x = Mathf.RoundToInt(v.x);
                y = Mathf.RoundToInt(v.y);
                z = Mathf.RoundToInt(v.z);
            }
        }

        /// <summary>
        /// Only configures the interaction; the tilling itself happens when the interaction
        /// completes and calls Till. If tilling is switched off or this tile has an ooblet job, the
        /// completion shows a message and no energy cost, tool use or delay is set.
        /// </summary>
        public void HoeAction(PlayerInteraction i)
        {
            if (!SystemToggle.Get().till)
            {
                i.completeAction += new PlayerInteraction.InteractionDelegate(this.CantTill);
                return;
            }
            if (OobletJobHandler.TileHasJob(this.tile))
            {
                i.completeAction += new PlayerInteraction.InteractionDelegate(TileData.CantInteract_Job);
            }
            else
            {
                i.completeAction += new PlayerInteraction.InteractionDelegate(this.Till);
                i.energyCost = JobLibrary.Get().energyCost_hoe;
                i.useTool = true;
                i.audioSequence = AudioLibrary.Get().hoeingSound;
                i.animationTag = "hoeing_pull";
                i.SetDelay(JobLibrary.Get().hoeDuration);
                i.SetEndDelay(JobLibrary.Get().hoeDuration2);
            }
        }

        /// <summary>
        /// Opens a confirmation dialog and hooks the parameterless UnTill to its confirm action, so
        /// the crop is destroyed only after the player agrees.
        /// </summary>
        public void ValidateUnTill(PlayerInteraction i)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(TileData.tillCropConfirmation.ToString(), 0f, false);
            UI_ConfirmationDialog.instance.action += new UI_ConfirmationDialog.DoThis(this.UnTill);
        }

        public void CantUntill(PlayerInteraction i)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(TileData.oobletGrowingHere.ToString(), -1, false, true, true);
        }

        /// <summary>
        /// An ooblet bulb can't be dug up, and any other crop goes through confirmation. Only an
        /// empty plot is untilled directly with the full hoe cost, animation and delays; the two
        /// message paths set none of these.
        /// </summary>
        public void UnTillAction(PlayerInteraction i)
        {
            if (this.cropPlanted && this.crop.cropTag == WorldItemManager.CropTag.oobletBulb)
            {
                i.completeAction += new PlayerInteraction.InteractionDelegate(this.CantUntill);
                return;
            }
            if (this.cropPlanted)
            {
                i.completeAction += new PlayerInteraction.InteractionDelegate(this.ValidateUnTill);
                return;
            }
            i.completeAction += new PlayerInteraction.InteractionDelegate(this.UnTill);
            i.energyCost = JobLibrary.Get().energyCost_hoe;
            i.useTool = true;
            i.animationTag = "hoeing_pull";
            i.audioSequence = AudioLibrary.Get().hoeingSound;
            i.SetDelay(JobLibrary.Get().hoeDuration);
            i.SetEndDelay(JobLibrary.Get().hoeDuration2);
        }

        private bool WiltedOrFrozen()
        {
            return this.cropWilted || this.cropFrozen;
        }

        /// <summary>
        /// Returns {meter style, crop name, status text}, or an empty array when nothing is
        /// planted. A wet, healthy crop shows days left: GrowTimeInDays times the unfinished
        /// fraction, clamped to 0..10000, then scaled by 1 - bonus/100. For example, 4 days at 25%
        /// progress with bonus 20 gives 3 × 0.8 = 2.4.
        /// </summary>
        public string[] FetchHeaders()
        {
            if (this.cropPlanted)
            {
                string cropName = "";
                // Ooblet bulbs show the species name; other crops show the crop item's display
                // name.
                if (this.crop.cropTag == WorldItemManager.CropTag.oobletBulb)
                {
                    cropName = OobletLibrary.Get().GetOobletType(this.crop.associatedOoblet).visualName_obj;
                }
                else
                {
                    cropName = FullItemLibrary.Get().GetCropItem(this.crop.cropTag).DisplayName(false);
                }
                if (this.IsWet() && !this.WiltedOrFrozen())
                {
                    float daysLeft = Mathf.Clamp(this.crop.GrowTimeInDays(this.rarityIfOoblet) * (1f - this.GetProgress()), 0f, 10000f);
                    float bonusFactor = (float)this.bonus * 0.01f;
                    bonusFactor = 1f - bonusFactor;
                    string daysText = NumberLibrary.PrettyFloat(daysLeft * bonusFactor, true);
                    return new string[] { "progressMeter_wet", cropName, daysText };
                }
                // For crops that aren't growing, recovery is checked before wilted and frozen, and
                // a dry but healthy crop falls through to the dry label.
                if (this.WiltedOrFrozen())
                {
                    if (this.Recovering())
                    {
                        // Frozen is tested first, so a crop that is both frozen and wilted shows
                        // the melting label while it recovers.
                        return new string[] { "progressMeter_dry", cropName, this.cropFrozen ? TileData.meltingLabel.ToString() : TileData.recoveringLabel.ToString() };
                    }
                    if (this.cropWilted)
                    {
                        return new string[] { "progressMeter_dry", cropName, TileData.wiltedLabel.ToString() };
                    }
                    if (this.cropFrozen)
                    {
                        return new string[] { "progressMeter_dry", cropName, TileData.frozenLabel.ToString() };
                    }
                }
                return new string[] { "progressMeter_dry", cropName, TileData.dryLabel.ToString() };
            }
            return new string[0];
        }

        /// <summary>
        /// The fraction of growth done. It exceeds 1 once progress runs past the grow time, which
        /// FetchHeaders absorbs by clamping days left at zero.
        /// </summary>
        public float GetProgress()
        {
            if (this.cropPlanted)
            {
                return (float)this.cropGrowthProgress / (float)this.crop.GetGrowTime(this.rarityIfOoblet);
            }
            return 0f;
        }

        /// <summary>
        /// Handles the primary button only; other buttons leave the interaction untouched. A grown
        /// crop takes priority over any held item: it is harvested if there is room, and otherwise
        /// the player gets the no-room message for ooblets or the generic can't-get message.
        /// Otherwise the held item picks the action in this order: hoe, watering can, fertilizer,
        /// antifreeze, seed.
        /// </summary>
        public void DetermineAction(PlayerInteraction i)
        {
            if (i.btnPress != 0)
            {
                return;
            }
            if (this.CropIsGrown())
            {
                if (this.InventoryCanAcceptHavest())
                {
                    i.completeAction += new PlayerInteraction.InteractionDelegate(this.Harvest);
                    i.audioSequence = AudioLibrary.Get().harvestingSound;
                    i.energyCost = JobLibrary.Get().energyCost_harvest_farm;
                    i.animationTag = "harvesting";
                    i.SetDelay(0.4f);
                    return;
                }
                if (this.crop.cropTag == WorldItemManager.CropTag.oobletBulb)
                {
                    i.completeAction += new PlayerInteraction.InteractionDelegate(this.NoRoom);
                    return;
                }
                i.completeAction += new PlayerInteraction.InteractionDelegate(StaticPickup.CantGet);
                return;
            }
            else
            {
                if (i.hotbarItem == null)
                {
                    i.NoAction();
                    return;
                }
                // There is no return after queueing the untill, so the checks below still run
                // against the same held item.
                if (this.tilled && i.hotbarItem.ItemNameIs("hoe"))
                {
                    this.UnTillAction(i);
                }
                if (i.hotbarItem.ItemTagged(ItemTag.wateringCan))
                {
                    if (!this.tilled)
                    {
                        i.NoAction();
                        return;
                    }
                    // Watering needs at least 10 units in the can, matching the 10 that
                    // WaterInteraction removes.
                    if (ManagerSingleton<InventoryManager>.I().GetWateringCanLevel() >= 10)
                    {
                        i.energyCost = JobLibrary.Get().energyCost_water;
                        i.animationTag = "watering";
                        i.useTool = true;
                        i.audioSequence = AudioLibrary.Get().wateringSound;
                        i.completeAction += new PlayerInteraction.InteractionDelegate(this.WaterInteraction);
                        i.SetDelay(JobLibrary.WCP().actionDelay);
                        i.SetEndDelay(JobLibrary.WCP().endActionDelay);
                        return;
                    }
                    i.animationTag = "noWater";
                    i.completeAction += new PlayerInteraction.InteractionDelegate(this.NoWaterInteraction);
                    return;
                }
                else if (i.hotbarItem.ItemTagged(ItemTag.fertilizer) || i.hotbarItem.ItemTagged(ItemTag.wetnessFertilizer))
                {
                    if (this.CanFertilize())
                    {
                        i.animationTag = "useFert";
                        i.completeAction += new PlayerInteraction.InteractionDelegate(this.Fertilize);
                        i.audioSequence = AudioLibrary.Get().fertilizingSound;
                        return;
                    }
                    i.NoAction();
                    return;
                }
                else
                {
                    if (i.hotbarItem.ItemTagged(ItemTag.antiFreeze))
                    {
                        // CanAntifreeze codes: 0 means apply, -1 means there is no growing crop,
                        // and -2 means the plot is already protected.
                        int p = this.CanAntifreeze();
                        if (p == 0)
                        {
                            i.animationTag = "useFert";
                            i.completeAction += new PlayerInteraction.InteractionDelegate(this.Meltilize);
                            i.audioSequence = AudioLibrary.Get().fertilizingSound;
                            return;
                        }
                        if (p == -1)
                        {
                            i.NoAction();
                            return;
                        }
                        if (p == -2)
                        {
                            i.completeAction += new PlayerInteraction.InteractionDelegate(this.CantMeltilize);
                            return;
                        }
                    }
                    // A seed needs a tilled, empty plot; the planting itself is deferred to
                    // PlantSeed.
                    if (i.hotbarItem.IsSeed())
                    {
                        if (!this.tilled)
                        {
                            i.NoAction();
                            return;
                        }
                        if (this.cropPlanted)
                        {
                            i.NoAction();
                            return;
                        }
                        i.completeAction += new PlayerInteraction.InteractionDelegate(this.PlantSeed);
                        i.audioSequence = AudioLibrary.Get().plantingSound;
                        i.energyCost = JobLibrary.Get().energyCost_plant;
                        i.animationTag = "plant";
                        i.SetDelay(JobLibrary.Get().plantDuration2);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Reached only when antifreeze is already applied; the wording depends on whether today is
        /// snowy.
        /// </summary>
        private void CantMeltilize(PlayerInteraction i)
        {
            DialogueHandler dialogueHandler;
            string text;
            if (ServiceSingleton<GameManager>.I().todayTag != GameManager.DayTag.snowy)
            {
                dialogueHandler = DialogueHandler.I();
                text = TextLibrary.cantMeltNotCold.ToString();
            }
            else
            {
                dialogueHandler = DialogueHandler.I();
                text = TextLibrary.alreadyMelted.ToString();
            }
            dialogueHandler.JustSpeak_String(NPCName.playersOwnThoughts, text, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }

        private void NoRoom(PlayerInteraction i)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.noRoomForOoblets.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }

        /// <summary>
        /// An ooblet bulb needs a free ooblet slot; other crops are checked for room for one item
        /// of the crop.
        /// </summary>
        public bool InventoryCanAcceptHavest()
        {
            if (this.crop.cropTag == WorldItemManager.CropTag.oobletBulb)
            {
                return ManagerSingleton<OobletManager>.I().RoomInPlayerOoblets();
            }
            CollectableItem cropItem = FullItemLibrary.Get().GetCropItem(this.crop.cropTag);
            return InventoryManager.PlayerInv().CanAcceptItem(cropItem, 1);
        }

        /// <summary>
        /// Harvests by scattering the crop item on the ground instead of adding it to an inventory,
        /// then counts the harvest as usual.
        /// </summary>
        public void Harvest_Drop()
        {
            this.HarvestCrop(null, true);
            this.CompleteHarvest();
        }

        /// <summary>
        /// An ooblet bulb becomes a level 1 creature, and other crops go to the player inventory.
        /// CompleteHarvest runs last because it may clear crop, which both harvest paths still
        /// read.
        /// </summary>
        public void Harvest(PlayerInteraction i)
        {
            if (this.crop.cropTag != WorldItemManager.CropTag.oobletBulb)
            {
                this.HarvestCrop(null, false);
            }
            else
            {
                this.HarvestCreature(1);
            }
            this.CompleteHarvest();
        }

        /// <summary>
        /// Builds a player ooblet from the species' first default stats at the bulb's rarity,
        /// spawns it above the tile raised by the crop's vOffset, adds a HomeBuddy and hands it to
        /// WorldItemManager with the crop's replacement prefab. A failure in
        /// Interactable.DefaultAll is only logged, so the harvest and statistics still complete.
        /// </summary>
        private void HarvestCreature(int level)
        {
            Vector3 spawnPosition = this.tile.position + Vector3.up * this.crop.vOffset;
            OobletSpecies associatedOoblet = this.crop.associatedOoblet;
            OobletStats oobletStats = OobletLibrary.Get().GetOobletType(associatedOoblet).defaultStats[0];
            PlayerOoblet oobStats = ManagerSingleton<OobletManager>.I().MakePlayerOoblet(oobletStats, true, false, this.rarityIfOoblet);
            oobStats.stats.level = level;
            HomeBuddy homeBuddy = oobStats.stats.oobletType.SpawnOoblet(oobStats.stats, spawnPosition, Quaternion.identity, null).AddComponent<HomeBuddy>();
            try
            {
                Interactable.DefaultAll();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            ManagerSingleton<WorldItemManager>.I().HarvestCreature(homeBuddy, this.crop.cropHarvestReplacementPrefab, spawnPosition);
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.raiseOoblet, 1);
            ManagerSingleton<Stats.Statistics>.I().LogAction_SpecificDetails(Stats.ActionType.raiseOoblet_specific, (int)associatedOoblet, 1);
            if (oobletStats.rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy)
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.raiseOoblet_gleamy, 1);
            }
        }

        public void CantTill(PlayerInteraction i)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.stopTilling.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }

        /// <summary>
        /// Does nothing when no tile is attached. After marking the plot tilled, it recalculates
        /// bonuses for every tile in the scene, not just this one.
        /// </summary>
        public void Till(PlayerInteraction i)
        {
            if (this.tile == null)
            {
                return;
            }
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.tileTilled, 1);
            this.tilled = true;
            this.tile.status = TileStatus.farm;
            ManagerSingleton<TileManager>.I().EveryTileCalculateBonus(this.tile.scene);
            this.RefreshInteractor();
        }

        /// <summary>
        /// Wetness goes to -1, which is dry but far from the -1440 super-dry threshold. The crop is
        /// removed before the status becomes empty.
        /// </summary>
        public void UnTill(PlayerInteraction i)
        {
            if (this.tile == null)
            {
                return;
            }
            this.tilled = false;
            this.wetness = -1;
            this.RemoveCrop(null);
            this.tile.status = TileStatus.empty;
            ManagerSingleton<TileManager>.I().EveryTileCalculateBonus(this.tile.scene);
            this.RefreshInteractor();
        }

        /// <summary>
        /// A parameterless overload that matches the confirmation dialog's callback.
        /// </summary>
        public void UnTill()
        {
            this.UnTill(null);
        }

        /// <summary>
        /// Sends crop items into the given container. Ooblet bulbs are skipped entirely, so the
        /// crop and harvest count stay unchanged.
        /// </summary>
        public void HarvestToContainer(InventoryContainer c)
        {
            if (this.crop.cropTag != WorldItemManager.CropTag.oobletBulb)
            {
                this.HarvestCrop(c, false);
            }
            else
            {
                return;
            }
            this.CompleteHarvest();
        }

        /// <summary>
        /// Counts the harvest, then either removes the crop once its harvest limit is reached or
        /// rolls growth back for regrowth. With a grow time of 2880 and recurringReturnToValue 0.5,
        /// progress resets to 1440, so half the growth repeats before the next harvest.
        /// </summary>
        private void CompleteHarvest()
        {
            this.numberOfHarvests++;
            if (this.crop == null || this.numberOfHarvests >= this.crop.numberOfHarvests)
            {
                this.RemoveCrop(null);
                return;
            }
            float growTime = (float)this.crop.GetGrowTime(this.rarityIfOoblet);
            float returnTo = this.crop.recurringReturnToValue;
            this.cropGrowthProgress = Mathf.RoundToInt(growTime * returnTo);
        }

        /// <summary>
        /// A missing crop clears the plot and logs; a missing item only logs. In both cases no
        /// yield or statistics are recorded. Otherwise the yield goes to the container if one is
        /// given, else to a ground explosion when justDrop is set, else to the player inventory
        /// with a flying-icon effect.
        /// </summary>
        private void HarvestCrop(InventoryContainer c = null, bool justDrop = false)
        {
            if (this.crop == null)
            {
                this.RemoveCrop(null);
                DebugGUI.OobletsException("crop is null", null, false, false, "");
                return;
            }
            CollectableItem cropItem = FullItemLibrary.Get().GetCropItem(this.crop.cropTag);
            if (cropItem == null)
            {
                DebugGUI.OobletsException("harvest crop - item is null" + this.crop.cropTag.ToString(), null, false, false, "");
                return;
            }
            int harvestYields = this.crop.harvestYields;
            if (c == null)
            {
                if (justDrop)
                {
                    // A failed explosion is logged and swallowed, so statistics are still recorded
                    // and the caller still completes the harvest.
                    try
                    {
                        PickupSpawner.I().ItemExplosion_New(cropItem, harvestYields, this.tile.position + Vector3.up * 0.2f, 3f, this.tile.scene, false, 1f, true);
                    }
                    catch (Exception innerException)
                    {
                        DebugGUI.OobletsException("couldn't perform explosion", innerException, false, false, "");
                    }
                }
                else
                {
                    InventoryManager.PlayerInv().Add(cropItem, harvestYields, false);
                    HelperMonkey.ShootInventoryItem(false, cropItem.Sprite, this.tile.position);
                }
            }
            else
            {
                c.Add(cropItem, harvestYields, false);
            }
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.harvestCrop, 1);
            ManagerSingleton<Stats.Statistics>.I().LogAction_SpecificItem(Stats.ActionType.harvestCrop_specific, cropItem, harvestYields);
        }

        /// <summary>
        /// Plants only on a plot with no crop and reports whether it did. It doesn't check tilled,
        /// leaving that to callers such as PlantSeed, and it refreshes the interactor either way.
        /// </summary>
        public bool PlantSeed_Simple(SeedItem seedItem)
        {
            bool result = false;
            if (!this.cropPlanted)
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.plantedSeed_all, 1);
                ManagerSingleton<Stats.Statistics>.I().LogPlantOf(seedItem.associatedCrop, 1);
                if (seedItem.associatedCrop == WorldItemManager.CropTag.oobletBulb)
                {
                    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.plantedOobletSeed, 1);
                    this.rarityIfOoblet = seedItem.oobletRarity;
                }
                this.cropPlanted = true;
                this.crop = FarmingLibrary.Get().GetCropForSeed(seedItem);
                // Any dry reading is raised to -1, so a new seed doesn't inherit super-dryness:
                // -2000 becomes -1, while 300 stays 300.
                if (this.wetness < 0)
                {
                    this.wetness = -1;
                }
                result = true;
            }
            this.RefreshInteractor();
            return result;
        }

        /// <summary>
        /// Consumes one seed only when planting succeeded. It then refreshes the coop bonus of
        /// furniture on all eight neighbouring tiles, even when nothing was planted.
        /// </summary>
        public void PlantSeed(PlayerInteraction i)
        {
            InventoryCell hotbarItem = i.hotbarItem;
            if (hotbarItem == null)
            {
                return;
            }
            if (!hotbarItem.IsSeed())
            {
                return;
            }
            if (!this.tilled)
            {
                return;
            }
            if (PlantSeed_Simple(hotbarItem.template as SeedItem))
            {
                hotbarItem.ConsumeOne();
            }
            TileData[] neighbours = GetNeighbours();
            for (int j = 0; j < neighbours.Length; j++)
            {
                TileData tileData = neighbours[j];
                if (tileData != null && tileData.furnitureOnMe != null)
                {
                    for (int k = 0; k < tileData.furnitureOnMe.Length; k++)
                    {
                        TileObject_Furniture tileObject_Furniture = tileData.furnitureOnMe[k];
                        if (tileObject_Furniture != null)
                        {
                            tileObject_Furniture.RefreshOobcoopBonus(false);
                        }
                    }
                }
            }
        }

        private void RefreshInteractor()
        {
            this.tile.RefreshInteractor();
        }

        /// <summary>
        /// Removes 10 from the held can, refreshes the hotbar display, then waters as a player
        /// action so the watering statistic can be logged.
        /// </summary>
        public void WaterInteraction(PlayerInteraction i = null)
        {
            if (i.hotbarItem.ItemTagged(ItemTag.wateringCan))
            {
                ManagerSingleton<InventoryManager>.I().DepleteCan(i.hotbarItem.template as WateringCanItem, 10);
                UI_HotBar.RefreshIfInstanced();
                this.Water(false, false, true);
            }
        }

        /// <summary>
        /// Sprinklers act only on a dry plot and give it 5 ticks; other sources set 1440 whatever
        /// the current wetness. For example, a sprinkler on wetness -3 sets 5 and on wetness 2 does
        /// nothing, while a can on wetness 100 sets 1440. Only player actions on a previously dry
        /// plot are counted, and sprinkler watering skips the interactor refresh.
        /// </summary>
        public void Water(bool fromSprinkler = false, bool fromOoblet = false, bool waterAction = false)
        {
            bool wasWet = this.IsWet();
            if (fromSprinkler && wasWet)
            {
                return;
            }
            this.wetness = (fromSprinkler ? 5 : 1440);
            if (!wasWet && waterAction)
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.wateredTile, 1);
            }
            if (!fromSprinkler)
            {
                this.RefreshInteractor();
            }
        }

        public void Warm()
        {
            this.beingWarmed = 1;
        }

        /// <summary>
        /// Maps clamped progress onto the crop's mesh list. With 5 meshes and a grow time of 1000,
        /// progress 600 gives floor(4 × 0.6) = 2, and any progress at or past 1000 gives 4, the
        /// last mesh. It returns -1 with no crop; a planted flag without crop data also draws a
        /// debug sphere at the tile.
        /// </summary>
        public int GetCropGrowthIndex()
        {
            if (!this.cropPlanted)
            {
                return -1;
            }
            if (this.crop == null)
            {
                HelperMonkey.DrawSphere(this.tile.position, Color.cyan, 1f, -1f);
                return -1;
            }
            float progress = (float)Mathf.Clamp(this.cropGrowthProgress, 0, this.crop.GetGrowTime(this.rarityIfOoblet));
            return Mathf.FloorToInt((float)(this.crop.meshes.Length - 1) * (progress / (float)this.crop.GetGrowTime(this.rarityIfOoblet)));
        }

        public bool LivingCrop()
        {
            return this.cropPlanted && !this.cropWilted && !this.cropFrozen;
        }

        /// <summary>
        /// Starting from a fresh player watering at 1440, reaching this takes 2880 regular ticks
        /// without rain.
        /// </summary>
        public bool IsSuperDry()
        {
            return this.wetness <= -1440;
        }

        public bool IsRaining()
        {
            return ServiceSingleton<GameManager>.I().IsRaining(true);
        }

        public bool IsWet()
        {
            return this.wetness >= 0;
        }

        /// <summary>
        /// On snowy days a plot freezes unless beingWarmed is still zero or above or antifreeze has
        /// been applied.
        /// </summary>
        public bool ShouldBeFrozen()
        {
            return ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy && this.beingWarmed < 0 && !this.antiFreeze;
        }

        /// <summary>
        /// Clears the planting, growth and harvest count; antiFreeze, cropFrozen, wetness and
        /// tilled are left as they are.
        /// </summary>
        private void RemoveCrop(PlayerInteraction i = null)
        {
            this.cropPlanted = false;
            this.cropWilted = false;
            this.cropGrowthProgress = 0;
            this.crop = null;
            this.numberOfHarvests = 0;
            this.RefreshInteractor();
        }

        /// <summary>
        /// Shows the no-water indicator and plays the empty-can sound; nothing is consumed.
        /// </summary>
        public void NoWaterInteraction(PlayerInteraction i = null)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_FarmingIndicators>(null, 0, -1).ShowNoWater(1.5f);
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().watercanEmptySound);
        }

        /// <summary>
        /// Both fertilizer kinds require a crop that is still growing.
        /// </summary>
        public bool CanFertilize()
        {
            return this.cropPlanted && !this.CropIsGrown();
        }

        public int CanAntifreeze()
        {
            if (!this.cropPlanted || this.CropIsGrown())
            {
                return -1;
            }
            if (this.antiFreeze)
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Compares raw progress with the grow time for the current rarity, reading crop whenever
        /// cropPlanted is true.
        /// </summary>
        public bool CropIsGrown()
        {
            return this.cropPlanted && this.cropGrowthProgress >= this.crop.GetGrowTime(this.rarityIfOoblet);
        }

        /// <summary>
        /// Applies the item through Fertilize, which sets antiFreeze and thaws the crop, then sets
        /// wetness to 1440 without logging a watering statistic.
        /// </summary>
        public void Meltilize(PlayerInteraction i)
        {
            this.Fertilize(i);
            this.Water(false, false, false);
        }

        /// <summary>
        /// Consumes one item, then applies its effect at 1440 ticks per unit of the item's integer
        /// property. With a property of 2, fertilizer adds 2880 growth, wetness fertilizer raises
        /// wetness to 2880 if it is lower, and antifreeze sets antiFreeze and thaws the crop. Each
        /// tag on the item applies its own effect.
        /// </summary>
        public void Fertilize(PlayerInteraction i)
        {
            InventoryCell hotbarItem = i.hotbarItem;
            CollectableItem template = hotbarItem.template;
            Player.instance.PA().DropFertilizerAnimation(i.target.transform, template);
            hotbarItem.ConsumeOne();
            int integerProperty = hotbarItem.template.handyProperties.integerProperty;
            int ticks = 1440 * integerProperty;
            if (template.IsTaggedAs(ItemTag.fertilizer))
            {
                this.cropGrowthProgress += ticks;
            }
            if (template.IsTaggedAs(ItemTag.wetnessFertilizer) && this.wetness < ticks)
            {
                this.wetness = ticks;
            }
            if (template.IsTaggedAs(ItemTag.antiFreeze))
            {
                this.antiFreeze = true;
                this.cropFrozen = false;
            }
        }

        /// <summary>
        /// Advances the plot one step. Bonus ticks still grow, wilt and recover the crop but don't
        /// drain wetness or warmth. The order is crop growth or recovery first, then drying, rain,
        /// freezing, and warmth decay last.
        /// </summary>
        public void Tick(bool doTickBonusTicks = false, bool isABonusTick = false)
        {
            if (this.tile == null)
            {
                this.outOfSync = true;
                return;
            }
            if (this.LivingCrop())
            {
                // Growth needs wet soil and no weeds. A super-dry or super-weedy plot wilts the
                // crop and starts a 360-tick recovery.
                if (this.IsWet() && !this.IsWeedy())
                {
                    this.cropGrowthProgress++;
                }
                if ((this.IsSuperDry() || this.IsSuperWeedy()) && !this.cropWilted)
                {
                    this.cropWilted = true;
                    this.cropRecoveryTimer = 360;
                }
            }
            else if (this.cropWilted || this.cropFrozen)
            {
                // The timer counts down only while Recovering() holds. Once it reaches zero, wilt
                // and frost clear together, and a timer already at zero clears them on the first
                // tick.
                if (this.Recovering())
                {
                    this.cropRecoveryTimer--;
                }
                if (this.cropRecoveryTimer <= 0)
                {
                    this.cropWilted = false;
                    this.cropFrozen = false;
                }
            }
            if (!isABonusTick)
            {
                this.wetness--;
            }
            // Rain acts as a floor after drying: wetness 100 becomes 720, while 1000 is left to
            // count down.
            if (this.IsRaining() && this.wetness <= 720)
            {
                this.wetness = 720;
            }
            // Runs every tick whether or not a crop is planted, and resets the timer to 120 while
            // freezing conditions last, so the thaw countdown starts only after they end.
            if (this.ShouldBeFrozen())
            {
                this.cropFrozen = true;
                this.cropRecoveryTimer = 120;
            }
            if (!isABonusTick)
            {
                this.beingWarmed--;
            }
        }

        /// <summary>
        /// Sets progress exactly to the grow time unless the crop is already grown; crop must be
        /// set.
        /// </summary>
        public void FinishGrowth()
        {
            if (this.CropIsGrown())
            {
                return;
            }
            this.cropGrowthProgress = this.crop.GetGrowTime(this.rarityIfOoblet);
        }

        /// <summary>
        /// A frozen crop recovers once freezing conditions end; a wilted one recovers only while
        /// wet and not weedy. Frozen is checked first, so a crop that is both follows the frost
        /// rule.
        /// </summary>
        public bool Recovering()
        {
            if (this.cropFrozen)
            {
                return !this.ShouldBeFrozen();
            }
            return this.cropWilted && this.IsWet() && !this.IsWeedy();
        }

        /// <summary>
        /// A missing tile counts as weed-free in both weed checks.
        /// </summary>
        private bool IsSuperWeedy()
        {
            return !(this.tile == null) && this.tile.IsSuperWeedy();
        }

        private bool IsWeedy()
        {
            return !(this.tile == null) && this.tile.IsWeedy();
        }

        /// <summary>
        /// Bookkeeping kept for the save system as part of SaveableClass.
        /// </summary>
        public int savedIndex { get; set; }

        public bool isSaved { get; set; }

        /// <summary>
        /// Fixed at true for every instance.
        /// </summary>
        public bool isImportantInstance
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Hands this instance to the matching save class along with the save manager.
        /// </summary>
        public void Save(OobSave.NewSaveManager saveManager)
        {
            new OobSave.TileStuffTileObject_Farm_Save().Save(saveManager, this);
        }
    }
}
