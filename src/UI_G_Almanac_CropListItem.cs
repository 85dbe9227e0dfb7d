/*
 * One almanac list entry. Both images get the crop's sprite and exactly one is active: the normal
 * image once the crop has been harvested at least once, the not-seen image before that.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_G_Almanac_CropListItem : MonoBehaviour
{
    public Image cropImage;
    public Image cropImage_notSeen;
    public UI_Panel panelIBelongTo;
    private bool ready = false;

    public void Refresh(WorldItemManager.CropTag crop)

    {
        var cur = FullItemLibrary.Get().GetCropItem(crop);
        bool seenBefore =
            ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.harvestCrop_specific, -1, cur) >= 1;
        cropImage.sprite = cur.sprite;
        cropImage_notSeen.sprite = cur.sprite;
        cropImage.gameObject.SetActive(seenBefore);
        cropImage_notSeen.gameObject.SetActive(!seenBefore);
    }
}
