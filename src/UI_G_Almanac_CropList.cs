/*
 * Fills the almanac crop list. Init gathers all crop types, drops those flagged dontShowInAlmanac
 * while keeping their order, wires the render, select and deselect callbacks, and selects index 0
 * or the closest one. List indices map straight onto the filtered allCropTypes, so rendering and
 * selection share the same index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_G_Almanac_CropList : MonoBehaviour
{
    public ListBehaviourHandler list;
    private List<WorldItemManager.CropTag> allCropTypes;
    public UI_G_Almanac_CropInfo cropInfo;

    public void Init()

    {
        gameObject.SetActive(true);
        allCropTypes = FarmingLibrary.Get().GetAllCropTypes();
        allCropTypes = FilterOutNonAlmanac(allCropTypes);
        list.renderDelegate += RenderCrop;
        list.deselectDelegate += HideCropInfo;
        list.selectDelegate += ShowCropInfo;
        list.FillList(allCropTypes.Count);
        list.TryToSelectIndex_FallBacktoClosest(0);
    }

    private List<WorldItemManager.CropTag> FilterOutNonAlmanac(List<WorldItemManager.CropTag> allCropTypes)
    {
        List<WorldItemManager.CropTag> cropsToShow = new List<WorldItemManager.CropTag>();
        // Keeps crops whose type lacks the dontShowInAlmanac flag. For example, with three types
        // and the middle one flagged, the first and third remain at indices 0 and 1.
        foreach (WorldItemManager.CropTag cT in allCropTypes)
        {
            if (!FarmingLibrary.Get().GetCropType(cT).dontShowInAlmanac) 
            {
                cropsToShow.Add(cT);
            }
        }

        return cropsToShow;
    }

    public void RenderCrop(int index, Transform root)

    {
        root.GetComponent<UI_G_Almanac_CropListItem>().Refresh(allCropTypes[index]);
    }

    private void HideCropInfo(int index, Transform root)

    {
        cropInfo.Hide();
    }

    private void ShowCropInfo(int index, Transform root)

    {
        cropInfo.Render(allCropTypes[index]);
    }
}
