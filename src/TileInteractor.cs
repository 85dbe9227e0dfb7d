/*
 * Links a scene object to a tile record and draws that tile's farm state. SceneLoaded_Initialize
 * finds or creates the tile for this scene and position, links it back to this object and renders
 * once. Render compares the tile's tilled, wet, crop and weedy state with the cached
 * Farm_RenderedState and rebuilds only the parts that changed: the tilled ground object and its
 * wet layer, the crop mesh and material, the weed mesh, and one particle system per ParticleTag.
 * When any part changed, the crop material and renderer are passed to the Interactable component,
 * and interaction, progress and header queries go to the tile record.
 */
using UnityEngine;

public class TileInteractor : MonoBehaviour, IInteractable, ICustomGameBehaviour, IRepeatActionHelper, IProgressShow
{
    /// <summary>
    /// Copied onto the tile record during initialization, replacing whatever the record held.
    /// </summary>
    public int furniture_wallTile = -1;

    #region Tile API Data

    TileStuff.TileData thisTile;

    #endregion

    #region Render API Data: Farm

    /// <summary>
    /// Cache of what is currently drawn; every Render_* method compares against it and returns
    /// false when nothing changed. cropGrowthIndex -1 means no crop shown, and aliveState 0, 1 and
    /// 2 mean healthy, wilted and frozen as set in Render_Crop.
    /// </summary>
    [System.Serializable]
    class Farm_RenderedState
    {
        public bool tilled = false;
        public bool wet = false;
        public bool weedy = false;
        public int cropGrowthIndex = -1;
        public int aliveState = 0;

        public Material mat;
        public Mesh msh;
    }

    Farm_RenderedState renderedState = null;

    #endregion

    #region Tilled Farm: tile object

    NeighbourAware tileObject = null;

    #endregion

    #region Farm Crop Stuff

    MeshFilter cropMesh;
    MeshRenderer cropRenderer;
    GameObject weedMesh = null;

    ParticleSystem[] cropParticles;

    /// <summary>
    /// Reused buffer with one slot per ParticleTag value, rewritten on every GetParticleToggles
    /// call.
    /// </summary>
    bool[] ret = new bool[7];
    public bool dodebug = false;

    /// <summary>
    /// The values are indices into the toggle buffer and into FarmingLibrary's cropParticles prefab
    /// list, so this order must match that list.
    /// </summary>
    public enum ParticleTag
    {
        notApplicable = 0,
        weedy = 1,
        ready = 2,
        wilted = 3,
        lv10_fert = 4,
        frozen = 5,
        warmed = 6,
    }

    #endregion

    

    #region Interactions with Player

    public int timesTapped { get; set; }
    public int tapRequirement { get; set; }
    public float lastTap { get; set; }
    public float timesTapped_lerp { get; set; }
    #endregion

    public void DetermineAction(PlayerInteraction i)
    {
        thisTile.DetermineAction(i);
    }

    public bool CanBeInteractedWith()
    {
        // Tiles can be interacted with only while the input controller is in precision mode.
        if (ManagerSingleton<InputController>.I().inPrecisionMode)
            return true;
        else
            return false;
    }

    public TileStuff.TileData GetTile()
    {
        return thisTile;
    }

    public float GetProgress()
    {
        return thisTile.GetProgress();
    }

    public string[] FetchHeaders()
    {
        return thisTile.FetchHeaders();
    }

    #region Initialization

    public void SceneLoaded_Initialize()
    { 
        // A fresh cache has every flag false and no crop, so the first Render draws everything
        // that is currently true on the tile.
        renderedState = new Farm_RenderedState();

        thisTile = ManagerSingleton<TileStuff.TileManager>.I().FindOrCreateTile(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), transform.position);
        thisTile.tileInWorld = this;

        thisTile.furniture_wallTile = furniture_wallTile;

        Render();
    }

    #endregion

    #region DEBUG

    public void DebugGUI()
    {
        if (thisTile == null)
            return;

        var indexOf = ManagerSingleton<TileStuff.TileManager>.I().IndexOfTile(thisTile);
        GUILayout.Box("index of tile:" + indexOf);

        var indexOfF = ManagerSingleton<TileStuff.TileManager>.I().IndexOfFarmData(thisTile.status == TileStuff.TileStatus.farm ? thisTile.FarmData(true) : null);

        GUILayout.Box("index of farm data:" + indexOfF);

        GUILayout.Box(gameObject.name);

        GUILayout.Box(JsonUtility.ToJson(thisTile, true));

        if (GUILayout.Button("null tile"))
            ManagerSingleton<TileStuff.TileManager>.I().tiles[indexOf] = null;

        if (GUILayout.Button("null farm tile"))
            ManagerSingleton<TileStuff.TileManager>.I().farm[indexOfF] = null;

        if (thisTile.status == TileStuff.TileStatus.farm)
            GUILayout.Box(JsonUtility.ToJson(thisTile.FarmData(true), true));
    }

    #endregion

    #region Render API & Execution

    public void Render()
    {
        bool re = false;

        // Farm layers render only on farm tiles, while weeds render on any tile.
        if (thisTile.status == TileStuff.TileStatus.farm)
        {
            if (RenderFarm(thisTile.FarmData(true)))
                re = true;
        }

        if (RenderGeneric())
            re = true;

        if(re)
        {
            if(dodebug)
                Debug.Log("<color=green>changedddd</color");
            // The current crop material and renderer are passed on; both are still null if no crop
            // has been shown yet.
            ForceInteractableRendererChange(renderedState.mat, cropRenderer);
        }
    }

    #region farm

    public bool RenderFarm(TileStuff.TileObject_Farm fd)
    {
        bool re = false;

        // Tilled is rendered before wet because Render_Wet adds layers to the ground object that
        // Render_Tilled creates.
        if (Render_Tilled(fd.tilled))
            re = true;

        if (Render_Wet(fd.IsWet()))
            re = true;

        if (Render_Crop(fd))
            re = true;

        // Particles are refreshed on every farm render, whether or not anything above changed.
        ParticleEffects();

        return re;
    }
    #endregion

    #region generic

    public bool RenderGeneric()
    {
        bool re = false;

        if (Render_Weedy(thisTile.IsWeedy()))
            re = true;

        return re;
    }

    private void Update()
    {
        RepeatActionLerpHelper.Lerp(this);
    }

    #endregion

    #region helper functions

    public bool Render_Weedy(bool toggle)
    {
        // Returns early when unchanged, so the weed mesh is made once per switch to weedy and
        // turned to one of four 90° steps, since Range(0, 4) gives 0 to 3.
        if (renderedState.weedy == toggle)
            return false;

        if (toggle && weedMesh == null)
        {
            weedMesh = HelperMonkey.MakeMesh(FarmingLibrary.Get().RandomWeed(), GraphicsLibrary.Get().environmentSwatch);
            weedMesh.transform.position = transform.position;
			
			int quarter = UnityEngine.Random.Range(0, 4);
			
			weedMesh.transform.localEulerAngles = Vector3.up * quarter * 90f;
        }

        if (!toggle && weedMesh != null)
            Destroy(weedMesh);

        renderedState.weedy = toggle;

        return true;
    }

    public void ParticleEffects()
    {
        // The array is created with seven slots, one per ParticleTag value, on first use.
        if (cropParticles == null || cropParticles.Length == 0)
        {
            cropParticles = new ParticleSystem[7];
        }

        var toggles = GetParticleToggles();

        for (int i = 0; i < toggles.Length; i++)
        {
            // A system is spawned or destroyed only where its existence differs from the wanted
            // toggle; a spawned system takes the crop's position and rotation and emits from the
            // crop mesh shape.
            if ((cropParticles[i] != null) != toggles[i])
            {
                Quaternion quat = cropMesh != null ? cropMesh.transform.rotation : Quaternion.identity;

                if (toggles[i])
                {
                    // Reached only while a crop mesh exists, because GetParticleToggles returns
                    // all false without one.
                    cropParticles[i] = Instantiate(FarmingLibrary.Get().cropParticles[i],  cropMesh.transform.position, quat).GetComponent<ParticleSystem>();

                    var shape = cropParticles[i].shape; 
                    shape.mesh = cropMesh.sharedMesh;
                }
                else
                {
                    Destroy(cropParticles[i].gameObject);
                    cropParticles[i] = null;
                }
            }
        }
    }

    bool[] GetParticleToggles()
    {
        // With no crop every toggle is false, so every existing particle system gets destroyed.
        if (cropMesh == null)
        {
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = false;
            }
            return ret;
        }

        var grown = thisTile.FarmData(true).CropIsGrown();

        ret[(int)ParticleTag.notApplicable] = false;
        ret[(int)ParticleTag.weedy] = thisTile.IsWeedy();
        ret[(int)ParticleTag.ready] = grown;
        ret[(int)ParticleTag.wilted] = thisTile.FarmData(true).cropWilted && !thisTile.FarmData(true).Recovering();
        ret[(int)ParticleTag.lv10_fert] = false;
        ret[(int)ParticleTag.frozen] = thisTile.FarmData(true).cropFrozen && !thisTile.FarmData(true).Recovering();
        // Warmed particles show only when the tile is being warmed, meaning beingWarmed above -1,
        // on a snowy day.
        ret[(int)ParticleTag.warmed] = thisTile.FarmData(true).beingWarmed > -1 && ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy;

        // Each call lets the first tag switch off the second, and the order matters. Example with
        // every flag true: frozen clears wilted and weedy, warmed then clears frozen, and ready
        // has nothing left to clear, so only ready and warmed stay on.
        PriorityParticle(ParticleTag.frozen, ParticleTag.wilted, ret);
        PriorityParticle(ParticleTag.frozen, ParticleTag.weedy, ret);
        PriorityParticle(ParticleTag.wilted, ParticleTag.weedy, ret);

        PriorityParticle(ParticleTag.warmed, ParticleTag.frozen, ret);

        PriorityParticle(ParticleTag.ready, ParticleTag.frozen, ret);
        PriorityParticle(ParticleTag.ready, ParticleTag.wilted, ret);
        PriorityParticle(ParticleTag.ready, ParticleTag.weedy, ret);

        return ret;
    }

    void PriorityParticle(ParticleTag a, ParticleTag b, bool[] toggles)
    {
        if (toggles[(int)a])
        {
            toggles[(int)b] = false;
        }
    }

    public bool Render_Tilled(bool toggle)
    {
        if (renderedState.tilled == toggle)
            return false;

        // The ground object is created once, placed on this tile and recalculated together with
        // its neighbours.
        if (toggle && tileObject == null)
        {
            tileObject = Instantiate(DataLibrary.Get().tileObject).GetComponent<NeighbourAware>();
            tileObject.transform.position = transform.position;
            tileObject.RecalculateInclNeighbours();
        }

        if (!toggle && tileObject && tileObject)
            tileObject.End();

        renderedState.tilled = toggle;
        return true;
    }

    public bool Render_Wet(bool toggle)
    {
        if (renderedState.wet == toggle)
            return false;

        // Wet adds the neighbourPatterns[1] layer only while the ground has one layer or none, and
        // dry removes the last layer only when there is more than one, so repeated calls do not
        // stack layers. It relies on the ground object from Render_Tilled.
        if (toggle && tileObject.tileTypes.Length <= 1)
            tileObject.AddLayer(DataLibrary.Get().neighbourPatterns[1]);
        if (!toggle && tileObject.tileTypes.Length > 1)
            tileObject.RemoveLastLayer();

        renderedState.wet = toggle;
        return true;
    }

    bool Render_Crop(TileStuff.TileObject_Farm fd)
    {
        bool re = false;

        int index = fd.GetCropGrowthIndex();

        // Frozen takes precedence over wilted, e.g. a crop both wilted and frozen gets state 2.
        int aliveState = 0;
        if (fd.cropWilted)
            aliveState = 1;
        if (fd.cropFrozen)
            aliveState = 2;

        // A change in growth stage or health triggers a redraw, e.g. stage 1 to 2; the same stage
        // and state does nothing.
        if (aliveState != renderedState.aliveState || index != renderedState.cropGrowthIndex)
        {
            Show_GrownCrop(index, fd.crop, aliveState);
            re = true;
        }

        return re;
    }

    public void Show_GrownCrop(int index, CropData crop, int alive)
    {
        // Index -1 means no crop, so any existing crop object is destroyed.
        if (index == -1)
        {
            if (cropMesh != null)
            {
                Destroy(cropMesh.gameObject);
                cropMesh = null;
            }
        }
        else
        {
            if (cropMesh == null)
            {
                // Offset by vOffset, a random y rotation and a scale between 0.93 and 1.07 are set
                // only on creation; later calls just swap mesh and material, so these stay fixed.
                cropMesh = HelperMonkey.MakeMesh_CustomMaterial(crop.meshes[index],GraphicsLibrary.Get().biggerSwatch).GetComponent<MeshFilter>();
                cropMesh.transform.position = transform.position + Vector3.up * crop.vOffset;
                cropMesh.transform.rotation = HelperMonkey.GetRandomRotation(false, true, false);
                cropMesh.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.93f, 1.07f);
                cropRenderer = cropMesh.GetComponent<MeshRenderer>();
            }

            if(dodebug)
                Debug.Log("changing mesh and material");

            // alive selects the material: 0 the normal swatch, 1 dehydrated, 2 frozen; only wilted
            // crops use deadMeshes, while frozen crops keep their normal mesh.
            Material m = new Material[]{GraphicsLibrary.Get().biggerSwatch, GraphicsLibrary.Get().dehydrated, GraphicsLibrary.Get().frozenCrop }[alive];

            Mesh msh = alive == 1 ? crop.deadMeshes[index] : crop.meshes[index];

            cropMesh.sharedMesh = msh;
            renderedState.msh = msh;

            cropRenderer.sharedMaterial = m;
            renderedState.mat = m;
        }

        renderedState.cropGrowthIndex = index;
        renderedState.aliveState = alive;
    }

    public void ForceInteractableRendererChange(Material mat, Renderer r)
    {
        GetComponent<Interactable>().ForceRendererChange(mat, r);
    }
    #endregion

    #endregion
}
