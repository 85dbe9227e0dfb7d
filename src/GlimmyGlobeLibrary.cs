/*
 * Holds the assets for glimmy globes and finds the sprite and preset for a species. Both lookups
 * try the most specific match first and then fall back step by step, ending on a fixed entry so
 * they still return a result. Presets build a camera by copying a shared camera setting and adding
 * their own offsets.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlimmyGlobeLibrary : ScriptableObject
{
    public CraftingRecipe[] recipes;
    public GameObject[] prefabs;
    public Mesh[] meshes;
    public Sprite[] sprites;
    public GameObject interactor;
    public GameObject[] blossomPrefabs;
    public GlimmyGlobePreset[] presets;
    public RenderTexture glassTexture;
    public LayerMask everythingExceptSnowglobe;
    public OobletsItem[] glimmyGlobeRewards;

    public CameraSetting[] cams;

    public static GlimmyGlobeLibrary Get()
    {
        if (!QuestLibrary.servicesAndGameRunning)
        {
            return null;
        }
        return DataLibrary.Get().glimmyGlobeLibrary;
    }

    internal Sprite GetSprite(OobletSpecies oobletSpecies, OobletSpeciesData.SpeciesVariation.Rarity rarity, int size)
    {
        string name = "glimmy_" + oobletSpecies.ToString() + "_" + rarity.ToString() + "_" + size.ToString();
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i].name == name)
            {
                return sprites[i];
            }
        }

        // Fallback when no sprite has the built name: the species and rarity values are added and
        // wrapped by the sprite count. For example, 5 and 2 with 4 sprites give index 3.
        int index = ((int)oobletSpecies + (int)rarity) % sprites.Length;

        return sprites[index];
    }
    [System.Serializable]
    public class GlimmyGlobePreset
    {
        public List<OobletSpecies> speciesList;
        public Biome biome;
        public int size;
        public float zoomOffset;
        public float heightOffset;
        public float scaleOnSurface = 1f;
        public GameObject prefab;
        public bool done = false;
        internal CameraSetting GetCamera()
        {
            // Instantiate copies the shared camera setting, so the offsets change the copy and not
            // entry 2 of cams.
            var res = Instantiate(GlimmyGlobeLibrary.Get().cams[2]);
            res.zoom += zoomOffset;
            res.height += heightOffset;
            return res;
        }
    }

    /// <summary>
    /// Tries presets by species and size, then by the species' first listed biome and size, then by
    /// an undefined biome and size. If none match, it returns entry 0.
    /// </summary>
    public static GlimmyGlobePreset GetPreset(OobletSpecies species, int size)
    {
        for(int i = 0; i < Get().presets.Length; i++)
        {
            if(Get().presets[i].speciesList.Contains(species) && Get().presets[i].size == size)
            {
                return Get().presets[i];
            }
        }

        var spData = OobletSpeciesData.Get(species);
        var myBiome = spData.WhatBiomesAmIIn()[0];
        for (int i = 0; i < Get().presets.Length; i++)
        {
            if(Get().presets[i].biome == myBiome && Get().presets[i].size == size)
            {
                return Get().presets[i];
            }
        }

        for (int i = 0; i < Get().presets.Length; i++)
        {
            if (Get().presets[i].biome == Biome.undefined && Get().presets[i].size == size)
            {
                return Get().presets[i];
            }
        }

        return Get().presets[0];
    }

    public static void Static_DebugGUI()
    {
        Get().DebugGUI();
    }

    public void DebugGUI()
    {
        if (GUILayout.Button("random glimmy"))
        {
            // Gives the player one item generated from the gg id and three numbers: a value from 0
            // to 2, a species picked from the appropriate ooblets, and another value from 0 to 2.
            var runtimeItem = RuntimeItem.Generate(RuntimeItem.DataToID("gg", new int[] { Random.Range(0, 3), (int)OobletLibrary.Get().AppropriateOoblets()[Random.Range(0, OobletLibrary.Get().AppropriateOoblets().Count)], Random.Range(0, 3) }));
            InventoryManager.PlayerInventoryGetItem(runtimeItem, false, 0, 1);
        }
    }
}
