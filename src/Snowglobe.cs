/*
 * Builds one glimmy globe display. Init shows the figurine mesh for a species and rarity on one
 * child spot, then either spawns a blossom particle prefab and starts every SwayMe child, or turns
 * its particle systems off for the simplified form. GenerateFromRuntimeItem instantiates the
 * preset prefab for a stored item and runs Init on it, with variationData[0] serving as both
 * preset key and size. FallbackFigSpot chooses a spot when no child is named after the species,
 * and FindCenter gives the centre of the glass mesh for framing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Snowglobe : MonoBehaviour
{
    public int camIndex;

    public const bool refreshMode = true;

    /// <summary>
    /// Set by Init to the preset this globe was built from; it is not serialized, so it lives only
    /// on the running instance.
    /// </summary>
    [System.NonSerialized] public GlimmyGlobeLibrary.GlimmyGlobePreset presetSrc;

    [System.NonSerialized] public GameObject petals;
    /// <summary>
    /// At -1 the blossom prefab index follows the size passed to Init; any other value selects
    /// blossomPrefabs at that index instead, while the petal mesh still follows size.
    /// </summary>
    public int particlePreset = -1;

    public Transform baseRoot;
    public GameObject[] figurineSpots;
    public GameObject glassOut;
    public Material glassB;
    public Material dirtMaterial;

    public void Init(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rar, SnowglobeInteractor src, int size,
        int index, GlimmyGlobeLibrary.GlimmyGlobePreset preset, bool simplifiedVersion = false)
    {
        bool fancy = !simplifiedVersion;

        presetSrc = preset;

        //find and show the correct figurine
        GameObject figSpot = null;
        // Every spot's renderer is hidden first so that only the chosen one shows; if several spot
        // names match the species string, the last match wins.
        for (int i = 0; i < figurineSpots.Length; i++)
        {
            GameObject f = figurineSpots[i];
            f.gameObject.GetComponent<MeshRenderer>().enabled = false;
            if (f.gameObject.name == spec.ToString())
            {
                figSpot = f;
            }
        }

        if (figSpot == null)
        {
            figSpot = FallbackFigSpot(spec);
        }

        figSpot.GetComponent<MeshRenderer>().enabled = true;
        var mf = figSpot.GetComponent<MeshFilter>();
        // The spot's shared mesh is replaced, so a spot is only a position and can show any
        // species' figurine for the given rarity.
        mf.sharedMesh = FigurineLibrary.Get().GetFig(spec, rar).GetMesh(1);

        glassOut.SetActive(fancy);

        if (fancy)
        {
            // Example: size 2 with particlePreset -1 uses blossomPrefabs[2] and petal case 2;
            // particlePreset 0 with size 2 uses blossomPrefabs[0] but still petal case 2.
            GenerateBlossom(particlePreset == -1 ? size : particlePreset, size);
            
            // Passing true includes inactive children, so swayers under disabled objects are
            // started too.
            var swayers = GetComponentsInChildren<SwayMe>(true);
            foreach(var sm in swayers)
            {
                sm.Go();
            }
        }
        else
        {
            // Without the includeInactive argument only particle systems on active objects are
            // returned, and each one found is deactivated.
            var allPerticles = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < allPerticles.Length; i++)
            {
                if (allPerticles[i] != null)
                {
                    allPerticles[i].gameObject.SetActive(false);
                }
            }
        }

        glassOut.GetComponent<MeshRenderer>().sharedMaterial = glassB;

        glassOut.SetActive(true);
    }

    internal Vector3 FindCenter()
    {
        try
        {
            // If anything in this lookup throws, the globe's own position is used instead.
            Bounds b = glassOut.GetComponent<MeshRenderer>().bounds;
            return b.center;
        }
        catch
        {
            return transform.position;
        }
    }

    internal static Snowglobe GenerateFromRuntimeItem(RuntimeItem runtimeItem, bool fancy = false)
    {
        var ggp = GlimmyGlobeLibrary.GetPreset(runtimeItem.Glimmy_Ooblet(), runtimeItem.variationData[0]);
        var sg = Instantiate(ggp.prefab).GetComponent<Snowglobe>();
        // The source interactor is null here, and fancy defaults to false, so by default the
        // simplified version is built.
        sg.Init(runtimeItem.Glimmy_Ooblet(), runtimeItem.Glimmy_Rarity(), null, runtimeItem.variationData[0],
            runtimeItem.variationData[0], ggp, !fancy);
        return sg;
    }

    void GenerateBlossom(int index, int petalType)
    {
        // The GlassRenderer child gets a MeshCollider built from its own mesh before the blossom
        // prefab is spawned under this globe.
        GameObject petalFilter = GetComponentInChildren<GlassRenderer>().gameObject;
        var coll = petalFilter.AddComponent<MeshCollider>();
        coll.sharedMesh = petalFilter.GetComponent<MeshFilter>().sharedMesh;

        var petalBubble = GlimmyGlobeLibrary.Get().blossomPrefabs[index];
        petals = Instantiate(petalBubble, transform);

        Mesh selectedPetal = null;
        // petalType 0 to 2 selects one of three item meshes by UUID; any other value leaves
        // selectedPetal null, and that null is still assigned to the renderer below.
        switch (petalType)
        {
            case 0:
                selectedPetal = FullItemLibrary.Get().GetItemByUUID("e5ffd1ae959dcae4e8acedadada84b48").mesh;
                break;
            case 1:
                selectedPetal = FullItemLibrary.Get().GetItemByUUID("0c83ade8f73779846a848d2f84bbc9c8").mesh;
                break;
            case 2:
                selectedPetal = FullItemLibrary.Get().GetItemByUUID("7333deb21c7dd4b43abcc8a06104ed22").mesh;
                break;
            default:
                break;
        }

        // Only the first ParticleSystemRenderer found in the spawned prefab receives the petal
        // mesh.
        var ps = petals.GetComponentInChildren<ParticleSystemRenderer>();
        ps.mesh = selectedPetal;
    }

    GameObject FallbackFigSpot(OobletSpecies spec)
    {
        List<GameObject> fallbackSpots = new List<GameObject>();
        for (int i = 0; i < figurineSpots.Length; i++)
        {
            // Spots whose names contain "_fb" are the fallback candidates; if there are none,
            // every spot becomes a candidate.
            if (figurineSpots[i].name.Contains("_fb")) //search by naming convention
            {
                fallbackSpots.Add(figurineSpots[i]);
            }
        }

        if (fallbackSpots.Count == 0)
        {
            fallbackSpots = HelperMonkey.ArrayToList(figurineSpots);
        }

        // The species' enum value modulo the candidate count gives a stable choice, e.g. species
        // value 7 with 3 fallback spots picks index 1.
        return fallbackSpots[(int)spec % fallbackSpots.Count];
    }
}
