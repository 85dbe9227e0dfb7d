/*
 * A serialisable record for one world tile holds its position, status, weed growth, a cached farm
 * record, an ooblet job and per-layer furniture sub-tile slots. A player interaction enters
 * through DetermineAction, which picks one completion callback or delegate from the button, the
 * held item, any ooblet job and the status; farm and furniture tiles hand the interaction to their
 * records from TileManager. Tick drives weeds appearing, growing and spreading. Placement and
 * removal map world points to furniture slots through RelativeToSubtileIndex. The static labels
 * stay null until LocalizeStrings runs.
 */
using OobSave;
using System;
using UnityEngine;

namespace TileStuff
{
    [System.Serializable]
    public class TileData : SaveableClass
    {
        public TileInteractor tileInWorld;
        public TileStatus status;
        public Vector3 position;
        [NonSerialized]
        public TileObject_Furniture[] furnitureOnMe;

        /// <summary>
        /// Marks pos_x and pos_z as computed. Once it is set they are never recomputed, even if
        /// position later changes.
        /// </summary>
        public bool intPosSet;
        public int pos_x;
        public int pos_z;
        /// <summary>
        /// -1 means no weeds. From 0 upward it counts ticks of weed growth, and IsSuperWeedy
        /// compares it against 720.
        /// </summary>
        public int weediness = -1;

        static TextObject oobletDoingSomething;
        public static TextObject oobletGrowingHere;
        public static TextObject tillCropConfirmation;
        public static TextObject meltingLabel;
        public static TextObject frozenLabel;
        public static TextObject wiltedLabel;
        public static TextObject recoveringLabel;
        public static TextObject dryLabel;
        public SceneTag scene;
        [NonSerialized]
        TileObject_Farm cachedFarmData;
        [NonSerialized]
        public PlayerOoblet.OobletJob oobletJobOnThisTile;
        public int furniture_wallTile;
        public static void LocalizeStrings()
        {
            oobletDoingSomething = TextObject.Create("UI_Misc/oobletDoingSomething", "An ooblet is doing something here!", "");
            oobletGrowingHere = TextObject.QuickObj("There's an ooblet growing here!", "UI_Misc", 20, "", "");
            tillCropConfirmation = TextObject.QuickObj("Tilling this land will remove the growing crop here, are you sure you want to do this?", "UI_Misc", 20, "", "");
            meltingLabel = TextObject.QuickObj("MELTING", "UI_Misc", 20, "", "");
            recoveringLabel= TextObject.QuickObj("RECOVERING", "UI_Misc", 20, "", "");
            wiltedLabel = TextObject.QuickObj("WILTED", "UI_Misc", 20, "", "");
            frozenLabel = TextObject.QuickObj("FROZEN", "UI_Misc", 20, "", "");
            dryLabel = TextObject.QuickObj("DRY", "UI_Misc", 20, "", "");
        }

        public int X()
        {
            SetIntPos();
            return pos_x;
        }

        public int Z()
        {
            SetIntPos();
            return pos_z;
        }

        /// <summary>
        /// Rounds the float position once, so a tile at x 2.6 gets pos_x 3.
        /// </summary>
        void SetIntPos()
        {
            if (intPosSet)
                return;
            intPosSet = true;
            pos_x = Mathf.RoundToInt(position.x);
            pos_z = Mathf.RoundToInt(position.z);
        }

        public static void CantInteract_Job(PlayerInteraction i)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, oobletDoingSomething.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }

        /// <summary>
        /// Branch order sets priority. A placeable item on button 2 always goes to rotation. After
        /// that, an ooblet job blocks everything else: button 0 gets only the "ooblet doing
        /// something" thought, and other buttons do nothing. Placing an item beats weeding, and
        /// weeding beats hoeing and the farm or furniture handlers.
        /// </summary>
        public void DetermineAction(PlayerInteraction i)
        {
            if(i.btnPress == 2 && i.hotbarItem.IsPlaceable())
            {
                i.completeAction += RotateObject;
                return;
            }

            if(OobletJobHandler.TileHasJob(this))
            {
                if (i.btnPress == 0)
                    i.completeAction += CantInteract_Job;
                return;
            }
       
            else if (i.btnPress == 0 && i.hotbarItem.IsPlaceable())
            {
                i.completeAction += TryToPlaceItemHere;
            }
            else if (IsWeedy() && i.btnPress == 0 && SystemToggle.Get().removeWeeds)
            {
                i.completeAction += BecomeNotWeedy;
                // Weeding reuses the harvest energy cost and the planting duration as its delay.
                i.energyCost = JobLibrary.Get().energyCost_harvest;
                i.animationTag = "harvesting";
                i.SetDelay(JobLibrary.Get().plantDuration);
            }
            else if (status == TileStatus.empty && i.btnPress == 0 && i.hotbarItem.ItemNameIs("hoe"))
            {
                FarmData().HoeAction(i);
            }
            else if (status == TileStatus.farm)
            {
                FarmData().DetermineAction(i);
            }
            else if (status == TileStatus.furniture)
            {
                FurnitureData().DetermineAction(i);
            }
        }

        public float GetProgress()
        {
            if (status == TileStatus.farm)
            {
                return FarmData().GetProgress();
            }

            return 0;
        }

        public string[] FetchHeaders()
        {
            if (status == TileStatus.farm)
            {
                return FarmData().FetchHeaders();
            }

            return new string[0];
        }

        /// <summary>
        /// With allowCreate false, a query such as isImportantInstance can look for a farm record
        /// without causing one to be created.
        /// </summary>
        public TileObject_Farm FarmData(bool allowCreate = true)
        {
            if (cachedFarmData != null)
                return cachedFarmData;
            cachedFarmData = ManagerSingleton<TileManager>.I().FindOrCreateFarmTile(this, allowCreate);
            return cachedFarmData;
        }

        public TileObject_Furniture FurnitureData()
        {


            // This record is not cached, so each call repeats the TileManager lookup.
            return ManagerSingleton<TileManager>.I().FindFurnitureData(this);
        }

        public void RefreshInteractor()
        {
            if (tileInWorld == null)
                return;
            tileInWorld.Render();
        }

        /// <summary>
        /// Works only in farmable scenes. Every 20th tick of the day, the tile may turn weedy with
        /// a percent value of 0.012, tripled to 0.036 after day 3. While weedy, and while the
        /// toggle is on, growth goes up by one each tick. On those same 20-tick steps, a weedy tile
        /// rolls a 0.24 value to spread weeds around its position.
        /// </summary>
        public void Tick()
        {
            if (!SceneInfo.IsFarmableScene(scene))
                return;
            //chance to be weedy
            if (ServiceSingleton<GameManager>.I().timeOfDayInTicks % 20 == 0)
            {           
                
                float percent = 0.004f * 3;

                if (ServiceSingleton<GameManager>.I().day > 3)
                {
                    percent *= 3;              
                }

                if (HelperMonkey.PercentBasedChance(percent))
                {
                    BecomeWeedy();
                 
                }
            }

            // BecomeWeedy can be forced past the toggle. In that case the weeds exist but do not
            // grow while the toggle is off.
            if (IsWeedy() && SystemToggle.Get().weedsRocksAndJunk)
            {
                weediness++;
            }

            if (ServiceSingleton<GameManager>.I().timeOfDayInTicks % 20 == 0 && IsWeedy() && HelperMonkey.PercentBasedChance(0.08f * 3))
            {
                ManagerSingleton<TileManager>.I().SpreadWeediness(scene, position);
            }
        }

        public bool IsWeedy()
        {
            return weediness >= 0;
        }

        public bool IsSuperWeedy()
        {
            // The threshold is 3 * 24 * 10 = 720, so growth must pass 720 ticks.
            return weediness > 3 * 24 * 10;
        }

        /// <summary>
        /// Furniture tiles never get weeds. When the toggle is off, only a forced call adds them. A
        /// tile that already has weeds keeps its count, so its growth is not reset.
        /// </summary>
        public void BecomeWeedy(bool forceDespiteSystemToggle = false)
        {
            if (this.status == TileStatus.furniture)
                return;

            if(!SystemToggle.Get().weedsRocksAndJunk && !forceDespiteSystemToggle)
                 return;

            if (IsWeedy())
                return;

            weediness = 0;
       
        }

        /// <summary>
        /// A null interaction clears weeds silently. Sound and the weeded statistic apply only to
        /// player actions. Effects and item drops appear only when the player is in this tile's
        /// scene.
        /// </summary>
        public void BecomeNotWeedy(PlayerInteraction i)
        {
            if (IsWeedy())
            {
                weediness = -1;
                RefreshInteractor();

                if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == scene)
                {
                    GameObject.Instantiate(GraphicsLibrary.Get().deWeedFX, position, Quaternion.identity);
                    ManagerSingleton<WorldItemManager>.I().WeedGoodies(position, scene);
                }


                if (i != null)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().harvestWeed);
                    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.tileWeeded);
                }
            }
        }

        void RotateObject(PlayerInteraction i)
        {
        }

        /// <summary>
        /// Checks placement against the pending rotation from WorldItemManager, spawns the item,
        /// and then takes one item from the held stack.
        /// </summary>
        public void TryToPlaceItemHere(PlayerInteraction i)
        {
            if (i.hotbarItem.IsPlaceable() && ManagerSingleton<TileManager>.I().CanIPlaceItemHere( this, i.hotbarItem.template as PlaceableItem, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation))
            {
                ManagerSingleton<TileManager>.I().TryToSpawnItemOnTile(this, i.hotbarItem.template as PlaceableItem, ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation);
                i.hotbarItem.ConsumeAmt(1);
            }


        }

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
 
        /// <summary>
        /// True when the tile carries an ooblet job, has a non-empty status, has weeds, or already
        /// has a farm record. FarmData(false) checks for that record without creating one.
        /// </summary>
        public bool isImportantInstance
        {
            get
            {
               if (oobletJobOnThisTile != null)
                    return true;

               if(status != TileStatus.empty || IsWeedy())
                    return true;

                if (FarmData(false) != null)
                    return true;

 

                return false;
            }
        }

        /// <summary>
        /// Nulls each slot whose furniture is not assigned before the tile goes to
        /// TileStuffTileData_Save.
        /// </summary>
        public void Save(NewSaveManager saveManager)
        {
            if (furnitureOnMe != null)
            {
                for (int i = 0; i < furnitureOnMe.Length; i++)
                {
                    if (furnitureOnMe[i] != null && !furnitureOnMe[i].isAssignedTo)
                        furnitureOnMe[i] = null;
                }
            }

            new TileStuffTileData_Save().Save(saveManager, this);
        }

        /// <summary>
        /// The slot array is sized to PlaceableItem.LayeredTiles before the index check, so it
        /// exists even when the point maps to no slot.
        /// </summary>
        internal bool OccSubTile(Vector3 vector3, TileObject_Furniture with, PlaceableItem.PlaceableLayer layer)
        {
            Vector3 relative = vector3 - this.position;

            int index = RelativeToSubtileIndex(relative, layer);

            if (furnitureOnMe == null || furnitureOnMe.Length != PlaceableItem.LayeredTiles)
                furnitureOnMe = HelperMonkey.ResizeArray(furnitureOnMe, PlaceableItem.LayeredTiles);

            if (index == -1)
            {
                Debug.LogError("something wrong here");
                return false;
            }

            furnitureOnMe[index] = with;
            return true;
        }

        internal bool DeOccSubTile(Vector3 vector3, PlaceableItem.PlaceableLayer layer)
        {
            Vector3 relative = vector3 - this.position;

            int index = RelativeToSubtileIndex(relative, layer);

            if (furnitureOnMe == null || furnitureOnMe.Length != PlaceableItem.LayeredTiles)
                furnitureOnMe = new TileObject_Furniture[PlaceableItem.LayeredTiles];

            if (index == -1)
            {
                Debug.LogError("something has gone goofy here");
                return false;
            }

            furnitureOnMe[index] = null;

            // The tile returns to empty status only when CheckNull reports every slot on every
            // layer as empty.
            bool anyFurniture = false;

            for (int i = 0; i < furnitureOnMe.Length; i++)
            {
                if(!TileObject_Furniture.CheckNull(furnitureOnMe[i]))
                {
                    anyFurniture = true;
                }
            }

            if (!anyFurniture)
            {
                status = TileStatus.empty;
            }

            return true;
        }

        /// <summary>
        /// Sub-tiles sit at quarter offsets of ±0.25 on x and z. Multiplying by 4 and rounding
        /// gives ±1, which selects one of four quadrants, and the layer then adds a block of four.
        /// For example, layer 1 with relative (0.25, 0, -0.25) gives 1 + 4 = 5. An offset that
        /// rounds to 0 or ±2 on either axis returns -1.
        /// </summary>
        int RelativeToSubtileIndex(Vector3 relative, PlaceableItem.PlaceableLayer layer)
        {

            int i = (int)layer;

            if (Mathf.RoundToInt(relative.x * 4) == 1)
            {
                
                if (Mathf.RoundToInt(relative.z * 4) == 1)
                {
                    return 0 + (i * 4);
                }
                else if (Mathf.RoundToInt(relative.z * 4) == -1)
                {
                    return 1 + (i * 4);
                }
            }
            else if (Mathf.RoundToInt(relative.x * 4) == -1)
            {
                
                if (Mathf.RoundToInt(relative.z * 4) == 1)
                {
                    return 2 + (i * 4);
                }
                else if (Mathf.RoundToInt(relative.z * 4) == -1)
                {
                    return 3 + (i * 4);
                }
            }

            return -1;
        }

        /// <summary>
        /// A missing or empty array counts as unoccupied. An unmappable point is logged and also
        /// treated as unoccupied.
        /// </summary>
        public bool SubTileIsOcc(Vector3 tile, PlaceableItem.PlaceableLayer layer)
        {
            if (this.furnitureOnMe == null || furnitureOnMe.Length == 0)
                return false;

            Vector3 relative = tile - this.position;

            int index = RelativeToSubtileIndex(relative, layer);

            if (index == -1)
            {
                Debug.LogError("something wrong");
                return false;
            }

            if (TileObject_Furniture.CheckNull(furnitureOnMe[index]))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Clears the job from both sides: the job's owner loses its job reference, and the tile
        /// loses its job.
        /// </summary>
        public void CancelOobletJob()
        {
            var job = oobletJobOnThisTile;

            if (job == null)
                return;

            if (job.belongsTo != null)
            {
                job.belongsTo.job = null;
            }

            oobletJobOnThisTile = null;

        }
    }

}
