/*
 * A piece of furniture placed on a scene's tile grid, holding its item, position and quarter-turn
 * rotation plus state for each kind: container contents, coop ooblets and seeds, and processor
 * input, output and progress. OccupyAppropriateTiles claims the rotated footprint cells on tiles,
 * and DeOccupyTiles releases them. Remove is the single way out: it refuses while ooblets, seeds
 * or processor items remain, then frees tiles, returns the item, destroys the interactor, cancels
 * jobs and drops itself from the TileManager furniture list. DetermineAction binds player input to
 * these callbacks, while Tick and ProcessorTick drive the automatic behaviour, using lazily
 * cached, unserialized tile neighbourhoods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TileStuff;

namespace TileStuff
{
    [System.Serializable]
    public class TileObject_Furniture : SaveableClass
    {
        /// <summary>
        /// Marks the instance as assigned, which CheckNull and isImportantInstance read as a real
        /// placed object.
        /// </summary>
        public TileObject_Furniture(PlaceableItem item, SceneTag scene, Vector3 position, int rot)
        {
            this.item = item;
            this.scene = scene;
            this.position = position;
            this.rot = rot;
            this.isAssignedTo = true; ;
        }
        /// <summary>
        /// Leaves isAssignedTo false, so CheckNull treats an instance built this way as absent and
        /// RenderInWorld skips it.
        /// </summary>
        public TileObject_Furniture()
        {

        }
        public bool isAssignedTo = false;
        public int[] surfaceItemRotations;
        public PlaceableItem item;
        public SceneTag scene;
        public Vector3 position;
        public int rot;
        public InventoryContainer contents;
        /// <summary>
        /// Indexed by ItemUsed; a null array or an index past the end counts as unused.
        /// </summary>
        public bool[] itemsUsed;
        public bool lampTurnedOn;
        public bool placeableToggle;
        public OobletStats[] oobcoop_assignedOoblets;
        public ItemLibrary.ItemAndAmount[] oobcoop_assignedSeeds;
        public PlacedItemInteractor interactor;
        public int shoppingStand_priceMultiplier;
        public ItemLibrary.ItemAndAmount processor_inputItems;
        public ItemLibrary.ItemAndAmount processor_outputItems;
        /// <summary>
        /// Fraction of the current craft, raised by ProcessorTick and reset to 0 on each finished
        /// unit or by CancelProcess.
        /// </summary>
        public float processor_progress;
        public bool ItemUsed(int itemIndex)
        {
            if (itemsUsed == null || itemIndex >= itemsUsed.Length)
                return false;

            return itemsUsed[itemIndex];
        }
        public bool HasContents()
        {
            if (contents == null)
                return false;

            return contents.HasStuffInside();
        }
        /// <summary>
        /// Returns null rather than an empty list when no item is set, so callers must check.
        /// </summary>
        public List<OobletJobType> PossibleJobs()
        {
            if (this.item == null)
                return null;

            return HelperMonkey.ArrayToList(this.item.possibleJobs);
        }
        /// <summary>
        /// Button 1 on a container with a non-empty hotbar adds DirectDeposit. Button 0 acts only
        /// in precision mode: branches and rocks get tap handlers with energy cost 6 and return
        /// early, and any other furniture gets RemoveInteraction.
        /// </summary>
        public void DetermineAction(PlayerInteraction i)
        {
            if (i.btnPress == 1)
                if (item.IsTaggedAs(ItemTag.container))
                    if (!i.hotbarItem.IsEmpty())
                        i.completeAction += DirectDeposit;

            if (i.btnPress == 0 && ManagerSingleton<InputController>.I().inPrecisionMode)
            {
                if (item.IsTaggedAs(ItemTag.farmBranch))
                {
                    // Returning here means a branch with pickup disabled gets no action at all,
                    // not the generic remove.
                    if (!SystemToggle.Get().pickupStuff)
                        return;
                    i.completeAction += SnapBranch;
                    i.tapAction += SnapBranch_Tap;
                    StaticPickup.SetupAction_Branch(i);
                    i.energyCost = 6;
                    return;
                }
                if (item.IsTaggedAs(ItemTag.farmRock))
                {
                    // Same early return for rocks, which keeps them from falling through to
                    // RemoveInteraction.
                    if (!SystemToggle.Get().pickupStuff)
                        return;
                    i.completeAction += SmashRock;
                    i.tapAction += SmashRock_Tap;
                    StaticPickup.SetupAction_Rock(i, false);
                    i.energyCost = 6;
                    return;
                }

                i.completeAction += RemoveInteraction;
            }
        }
        /// <summary>
        /// After loading, clears every coop slot whose ooblet status is neither oobcoop_new nor
        /// workingAtProcessor, and reports each one.
        /// </summary>
        public void OnLoad()
        {
            if (this.oobcoop_assignedOoblets == null)
                return;

            for (int i = 0; i < this.oobcoop_assignedOoblets.Length; i++)
                if (this.oobcoop_assignedOoblets[i] != null)
                    if (this.oobcoop_assignedOoblets[i].status != OobletStats.Status.oobcoop_new)
                        if (this.oobcoop_assignedOoblets[i].status != OobletStats.Status.workingAtProcessor)
                        {
                            var wrongStatus = this.oobcoop_assignedOoblets[i].status;
                            this.oobcoop_assignedOoblets[i] = null;
                            // The report is wrapped so that a failure while displaying it cannot
                            // stop the repair loop.
                            try
                            {
                                OobletsExceptionDisplayer.OobletsException("ooblet was in oobcoop, but thinks it's in " + wrongStatus.ToString() + ", repairing error", null, false, false, "coop", false, true);
                            }
                            catch { }
                        }
        }
        /// <summary>
        /// Writes one bonus to every farm tile in NearbyTiles. Example: a level 3 coop with at
        /// least one ooblet gives 20. Setting forceZero, having no ooblets, or a level outside 1 to
        /// 5 writes 0, which overwrites any earlier bonus.
        /// </summary>
        public void RefreshOobcoopBonus(bool forceZero)
        {
            int bonus = 0;

            // With no item there is nothing to read, so the tiles keep their current bonus.
            if(this.item == null)
                return;

            if (forceZero == false)
                if (this.item.IsTaggedAs(ItemTag.oobcoop))
                    if (NoOobletsAssigned() == false)
                    {
                        switch (this.item.oobcoopLevel)
                        {
                            case 1: { bonus = 5; break; }
                            case 2: { bonus = 10; break; }
                            case 3: { bonus = 20; break; }
                            case 4: { bonus = 40; break; }
                            case 5: { bonus = 45; break; }
                        }
                    }

            var tiles = this.NearbyTiles();
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i] != null)
                    if (tiles[i].status == TileStatus.farm)
                        tiles[i].FarmData(true).bonus = bonus;
            }
        }
        /// <summary>
        /// Moves exactly one unit from the hotbar into the container, creating the container on
        /// first use.
        /// </summary>
        void DirectDeposit(PlayerInteraction i)
        {
            if (contents == null)
                InitContents();
            // On refusal, the message tells apart an item that may never be moved from a container
            // that is full.
            if (!contents.CanAcceptItem(i.hotbarItem.template, 1))
            {
                if(i.hotbarItem.template.canBeTransferedToOtherInventory == false)
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen("Item cannot be moved!");
                else
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen("It's full!");

                return;
            }
                
            // The template is read before ConsumeOne so the item added is the one taken from the
            // slot, whatever ConsumeOne does to the slot.
            var itemToTransfer = i.hotbarItem.template;
                i.hotbarItem.ConsumeOne();
                contents.Add(itemToTransfer, 1);
        }

        /// <summary>
        /// The path used by ooblet jobs: a rock passes byPlayer false, so no break statistic is
        /// logged.
        /// </summary>
        public void SnapBranchOrRock_JobSystem()
        {
            if (item.IsTaggedAs(ItemTag.farmRock))
                SmashRockAction(false);
            if (item.IsTaggedAs(ItemTag.farmBranch))
                SnapBranch_FinalTap();
        }

        /// <summary>
        /// Plays the effects on every tap and, on the final tap only, defers the actual snap
        /// through FinalTapWait.
        /// </summary>
        public void SnapBranch_Tap(PlayerInteraction i, bool finalTap)
        {
            StaticPickup.SnapBranchSoundAndEffects(finalTap, i.target.transform);

            if (finalTap)
                ManagerSingleton<InputController>.I().FinalTapWait(SnapBranch_FinalTap, i.GetRepeatActionHelper()); 
        }
        /// <summary>
        /// Drops 2 planklets half a unit above the base and removes the branch with addToInv false,
        /// so the branch itself is not added to the inventory.
        /// </summary>
        public void SnapBranch_FinalTap()
        {
            PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("planklet"), 2, position + Vector3.up * 0.5f, 0.55f, scene);
            Remove(false);
        }
        /// <summary>
        /// The work is done by SnapBranch_Tap and SnapBranch_FinalTap; this complete action adds
        /// nothing.
        /// </summary>
        public void SnapBranch(PlayerInteraction i)
        { 
            
        }

        public void SmashRock_Tap(PlayerInteraction i, bool finalTap)
        {
            StaticPickup.SmashRockSoundAndEffects(finalTap, i.target.transform);

            if (finalTap)
                ManagerSingleton<InputController>.I().FinalTapWait(SmashRock_FinalTap, i.GetRepeatActionHelper());
        }

        /// <summary>
        /// Resets only the progress and flag; the input and output items stay where they are.
        /// </summary>
        public void CancelProcess()
        {
            this.processor_progress = 0;
            this.currentlyProcessing = false;
        }

        public void SmashRock_FinalTap()
        {
            SmashRockAction();
        }

        /// <summary>
        /// The 97 percent branch yields Random.Range(2, 5) nurnies, which is 2 to 4 because the
        /// integer upper bound is exclusive; otherwise it yields 1 oobsidian.
        /// </summary>
        public void SmashRockAction(bool byPlayer = true)
        {
            bool nurnYield = HelperMonkey.PercentBasedChance(97);

            //2-4 nurnies, or 1 oobsidian
            PickupSpawner.I().ItemExplosion_New(nurnYield == true ? FullItemLibrary.Get().GetItem("nurny") : FullItemLibrary.Get().GetItem("oobsidian"), nurnYield == true ? UnityEngine.Random.Range(2, 5) : 1, position + Vector3.up * 0.5f, 0.55f, scene);
            Remove(false);

            if(byPlayer == true)
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.breakRock);
        }
        public void SmashRock(PlayerInteraction i)
        {
        }
        /// <summary>
        /// Replaces any existing container with an empty one sized from the item, so item must
        /// already be set.
        /// </summary>
        public void InitContents()
        {
            contents = new InventoryContainer();
            contents.SetSizeTo(this.item.ContainerSize());
        }
        /// <summary>
        /// Drops the processing flag when there is no input or no ooblet is assigned, then plays
        /// the matching animation; it does nothing without an interactor.
        /// </summary>
        public void RefreshWorld()
        {
            if (interactor == null)
                return;

            if (currentlyProcessing == true)
                if (this.InputEmpty() == true || this.NoOobletsAssigned() == true)
                {
                    currentlyProcessing = false;
                }

            interactor.AnimatePrefab(currentlyProcessing, item);
        }
        public void RenderInWorld()
        {
            if (CheckNull(this))
                return;

            // The returned object is kept in renderedObject, which is not serialized.
            this.renderedObject = this.item.RenderInWorld(position, rot, this);
        }
        [NonSerialized]
        public UnityEngine.GameObject renderedObject;
        /// <summary>
        /// Player removal first refuses a container that still holds items, a check Remove itself
        /// does not make, and then returns the item to the inventory.
        /// </summary>
        public void RemoveInteraction(PlayerInteraction i)
        {
            if (HasContents())
            {
                ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.removeItemsFirst.ToString(), -1, false, true, true);
                return;
            }
            this.Remove(true);
        }
        /// <summary>
        /// The checks run in order: coop ooblets, coop seeds, processor ooblets, then processor
        /// items. Each failure plays a sound, shows a tip and returns before any state changes. The
        /// branch and rock paths pass addToInv false.
        /// </summary>
        public void Remove(bool addToInv = true)
        {
            if(item.IsTaggedAs(ItemTag.oobcoop) == true)
            {
                if(NoOobletsAssigned() == false)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.removeOobletFirst.ToString(), -1, false, true, true);
                    return;
                }
                if(HasSeeds() == true)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.removeSeedsFirst.ToString(), -1, false, true, true);
                    return;
                }
            }

            if(item.IsTaggedAs(ItemTag.processor))
            {
                if (NoOobletsAssigned() == false)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.removeOobletFirst.ToString(), -1, false, true, true);
                    return;
                }
                else if(this.processor_inputItems != null && this.processor_inputItems.IsEmpty() == false || this.processor_outputItems != null && processor_outputItems.IsEmpty() == false)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.removeItemsFirst.ToString(), -1, false, true, true);
                    return;
                }
            }

            // Zeroing the bonus before the footprint is released keeps farm tiles from keeping a
            // coop bonus after the coop is gone.
            if (item.IsTaggedAs(ItemTag.oobcoop) == true)
                RefreshOobcoopBonus(true);

            DeOccupyTiles();
            if (addToInv)
                InventoryManager.PlayerInv().Add(item);
            if (interactor != null)
                interactor.DestroySelf();

            this.ClearAllJobsIfApplicable();

            ManagerSingleton<TileManager>.I().furniture.Remove(this);
        }
        /// <summary>
        /// Cancels ooblet jobs on every tile in the cached neighbourhood, and only for coops and
        /// processors.
        /// </summary>
        private void ClearAllJobsIfApplicable()
        {
            if (this.item.IsTaggedAs(ItemTag.oobcoop) == true || this.item.IsTaggedAs(ItemTag.processor))
            {
                var tiles = this.NearbyTiles();
                foreach (var t in tiles)
                    if (t != null)
                        t.CancelOobletJob();
            }
        }
        internal static bool CheckNull(TileObject_Furniture t)
        {
            return t == null || t.isAssignedTo == false;
        }
        /// <summary>
        /// Each footprint offset (x, y) becomes (x, 0, y), is rotated by 90 times rot degrees about
        /// Y, and is added to position. Example: offset (1, 0) with rot 1 becomes (0, 0, -1). Cells
        /// with no tile are skipped.
        /// </summary>
        public void DeOccupyTiles()
        {
            Quaternion q = Quaternion.Euler(0, 90 * rot, 0);
            var info = ItemLibrary.Get().GetFootprint(item.size_n);
            Vector3[] arr = new Vector3[info.relativeTilePositions.Length];

            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = q * new Vector3(info.relativeTilePositions[i].x, 0, info.relativeTilePositions[i].y);

                arr[i] = arr[i] + position;
                TileData t = ManagerSingleton<TileManager>.I().FindTile(scene, arr[i]);
                if (t == null)
                    continue;
                t.DeOccSubTile(arr[i], item.layer);
            }
        }

        /// <summary>
        /// Returns false if any footprint cell has no tile or is already occupied. On an occupied
        /// cell it releases the cells taken earlier, restores their tile status, and returns at once.
        /// </summary>
        public bool OccupyAppropriateTiles()
        {
            Quaternion q = Quaternion.Euler(0, 90 * rot, 0);
            var info = ItemLibrary.Get().GetFootprint(item.size_n);
            Vector3[] arr = new Vector3[info.relativeTilePositions.Length];
            // Holds each cell's status before it is overwritten, so a rollback can restore it.
            TileStatus[] prevStatus = new TileStatus[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = q * new Vector3(info.relativeTilePositions[i].x, 0, info.relativeTilePositions[i].y);
                arr[i] = arr[i] + position;

                TileData t = ManagerSingleton<TileManager>.I().FindTile(scene, arr[i]);

                if (t == null)
                {
                    UnityEngine.Debug.LogError("TileObject_Furniture | OccupyAppropraiteTile | Failed to find TileData. Scene: " + scene.ToString() + " Cell: " + arr[i].ToString("F2"));
                    return false;
                }
                if (!t.OccSubTile(arr[i], this, item.layer))
                {
                    // The rollback releases each earlier cell on its own tile, newest first.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        TileData prev = ManagerSingleton<TileManager>.I().FindTile(scene, arr[j]);
                        prev.DeOccSubTile(arr[j], item.layer);
                        prev.status = prevStatus[j];
                    }
                    return false;
                }
                // The old status is recorded only after OccSubTile succeeds, so every recorded
                // entry matches a cell that this call claimed.
                prevStatus[i] = t.status;
                t.status = TileStatus.furniture;
            }
            return true;
        }

        /// <summary>
        /// True as soon as any slot holds an item with an amount of at least 1; a null array gives
        /// false.
        /// </summary>
        public bool HasSeeds()
        {

            int index = 0;
            int repeats = oobcoop_assignedSeeds == null ? 0 : oobcoop_assignedSeeds.Length;


            while (index < repeats)
            {
                if(oobcoop_assignedSeeds[index] != null)
                    if (oobcoop_assignedSeeds[index].itm != null)
                        if (oobcoop_assignedSeeds[index].amount >= 1)
                            return true;

            index++;
            }
            return false;
        }
        /// <summary>
        /// One item can be a sprinkler, a warmer and a harvester at once, and each applicable
        /// effect runs. A negative rot is normalised by adding 4, so -1 becomes 3.
        /// </summary>
        public void Tick()
        {
            if (item.IsSprinkler())
                SprinklerWater();
            if (item.IsAutoWarmer())
                AutoWarmer();
            if (item.IsAutoHarvester())
                ManagerSingleton<TileManager>.I().HarvestTilesAround(scene, position, item.areaOfEffect, rot < 0 ? rot + 4 : rot, this);
        }
        /// <summary>
        /// Each tick adds multiplier / craftDuration to the progress, and a unit finishes only once
        /// the progress is strictly above 1. Example: with a duration of 4 and a multiplier of 2,
        /// the progress goes 0.5, 1.0, 1.5, so the unit finishes on the third tick. The progress
        /// then resets to 0, and any excess is discarded.
        /// </summary>
        public void ProcessorTick(float multiplier)
        {
            if (this.InputEmpty() == true)
            {
                currentlyProcessing = false;
                return;
            }

            CraftingRecipe recipe = ItemLibrary.GetProcessorRecipeForItem(processor_inputItems.itm);

            currentlyProcessing = true;
            processor_progress += (1 / recipe.craftDuration) * multiplier;

            if (processor_progress > 1)
            {
                // The progress is cleared before the output check, so the mismatch branch below
                // also loses this cycle.
                processor_progress = 0;

                CollectableItem output = recipe.outItem.itm;
                bool done = false;
                if (OutputEmpty())
                {
                    processor_outputItems = new ItemLibrary.ItemAndAmount();
                    processor_outputItems.itm = output;
                    processor_outputItems.amount = 1;
                    done = true;
                }
                else
                {
                    // An output of a different item blocks stacking: no output is added and the
                    // input is not consumed.
                    if(processor_outputItems.itm != output)
                    {
                        UnityEngine.Debug.LogError("how did this happen");
                    }
                    else
                    {
                        processor_outputItems.amount++;
                        done = true;
                    }
                }

                if(done == true)
                    processor_inputItems.amount--;
            }

            // The UI and the animation are refreshed on every tick, whether or not a unit
            // finished.
            UI_Processor.RefreshIfInstanced();
            RefreshWorld();
        }
        public bool OutputEmpty()
        {
            if (this.processor_outputItems == null)
                return true;

            return this.processor_outputItems.IsEmpty();
        }
        public bool InputEmpty()
        {
            if (this.processor_inputItems == null)
                return true;

            return this.processor_inputItems.IsEmpty();
        }
        /// <summary>
        /// A null array, or one with every slot null, counts as no ooblets.
        /// </summary>
        public bool NoOobletsAssigned()
        {
            if (this.oobcoop_assignedOoblets == null)
                return true;

            for (int i = 0; i < this.oobcoop_assignedOoblets.Length; i++)
                if (this.oobcoop_assignedOoblets[i] != null)
                    return false;


            return true;
        }

        /// <summary>
        /// Built on the first call from position, rot and areaOfEffect, and never recomputed by
        /// this class.
        /// </summary>
        [NonSerialized]
        private TileData[] cache_nearby_forJobSystem;
        
        public TileData[] NearbyTiles()
        {
            if(cache_nearby_forJobSystem == null)
                cache_nearby_forJobSystem = ManagerSingleton<TileManager>.I().GetTilesAround(scene, position, item.areaOfEffect, rot < 0 ? rot + 4 : rot);

            return cache_nearby_forJobSystem;
        }
        /// <summary>
        /// Shared by the sprinkler and the warmer, since both cover the same area.
        /// </summary>
        [NonSerialized]
        private TileData[] cache_forSprinkler;
        private void SprinklerWater()
        {
            if (cache_forSprinkler == null)
                cache_forSprinkler = ManagerSingleton<TileManager>.I().GetTilesAround(scene, position, item.areaOfEffect, rot < 0 ? rot + 4 : rot);

            ManagerSingleton<TileManager>.I().WaterOrWarmTiles(cache_forSprinkler, true);
        }
        private void AutoWarmer()
        {
            if (cache_forSprinkler == null)
                cache_forSprinkler = ManagerSingleton<TileManager>.I().GetTilesAround(scene, position, item.areaOfEffect, rot < 0 ? rot + 4 : rot);

            ManagerSingleton<TileManager>.I().WaterOrWarmTiles(cache_forSprinkler, false, true);
        }

        /// <summary>
        /// Not saved, so it is false after loading until ProcessorTick or RefreshWorld runs.
        /// </summary>
        [NonSerialized]
        private bool currentlyProcessing;

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        /// <summary>
        /// Mirrors isAssignedTo, so only instances created by the full constructor report as
        /// important.
        /// </summary>
        public bool isImportantInstance => isAssignedTo;

        /// <summary>
        /// Builds a fresh save object on each call and passes both the manager and this instance to
        /// it.
        /// </summary>
        public void Save(OobSave.NewSaveManager saveManager)
        {
            OobSave.TileStuffTileObject_Furniture_Save save = new OobSave.TileStuffTileObject_Furniture_Save();
            save.Save(saveManager, this);
        }
    }
}
