/*
 * Runs a per-tick job state machine for ooblets assigned to a coop or processor. TickWork moves
 * each ooblet's job through choose, chosen, moving, at, doing and done. In choose, a job type is
 * picked at random from the coop's options, and BeginJob reserves a target tile by pointing the
 * tile back at the job. Timed phases compare stored OobletsTime stamps against the present, and
 * FinishJob applies the job's effect to its tile. ClearJob then releases the tile, and static
 * predicates decide which tiles qualify for each job type and are still unreserved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static PlayerOoblet;
using static ItemLibrary;
using TileStuff;

public class OobletJobHandler : MonoBehaviour
{
    public static int dance;
    /// <summary>
    /// Advances one ooblet's job by at most one state per call, so a job needs several ticks to go
    /// from choosing to clearing. Ooblets not assigned to a coop or processor are left untouched.
    /// When no job exists, a fresh OobletJob is created so the switch below has a state to dispatch
    /// on.
    /// </summary>
    public static void TickWork(OobletStats ooblet)
    {
        if (!ooblet.AssignedToCoopOrProcessor()) return;
        if (!HasJob(ooblet)) ooblet.job = new OobletJob();
        switch (ooblet.job.jobState)
        {
            case OobletJobState.choose:
                State_Choose(ooblet);
                break;
            case OobletJobState.chosen:
                State_Chosen(ooblet);
                break;
            case OobletJobState.moving:
                State_Moving(ooblet);
                break;
            case OobletJobState.at:
                State_At(ooblet);
                break;
            case OobletJobState.doing:
                State_Doing(ooblet);
                break;
            case OobletJobState.done:
                State_Done(ooblet);
                break;
            // A cancelled job takes the same path as a finished one, so its tile reservation is
            // released before the job is dropped.
            case OobletJobState.cancel:
                Debug.Log("<color=red><b>CANCEL</b></color>");
                State_Done(ooblet);
                break;
            default:
                Debug.LogWarning("errrrrrrrr?");
                break;
        }
        // The in-world WorkOoblet, if any, is refreshed after every tick so the visible ooblet
        // follows whatever state the switch just set.
        if (ooblet.oobletInWorld != null)
        {
            if (ooblet.oobletInWorld.GetComponent<WorkOoblet>() != null)
            {
                ooblet.oobletInWorld.GetComponent<WorkOoblet>().Refresh();
            }
        }
    }

    static bool HasJob(OobletStats ooblet)
    {
        return !OobletJob.IsNull(ooblet.job);
    }

    static void State_Done(OobletStats ooblet)
    {
        ClearJob(ooblet);
    }

    /// <summary>
    /// The tile's back-reference is cleared before the job is dropped. If it were left in place,
    /// every *AndNullJob predicate would keep treating the tile as reserved, and no ooblet could
    /// pick it again.
    /// </summary>
    static void ClearJob(OobletStats ooblet)
    {
        ooblet.job.jobLocation_tile.oobletJobOnThisTile = null;
        ooblet.job = null;
    }

    /// <summary>
    /// Stamps the work end time as now plus a per-type duration, then switches to doing. Most jobs
    /// take 20, wander takes 4 and sleep takes 10000, all in OobletsTime.OffsetBy units.
    /// </summary>
    static void State_At(OobletStats ooblet)
    {
        ooblet.job.workEndMin = OobletsTime.Now();

        int duration = 20;
        switch (ooblet.job.jobType)
        {
            case OobletJobType.wander:
                duration = 4;
                break;
            case OobletJobType.sleep:
                duration = 10000;
                break;
        }
        ooblet.job.workEndMin.OffsetBy(duration);
        ooblet.job.jobState = OobletJobState.doing;
    }
    /// <summary>
    /// Process jobs drive the coop's processor on every tick, at a speed taken from the ooblet's
    /// level. The level is clamped to index 10. For example, level 4 gives 1.5, level 9 gives 3 and
    /// level 12 gives 4, while level 0 would read -1.
    /// </summary>
    static void State_Doing(OobletStats ooblet)
    {
        if (ooblet.job.jobType == OobletJobType.process)
        {
            float[] speedByLevel = new float[] { -1f, 1f, 1f, 1.5f, 1.5f, 2f, 2f, 2.5f, 2.5f, 3f, 4f };
            float speed = speedByLevel[ooblet.level >= 10 ? 10 : ooblet.level];
            ooblet.MyCoop().ProcessorTick(speed);
        }
        // A job ends either when its timer runs out or as soon as JobEarlyEnd reports that the
        // coop's input no longer fits the job type.
        if (JobEarlyEnd(ooblet.job, ooblet) || ooblet.job.workEndMin.HasPassed())
        {
            FinishJob(ooblet);
        }
    }

    /// <summary>
    /// Process and process_wait end on opposite input conditions. Processing stops when the coop's
    /// input runs empty, and waiting stops when input arrives, so the next choose can pick the
    /// other job.
    /// </summary>
    static bool JobEarlyEnd(OobletJob job, OobletStats ooblet)
    {
        switch (job.jobType)
        {
            case OobletJobType.process:
                if (ooblet.MyCoop().InputEmpty())
                {
                    return true;
                }
                break;
            case OobletJobType.process_wait:
                if (!ooblet.MyCoop().InputEmpty())
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Without a coop the ooblet is sent home and no job is chosen. Otherwise random job types are
    /// tried until one actually starts. A try fails when its Begin method finds no suitable tile or
    /// its coop precondition is not met.
    /// </summary>
    static void State_Choose(OobletStats ooblet)
    {
        TileObject_Furniture coop = ooblet.MyCoop();
        if (coop == null)
        {
            ooblet.status = OobletStats.Status.atHome;
            return;
        }

        List<OobletJobType> available = coop.PossibleJobs();

        OobletJobType rand = available[UnityEngine.Random.Range(0, available.Count)];
        BeginNewJob(ooblet, rand);
        // Example: with [weed, water, harvest], suppose water finds no dry crop. It is removed,
        // and a new pick is drawn from [weed, harvest]. If every type fails and the list empties,
        // wander is started instead. The loop allows four retries after the first pick.
        for (int i = 0; i < 4; i++)
        {
            if (HasJob(ooblet))
            {
                break;
            }
            available.Remove(rand);
            if (available.Count == 0)
            {
                BeginNewJob(ooblet, OobletJobType.wander);
                return;
            }
            rand = available[UnityEngine.Random.Range(0, available.Count)];
            BeginNewJob(ooblet, rand);
        }
        // This covers the case where the retries ran out while types were still left, so wander is
        // still attempted as a fallback.
        if (!HasJob(ooblet))
        {
            BeginNewJob(ooblet, OobletJobType.wander);
        }
    }


    /// <summary>
    /// Gives the ooblet a fixed travel time of 5 OffsetBy units from now and moves straight into
    /// the moving state.
    /// </summary>
    static void State_Chosen(OobletStats ooblet)
    {
        ooblet.job.journeyEndMin = OobletsTime.Now();

        int duration = 5;
        ooblet.job.jobState = OobletJobState.moving;
        ooblet.job.journeyEndMin.OffsetBy(duration);
    }

    /// <summary>
    /// Only an ooblet with no in-world object advances here, after its journey timer passes. When
    /// oobletInWorld is set, this method leaves the state unchanged.
    /// </summary>
    static void State_Moving(OobletStats ooblet)
    {
        if (ooblet.oobletInWorld == null)
        {
            if (ooblet.job.journeyEndMin.HasPassed())
            {
                ooblet.job.jobState = OobletJobState.at;
            }
        }
    }



    /// <summary>
    /// Each Begin method may return without assigning a job, when no tile matches or a coop
    /// precondition fails. State_Choose detects that with HasJob and tries another type.
    /// </summary>
    static void BeginNewJob(OobletStats ooblet, OobletJobType jobType)
    {
        switch (jobType)
        {
            case OobletJobType.weed:
                BeginWeed(ooblet);
                break;
            case OobletJobType.smash:
                BeginSmash(ooblet);
                break;
            case OobletJobType.dance:
                BeginDance(ooblet);
                break;
            case OobletJobType.wander:
                BeginWander(ooblet);
                break;
            case OobletJobType.sleep:
                BeginSleep(ooblet);
                break;
            case OobletJobType.goToCoop:
                BeginGoToCoop(ooblet);
                break;
            case OobletJobType.water:
                BeginWater(ooblet);
                break;
            case OobletJobType.harvest:
                BeginHarvest(ooblet);
                break;
            case OobletJobType.till:
                BeginTill(ooblet);
                break;
            case OobletJobType.plant:
                BeginPlant(ooblet);
                break;
            case OobletJobType.process:
                BeginProcess(ooblet);
                break;
            case OobletJobType.process_wait:
                BeginProcessWait(ooblet);
                break;
            default:
                
                break;
        }
    }
    static int WorkDone(OobletStats ooblet, OobletJobType workType)
    {
        return ooblet.workDone[(int)workType];
    }
    static int WorkCap(OobletStats ooblet, OobletJobType workType)
    {
        int output = 1000;

        return output;
    }

    /// <summary>
    /// The harvest, till, plant, smash, water, weed and wander Begin methods follow one pattern.
    /// Each filters the coop's nearby tiles with a predicate that also requires the tile to be
    /// unreserved, then hands the first match found by TileManager to BeginJob.
    /// </summary>
    static void BeginHarvest(OobletStats ooblet)
    {
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsGrownCropAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.harvest);
    }
    /// <summary>
    /// Tilling is only worth starting when the coop has seeds, because tilled ground is meant to be
    /// planted afterwards.
    /// </summary>
    static void BeginTill(OobletStats ooblet)
    {
        if (!ooblet.MyCoop().HasSeeds()) return;
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsTillableAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.till);
    }
	static void BeginPlant(OobletStats ooblet)
    {
        if (!ooblet.MyCoop().HasSeeds()) return;
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsPlantableAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.plant);
    }
	static void BeginSmash(OobletStats ooblet)
    {
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileContainsWildObstacleAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.smash);
    }
	static void BeginWater(OobletStats ooblet)
    {
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsCropDryAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.water);
    }
    static void BeginWeed(OobletStats ooblet)
    {
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsWeedyAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.weed);
    }
    /// <summary>
    /// Processing uses the first nearby tile only as a location to reserve. It needs non-empty coop
    /// input, while process_wait below needs empty input.
    /// </summary>
    static void BeginProcess(OobletStats ooblet)
    {
        if (ooblet.MyCoop().InputEmpty()) return;
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();
        if (tiles == null) return;
        if (tiles.Length == 0) return;
        BeginJob(ooblet, tiles[0], OobletJobType.process);
    }
    static void BeginProcessWait(OobletStats ooblet)
    {
        if (!ooblet.MyCoop().InputEmpty()) return;
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();
        if (tiles == null) return;
        if (tiles.Length == 0) return;
        BeginJob(ooblet, tiles[0], OobletJobType.process_wait);
    }
    /// <summary>
    /// Dance is the only job that searches every tile through FindTile instead of limiting the
    /// search to the coop's nearby tiles.
    /// </summary>
    static void BeginDance(OobletStats ooblet)
    {
        TileData tile = ManagerSingleton<TileManager>.I().FindTile(new TileManager.TileFilter(TileIsDiscoAndNullJob));

        BeginJob(ooblet, tile, OobletJobType.dance);
    }
    static void BeginWander(OobletStats ooblet)
    {
        TileData[] tiles = ooblet.MyCoop().NearbyTiles();

        TileData tile = ManagerSingleton<TileManager>.I().FindTile_FromThese(new TileManager.TileFilter(TileIsNotObstacleAndNullJob), tiles);

        BeginJob(ooblet, tile, OobletJobType.wander);
    }
    static void BeginSleep(OobletStats ooblet)
    {
        TileData tile = null;

        BeginJob(ooblet, tile, OobletJobType.sleep);
    }
    static void BeginGoToCoop(OobletStats ooblet)
    {
    }


    /// <summary>
    /// A null tile means no target was found, so no job is created. Otherwise a new job starts in
    /// the chosen state and is linked to its tile in both directions. That two-way link is how
    /// other ooblets see that the tile is taken.
    /// </summary>
    static void BeginJob(OobletStats ooblet, TileData tile, OobletJobType jobType)
    {
        if (tile == null) return;
        ooblet.job = new OobletJob();
        ooblet.job.belongsTo = ooblet;
        ooblet.job.jobType = jobType;
        ooblet.job.jobState = OobletJobState.chosen;
        ooblet.job.jobLocation_tile = tile;
        tile.oobletJobOnThisTile = ooblet.job;
    }

    /// <summary>
    /// Ooblets without an in-world object finish with no sound or animation. Visible ones play a
    /// random work sound and a happy reaction, and turn to face the tile.
    /// </summary>
    static void AnimateFinishJob(OobletStats ooblet, Vector3 look)
    {
        if (ooblet.oobletInWorld == null) return;

        WorkOoblet work = ooblet.oobletInWorld.GetComponent<WorkOoblet>();
        if (work != null)
        {
            work.RandAudio();
        }
        ooblet.OC().PlayHappy();
        ooblet.OC().transform.LookAt(look);
    }

    /// <summary>
    /// Applies the job's effect to its tile and marks the job done, so the next tick runs
    /// State_Done and releases the tile. Wander, process and process_wait have no finishing effect
    /// here, so they only animate.
    /// </summary>
    static void FinishJob(OobletStats ooblet)
    {
        OobletJobType jobTYPE = ooblet.job.jobType;

        AnimateFinishJob(ooblet, ooblet.job.jobLocation_tile.position);

        switch (jobTYPE)
        {
            case OobletJobType.harvest:
                FinishHarvest(ooblet.job.jobLocation_tile);
                break;
            case OobletJobType.weed:
                FinishWeedy(ooblet.job.jobLocation_tile);
                break;
            case OobletJobType.smash:
                Debug.Log("<color=yellow><b>finish smash</b></color>");
                FinishSmash(ooblet.job.jobLocation_tile);
                break;
            case OobletJobType.dance:
                FinishDance(ooblet);
                break;

            case OobletJobType.water:
                FinishWater(ooblet.job.jobLocation_tile);
                break;
            case OobletJobType.plant:
                FinishPlant(ooblet.job.jobLocation_tile, ooblet);
                break;
            case OobletJobType.till:
                FinishTill(ooblet.job.jobLocation_tile);
                break;
        }

        ooblet.job.jobState = OobletJobState.done;
    }
    static void FinishWater(TileData tile)
    {
        if (tile == null) return;
        tile.FarmData(true).Water(false, true, false);
    }
    static void FinishTill(TileData tile)
    {
        if (tile == null) return;
        tile.FarmData(true).Till(null);
    }
    /// <summary>
    /// Seeds are re-checked at finish time, because the coop's stock may have changed since the job
    /// began. The first assigned seed slot with an item and an amount of at least 1 is used.
    /// </summary>
    static void FinishPlant(TileData tile, OobletStats ooblet)
    {
        if (tile == null) return;
        if (ooblet == null) return;
        if (ooblet.MyCoop() == null) return;
        if (!ooblet.MyCoop().HasSeeds()) return;
        TileObject_Furniture coop = ooblet.MyCoop();
        ItemAndAmount seed = null;
        for (int i = 0; i < coop.oobcoop_assignedSeeds.Length; i++)
        {
            if (coop.oobcoop_assignedSeeds[i] == null) continue;
            if (coop.oobcoop_assignedSeeds[i].itm == null) continue;
            if (coop.oobcoop_assignedSeeds[i].amount < 1) continue;
            seed = coop.oobcoop_assignedSeeds[i];
            break;
        }
        // The seed count only goes down when PlantSeed_Simple reports that planting succeeded.
        if (tile.FarmData(true).PlantSeed_Simple(seed.itm as SeedItem))
        {
            seed.amount--;
        }
    }
    static void FinishDance(OobletStats ooblet)
    {
        
    }


    static void FinishHarvest(TileData tile)
    {
        if (tile == null) return;
        tile.FarmData(true).Harvest_Drop();
    }
    static void FinishWeedy(TileData tile)
    {
        if (tile == null)
        {
            return;
        }
        tile.BecomeNotWeedy(null);
    }
    static void FinishSmash(TileData tile)
    {
        if (tile == null)
        {
            return;
        }
        tile.FurnitureData().SnapBranchOrRock_JobSystem();
    }

    //============================================================================================================ Predicates

    public static bool TileIsGrownCrop(TileData tile)
    {
        if (tile == null)
        {
            return false;
        }
        if (tile.status != TileStatus.farm) return false;
        if (tile.FarmData(true) == null) return false;
        if (!tile.FarmData(true).CropIsGrown()) return false;
        if (tile.FarmData(true).crop.cropTag == WorldItemManager.CropTag.oobletBulb) return false; //that would be just stupid

        return true;
    }

    public static bool TileIsGrownCropAndNullJob(TileData tile)
    {
        return TileIsGrownCrop(tile) && TileIsNullJob(tile);
    }

    /// <summary>
    /// A null tile counts as free, and a tile counts as free when its stored job is one
    /// OobletJob.IsNull reports as null.
    /// </summary>
    public static bool TileIsNullJob(TileData tile)
    {
        if (tile == null) return true;
        return PlayerOoblet.OobletJob.IsNull(tile.oobletJobOnThisTile);
    }
    /// <summary>
    /// Wander and dance jobs don't count as occupying a tile, even though they still hold its
    /// back-reference.
    /// </summary>
    public static bool TileHasJob(TileData tile)
    {
        if (TileIsNullJob(tile)) return false;

        switch (tile.oobletJobOnThisTile.jobType)
        {
            case OobletJobType.wander:
            case OobletJobType.dance:
                return false;
        }

        return true;
    }

    static bool TileIsWeedy(TileData tile)
    {
        return tile.IsWeedy();
    }
    /// <summary>
    /// A planted tile counts as dry when its wetness is below 60. A wetness of 59 qualifies for
    /// watering, and a wetness of 60 does not.
    /// </summary>
    static bool TileIsCropDry(TileData tile)
    {
        return TileIsPlanted(tile) && tile.FarmData(true).wetness < 60;
    }
    static bool TileIsWeedyAndNullJob(TileData tile)
    {
        return TileIsWeedy(tile) && TileIsNullJob(tile);
    }
    static bool TileIsCropDryAndNullJob(TileData tile)
    {
        return TileIsCropDry(tile) && TileIsNullJob(tile);
    }
    static bool TileContainsWildObstacleAndNullJob(TileData tile)
    {
        return TileContainsWildObstacle(tile) && TileIsNullJob(tile);
    }
    /// <summary>
    /// Only furniture whose item is tagged as a farm branch or farm rock counts as a wild obstacle,
    /// and these are what smash jobs clear.
    /// </summary>
    static bool TileContainsWildObstacle(TileData tile)
    {
        if (tile.status == TileStatus.furniture && tile.FurnitureData().item != null)
        {
            if (tile.FurnitureData().item.IsTaggedAs(ItemTag.farmBranch) || tile.FurnitureData().item.IsTaggedAs(ItemTag.farmRock))
            {
                return true;
            }
        }
        return false;
    }

    public static bool TileIsPlanted(TileData tile)
    {
        if (tile == null)
        {
            return false;
        }
        if (tile.status != TileStatus.farm) return false;
        if (tile.FarmData(true) == null) return false;
        if (!tile.FarmData(true).cropPlanted) return false;

        return true;
    }

    /// <summary>
    /// The disco floor is recognised by comparing the furniture item's reference id with one fixed
    /// value, not by an item tag.
    /// </summary>
    static bool TileIsDiscoTile(TileData tile)
    {

        if (tile.status == TileStatus.furniture && tile.FurnitureData().item != null)
        {
            if (tile.FurnitureData().item.referenceUUID == "12efe3c4c4b1275409813c74a88386c7")//disco floor
            {
                return true;
            }
        }
        return false;
    }

    static bool TileIsDiscoAndNullJob(TileData tile)
    {
        return TileIsDiscoTile(tile) && TileIsNullJob(tile);
    }
    /// <summary>
    /// Wander targets, and through this predicate till targets too, are also limited to tiles in
    /// the player farm scene.
    /// </summary>
    static bool TileIsNotObstacleAndNullJob(TileData tile)
    {
        return (!TileIsObstacle(tile)) && TileIsNullJob(tile) && tile.scene == SceneTag.playerFarm;
    }
    /// <summary>
    /// Weedy tiles are excluded here because weeding has its own job type. The weeds have to be
    /// cleared before the tile can be tilled.
    /// </summary>
    static bool TileIsTillableAndNullJob(TileData tile)
    {
        return TileIsNotObstacleAndNullJob(tile) && TileIsTillable(tile) && !TileIsWeedy(tile);
    }
    static bool TileIsPlantableAndNullJob(TileData tile)
    {
        return TileIsNotFurniture(tile) && TileIsTilledAndUnplanted(tile) && TileIsNullJob(tile);
    }
    /// <summary>
    /// Furniture tiles and any status other than empty or farm are never tillable. Tiles that are
    /// already tilled or planted are rejected, so the same tile is not tilled twice.
    /// </summary>
    static bool TileIsTillable(TileData tile)
    {
        if (tile == null) return false;
        if (tile.status == TileStatus.furniture) return false;
        // empty tiles may have no farm data and still count as tillable.
        if (tile.status == TileStatus.empty || tile.status == TileStatus.farm)
        {
            if (tile.FarmData(true) != null)
            {
                if (tile.FarmData(true).cropPlanted || tile.FarmData(true).tilled)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Planting targets have to be farm tiles that are already tilled but still have no crop. This
    /// ties plant jobs to tiles that earlier till jobs prepared.
    /// </summary>
    static bool TileIsTilledAndUnplanted(TileData tile)
    {
        if (tile == null) return false;
        if (tile.status != TileStatus.farm) return false;
        if (tile.FarmData(true) == null) return false;
        if (tile.FarmData(true).cropPlanted) return false;
        if (!tile.FarmData(true).tilled) return false;
        return true;
    }
    static bool TileIsNotFurniture(TileData tile)
    {
        return tile.status != TileStatus.furniture;
    }
    /// <summary>
    /// Only furniture tiles can be obstacles, and only when their item's isObstacle flag is set.
    /// Empty and farm tiles never block wandering or tilling.
    /// </summary>
    static bool TileIsObstacle(TileData tile)
    {
        if (tile.status == TileStatus.furniture && tile.FurnitureData().item != null)
        {
            if (tile.FurnitureData().item.isObstacle)
            {
                return true;
            }
        }
        return false;
    }
}
