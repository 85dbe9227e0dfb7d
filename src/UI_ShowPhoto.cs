/*
 * Shows a photo in a modal panel with one of two button sets and passes button presses to
 * delegates set by the opener. Init takes a raw texture while Init_Photo takes a library photo, so
 * the renderer can show its thumbnail and then its full image. Cancel closes the panel only while
 * it is the topmost modal.
 */
using UnityEngine;

public class UI_ShowPhoto : UI_Panel, IRecordInstance
{
    public static UI_ShowPhoto instance;

    public GameObject btns_view;
    public GameObject btns_options;
    public PhotoRenderer photoRenderer;
    public delegate void PhotoDelegate();
    public PhotoDelegate keepDelegate;
    public PhotoDelegate downloadToPCDelegate;
    public AltButtonJuice2 downloadToPCButton;


    public void RecordInstance()
    {
        instance = this;
    }
    public void Init(Texture2D tex, int mode)
    {
        photoRenderer.RenderPhoto(tex);
        // Mode 0 shows the view buttons; any other mode shows the options buttons.
        btns_view.SetActive(mode == 0);
        btns_options.SetActive(mode != 0);
    }
    private void Update ()
	{
        if (closing || opening)
            return;

        if (UIManager.I().highestModal != this)
            return;

        InputController iCtrlr; Rewired.Player ctrlr;
		InputController.GetInputObjects (out iCtrlr, out ctrlr);
		if (iCtrlr.CancelBtn(ctrlr))
		{
			BeginClose();
		}
	}

    public void Keep()
    {
        keepDelegate?.Invoke();
    }

    public void DownloadToPC()
    {
        if (downloadToPCButton.IsDisabled())
            return;
        // The button is disabled before the delegate runs, so repeated presses trigger at most one
        // download; nothing here enables it again.
        downloadToPCButton.Disable(true);
 

        downloadToPCDelegate?.Invoke();
    }

    internal void Init_Photo(InventoryManager.PhotoLibraryPhoto photo, int mode)
    {
        photoRenderer.RenderPhoto(photo);
        btns_view.SetActive(mode == 0);
        btns_options.SetActive(mode != 0);
    }
}
