/*
 * Handles the photo wall. The first time any player looks at it, the wall is seeded with the
 * library's baked photos. After that it simply opens the photo-wall panel. The stand helper tells
 * the player to stand one to two units away.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhotoWallInteractor : MonoBehaviour, IInteractable, IStandHelper
{
    #region IInteractable
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
            i.completeAction += Look;
    }
    #endregion

    void Look(PlayerInteraction i)
    {
        // A flag in WorldManager makes the seeding happen only once per save. After that, the
        // stored wall is used as it is.
        if (!ManagerSingleton<WorldManager>.I().photoWallEverLookedAt)
        {
            AddBakedPhotosToPhotoWall();
            ManagerSingleton<WorldManager>.I().photoWallEverLookedAt = true;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_PhotoWall>().Init();
    }

    void AddBakedPhotosToPhotoWall()
    {
        if (ManagerSingleton<InventoryManager>.I().photoWall == null)
            ManagerSingleton<InventoryManager>.I().photoWall = new List<InventoryManager.PhotoLibraryPhoto>();
        if (ManagerSingleton<InventoryManager>.I().photoLibrary == null)
            ManagerSingleton<InventoryManager>.I().photoLibrary = new List<InventoryManager.PhotoLibraryPhoto>();
        // The wall has 12 slots, so a baked photo's slot must be between 0 and 11. Slots that no
        // photo fills stay null.
        var newWall = new InventoryManager.PhotoLibraryPhoto[12];
        for(int i = 0; i < UnlockLibrary.Get().bakedPhotos.Length; i++)
        {
            UnlockLibrary.BakedPhotoBoothPhoto bb = UnlockLibrary.Get().bakedPhotos[i];
            // A slot of -1 means the baked photo is not placed on the wall.
            if(bb.slot != -1)
            {
                InventoryManager.PhotoLibraryPhoto plp = new InventoryManager.PhotoLibraryPhoto();
                plp.photoUUID = bb.uuid;
                plp.baked = true;
                // When two baked photos share a slot, the later one takes the wall slot, but both
                // are still added to the photo library.
                newWall[bb.slot] = plp;
                ManagerSingleton<InventoryManager>.I().photoLibrary.Add(plp);
            }
        }
        // The new 12-slot list replaces anything that was in photoWall before.
        ManagerSingleton<InventoryManager>.I().photoWall = HelperMonkey.ArrayToList(newWall);
    }

    #region Forced Materials
    //Dynamically loaded assets
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1, 2);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }
}
