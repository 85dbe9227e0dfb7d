/*
 * Shows a wall of 12 photo slots backed by InventoryManager.photoWall, placing each list row at
 * the matching child of photoPositions. Submitting a filled slot opens the photo viewer.
 * Submitting an empty slot opens the photo library, and ChoosePhoto writes the chosen photo back.
 * Right-click or the X button on a filled slot opens a menu to remove, swap or download the photo.
 * selectedPhotoBox carries the slot index from the click to the callback that later acts on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using static InventoryManager;
using static InventoryManager.PhotoLibraryPhoto;
using static UI_NewContainer;
using System.IO;

public class UI_PhotoWall : UI_Panel, IRecordInstance
{
    public static UI_PhotoWall instance;
    public ListBehaviourHandler lbh;
    /// <summary>
    /// Set by SubmitPhoto and AltSubmitPhoto. ChoosePhoto, RemovePhotoFromWall, SwapPhoto and
    /// DownloadPhoto later read it to know which slot to change.
    /// </summary>
    private int selectedPhotoBox;
    /// <summary>
    /// photoPositions needs at least this many children, because RenderPhoto calls GetChild(index)
    /// for every row.
    /// </summary>
    public const int numberOfPhotos = 12;
    public Transform photoPositions;

    public void RecordInstance()
    {
        instance = this;
    }
    public void Init()
    {
        lbh.renderDelegate += RenderPhoto;
        lbh.rightClickDelegate += AltSubmitPhoto;
        lbh.xButtonDelegate += AltSubmitPhoto;
        lbh.submitDelegate += SubmitPhoto;
        FillList();
    }
    void SubmitPhoto(int index, Transform root)
    {
        selectedPhotoBox = index;
        // The stored list can be null or shorter than the wall, because ChoosePhoto creates and
        // resizes it only when a photo is placed.
        var photo = HelperMonkey.SafeFetch_List<PhotoLibraryPhoto>(index, ManagerSingleton<InventoryManager>.I().photoWall);
        if (photo is not null && photo.IsNull() is false)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ShowPhoto>().Init_Photo(photo, 0);
        }
        else
        {
            // If the library has no photos to offer, an error tip is shown instead of opening an
            // empty picker.
            if (PhotoLibraryPhoto.GetAll(false).Count is 0)
            {
                var p = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
                p.Init(UI_ErrorTip.noMorePhotosToAdd.ToString());
                return;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_PhotoLibrary>().Init(false, placeTooltip);
            UI_PhotoLibrary.instance.submitAction = ChoosePhoto;

        }
    }
    void ChoosePhoto(PhotoLibraryPhoto photo)
    {
        if (ManagerSingleton<InventoryManager>.I().photoWall is null)
        {
            ManagerSingleton<InventoryManager>.I().photoWall = new List<PhotoLibraryPhoto>();
        }
        // The list is resized to exactly 12 before the slot is written. Without this, choosing
        // slot 8 when the saved list had 5 entries would index past its end.
        if (ManagerSingleton<InventoryManager>.I().photoWall.Count != numberOfPhotos)
        {
            var photos = ManagerSingleton<InventoryManager>.I().photoWall.ToArray();
            photos = HelperMonkey.ResizeArray(photos, numberOfPhotos);
            ManagerSingleton<InventoryManager>.I().photoWall = HelperMonkey.ArrayToList(photos);
        }
        ManagerSingleton<InventoryManager>.I().photoWall[selectedPhotoBox] = photo;
        FillList();
        UI_PhotoLibrary.CloseIfInstanced();
    }

    void RenderPhoto(int index, Transform root)
    {
        var photo = HelperMonkey.SafeFetch_List<PhotoLibraryPhoto>(index, ManagerSingleton<InventoryManager>.I().photoWall);
        var photoExists = photo is not null && photo.IsNull() is false;
        root.Find("empty").GetComponentInChildren<ToolTipper>().submit0 = TextObject.Create("UI_General/addtt", "add");
        root.Find("notEmpty").GetComponentInChildren<ToolTipper>().submit0 = TextObject.Create("UI_General/viewtt", "view");
        root.Find("notEmpty").GetComponentInChildren<ToolTipper>().submit1 = TextObject.Create("UI_General/optionstt", "options");
        root.Find("empty").gameObject.SetActive(photoExists is false);
        root.Find("notEmpty").gameObject.SetActive(photoExists);
        if (photoExists)
        {
            var rawImage = root.Find("notEmpty/btn/photo").GetComponent<RawImage>();
            rawImage.texture = photo.Thumb();
            // The thumbnail is shown at once and the full image loads later, staggered by slot:
            // slot 0 waits 0.1 s and slot 11 waits 1.2 s.
            StartCoroutine(LoadThisFullPhoto(photo, rawImage, (index + 1) * .1f));
        }
        root.transform.position = photoPositions.GetChild(index).position;
        root.transform.rotation = photoPositions.GetChild(index).rotation;
    }
    IEnumerator LoadThisFullPhoto(PhotoLibraryPhoto photo, RawImage ri, float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);
        // The load finishes later, so the texture is applied only if the panel and image still
        // exist and the panel is not closing.
        photo.LoadFullImage(tex => { if (this != null && ri != null && closing is false) { ri.texture = tex; } });
    }

    void AltSubmitPhoto(int index, Transform root)
    {
        var photo = HelperMonkey.SafeFetch_List<PhotoLibraryPhoto>(index, ManagerSingleton<InventoryManager>.I().photoWall);
        // Empty slots get no context menu, so the menu actions below can assume the selected slot
        // holds a photo.
        if (photo is null || photo.IsNull())
            return;
        selectedPhotoBox = index;
        var actions = new List<System.Action>();
        var labels = new List<string>();
        var activities = new List<bool>();
        // Actions, labels and enabled flags are parallel lists that match by position, and all
        // three entries are enabled.
        actions.Add(RemovePhotoFromWall); labels.Add(UI_ContextMenu.removeBtn.ToString()); activities.Add(true);
        actions.Add(SwapPhoto); labels.Add(UI_ContextMenu.swapBtn.ToString()); activities.Add(true);
        actions.Add(DownloadPhoto); labels.Add(UI_ContextMenu.downloadBtn.ToString()); activities.Add(true);
        ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>().Init(actions, labels.ToArray(), activities.ToArray());
        UI_ContextMenu.instance.SetTitle(UI_ContextMenu.photoHeader.ToString());

    }
    void RemovePhotoFromWall()
    {
        // Setting the slot to null makes RenderPhoto show the empty state for it on the refill.
        ManagerSingleton<InventoryManager>.I().photoWall[selectedPhotoBox] = null;
        FillList();
    }
    void FillList()
    {
        lbh.FillList(numberOfPhotos);
    }
    void SwapPhoto()
    {
        var photo = HelperMonkey.SafeFetch_List<PhotoLibraryPhoto>(selectedPhotoBox, ManagerSingleton<InventoryManager>.I().photoWall);
        var photoExists = photo is not null && photo.IsNull() is false;
        // Swapping reuses the same picker and ChoosePhoto, which overwrites the selected slot in
        // place.
        if (PhotoLibraryPhoto.GetAll(false).Count is 0)
        {
            var p = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
            p.Init(UI_ErrorTip.noMorePhotos.ToString());
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_PhotoLibrary>().Init(false, placeTooltip);
        UI_PhotoLibrary.instance.submitAction = ChoosePhoto;
    }
    private void DownloadPhoto()
    {
        // Direct indexing works here because the menu is only offered for a slot that holds a
        // photo.
        var photo = ManagerSingleton<InventoryManager>.I().photoWall[selectedPhotoBox];
        photo.LoadDownloadableImage(tex =>
            PhotoGenerator.DownloadPhoto(photo.photoUUID, tex));
    }

    private void Update()
    {
        if (closing || opening)
        {
            return;
        }
        // Cancel is handled only while this panel is the topmost modal.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }
        InputController inputController;
        Rewired.Player p;
        InputController.GetInputObjects(out inputController, out p);
        if (inputController.CancelBtn(p))
        {
            this.BeginClose();
        }

    }
}
