/*
 * Lists the photo library in a scrolling list and hands the chosen photo to whatever callback the
 * opener set. Init fetches the photos, wires the list's render and submit callbacks, and sizes the
 * list; each row shows a thumbnail and the shared tooltip. Static helpers let other code close or
 * refill the open panel through the registered instance.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_PhotoLibrary : UI_Panel, IRecordInstance
{
    public static UI_PhotoLibrary instance;

    public ListBehaviourHandler lbh;

    System.Collections.Generic.List<InventoryManager.PhotoLibraryPhoto> photos;

    string tooltip;

    public Action<InventoryManager.PhotoLibraryPhoto> submitAction;

    public void RecordInstance()
    {
        instance = this;
    }
    public void Init(bool includingPhotosOnWall, TextObject tooltip)
    {
        this.tooltip = tooltip;
        lbh.renderDelegate += RenderPhoto;
        lbh.submitDelegate += SubmitPhoto;
        photos = InventoryManager.PhotoLibraryPhoto.GetAll(includingPhotosOnWall);
        // A null result from GetAll fills an empty list instead of failing.
        lbh.FillList(photos == null ? 0 : photos.Count);
    }

    private void RenderPhoto (int index, Transform root)
    {
        // Rows show only thumbnails; full images are not loaded here.
        root.Find("btn/photo").GetComponent<RawImage>().texture = photos[index].Thumb();
        root.GetComponentInChildren<ToolTipper>().submit0 = tooltip;
    }
    public void SubmitPhoto(int index, Transform root)
    {
        // The index passes through SafeFetch_List before the photo reaches submitAction.
        InventoryManager.PhotoLibraryPhoto photo = HelperMonkey.SafeFetch_List(index, photos);

        submitAction?.Invoke(photo);
    }

    private void Update()
	{
        if (closing || opening)
			return;
		InputController iCtrlr; Rewired.Player ctrlr;
		InputController.GetInputObjects (out iCtrlr, out ctrlr);
		if (iCtrlr.CancelBtn(ctrlr))
		{
			BeginClose();
		}
	}


    public static void CloseIfInstanced()
    {
        if (instance == null)
            return;
        instance.BeginClose();
    }

    internal static void RefreshIfInstanced()
    {
        if (instance != null)
            instance.Refresh();
    }

    void Refresh()
    {
        // Refills using the inventory's current photo library count.
        lbh.FillList(ManagerSingleton<InventoryManager>.I().photoLibrary.Count);
    }
}
