/*
 * Builds and updates the player character's look: body skin meshes, one merged skin texture,
 * wearable meshes on bone hooks, hair, facial hair and eyebrows. Up to two instances are kept in
 * step: worldInstance, and UIPlayer.playerCreator (inUI) for the inventory view. The static
 * methods apply a change to whichever of the two is non-null. All choices come from
 * InventoryManager state. RefreshSkinAndTextures merges the undressed texture with clothing
 * textures into one shared RenderTexture, then each instance runs RefreshSkin, which picks upper
 * and lower skin names and rebuilds meshes only when those names change.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static CollectableItem;
using static ItemLibrary;
/// <summary>
/// this script creates the visual representation of the player (inventory widget etc)
/// </summary>
public class PlayerCreator : MonoBehaviour
{
    /// <summary>
    /// AttachWearableMeshes(WearableItem) and RemoveWearableMeshes(WearableItem) use this without a
    /// null check, so it must be set before they run.
    /// </summary>
    public static PlayerCreator worldInstance;
    /// <summary>
    /// ReplaceSkinsIfApplicable destroys and replaces both skins; lowerSkin is not recreated while
    /// the lower body is "hidden".
    /// </summary>
    public SkinnedMeshRenderer upperSkin;
    public SkinnedMeshRenderer lowerSkin;

    public Renderer[] renderers;
    public Material[] renderer_materials;

    #region transforms
    /// <summary>
    /// GetHook maps each WearableHook value to one of these transforms; wearables, hair and
    /// eyebrows are placed relative to them.
    /// </summary>
    public GameObject rig;
    public Transform headHook;
    public Transform spine2Hook;
    public Transform spine0Hook;
    public Transform rightHandHook;
    public Transform neckHook;
    public Transform leftFootHook;
    public Transform leftLowerLegHook;
    public Transform rightLowerLegHook;
    public Transform rightFootHook;
    #endregion


    public GameObject ears;
    public GameObject nose;
    public GameObject hair;
    public GameObject facialHair;

    //if we're in the inventory
    public bool inUI = false;

    // The parent scale, face position and scale and neck scale from before babbify changed them;
    // null while babbify is not on this character.
    [System.NonSerialized]
    public Vector3[] unbabbified;

    /// <summary>
    /// Scans worn items in list order and returns the first override that is not None. It returns
    /// None for a null or empty list, and also when any exception is thrown, after logging it.
    /// </summary>
    public static WearableProperties.FullbodyOverride fullbodyOverride
    {
        get
        {
            try
            {
                List<WearableItem> items = ManagerSingleton<InventoryManager>.I().wornItems;
                int count = items == null ? 0 : items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (items[i] != null && items[i].wearableProperties.fullBodyOverride != WearableProperties.FullbodyOverride.None)
                    {
                        return items[i].wearableProperties.fullBodyOverride;
                    }
                }
                return WearableProperties.FullbodyOverride.None;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                return WearableProperties.FullbodyOverride.None;
            }
        }
    }


    private void Start()
    {
        ApplyMaterials();
        AttachWornWearableMeshes();
        RefreshSkin();
        GetFace();
        WearHair();
        PlayerCharacterClothingAction.RefreshJointModifiers();
        // The breath effect is added only to the world character, and only on a festive date while
        // outside an interior.
        if (worldInstance == this && GameManager.FestiveDate() && !LightingSystem.SInterior())
        { 
            ColdBreath();
        }
    }
    /// <summary>
    /// Parents the breath effect to the head hook's parent. It sets a fixed local offset, turns it
    /// 180 degrees about Y, and applies a uniform scale.
    /// </summary>
    internal void ColdBreath()
    {
        
        Vector3 offset = new Vector3(0, 0.01f, 0.07f);
        Vector3 rotation = new Vector3(0, 180, 0);
        float scale = 0.3696763f;

        GameObject bre = Instantiate(GraphicsLibrary.Get().coldWeatherBreath);
        Transform target = headHook.parent;

        bre.transform.SetParent(target, false);
        bre.transform.localPosition = offset;

        bre.transform.localEulerAngles = rotation;
        bre.transform.localScale = (Vector3.one * scale);
    }

    public static void RefreshPlayerVisuals() { worldInstance.RefreshSkin(); }

    /// <summary>
    /// In the world, each of these renderers gets the x-ray material first and the player material
    /// second (see SetMaterial); the UI character gets only the player material.
    /// </summary>
    public void ApplyMaterials()
    {
        Material mat = ManagerSingleton<InventoryManager>.I().GetPlayerCharacterMaterial();




        SetMaterial(ears, mat, true);
        SetMaterial(nose, mat, true);
        SetMaterial(upperSkin, mat, true);
        SetMaterial(lowerSkin, mat, true);

    }

    #region wearables
    public static void WearWearableMeshes()
    {
        if (worldInstance != null ) { worldInstance.AttachWornWearableMeshes(); }
        if (UIPlayer.playerCreator != null)
        {
            UIPlayer.playerCreator.AttachWornWearableMeshes();
        }
    }

    public static void RemoveWearableMeshes()
    {
        if (worldInstance != null) { worldInstance.RemoveWornWearableMeshes(); }
        if (UIPlayer.playerCreator != null)
        {
            UIPlayer.playerCreator.RemoveWornWearableMeshes();
        }
    }

    #endregion



    /// <summary>
    /// After reading the character texture, each live instance reloads its face data for the
    /// current skin index.
    /// </summary>
    public static void SkinColorChanged()
    {
        ManagerSingleton<InventoryManager>.I().GetPlayerCharacterTexture();
        if (worldInstance != null) { worldInstance.GetFace(); };
        if (UIPlayer.playerCreator != null)
        {
            UIPlayer.playerCreator.GetFace();
        }

    }

    public static void EyebrowColorChanged() { if (worldInstance != null) { worldInstance.UpdateEyebrows(); } if (UIPlayer.playerCreator != null) { UIPlayer.playerCreator.UpdateEyebrows(); } }
    /// <summary>
    /// Requires a FaceAnimator in the children; faceDatas is indexed by the same playerSkinIndex
    /// that GetUndressedTexture uses for playerSkins.
    /// </summary>
    public void GetFace()
    {
        FaceAnimator a = GetComponentInChildren<FaceAnimator>();
        a.faceData = ItemLibrary.Get().faceDatas[ManagerSingleton<InventoryManager>.I().playerSkinIndex];
        a.ForceFace();
    }

    /// <summary>
    /// Replaces wornItems with a new list. Entries that are not WearableItem become null through
    /// the cast, and the wear loops skip nulls. Facial hair colour takes the preset's hair colour.
    /// Only inventory state changes here; no visuals are refreshed.
    /// </summary>
    public static void AssignPreset(ItemLibrary.PlayerVisPreset pre, bool justClothes = false)
    {
        ManagerSingleton<InventoryManager>.I().wornItems = new List<WearableItem>();
        if(!justClothes)
        {

            ManagerSingleton<InventoryManager>.I().hair = pre.hair;
            ManagerSingleton<InventoryManager>.I().playerSkinIndex = pre.skinIndex;
            ManagerSingleton<InventoryManager>.I().hairColor = pre.hairColor;
            ManagerSingleton<InventoryManager>.I().eyebrowColour = pre.eyebrowBeardColor;
            ManagerSingleton<InventoryManager>.I().facialHairColour = pre.hairColor;
            ManagerSingleton<InventoryManager>.I().facialHair = pre.facialHair;
        }

        for (int i = 0; i < pre.wornItems.Length; i++)
        {
            ManagerSingleton<InventoryManager>.I().wornItems.Add(pre.wornItems[i] as WearableItem);
        }

    }


    #region skins
    //////////////////////////////////////////////////////////BODY
    private void ReplaceSkinsIfApplicable(string u, string l)
    {
              
        string ujr = upperSkin == null ? "hidden" : upperSkin.sharedMesh.name;
        string ljr = lowerSkin == null ? "hidden" : lowerSkin.sharedMesh.name;

        if (u != ujr)
        {
            if (upperSkin != null)
            {
                Destroy(upperSkin.gameObject);
            }
            upperSkin = CreateSkin(u);
        }

        if (l != ljr)
        {
            if (lowerSkin != null)
            {
                Destroy(lowerSkin.gameObject);
            }
            if(l != "hidden")
            { 
               lowerSkin = CreateSkin(l);
            }
        }
        ApplyMaterials();
    }

    /// <summary>
    /// Always passes true for children, whatever incChildren is.
    /// </summary>
    private void SetMaterial(Renderer rend, Material mat, bool incChildren = true) { if (rend != null) { SetMaterial(rend.gameObject, mat, true); } }
    /// <summary>
    /// With incChildren, GetComponentsInChildren also returns obj's own renderer. Each renderer is
    /// then handled by a non-recursive call, so the tag check runs per object and a tagged child is
    /// skipped alone.
    /// </summary>
    private void SetMaterial(GameObject obj, Material mat, bool incChildren = true)
    {
        if (obj == null) { return; }

        if(!inUI && (obj.tag == "wearableObject_dontOverrideMaterials")) { return; }


        if (incChildren)
        {
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] as ParticleSystemRenderer) { continue; }
                SetMaterial(renderers[i].gameObject, mat, false);
            }
        }
        else
        {
            Renderer rend = obj.GetComponent<Renderer>();
            if (rend == null) { return; }
            // The world character gets two material slots: the x-ray material, then the given
            // material with renderQueue 2002. Because renderQueue is set on the passed material
            // object itself, every renderer sharing that material is affected.
            Material[] mats = new Material[inUI ? 1 : 2];
            if (mats.Length == 1)
            {
                mats[0] = mat;
            }

            if (mats.Length == 2)
            {
                mats[0] = DataLibrary.Get().xrayMat;
                mats[1] = mat;
                mats[1].renderQueue = 2002;
            }

            rend.sharedMaterials = mats;
        }
    }
    #endregion

    #region dynamically create skin



    /// <summary>
    /// Static state shared by both instances: a blit material created on first use, one
    /// RenderTexture for the merged player skin, and the frame of the last merge.
    /// </summary>
    static Material blitMaterial = null;
    static RenderTexture dynamicPlayerTexture;
    static int lastFrameMerged;
    /// <summary>
    /// Layers the textures in array order onto an accumulator. For each texture it copies it into
    /// source1 and binds it as _BlitTex. It then copies the accumulator into source0 and blits
    /// source0 through the combine shader back into the accumulator. The temporaries match the
    /// destination's size and format, so each input is resampled to that size. A null or empty
    /// array leaves the destination untouched.
    /// </summary>
    public static void MergeTextureArray(Texture2D[] t, ref RenderTexture destination)
    {
        if (t == null || t.Length == 0) { return; }
        if (blitMaterial == null)
        {
            blitMaterial = new Material(Shader.Find("Hidden/PlayerBlitCombine"));
            blitMaterial.name = "Texture Combiner";
            blitMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
        var temporaryA = RenderTexture.GetTemporary(destination.width, destination.height, 0, destination.format);

        for (int i = 0; i < t.Length; i++)
        {
            RenderTexture source1 = RenderTexture.GetTemporary(destination.width, destination.height, 0, destination.format);
            Graphics.Blit(t[i], source1);

            blitMaterial.SetTexture("_BlitTex", source1);

            RenderTexture source0 = RenderTexture.GetTemporary(destination.width, destination.height, 0, destination.format);
            Graphics.Blit(temporaryA, source0);


            Graphics.Blit(source0, temporaryA, blitMaterial);
            RenderTexture.ReleaseTemporary(source0);
            RenderTexture.ReleaseTemporary(source1);
        }
        Graphics.Blit(temporaryA, destination); //if we use blitMaterial here, all of our skins are flipped! hoo boy.
        RenderTexture.ReleaseTemporary(temporaryA);
    }



    /// <summary>
    /// Attaches every mesh of every non-null worn item, then calls WearableMesh.Refresh once after
    /// all are placed.
    /// </summary>
    public void AttachWornWearableMeshes()
    {
        List<WearableItem> items = ManagerSingleton<InventoryManager>.I().wornItems;
        if (items == null) { return; }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] == null) { continue; }
            CollectableItem.WearableMesh[] meshes = items[i].GetWearableMeshes(); //null meshes would error here on the item getter
            for (int x = 0; x < meshes.Length; x++)
            {
                AttachThisWearableMesh(meshes[x], items[i]);
            }
        }

        WearableMesh.Refresh();
    }

    /// <summary>
    /// Mirrors AttachWornWearableMeshes, but does not call WearableMesh.Refresh afterward.
    /// </summary>
    public void RemoveWornWearableMeshes()
    {
        List<WearableItem> items = ManagerSingleton<InventoryManager>.I().wornItems;
        if (items == null) { return; }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] == null) { continue; }
            CollectableItem.WearableMesh[] meshes = items[i].GetWearableMeshes();
            for (int x = 0; x < meshes.Length; x++)
            {
                RemoveThisWearableMesh(meshes[x]);
            }
        }
    }

    /// <summary>
    /// Applies one item's meshes to the world character and, when present, to the UI character.
    /// </summary>
    public static void AttachWearableMeshes(WearableItem item)
    {
        CollectableItem.WearableMesh[] meshes = item.GetWearableMeshes();
        for (int x = 0; x < meshes.Length; x++)
        {
            worldInstance.AttachThisWearableMesh(meshes[x], item);
            if (UIPlayer.playerCreator != null) { UIPlayer.playerCreator.AttachThisWearableMesh(meshes[x], item); }
        }
    }
    public static void RemoveWearableMeshes(WearableItem item)
    {
        CollectableItem.WearableMesh[] meshes = item.GetWearableMeshes();
        for (int x = 0; x < meshes.Length; x++)
        {
            worldInstance.RemoveThisWearableMesh(meshes[x]);
            if (UIPlayer.playerCreator != null) { UIPlayer.playerCreator.RemoveThisWearableMesh(meshes[x]); }
        }
    }

    /// <summary>
    /// Looks for the attached object by the name of mesh.Attachable() among the hook's direct
    /// children; only the first match is removed.
    /// </summary>
    public void RemoveThisWearableMesh(CollectableItem.WearableMesh mesh)
    {
        Transform parent = GetHook(mesh.hook);
        Object o = mesh.Attachable();

        if (o == null) { return; }

        
        string name = o.name;
        Transform target = parent.Find(name);

        if (target != null)
        {
            // Destroy is deferred to the end of the frame. The rename keeps a same-frame Find by
            // that name, such as a re-attach right after removal, from matching the dying object.
            target.gameObject.name = "toBeDestroyed";
            if (target.GetComponent<PlayerCharacterClothingAction>() != null) { target.GetComponent<PlayerCharacterClothingAction>().OnRemove(); }
            Destroy(target.gameObject); 
        }

    }

    public static Texture2D GetUndressedTexture()
    {
        int n = ManagerSingleton<InventoryManager>.I().playerSkinIndex;

        return ItemLibrary.Get().playerSkins[n].texture;
    }
    public static void RefreshHairAndHats()
    {
        if (worldInstance != null) { worldInstance.UpdateHair(); }
        if (UIPlayer.playerCreator != null) { UIPlayer.playerCreator.UpdateHair(); }

    }


    /// <summary>
    /// Builds the texture stack. The undressed skin goes first, then textures from clothing items,
    /// or from items with addTextureRegardless. When the worn top has hideLowerBody, bottoms add
    /// nothing. When an item's AddSkinTextures returns true, the scan stops and later items add
    /// nothing.
    /// </summary>
    public static void RefreshSkinAndTextures(Texture2D t)
    {
        // The guard is per frame, so a second call in the same frame is dropped even if the worn
        // items changed in between.
        if (lastFrameMerged == Time.frameCount) { return; } // so that we don't merge it twice. There are set [item] functions that will usually do so immediately after they call this.
        lastFrameMerged = Time.frameCount;

        List<WearableItem> items = ManagerSingleton<InventoryManager>.I().wornItems;
        List<Texture2D> textures = new List<Texture2D>();
        textures.Add(PlayerCreator.GetUndressedTexture());

        //being wearing a top hides the skin on the bottom
        bool showWornBottomsSkin = true;
        WearableItem w = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.top);
        if (w != null && w.wearableProperties.hideLowerBody)
        {
            showWornBottomsSkin = false;
        }

        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null) { continue; } //empty button

                //this WearableProperties does have a huge skin texture on it, I just need to get it out
                WearableProperties p = items[i].wearableProperties;

                bool clothes = items[i].IsClothing() || p.addTextureRegardless;
                if (p.wearableType == WearableType.bottoms && !showWornBottomsSkin) { clothes = false; }

                bool coversWholeBody = clothes && p.AddSkinTextures(textures);

                if (coversWholeBody) { break; }
            }
        }

        // The RenderTexture is sized from the undressed texture on the first call only, then
        // reused.
        if (PlayerCreator.dynamicPlayerTexture == null ) { dynamicPlayerTexture = new RenderTexture(textures[0].width, textures[0].height, 0); }
        MergeTextureArray(textures.ToArray(), ref dynamicPlayerTexture);


        // Every renderer using the material from GetPlayerMaterialReal shows the merged texture;
        // both instances then rebuild their skin meshes.
        ManagerSingleton<InventoryManager>.I().GetPlayerMaterialReal().mainTexture = dynamicPlayerTexture;

        if (UIPlayer.playerCreator != null)
        {
            UIPlayer.playerCreator.RefreshSkin();
        }

        if (worldInstance != null)
        {
            worldInstance.RefreshSkin();
        }
    }

    /// <summary>
    /// Starts from "underShirt" and "underShorts" and walks the worn items. When DoOverrideSkin
    /// returns true, the names it wrote are final and the scan stops. Otherwise a clothing top sets
    /// the upper name, and a clothing bottom sets the lower name unless it is already "hidden".
    /// hideLowerBody forces "hidden". So a hiding top wins whichever comes first: bottoms first
    /// gives their skin, then "hidden"; top first gives "hidden", which the bottoms then skip.
    /// </summary>
    public void RefreshSkin()
    {

        List<WearableItem> items = ManagerSingleton<InventoryManager>.I().wornItems;
        string u = "underShirt";
        string l = "underShorts";
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null) { continue; } //empty button

                //this WearableProperties does have a huge skin texture on it, I just need to get it out
                WearableProperties p = items[i].wearableProperties;

                //sometimes an item wants to control the skins just directly. This little bit of code will set the skins to whatever is listed on there (or none) and bypass the rest of the checks.
                bool bypassingEverything = p.DoOverrideSkin(out u, out l, u, l);
                if (bypassingEverything)
                {
                    break;
                }

                if(items[i].IsClothing())
                {
                    if (p.wearableType == WearableType.top) { u = p.skin; }
                    if (p.wearableType == WearableType.bottoms && l != "hidden") { l = p.skin; }
                    if (p.hideLowerBody) { l = "hidden"; }
                }
            }
        }

        ReplaceSkinsIfApplicable(u, l);

    }

    #endregion


    private void Update()
    {
    }

    /// <summary>
    /// Hair, facial hair and eyebrows are rebuilt from scratch rather than updated in place.
    /// </summary>
    public void UpdateHair() { GoBald(); WearHair(); }
    public void GoBald()
    {
        if (hair != null) { Destroy(hair); }
        if (facialHair != null) { Destroy(facialHair); }

        facialHair = null;
        hair = null;
    }
    /// <summary>
    /// With no hair item set, the method returns here, so facial hair and eyebrows are not rebuilt
    /// either. A worn hat's own hairMesh replaces the player's hair. A hat without one removes the
    /// hair unless keepPlayerHair is set.
    /// </summary>
    public void WearHair()
    {
        if (ManagerSingleton<InventoryManager>.I().hair == null) { return; }
        HairMesh h = ManagerSingleton<InventoryManager>.I().hair.hairMesh;

        WearableItem hat = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.hat);
        if (hat != null)
        {
            HairMeshItem i = hat as HairMeshItem;
            HairMesh m = i.hairMesh;

            //if the hat itself changes the head, use that instead
            if (m != null)
            {
                h = m;
            }
            else
            {
                //if the hat itself doesn't change the head, destroy the player's hair if it keeps it enabled.
                if (!i.keepPlayerHair) { h = null; }
            }
        }

        Transform attach = GetHook(WearableHook.head);

        if (h != null)
        {

            hair = HelperMonkey.MakeMesh(h.mesh);
            if (h.nonHairGeometry != null)
            {
                // The non-hair part gets the plain hair material and is not recoloured.
                GameObject unhaired = HelperMonkey.MakeMesh(h.nonHairGeometry);
                unhaired.transform.SetParent(hair.transform, false);
                SetMaterial(unhaired, GraphicsLibrary.Get().hairMaterial, false);
            }

            // Assigning parent keeps the world pose, but the next three lines overwrite the local
            // pose, so placement comes only from h.pos, h.rot and h.scale.
            hair.transform.parent = attach;

            hair.transform.localPosition = h.pos;
            hair.transform.localRotation = Quaternion.Euler(h.rot);
            hair.transform.localScale = h.scale;
            // incChildren is false, so only the hair root is recoloured and the nonHairGeometry
            // child keeps its own material.
            SetMaterial(hair, HairMaterial(ManagerSingleton<InventoryManager>.I().hairColor), false);

            if (inUI) { UILayer(hair, true); }
        }

        HairMesh f = ManagerSingleton<InventoryManager>.I().facialHair == null ? null : ManagerSingleton<InventoryManager>.I().facialHair.hairMesh;

        if (f != null)
        {
            facialHair = HelperMonkey.MakeMesh(f.mesh);
            facialHair.transform.parent = attach;
            facialHair.transform.localPosition = f.pos;
            facialHair.transform.localRotation = Quaternion.Euler(f.rot);
            facialHair.transform.localScale = f.scale;
            // Facial hair uses the default incChildren, so its children are recoloured too.
            SetMaterial(facialHair, HairMaterial(ManagerSingleton<InventoryManager>.I().facialHairColour));

            if (inUI) { UILayer(facialHair, true); }
        }
        UpdateEyebrows();
    }

    /// <summary>
    /// Only obj and its direct children move to the UI layer; deeper descendants keep their layer.
    /// </summary>
    private void UILayer( GameObject obj, bool incChildren)
    {
        if (incChildren)
        {
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform t = obj.transform.GetChild(i);
                if (t != null)
                {
                    t.gameObject.layer = LayerMask.NameToLayer("UI");
                }
            }
        }
        obj.layer = LayerMask.NameToLayer("UI");
    }
    /// <summary>
    /// Creates a new material instance on each call. The colour index picks a cell in a 16-column
    /// grid: x moves by 1/16 and each row moves y by -1/8. Example: 35 gives x 3, y 2, offset
    /// (0.1875, -0.25).
    /// </summary>
    private Material HairMaterial(int recolorSteps)
    {
        
        Material mat = Instantiate(GraphicsLibrary.Get().hairMaterial);


        int x = (recolorSteps % 16);
        int y = (recolorSteps / 16);

        Vector2 offset = new Vector2(0.0625f * x, -0.125f * y);

        mat.mainTextureOffset = offset;
        return mat;
    }

    /// <summary>
    /// Finds both eyebrows by fixed paths under the head hook's parent. Both share one recoloured
    /// mesh instance, made once per call.
    /// </summary>
    public void UpdateEyebrows()
    {
        Transform head = GetHook(WearableHook.head);
        MeshFilter leftEyebrowMesh = head.parent.Find("face/leftEyebrow_grp/leftEyebrow").GetComponent<MeshFilter>();
        MeshFilter rightEyebrowMesh = head.parent.Find("face/rightEyebrow_grp/rightEyebrow").GetComponent<MeshFilter>();

        leftEyebrowMesh.sharedMesh = GraphicsLibrary.Get().InstanceRecolouredMesh(GraphicsLibrary.Get().playerEyebrow, ManagerSingleton<InventoryManager>.I().eyebrowColour);
        rightEyebrowMesh.sharedMesh = leftEyebrowMesh.sharedMesh;
    }

    /// <summary>
    /// applies wearable stuff to the player (clothes/hats/wigs, namely)
    /// </summary>

    public void AttachThisWearableMesh( CollectableItem.WearableMesh mesh, WearableItem from)
    {
        Transform parent = GetHook(mesh.hook);

        GameObject obj = mesh.CreateAttachable();

        if (obj == null)
        {
            Debug.Log("<color=red>the mesh is probably missing from this wearable</color>"); return;
        }
        WearableMesh wr = obj.AddComponent<WearableMesh>();
        wr.Init(mesh, from);
        obj.transform.parent = parent;

        //WILL FAIL RARELY - because hooks that don't exist
        obj.transform.localPosition = mesh.pos;
        obj.transform.localRotation = Quaternion.Euler(mesh.rot);
        obj.transform.localScale = mesh.scale;
        if (inUI)
        {
            UILayer(obj, true);
        }
        else
        {  
           if (!mesh.keepMaterial)
                {
                    //if we're in the world set 'em on that material
                    SetMaterial(obj, GraphicsLibrary.Get().playerStandardSwatch);
                }
        }
    }




    #region cloth creation
    /// <summary>
    /// uses the stored data to create a cloth item
    /// </summary>
    /// 

    public SkinnedMeshRenderer FindSkin(string skinName)
    {
        for (int i = 0; i < ItemLibrary.Get().playerSkinnedMeshes.Length; i++)
        {
            Transform skin = ItemLibrary.Get().playerSkinnedMeshes[i].transform.Find(skinName);
            if (skin != null)
            {
                return skin.gameObject.GetComponent<SkinnedMeshRenderer>();
            }
        }
        return null;
    }

    /// <summary>
    /// Copies the library mesh and rebinds each of its bones by name, through GetBone, onto this
    /// character's skeleton. An unknown bone leaves a null entry. updateWhenOffscreen keeps the
    /// mesh skinned while its bounds are off screen.
    /// </summary>
    public SkinnedMeshRenderer CreateSkin(string skinName)
    {
        SkinnedMeshRenderer or = FindSkin(skinName);

        Mesh m = or.sharedMesh;
        Transform[] b = or.bones;

        //great news: boys can reuse skins
        Transform[] boney = new Transform[b.Length];
        for (int i = 0; i < b.Length; i++)
        {
            Transform t = GetBone(b[i].gameObject.name);
            boney[i] = t;
        }

        GameObject skin = new GameObject();
        skin.transform.SetParent(transform, false);

        SkinnedMeshRenderer r = skin.AddComponent<SkinnedMeshRenderer>();
        r.sharedMesh = m;
        r.bones = boney;
        r.updateWhenOffscreen = true;


        if (inUI)
        {
            UILayer(skin, true);
        }

        return r;
    }

    /// <summary>
    /// Resolves only the listed bones, each by a fixed path under Hips; any other name, such as a
    /// finger bone, logs a warning and returns null.
    /// </summary>
    public Transform GetBone(string boneName)
    {
        if (boneName == "Hips")
        {
            return transform.Find("Hips");
        }

        //LEFT LEG
        if (boneName == "LeftUpLeg")
        {
            return transform.Find("Hips/LeftUpLeg");
        }
        if (boneName == "LeftLeg")
        {
            return transform.Find("Hips/LeftUpLeg/LeftLeg");
        }
        if (boneName == "LeftFoot")
        {
            return transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot");
        }
        if (boneName == "LeftToeBase")
        {
            return transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot/LeftToeBase");
        }
        if (boneName == "LeftToe_End")
        {
            return transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot/LeftToeBase/LeftToe_End");
        }

        //RIGHT LEG
        if (boneName == "RightUpLeg")
        {
            return transform.Find("Hips/RightUpLeg");
        }
        if (boneName == "RightLeg")
        {
            return transform.Find("Hips/RightUpLeg/RightLeg");
        }
        if (boneName == "RightFoot")
        {
            return transform.Find("Hips/RightUpLeg/RightLeg/RightFoot");
        }
        if (boneName == "RightToeBase")
        {
            return transform.Find("Hips/RightUpLeg/RightLeg/RightFoot/RightToeBase");
        }
        if (boneName == "RightToe_End")
        {
            return transform.Find("Hips/RightUpLeg/RightLeg/RightFoot/RightToeBase/RightToe_End");
        }

        //SPINE
        if (boneName == "Spine")
        {
            return transform.Find("Hips/Spine");
        }
        if (boneName == "Spine1")
        {
            return transform.Find("Hips/Spine/Spine1");
        }
        if (boneName == "Spine2")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2");
        }
        if (boneName == "Neck")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/Neck");
        }
        if (boneName == "Head")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/Neck/Head");
        }
        if (boneName == "HeadTop_End")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/Neck/Head/HeadTop_End");
        }

        //LEFT ARM
        if (boneName == "LeftShoulder")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder");
        }
        if (boneName == "LeftArm")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm");
        }
        if (boneName == "LeftForeArm")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm");
        }
        if (boneName == "LeftHand")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand");
        }

        //RIGHT ARM
        if (boneName == "RightShoulder")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder");
        }
        if (boneName == "RightArm")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm");
        }
        if (boneName == "RightForeArm")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm");
        }
        if (boneName == "RightHand")
        {
            return transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand");
        }

        Debug.LogWarning("no boney bone for " + boneName);
        return null;
    }

    /// <summary>
    /// An unmapped hook returns null; RemoveThisWearableMesh and UpdateEyebrows dereference the
    /// result, so they need a mapped hook.
    /// </summary>
    public Transform GetHook(WearableHook h)
    {
        if (h == WearableHook.spine2)
        {
            return spine2Hook;
        }

        if (h == WearableHook.neck)
        {
            return neckHook;
        }

        if (h == WearableHook.head)
        {
            return headHook;
        }

        if (h == WearableHook.leftFoot) { return leftFootHook; }
        if (h == WearableHook.leftLowerLeg) { return leftLowerLegHook; }

        if (h == WearableHook.rightFoot) { return rightFootHook; }
        if (h == WearableHook.rightLowerLeg) { return rightLowerLegHook; }
        if (h == WearableHook.spine0) { return spine0Hook; }

        if (h == WearableHook.rightHand) { return rightHandHook; }

        return null;
    }



    #endregion

    public void DebugGUI()
    {

    }
}
