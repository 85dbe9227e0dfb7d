/*
 * Keeps the assets for drawing player buildings: tagged exterior and door prefabs loaded through
 * Addressables, interior mesh groups keyed by size and tag, and decor defaults. RenderBuilding
 * clears a hook transform and picks an exterior by the outer-wall decor tag plus a size tag, and a
 * door by that tag alone. It releases the prefabs loaded by the previous call, instantiates the
 * new ones, and layers decor meshes and a wall material on top. RenderInterior_New clears the hook
 * and builds one wall, trim and floor piece per room from the interior groups that match each
 * room's wallpaper tag.
 */
using System.Collections.Generic;
using UnityEngine;
using static PlayerBuildingDecor;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class PlayerBuildingLibrary : ScriptableObject
{
    [System.Serializable]
    public class PlayerBuildingPrefab
    {
      public string tags;
      public Vector3 offset;
      public AssetReferenceGameObject prefabRef;
      AsyncOperationHandle handle;
      public GameObject prefab
        {
            get
            {
                // Loads synchronously on first read by blocking on WaitForCompletion. After
                // UnloadAsset releases the handle, the handle is invalid again, so the next read
                // loads the prefab anew.
                if (!handle.IsValid())
                {
                    handle = Addressables.LoadAssetAsync<GameObject>(prefabRef);
                    handle.WaitForCompletion();
                }
                return handle.Result as GameObject;
            }
        }
      public void UnloadAsset()
        {
            if (handle.IsValid())
            {
                Addressables.Release(handle);
            }
        }
        public bool IsTaggedAll(string[] t)
       {
            // Tags are split on commas without trimming, so spaces in the tags string become part
            // of a tag. An empty query array matches every prefab.
            string[] splt = tags.Split(',');
            foreach (var thisTag in t)
            {
                if (!HelperMonkey.ArrayContains(splt, thisTag))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [System.Serializable]
    public class InteriorAssetGrp
    {
        public int houseSize;
        public string tag;
        public Mesh[] walls;
        public Mesh[] trim;
        public Mesh[] floors;
        public GameObject basePrefab;

    }

    public InteriorAssetGrp[] interiorGrps_house;
    public InteriorAssetGrp[] interiorGrps_shop;
    public PlayerBuildingPrefab[] house_exteriorWalls;
    /// <summary>
    /// Only the exact string "playerShop" selects the shop groups. Any other building type,
    /// including the default "playerHouse", searches the house groups.
    /// </summary>
    private InteriorAssetGrp GetInteriorGrp(int size, string tag, string buildingType)
    {
       switch (buildingType)
        {
            case "playerShop":
                return GetInteriorGrp_Shop(size, tag);
            default:
                return GetInteriorGrp_House(size, tag);
        }
    }
    /// <summary>
    /// Returns the first group that matches both size and tag, or null when none does.
    /// </summary>
    private InteriorAssetGrp GetInteriorGrp_House(int size, string tag)
    {
        for (int i = 0; i < interiorGrps_house.Length; i++)
        {
            if ((interiorGrps_house[i].houseSize == size) && (interiorGrps_house[i].tag == tag))
            {
                return interiorGrps_house[i];
            }
        }
        return null;
    }
    private InteriorAssetGrp GetInteriorGrp_Shop(int size, string tag)
    {
        for (int i = 0; i < interiorGrps_shop.Length; i++)
        {
            if ((interiorGrps_shop[i].houseSize == size) && (interiorGrps_shop[i].tag == tag))
            {
                return interiorGrps_shop[i];
            }
        }
        return null;
    }
    public static PlayerBuildingLibrary Get()
    {
        return DataLibrary.Get().playerBuildingLibrary;
    }
    public PlayerBuildingPrefab GetHouseExterior(string[] tags)
    {
        for (int i = 0; i < house_exteriorWalls.Length; i++)
        {
            if (house_exteriorWalls[i].IsTaggedAll(tags))
            {
                return house_exteriorWalls[i];
            }
        }
        return null;
    }
    public PlayerBuildingPrefab[] pb_doors;
    public Mesh wallSampleMesh;
    public Mesh floorSampleMesh;



    static PlayerBuildingPrefab lastBuilding;
    static PlayerBuildingPrefab lastDoor;
    public static void RenderBuilding(WorldItemManager.PlayerBuildingTemplate template, Transform hook)
    {
        // Destroy only takes effect after the current frame, so children stay in place during the
        // loop and the index visits each one.
        for (int i = 0; i < hook.childCount; i++)
        {
            Destroy(hook.GetChild(i).gameObject);
        }

        // Sizes 3 and above are drawn as size 2, which keeps the size_ tag and the decor mesh
        // index within 0 to 2.
        if (template.buildingSize >= 3)
        {
            template.buildingSize = 2;
        }
        PlayerBuildingDecor decor = template.ToRender_GetOuterWalls().decorData;


        string buildingTag = decor.usesPrefabTaggedWith;
        // Example: a decor tag T with size 1 looks for the first exterior tagged both T and
        // size_1. The door below needs only T.
        var buildingPrefab = Get().GetHouseExterior(new string[] { buildingTag, "size_" + template.buildingSize.ToString() } );

        var buildingDoorPrefab = Get().GetPlayerBuildingDoor(new string[] { buildingTag });
        
        // Releases the previous call's addressable handles before recording the new picks. If the
        // same prefab is chosen again, its getter reloads it because the released handle is no
        // longer valid.
        if (lastBuilding != null) lastBuilding.UnloadAsset();
        if (lastDoor != null) lastDoor.UnloadAsset();
        lastBuilding = buildingPrefab;
        lastDoor = buildingDoorPrefab;
        var building = Instantiate(buildingPrefab.prefab);
        var door = Instantiate(buildingDoorPrefab.prefab);
        building.transform.SetParent(hook,false);
        door.transform.SetParent(hook, false);
        door.transform.localPosition = buildingDoorPrefab.offset;


        // render outer decor
        var outerDecors = template.outerDecor;
        if (outerDecors != null)
        {
            for (int i = 0; i < outerDecors.Length; i++)
            {
                PlayerBuildingDecor pbd = (outerDecors[i] == null) ? null : outerDecors[i].decorData;
                if (pbd == null)
                {
                    continue;
                }
                // A decor with a single mesh uses it for every size. Otherwise the mesh at the
                // building-size index is used. It is parented under the building so it moves with
                // it.
                HelperMonkey.MakeMesh(pbd.meshes.Length == 1 ? pbd.meshes[0] : pbd.meshes[template.buildingSize],null).transform.SetParent(building.transform, false);
            }
        }

        // Only decor with a texture replaces the material on the building's child named walls.
        // Otherwise the prefab's own material stays.
        if (decor.texture != null)
        {
            var mr = building.transform.Find("walls").GetComponent<MeshRenderer>();
            var wallMaterial = GraphicsLibrary.Get().GenerateMat(decor.texture, decor.textureOffset, decor.overrideMaterial);
            mr.sharedMaterial = wallMaterial;
        }
    }
    public static void RenderInterior_New(WorldItemManager.PlayerBuildingTemplate template, Transform hook, string buildingType = "playerHouse")
    {
        for (int i = 0; i < hook.childCount; i++)
        {
            Destroy(hook.GetChild(i).gameObject);
        }




        // Adds one wall and one floor entry per room: size 0 gives one, size 1 gives two, and size
        // 2 or more gives three. A missing wallpaper or floor falls back to the library defaults.
        // Example: size 1 with no wallpaperB gives [wallpaperA decor, fallbackInnerWalls].
        var wallList = new List<PlayerBuildingDecor>();
        wallList.Add((template.wallpaperA == null) ? Get().fallbackInnerWalls : template.wallpaperA.decorData);
        var floorList = new List<PlayerBuildingDecor>();
        floorList.Add((template.floorA == null) ? Get().fallbackInnerFloor : template.floorA.decorData);
        if (template.buildingSize >= 1)
        {
            wallList.Add((template.wallpaperB == null) ? Get().fallbackInnerWalls : template.wallpaperB.decorData);
            floorList.Add((template.floorB == null) ? Get().fallbackInnerFloor : template.floorB.decorData);
        }
        if (template.buildingSize >= 2)
        {
            wallList.Add((template.wallpaperC == null) ? Get().fallbackInnerWalls : template.wallpaperC.decorData);
            floorList.Add((template.floorC == null) ? Get().fallbackInnerFloor : template.floorC.decorData);
        }
        var assetToRead = new InteriorAssetGrp[wallList.Count];
        // STEP 1: dump overall stuff
        for (int i = 0; i < assetToRead.Length; i++)
        {
            // Each room's group is chosen by that room's wallpaper tag at the template size, so
            // rooms can draw from different groups.
            assetToRead[i] = Get().GetInteriorGrp(template.buildingSize, wallList[i].usesPrefabTaggedWith,buildingType);
        }

        // The base prefab comes from the first room's group only. It must contain children named
        // shadowCaster and swatch.
        var interior = Instantiate(assetToRead[0].basePrefab);
        interior.transform.SetParent(hook, false);
        interior.transform.Find("shadowCaster").GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        interior.transform.Find("swatch").GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().biggerSwatch;



        // STEP 2: dump walls
        for (int i = 0; i < wallList.Count; i++)
        {
            // Room i takes walls[i], and below trim[i], from its own group. Each group therefore
            // needs at least as many wall and trim meshes as the building has rooms.
            HelperMonkey.MakeMesh_CustomMaterial(assetToRead[i].walls[i], GraphicsLibrary.Get().GenerateMat(wallList[i].texture, wallList[i].textureOffset, wallList[i].color, wallList[i].overrideMaterial)).transform.SetParent(hook, false);
        }
        // STEP 3: dump trim
        for (int i = 0; i < wallList.Count; i++)
        {
            HelperMonkey.MakeMesh(assetToRead[i].trim[i],null).transform.SetParent(hook, false);
        }




        // Floor meshes always come from the group tagged plaster for this size and building type.
        // The floor decor only supplies the material.
        var assetToMakeFloorsOut = Get().GetInteriorGrp(template.buildingSize, "plaster", buildingType);
        for (int i = 0; i < floorList.Count; i++)
        {
            HelperMonkey.MakeMesh_CustomMaterial(assetToMakeFloorsOut.floors[i], GraphicsLibrary.Get().GenerateMat(floorList[i].texture, floorList[i].textureOffset, floorList[i].color, floorList[i].overrideMaterial)).transform.SetParent(hook, false);
        }

    }

    public static void DestroyAnyOfType<T>(GameObject root)
    {
        // Destroys every T that GetComponentsInChildren finds on root and its children. The
        // destruction is deferred to the end of the frame.
        var typecoll = root.GetComponentsInChildren<T>();
        foreach (var item in typecoll)
        {
            Destroy(item as Object);
        }
    }


    /// <summary>
    /// Returns the first door whose tags include all requested tags, or null.
    /// </summary>
    public PlayerBuildingPrefab GetPlayerBuildingDoor(string[] tags)
    {
        for (int i = 0; i < pb_doors.Length; i++)
        {
            if (pb_doors[i].IsTaggedAll(tags))
            {
                return pb_doors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first decor whose asset name equals n, or null.
    /// </summary>
    public static PlayerBuildingDecor Find(PlayerBuildingDecor[] dec, string n)
    {
        for (int i = 0; i < dec.Length; i++)
        {
            if (dec[i].name == n)
            {
                return dec[i];
            }
        }
        return null;
    }

    public PlayerBuildingDecor[] interiorCustomizations1;
    public PlayerBuildingDecor[] exteriorCustomizations1;

    // default graphics
    public PlayerBuildingDecor fallbackInnerWalls;
    public PlayerBuildingDecor fallbackInnerFloor;
    public DecorativeItem fallbackOuterWalls;
    public DecorativeItem upgrade0_outerWalls;


}
