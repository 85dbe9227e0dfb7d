/*
 * Shows a figurine display whose child slots each show either a placed figurine's mesh or an
 * empty-slot mesh, with a sparkle ring on empty slots the player could fill from inventory. Awake
 * adds a sparkle prefab under each slot, loads the group list from the figurine library and the
 * saved status for this group, then calls Refresh. Interacting switches to a cutscene state and
 * camera and opens the figurine panel. FigurineAdded records a figurine in a slot and refreshes
 * this group and every other group in the scene, since the player's inventory has changed for all
 * of them.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class FigurineGroup : MonoBehaviour, IInteractable, IStandHelper
{
    public Transform slots;
    public Mesh emptySlotMesh;
    public CameraSetting cameraSetting;
    public string figurineGroup;
    /// <summary>
    /// Resolved in Awake from figurineGroup rather than serialized.
    /// </summary>
    [System.NonSerialized]
    FigurineLibrary.FigurineGroupList groupList;
    [System.NonSerialized]
    public WorldManager.FigurineGroupStatus groupStatus;
    public bool townHallInstance;


    public string figurineGroup_obj
    {
        get
        {
            return TextObject.Create("oobletSpeciesData/figurineGroupName_" + figurineGroup, figurineGroup).ToString();
        }
    }

    public bool CanBeInteractedWith()
    {

        return true;
    }
    public void DetermineAction(PlayerInteraction i)
    {

        if (i.btnPress == 0)
        {
            i.completeAction += Open;
        }
    }

    void Open(PlayerInteraction i)
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);
        CameraLerp.InstantSwitch(transform, cameraSetting);

        ManagerSingleton<UIManager>.I().GetPanel<UI_FigurineGroup>().Init(this, groupList);
    }
    public string[] FetchHeaders()
    {

        return new string[] { };
    }


    void Awake()
    {
        for (int i = 0; i < slots.childCount; i++)
        {
            // Each slot gets its own sparkle instance, which Sparkle later finds as the first
            // ParticleSystem under that slot.
            GameObject.Instantiate(DataLibrary.Get().sparklePrefabB, slots.GetChild(i));
            Sparkle(i, false);
        }
        groupList = FigurineLibrary.Get().GetGroup(figurineGroup);
        groupStatus = WorldManager.FigurineGroupStatus.Get(figurineGroup, this, townHallInstance);
        Refresh(false);
    }
    void Sparkle(int index, bool toggle)
    {
        ParticleSystem ring = slots.GetChild(index).GetComponentInChildren<ParticleSystem>();
        // Skips Play or Stop when the ring is already in the requested state, so repeated
        // refreshes do not restart the particles.
        if (ring.isPlaying == toggle)
        {
            return;
        }
        else if (toggle == false)
        {
            ring.Stop();
        }
        else
        {
            ring.Play();
        }

    }

    public void Refresh(bool refreshAllOthers = false)
    {
        // The first pass resets every slot to the empty mesh so a slot emptied since the last
        // refresh does not keep an old figurine.
        for (int i = 0; i < slots.childCount; i++)
        {
            Transform slot = slots.GetChild(i);
            MeshFilter filter = slot.GetComponent<MeshFilter>();
            filter.sharedMesh = emptySlotMesh;
        }
        for (int i = 0; i < slots.childCount; i++)
        {
            Transform slot = slots.GetChild(i);
            MeshFilter filter = slot.GetComponent<MeshFilter>();
            // A null result for the slot index means nothing is placed there, which leads to the
            // inventory check below.
            CollectableItem itm = HelperMonkey.SafeFetch(i, groupStatus.inSlots);
            if (itm != null)
            {
                //YES ITEM
                Sparkle(i, false);
                filter.sharedMesh = itm.GetMesh();
            }
            else
            {
                //NO ITEM
                //DETERMINE IF PLAYER HAS A MATCHING ITEM FOR THIS SLOT
                if (PlayerHasFig(groupList, i))
                {
                    Sparkle(i, true);
                }
                else
                {
                    Sparkle(i, false);
                }
            }
        }
        // Other groups are refreshed with false so the refresh does not bounce back and forth
        // between groups.
        if (refreshAllOthers)
        {
            foreach(FigurineGroup otherGroup in FindObjectsOfType<FigurineGroup>())
            {
                if (otherGroup == this)
                {
                    continue;
                }
                otherGroup.Refresh(false);
            }
        }

    }


    bool PlayerHasFig(FigurineLibrary.FigurineGroupList groupList, int i)
    {
        // Scans the player's figurine cells and returns on the first one FigurineMatchesHook
        // accepts for slot i; an inventory with no figurines gives false.
        List<InventoryCell> cells = InventoryManager.PlayerInv().GetFilteredCells(UI_FigurineGroup.Figurines);
        foreach (InventoryCell cell in cells)
        {

            FigurineItem fig = cell.template as FigurineItem;
            if (
                groupList.FigurineMatchesHook(
                    fig,
                    i) == true)
            {
                return true;
            }
        }
        return false;
    }

    #region StandHelper


    public void FigurineAdded(FigurineItem itm, int slot)
    {
        groupStatus.FigurineAdded(itm, slot);
        Refresh(true);
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1, 1);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }
    #endregion
}
