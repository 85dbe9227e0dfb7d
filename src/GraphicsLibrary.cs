/*
 * Asset holding the game's shared visual resources (materials, meshes, prefabs, curves, colours
 * and camera settings), plus static helpers for resizing, recolouring, greying out and rich-text
 * highlighting. Get() reaches the instance through DataLibrary, and the static helpers call it
 * whenever they need a field such as greyedOutUIShader. SceneWasLoaded borrows GameManager's
 * coroutine runner because a ScriptableObject cannot run coroutines itself. After a quarter
 * second, that coroutine retextures each active renderer whose shared material carries
 * environmentSwatch's name. PortforwardCamStuff spawns a host object that runs one of two scripted
 * camera sequences, destroying the previous host first so only one sequence runs at a time.
 */
using Rewired;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using static UI_KapowText;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Playables;
using static GraphicsLibrary;
using static NumberLibrary;
using static RenderUIMesh;
using Random = UnityEngine.Random;
using static UnityEngine.ParticleSystem;
using Prime31.ZestKit;

public class GraphicsLibrary : ScriptableObject
{
    public string filter;

    /// <summary>
    /// Searched by SeasonalMesh, which matches entries by mesh name rather than by reference, so
    /// the first entry with a matching source name wins.
    /// </summary>
    public SeasonalReplacementMeshPairings[] seasonalReplacementMeshPairings;

    [System.Serializable]
    public class SeasonalReplacementMeshPairings
    {
        public Mesh srcMesh;
        public Mesh repMesh;
    }

    public AnimationCurve[] pop;


    public float popSize;
    public float popDuration;

    public AnimationClip standardPlayerIdle;
    /// <summary>
    /// Rises from 0 to 1, arriving with a -1.5 in-tangent. This initializer only applies to a
    /// freshly created asset; serialized data replaces it.
    /// </summary>
    public AnimationCurve npcHeadSwellCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, -1.5f, 0) });
    public AnimationCurve blueCurve;
    public AnimationCurve greenCurve;
    public AnimationCurve linear;
    public AnimationCurve redCurve;


    public AnimatorOverrideController testoverride;
    public CameraSetting testCutScene;
    public Color clearsightColor;
    public Color higlightTextColor;
    public Color highlightTextColorB;

    //mining
    public Sprite trafficCone;


    public CameraSetting miningCam;
    /// <summary>
    /// One of these three arrays is chosen per scene by FishingCams.
    /// </summary>
    public CameraSetting[] fishingCams_badgetown;
    public CameraSetting[] fishingCams_wildlands;
    public CameraSetting[] fishingCams_portForward;

    //battleSettings
    public Color testColor;
    public Color[] darkBattleColor;
    public float darkBattleTimingMultiplier;

    public Gradient test;
    public Color[] oobletRarityColors;
    public Color[] rainbowText;

    //daynight
    public DaySchedule sunnyDay;

    //generic object stuff
    public float bounceTime;
    public float darkBattleAmt;
    public float uiBrightenShaderValue = 1.5f;

    public float modalAberration;
    public float modalblur;
    public float modalBlurSpread;
    public float modalVignetteIntensity;
    public float modalFXLerpSpeed = 4f;

    public float poopShake;
    public float poopWait = 0.05f;

    [SpaceAttribute(200)]
    public float testZoomAmount = 2f;
    public float testFOVAmount = -2f;
    public float testRot;

    //misc object prefabs
    public GameObject farmExpansionGate;
    public GameObject frunbunsFixup;
    public GameObject airShinies;
    public GameObject deWeedFX;
    public GameObject eatEffect;
    public GameObject levelUpEffect;
    public GameObject getPoof;
    public GameObject getPoof2;
    public GameObject treeLeaves;
    public GameObject groundPuff;
    public GameObject groundPuff_forRock;
    public GameObject sparkleMoment;
    public GameObject groundPuff_noDelay;
    public GameObject hairSprayerPrefab;
    public GameObject mailbox_particleEffect;
    public GameObject placementTileGrid;
    public GameObject placementTileGrid_smaller;
    public GameObject seedDisplayBox;
    public GameObject splat;
    public GameObject toot;
    public GameObject trigger_particleEffect;
    public GameObject wateringCanFX;
    public GameObject lineForNav;
    public GameObject navigationMagic;
    public GameObject fertDrop;
    public GameObject[] friendshipParticles;
    public BattleMoveAnimationQueue bloopBloopAnim;
    public BattleMoveAnimationQueue potionAnim;
    public BattleParticles bloopBloopParticles;
    public BattleParticles potionParticles;
    public GameObject discountSign;
    public GameObject work_dirtLoop;
    public GameObject work_waterLoop;
    public GameObject findOob;


    //hack'd material
    public Material unlitSwatch, biggerSwatch, biggerSwatchCutout, transparentSwatch, transparentToonSwatch, justForGummies, dehydrated,
        frozenCrop, maskableUIMaterial, maskableTransparentUIMaterial, greyedOutOobletMatA, greyedOutOobletMatB, greyedOutOobletMatC,
        greyedOutOobletMat_printer, blueMaterial, cloudsMaterial, ghostMaterial_no, ghostMaterial_yes,
        ghostMaterial_blocked, greyedOutUIShader, hairMaterial, highlightMaterial, normalMaterial, playerStandardSwatch,
        reColourableMaterial, redMaterial, realRedMaterial, greenMaterial, shinySwatch, specMat, standardSwatch, yellowMaterial,
        dayTimeWindowMat, potionMaterial, environmentSwatch;

    public Material greyedOutOoblet_A_noStencil, greyedOutOoblet_B_noStencil, greyedOutOoblet_C_stencil, greyedOutOoblet_D_stencil;

    public int dontRenderLayer;
    public int[] tutorialPointingOrientations;

    public EnviroParticles_Props[] enviroParticles;

    //special meshes
    public Mesh starMeshForFigs;

    //special materials
    public Material slightlyBrighterMaterial; //used to make mad town lighting more pleasant on certain objects


    //swatch
    public Material[] iluminatedMats;
    public Material[] npcMaterials_forBrighty; //this lets us find smoke puffs, we sometimes want these to glow in the dark

    //dayTimeObjects
    public MaterialCollection[] materialCollections;

    public Mesh farmingCursor;
    public Mesh deleteCursor, deleteCursor_large;
    public GameObject deleteHighlight;
    public Mesh gummiesMesh;
    public Mesh playerEyebrow;
    public Mesh playerShrunkHeadEyes;
    public Mesh[] clouds, flooringMeshes, paintTinMeshes, sprayBottleMeshes, wallpaperMeshes;

    #region
    //min-max operators
    public MinMax modalAberrationRange, modalBlurRange, modalBlurSpreadRange, modalVigNetteIntensityRange;



    //easing
    public EaseType bounceEase, doorEase, doorSlideEase;



    //controllers
    public RuntimeAnimatorController awakenController,
        testoverride_default;

    //playerCols
    public SaveFileColor[] saveFileColors;

    [System.Serializable]
    public class SaveFileColor
    {
        public Color colorA, colorB;
    }

    //sprite
    public Sprite fallbackSprite, jelliesSprite, transparentSprite;

    //texture
    public Texture2D
        biggerSwatcht
        , biggerSwatch_softTint
        , biggerSwatch_nullwhere,
        biggerSwatch_badgeTownHalloween
        , standardSwatcht
        ;



    public Kapow
        levelUpKapow,
        loveKapow,
        questKapow1,
        questKapow2,
        sceneIntroKapow;

    public KapowDeets
        levelUpKapowDeets,
        loveKapowDeets,
        questKapow1Deets,
        questKapow2Deets,
        sceneIntroKapowDeets;

    //vec2
    public Vector2[] tutorialPointingPositions;

    //vec3
    public Vector3 bounceVal, testRotForWC;
    #endregion

    public Kapow
        youWinKapow1,
        youWinKapow2;


    public KapowDeets
        youWinKapow1Deets,
        youWinKapow2Deets,
        youLoseKapow1Deets,
        youLoseKapow2Deets;


    //var[]
    public Mesh[]
        badgeBoxMeshes;

    //mesh stuff
    public Mesh recipeCardMesh;
    public Mesh blueprintCardMesh;


    public AnimationCurve textAnimationCurve;

    public Mesh rock;
    public float rockTime, rockScale;

    /// <summary>
    /// Returns null both for a null input and when no pairing matches, so callers must treat null
    /// as "keep the original mesh". For example, a mesh named "tree" is swapped only if some
    /// srcMesh is also named "tree".
    /// </summary>
    internal Mesh SeasonalMesh(Mesh sharedMesh)
    {
        if (sharedMesh == null) return null;
        for (int i = 0; i < seasonalReplacementMeshPairings.Length; i++)
        {
            if (seasonalReplacementMeshPairings[i].srcMesh.name == sharedMesh.name)
            {
                return seasonalReplacementMeshPairings[i].repMesh;
            }
        }
        return null;
    }


    public GameObject birthdayHatForNPCs;
    public OobletAccessory birthdayHatForOoblets;
    public float hat_scale;
    public Vector3 hat_pos;


    public GameObject wobbleDriverPrefab;
    public GameObject wobbleDriverPrefab2;

    /// <summary>
    /// NonSerialized, so this field and hook are not stored with the asset and start empty each
    /// time it is loaded.
    /// </summary>
    [System.NonSerialized] Camera portraitCam;

    [System.NonSerialized] Transform hook;
    public Vector3 portraitHookPos;
    public Vector3 portraitHookRot;
    public Vector3 portraitHookScale;

    public Color testColor2;
    public Color testColor3;


    /// <summary>
    /// Any scene other than the two named tags falls through to the wildlands set. The stored array
    /// itself is returned, so edits by callers change the asset's data.
    /// </summary>
    public CameraSetting[] FishingCams()
    {
        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            default:
                return fishingCams_wildlands;
            case SceneTag.portForward:
                return fishingCams_portForward;
            case SceneTag.newBadgetown_whitebox:
                return fishingCams_badgetown;
        }

    }
    /// <summary>
    /// Renderer.bounds is in world space, so it is read right after the scale is reset to 1 to
    /// measure the mesh at unit scale. Parent scale and rotation still affect the measurement.
    /// Example in height mode: a bounds height of 4 and a multiplier of 2 give localScale (1/4)*2 =
    /// 0.5 on every axis, so the height becomes 2 under an unscaled parent.
    /// </summary>
    public static void ResizeMesh(Transform meshTransform, MeshRenderer meshRenderer, SizeAdjusterMethod sizeAdjusterMethod, float sizeMultiplier)
    {
        //start by making sure we're working with a 1-1-1 scale. this is for determining the original size of the bounds
        meshTransform.localScale = Vector3.one;

        //calculate bounds for the meshrenderer
        var bounds = meshRenderer.bounds;

        //start worknig out how big the mesh is, based on aproached selected
        float numToApplyScaleFactorAgainst = 1;
        // The scale stays uniform whichever dimension is measured, so proportions are kept. The
        // default case makes the final scale equal to sizeMultiplier.
        switch (sizeAdjusterMethod)
        {
            case SizeAdjusterMethod.height:
                numToApplyScaleFactorAgainst = bounds.size.y;
                break;
            case SizeAdjusterMethod.magnitude:
                numToApplyScaleFactorAgainst = bounds.size.magnitude;
                break;
            case SizeAdjusterMethod.width:
                numToApplyScaleFactorAgainst = bounds.size.x;
                break;
            case SizeAdjusterMethod.heightAndWidth:
                // Takes the larger of width and height, e.g. x=3 and y=5 gives 5.
                numToApplyScaleFactorAgainst = bounds.size.x > bounds.size.y ? bounds.size.x : bounds.size.y;
                break;
            case SizeAdjusterMethod.heightAndWidthAndDepth:
                numToApplyScaleFactorAgainst = HelperMonkey.BiggestNumber(
                    new float[] { bounds.size.x, bounds.size.y, bounds.size.z }, false);
                break;
            default:
                numToApplyScaleFactorAgainst = 1;
                break;
        }

        //rescale the mesh
        meshTransform.localScale = (Vector3.one) * (1f / numToApplyScaleFactorAgainst) * sizeMultiplier;
    }

    /// <summary>
    /// Same scaling rule as ResizeMesh, but it measures the merged bounds of the whole hierarchy.
    /// Resetting the root scale first makes repeated calls give the same result instead of
    /// compounding.
    /// </summary>
    public static void ResizeGameObject(GameObject objectRoot, SizeAdjusterMethod sizeAdjusterMethod, float sizeMultiplier)
    {
        //start by making sure we're working with a 1-1-1 scale. this is for determining the original size of the bounds
        objectRoot.transform.localScale = Vector3.one;

        //calculate bounds for the meshrenderer
        var bounds = HelperMonkey.CalculateMergedBounds(objectRoot);

        //start worknig out how big the mesh is, based on aproached selected
        float numToApplyScaleFactorAgainst = 1;
        switch (sizeAdjusterMethod)
        {
            case SizeAdjusterMethod.height:
                numToApplyScaleFactorAgainst = bounds.size.y;
                break;
            case SizeAdjusterMethod.magnitude:
                numToApplyScaleFactorAgainst = bounds.size.magnitude;
                break;
            case SizeAdjusterMethod.width:
                numToApplyScaleFactorAgainst = bounds.size.x;
                break;
            case SizeAdjusterMethod.heightAndWidth:
                numToApplyScaleFactorAgainst = bounds.size.x > bounds.size.y ? bounds.size.x : bounds.size.y;
                break;
            case SizeAdjusterMethod.heightAndWidthAndDepth:
                numToApplyScaleFactorAgainst = HelperMonkey.BiggestNumber(
                    new float[] { bounds.size.x, bounds.size.y, bounds.size.z }, false);
                break;
            default:
                numToApplyScaleFactorAgainst = 1;
                break;
        }

        //rescale the mesh
        objectRoot.transform.localScale = (Vector3.one) * (1f / numToApplyScaleFactorAgainst) * sizeMultiplier;
    }

    /// <summary>
    /// With deep, the systems are taken from GetComponentsInChildren, which includes the root.
    /// Otherwise only the root's own system is recoloured.
    /// </summary>
    public static void RecolourParticles(Transform root, Color recolor, bool asMultiply = true, bool deep = true)
    {
        ParticleSystem[] systems = null;
        if (deep)
        {
            systems = root.GetComponentsInChildren<ParticleSystem>();
        }
        else
            systems = new ParticleSystem[1] { root.GetComponent<ParticleSystem>() };


        foreach (var item in systems)
        {
            // The main module is a struct view over the particle system; setting its properties
            // writes straight through, so there is no need to assign it back.
            var item_col = item.main;
            // Multiply mode reads only the constant .color of the current start colour. For
            // example, a white start colour times (1, 0.5, 0.5, 1) gives (1, 0.5, 0.5, 1). Either
            // branch assigns a plain Color, so the start colour becomes a single constant.
            if (asMultiply)
                item_col.startColor = (Color)item_col.startColor.color * recolor;
            else
                item_col.startColor = recolor;
        }
    }

    /// <summary>
    /// Unreadable meshes come back as the same object after logging, so the result is not
    /// guaranteed to be a copy. Readable meshes are cloned and re-pivoted, leaving src untouched
    /// and giving the caller ownership of the clone.
    /// </summary>
    public static Mesh GetCentered(Mesh src)
    {
        if (!src.isReadable)
        {
            Debug.LogError("mesh is not readable");
            return src;
        }
        Mesh temp = Instantiate(src);
        CollectableItem.CenterObjectPivot(temp);
        return temp;
    }
    /// <summary>
    /// Reading Renderer.material or materials makes per-renderer material instances, so the shared
    /// assets keep their shader.
    /// </summary>
    public static void GreyOutMesh(GameObject root, Shader s)
    {
        var renders = root.GetComponentsInChildren<Renderer>();
        foreach (var item in renders)
        {
            // An exception on one renderer is swallowed so that the remaining renderers still get
            // the shader.
            try
            {
                if (item.materials.Length >= 2)
                {
                    foreach (var submat in item.materials)
                    {
                        submat.shader = s;
                    }

                }
                else
                    item.material.shader = s;
            }
            catch
            {
            }

        }
    }

    /// <summary>
    /// Turning it on gives each MaskableGraphic the greyedOutUIShader material; turning it off sets
    /// the material to null, which returns the graphic to its default material. Text alpha is set
    /// outright, so any earlier alpha is lost when toggling back to 1.
    /// </summary>
    public static void GreyOut(GameObject root, bool toggle, bool fadeText = true, bool ignoreDisabled = false)
    {
        //grey out some images //this hijacks the image match system..
        var images = root.GetComponentsInChildren<MaskableGraphic>();
        foreach (var item in images)
        {
            if (ignoreDisabled)
            {
                if (item.gameObject.activeInHierarchy)
                {
                    // TMP_SubMeshUI parts are left with their own material; only other graphics
                    // get the grey material.
                    if (item != null && item.GetType() != typeof(TMP_SubMeshUI)) item.material = toggle ? Get().greyedOutUIShader : null;
                }
            }
            else
            {
                if (item != null && item.GetType() != typeof(TMP_SubMeshUI)) item.material = toggle ? Get().greyedOutUIShader : null;
            }


        }

        // With fadeText off, only the images change and the text keeps its colour.
        if (!fadeText)
        {
            return;
        }
        //fade out some text
        var texts = root.GetComponentsInChildren<TMP_Text>();
        foreach (var item in texts)
        {
            if (ignoreDisabled)
            {
                if (item.gameObject.activeInHierarchy)
                {
                    Color textCol = item.color;
                    // 0.25 alpha while greyed out, fully opaque otherwise.
                    textCol.a = toggle ? 0.25f : 1;
                    item.color = textCol;
                }
            }
            else
            {
                Color textCol = item.color;
                textCol.a = toggle ? 0.25f : 1;
                item.color = textCol;
            }

        }
    }

    //stuff
    public static string Highlight(string src)
    {
        if (src == null)
        {
            return src;
        }
        // For example, "[hl]Gold[/hl]" becomes "<color=#FFB908>Gold</color>". Null input is
        // returned unchanged.
        return src.Replace("[hl]", "<color=#FFB908>").Replace("[/hl]", "</color>");
    }

    /// <summary>
    /// The tag pair is built from key: key "q" gives "[q]" and "[/q]". col is inserted as written,
    /// so it must be a colour value TextMeshPro accepts.
    /// </summary>
    public static string Highlight_Col(string src, string col, string key = "hl")
    {
        string[] deetKey = new string[] { "[key]", "[/key]" };
        for (int i = 0; i < deetKey.Length; i++)
        {
            deetKey[i] = deetKey[i].Replace("key", key);
        }

        if (src == null)
        {
            return src;
        }
        return src.Replace(deetKey[0], "<color=" + col + ">").Replace(deetKey[1], "</color>");
    }

    /// <summary>
    /// Each text is converted to its RGB average, then the channels are scaled by 1.05, 1 and 1.5
    /// to tint it blue. After that it is lerped 30% toward (0.3, 0.3, 0.6, 1). Pure red: the
    /// average is 0.333, which gives (0.35, 0.333, 0.5) and then about (0.335, 0.323, 0.53). Alpha
    /// also moves 30% toward 1. The original colour is not kept, so this cannot be undone by this
    /// code.
    /// </summary>
    public static void GreyOutText(GameObject root)
    {
        var texts = root.GetComponentsInChildren<TMP_Text>();
        foreach (var item in texts)
        {
            Color col = item.color;
            float grayscale = (col.r + col.g + col.b) / 3;
            float howMuchRealColorKept = 1.05f;
            col.r = grayscale * howMuchRealColorKept;
            howMuchRealColorKept = 1;
            col.g = grayscale * howMuchRealColorKept;
            howMuchRealColorKept = 1.50f;
            col.b = grayscale * howMuchRealColorKept;

            col = Color.Lerp(col, new Color(.3f, .3f, .6f, 1), .3f);
            item.color = col;
        }
    }

    /// <summary>
    /// The colour placeholder is replaced before src is inserted, so message text containing
    /// "CULLER" stays untouched. An empty colorString falls back to higlightTextColor as hex.
    /// </summary>
    public string HighlightRichText(string src, string colorString = "")
    {
        if (colorString == "") return "<color=CULLER>msg</color>".Replace("CULLER", RainbowText.ColorToHex(higlightTextColor)).Replace("msg", src);
        else return "<color=CULLER>msg</color>".Replace("CULLER", colorString).Replace("msg", src);
    }

    public string HighlightRichText_Yellow(string src)
    {
        return "<color=CULLER>msg</color>".Replace("CULLER", RainbowText.ColorToHex(highlightTextColorB)).Replace("msg", src);
    }

    /// <summary>
    /// Treats the texture as a grid with 16 columns of 1/16 width and rows of 1/8 height. Example:
    /// recolourSteps 35 gives column 3 and row 2, an offset of (0.1875, -0.25). Only UVs with v of
    /// at least 0.5 move, so the lower half of the texture is never recoloured. The returned mesh
    /// is a new instance owned by the caller.
    /// </summary>
    public Mesh InstanceRecolouredMesh(Mesh mesh, int recolourSteps)
    {
        Mesh newMesh = Instantiate(mesh);
        newMesh.name = "instanced mesh";

        int xVariance = (recolourSteps % 16);
        int yVariance = (recolourSteps / 16);
        Vector2 resultantOffset = new Vector2(0.0625f * xVariance, -0.125f * yVariance);

        Vector2[] newUV = new Vector2[newMesh.uv.Length];

        for (int i = 0; i < newUV.Length; i++)
        {
            var doNotRecolor = false;
            if (newMesh.uv[i].y < 0.5f)
            {
                doNotRecolor = true;
            }

            Vector2 newUVPos = newMesh.uv[i];
            if (!doNotRecolor)
            {
                newUVPos += resultantOffset;
            }

            newUV[i] = newUVPos;
        }

        newMesh.uv = newUV;

        return newMesh;
    }

    /// <summary>
    /// Resolved through DataLibrary each call, so the static helpers always use the library that
    /// DataLibrary currently holds.
    /// </summary>
    public static GraphicsLibrary Get()
    {
        return DataLibrary.Get().graphicsLibrary;
    }

    /// <summary>
    /// Matches by material reference, not name. Returns the first match, or null when none matches.
    /// </summary>
    public MaterialCollection GetCollection(Material mat)
    {
        foreach (var item in materialCollections)
        {
            if (item.normalMaterial == mat)
            {
                return item;
            }
        }
        return null;
    }

    public Material GenerateMat(Texture2D texture, Vector2 tiling, Material srcMaterial = null)
    {
        // Without a source, this clones the biggerSwatch of the library returned by Get(), not
        // necessarily this instance. Either way, each call returns a new material the caller owns.
        Material mat = srcMaterial == null ? Instantiate(Get().biggerSwatch) : new Material(srcMaterial);
        mat.mainTexture = texture;
        mat.mainTextureScale = tiling;
        return mat;
    }

    public Material GenerateMat(Texture2D texture, Vector2 tiling, Color color, Material srcMaterial = null)
    {
        // Colour is applied after texture and tiling, overriding whatever colour the source
        // material had.
        Material mat = GenerateMat(texture, tiling, srcMaterial);
        mat.color = color;
        return mat;
    }

    //swatches
    internal void SceneWasLoaded(SceneTag s)
    {
        // Runs on GameManager's behaviour because ScriptableObjects cannot host coroutines.
        GameManager.instance.StartCoroutine(EditSwatchOnEnvironment(s));
    }
    IEnumerator EditSwatchOnEnvironment(SceneTag s)
    {
        yield return new WaitForSeconds(.25f);
        try
        {



            // The plain swatch is the default. The Halloween swatch applies only in the whitebox
            // Badgetown scene when GameManager.HalloweenDate(false) is true.
            var whichSwatch = biggerSwatcht;
            switch (s)
            {
                case SceneTag.badgetownWilds:
                    whichSwatch = biggerSwatch_softTint;
                    break;
                case SceneTag.nullwhereTrail:
                    whichSwatch = biggerSwatch_nullwhere;
                    break;
                case SceneTag.newBadgetown_whitebox:
                    if ((GameManager.HalloweenDate(false)))
                    {
                        whichSwatch = biggerSwatch_badgeTownHalloween;
                    }
                    break;
            }


            var renders = FindObjectsOfType<Renderer>(); //this ignores inactive stuff!
            foreach (var item in renders)
            {
                // Materials are matched by name, and writing to sharedMaterial changes the
                // material used by every renderer sharing it.
                if (item.sharedMaterial != null && item.sharedMaterial.name == environmentSwatch.name)
                {
                    item.sharedMaterial.mainTexture = whichSwatch;
                }
            }
        }
        catch
        {

        }
    }


    public int startAt;
    public CameraSetting[] pfCams;
    public float[] pfWaits;
    public string[] pfCommands;
    public CameraSetting pfCam2;
    NewNewTest running;
    /// <summary>
    /// The coroutine runs on the NewNewTest host, so destroying the previous host's GameObject
    /// stops its sequence. A routine name other than "routA" or "routB" creates the host but starts
    /// nothing.
    /// </summary>
    public void PortforwardCamStuff(string rout)
    {
        var dummy = new GameObject();
        var data = new GameObject().AddComponent<NewNewTest>();

        if (running)
        {
            Destroy(running.gameObject);
            running = null;
        }

        running = data;


        switch (rout)
        {
            case "routA":
                data.StartCoroutine(PortforwardCamStuff_R());
                break;
            case "routB":
                data.StartCoroutine(PortforwardCamStuff1_R());
                break;
        }
    }

    /// <summary>
    /// True puts every renderer, including inactive ones, on layer 0; false puts them on layer 12.
    /// </summary>
    void HideObject(GameObject root, bool toggle)
    {
        var chillen = root.GetComponentsInChildren<Renderer>(true);
        foreach (var item in chillen)
        {
            item.gameObject.layer = (toggle ? 0 : 12);
        }
    }

    public bool slowTime;
    public float wait1, wait2;
    /// <summary>
    /// Step i anchors the camera to scene object "cam"+i (or "cam0" when that is missing), applies
    /// pfCams[i], runs pfCommands[i], then waits pfWaits[i]. pfCams needs at least as many entries
    /// as pfWaits. WaitForSeconds uses scaled time, so with slowTime a 2-second wait lasts 8 real
    /// seconds.
    /// </summary>
    IEnumerator PortforwardCamStuff_R()
    {
        if (slowTime)
        {
            ServiceSingleton<GameManager>.I().dontChangeTimeScale = true;
            ServiceSingleton<GameManager>.I().SetDesiredTimeScale(.25f);
            Time.timeScale = .25f;
        }


        QualitySettings.vSyncCount = 0;

        HideObject(GameObject.Find("npc_gamerkid3(Clone)"), false);
        HideObject(GameObject.Find("npc_gamerkid2(Clone)"), false);


        // The opening 2-second pause only happens when the sequence starts from the first step.
        if (startAt == 0)
            yield return new WaitForSeconds(2);

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);
        for (int i = startAt; i < pfWaits.Length; i++)
        {
            var prop = GameObject.Find("cam" + i);
            if (prop == null)
            {
                prop = GameObject.Find("cam0");
            }
            CameraLerp.InstantSwitch(prop.transform, pfCams[i], false);
            PerformCommand(HelperMonkey.SafeFetch(i, pfCommands));
            yield return new WaitForSeconds(pfWaits[i]);
        }
    }
    /// <summary>
    /// Only "spinningOoblet" does anything; other strings, including null, fall through with no
    /// effect. It starts a spin routine for every common quabbo within 5 units of "fibbiusPos".
    /// </summary>
    void PerformCommand(string command)
    {
        switch (command)
        {
            case "spinningOoblet":
                OobletController[] ooblets = GameObject.FindObjectsOfType<OobletController>();
                foreach (var ooblet in ooblets)
                {
                    if (ooblet.stats.oobletType.species == OobletSpecies.quabbo)
                    {
                        if (ooblet.stats.rarity == OobletSpeciesData.SpeciesVariation.Rarity.common)
                        {
                            var dude = GameObject.Find("fibbiusPos");
                            Vector3 targetPosition = dude.transform.position;

                            if ((Vector3.Distance(ooblet.transform.position, targetPosition) <= 5))
                            {
                                //check for good position
                                HelperMonkey.I().StartCoroutine(SpinningOobletRoutine(ooblet));
                            }

                        }
                    }
                }
                break;
        }


    }
    /// <summary>
    /// Teleports to "fibbiusPos", waits wait1, walks to "fibbiusPos2", waits wait2, then plays
    /// stubby animation 2 once in place of the current animation.
    /// </summary>
    IEnumerator SpinningOobletRoutine(OobletController o)
    {
        Transform transform = GameObject.Find("fibbiusPos").transform;
        o.Teleport(transform);

        yield return new WaitForSeconds(wait1);
        Transform target = GameObject.Find("fibbiusPos2").transform;
        o.GoHere(target, false);

        yield return new WaitForSeconds(wait2);
        o.OverrideAnimation(OobletLibrary.Get().justGoofinAnimations.stubby[2], "Stubby_spin");
        o.PlayOnceInitialized(1);
    }

    /// <summary>
    /// The camera's own animation is kept off during the instant switch and turned back on 2
    /// seconds later.
    /// </summary>
    IEnumerator PortforwardCamStuff1_R()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);

        pfCam2.cameraAnimation.enabled = false;
        var target = GameObject.Find("zoomAroundGleamyGlider");
        CameraLerp.InstantSwitch(target.transform, pfCam2, false);
        yield return new WaitForSeconds(2);
        pfCam2.cameraAnimation.enabled = true;
    }

    [HeaderAttribute("Particle Graphics Settings")]
    public ParticleQuality[] particleQualitySettings;

    [System.Serializable]
    public class ParticleQuality
    {
        public float emissionRateRatio;
        public float maxParticleRatio;
    }

    public GameObject coldWeatherBreath;

    public NPCAppearanceAmmender[] halloweenCostumes;
    public NPCAppearanceAmmender[] halloweenPails;
}
