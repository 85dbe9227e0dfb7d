/*
 * Keeps crop definitions and farming visuals such as weeds, emitters and fertilization materials,
 * and looks up crops by tag or by seed. It is reached through DataLibrary. The oobletBulb tag is
 * special: it is left out of the crop type list, and seeds carrying it are matched by ooblet
 * species instead of by tag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class FarmingLibrary : ScriptableObject
{
    public CropData[] crops;

    public Material deadSwatch;

    public Mesh[] weeds;
    
    [FormerlySerializedAs("notWatered")] public GameObject weedyEmitter;
    public GameObject readyEmitter;

    public Material[] fertilizationMaterials;
    public GameObject lvl5fertEmitter;
    public GameObject lvl10fertEmitter;

    public GameObject[] cropParticles;
    
    public static FarmingLibrary Get(){
        return DataLibrary.Get().farmingLibrary;
    }

    /// <summary>
    /// Keeps the order of crops and leaves out every oobletBulb entry.
    /// </summary>
    public List<WorldItemManager.CropTag> GetAllCropTypes(){
        List<WorldItemManager.CropTag> cList = new List<WorldItemManager.CropTag>();
        foreach(CropData d in crops){
            if(d.cropTag==WorldItemManager.CropTag.oobletBulb)continue;
            cList.Add(d.cropTag);
        }
        return cList;
    }
    
    public CropData GetCropType(WorldItemManager.CropTag t){
        for(int i = 0; i<crops.Length; i++){
            if(crops[i].cropTag==t){
                return crops[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Bulb seeds return the first crop whose associatedOoblet matches, or null when none does.
    /// Other seeds go through GetCropType.
    /// </summary>
    public CropData GetCropForSeed(SeedItem seed) {
        if(seed.associatedCrop == WorldItemManager.CropTag.oobletBulb) {
            for(int i = 0; i < crops.Length; i++) {
                if(crops[i].associatedOoblet == seed.associatedOoblet) {
                    return crops[i];
                }
            }
        }else {
            return GetCropType(seed.associatedCrop);
        }
        return null;
    }

    /// <summary>
    /// The integer Range overload excludes its maximum, so every weed can be picked, but an empty
    /// weeds array makes the index throw.
    /// </summary>
    public Mesh RandomWeed(){
        return weeds[Random.Range(0,weeds.Length)];
    }
    
}
