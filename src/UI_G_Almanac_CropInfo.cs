/*
 * Almanac detail panel for one crop. Render stores the crop's harvested item and tag, shows the
 * panel and refreshes it, while Hide clears both and hides it. Refresh reads how many times that
 * crop has been harvested. Below 1, the name shows as ?, both meshes use the greyed material, the
 * description and count are hidden, and the found-in and grow-time lines are not rewritten.
 */
using TMPro;
using UnityEngine;

public class UI_G_Almanac_CropInfo : MonoBehaviour
{
    public ContainedText oobletSpecies;
    private HarvestedItem cropItem;
    private WorldItemManager.CropTag cropTag;
    public RenderUIMesh harvestMesh;
    public RenderUIMesh cropMesh;
    public Material greyedOut;
    public ContainedText description;


    public ContainedText harvestCount;
    public TMP_Text foundIn;
    public TMP_Text growTime;

    public bool appendDetails = true;


    public void Hide()

    {
        gameObject.SetActive(false);
        // The notApplicable tag and a null item mark that no crop is shown.
        cropTag = WorldItemManager.CropTag.notApplicable;
        cropItem = null;
    }

    public void Render(WorldItemManager.CropTag tag)
    {
        cropItem = FullItemLibrary.Get().GetCropItem(tag);
        cropTag = tag;
        gameObject.SetActive(true);
        Refresh();
    }

    private void Refresh()

    {
        SeedItem curSeed = FullItemLibrary.Get().GetSeedItem(cropTag);
        
        
        int timesHarvested =
            ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.harvestCrop_specific, -1,
                cropItem);
        bool harvType = (timesHarvested>=1);

        description.transform.parent.gameObject.SetActive(harvType);
        oobletSpecies.SetText(harvType ? cropItem.DisplayName(false) : "?");
        harvestMesh.Render(cropItem.GetUIMesh(true), harvType? GraphicsLibrary.Get().biggerSwatch : greyedOut);

        var meshes = FarmingLibrary.Get().GetCropType(cropTag).meshes;
        // Shows the last mesh in the crop type's array, centred, so that array must not be empty.
        Mesh mesh = meshes[meshes.Length-1];
        mesh = GraphicsLibrary.GetCentered(mesh);
        cropMesh.Render(mesh, harvType? GraphicsLibrary.Get().biggerSwatch : greyedOut);
        harvestCount.gameObject.SetActive(harvType);
        string count = GraphicsLibrary.Get().HighlightRichText(timesHarvested.ToString(), "#F5FF87");
        harvestCount.SetText(TextObject.Create("UI_Misc/harvestedPrefix", "harvested: {0}", "").ToString(count));
        if (!harvType)
        {
            return;
        }
        description.SetText(cropItem.GetDescription(appendDetails));


        CropData cropData = FarmingLibrary.Get().GetCropType(cropItem.associatedCrop2);
        // Crops whose seed location is notApplicable show unknown, highlighted in red like real
        // scene names.
        string sceneName = cropData.seedFoundIn==SceneTag.notApplicable? "unknown": SceneDataLibrary.Get()
            .GetSceneInfo(cropData.seedFoundIn).sceneVisualName_obj;

        foundIn.text = TextObject.QuickObj("found in: {0}", "UI_Misc", 20, "", "").ToString(GraphicsLibrary.Get().HighlightRichText(sceneName, "#FF6161"));

        growTime.text = TextObject.Create("UI_Misc/growTime", "grow time: {0} days", "").ToString(curSeed.GrowTimeString());
    }
}
