/*
 * Builds display objects for a hair wearable. ShopManager puts the hair mesh on the hair head
 * mannequin, and each configured wearable mesh, from a prefab or a raw mesh, is attached under the
 * mannequin child named after its hook. GetMeshObj, reached through GetUIMesh, combines the result
 * into one Mesh for UI previews. GetMeshObj_New, used by RenderInWorld, returns the object itself
 * with a faked centred pivot. GetMeshObj also fills extraObjs and pivotOffset, which RenderUIMesh
 * reads afterwards, so the mesh must be built before RenderUIMesh runs for the same item.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HairMeshItem : WearableItem
{
    public HairMesh hairMesh;

    /// <summary>
    /// Offset returned when GetMeshObj centres the combined mesh; RenderUIMesh subtracts it from
    /// the prefab objects so they line up with the recentred mesh.
    /// </summary>
    private Vector3 pivotOffset;

    public bool keepPlayerHair = true;

    public override bool DisplayNameIsPlayerFacing()
    {
        // Only hat display types count as player-facing names; every other type returns false.
        if (displayType == PurchaseDisplayType.hat)
        {
            return true;
        }
        return false;
    }

    public GameObject GetMeshObj(out Mesh combinedMesh, bool center = false, bool enableSpawnedGO = false)
    {

        HairMesh h = hairMesh;
        if (hairMesh == null) h = null;

        GameObject GO = ShopManager.HairMeshOnMannequin(h, ItemLibrary.Get().headMannequin_forHair, GraphicsLibrary.Get().hairMaterial);

        // Rebuilt on every call so prefab objects from an earlier build are not reattached by
        // RenderUIMesh.
        extraObjs.Clear();
        
        for (int i = 0; i < wearableProperties.wearableMeshes.Length; i++)
        {
            WearableMesh wm = wearableProperties.wearableMeshes[i];

            GameObject goMesh = null;
            if (wm.prefab_alt != null)
            {
                goMesh = Instantiate(wm.prefab_alt);
            }
            else if (wm.mesh != null)
            {
                goMesh = HelperMonkey.MakeMesh(wm.mesh, null);
            }

            if (goMesh != null)
            {
                // Hook enum names are lowercased to match the mannequin's child names; if Find
                // finds no child, the parent becomes null and the object sits at the scene root.
                goMesh.transform.parent = GO.transform.Find(wm.hook.ToString().ToLower());
                goMesh.transform.localPosition = wm.pos;
                goMesh.transform.localRotation = Quaternion.Euler(wm.rot);
                goMesh.transform.localScale = wm.scale;

                //Set layer for rendering
                HelperMonkey.SetLayer(goMesh, 5);

                // Prefab objects are moved out of GO's hierarchy before CombineThese runs on GO;
                // they are kept in extraObjs instead and reattached in RenderUIMesh.
                if (wm.prefab_alt != null)
                {
                    //USe GO.transform.parent to keep the rotation of the prefab
                    goMesh.transform.SetParent(GO.transform.parent, true);
                    extraObjs.Add(goMesh.transform);
                }
            }
        }
        Mesh combinedMesh_old = CombineMeshes.CombineThese(GO);

        combinedMesh = combinedMesh_old;

        //Center mesh
        if (center == true)
        {
            pivotOffset = CollectableItem.CenterObjectPivot(combinedMesh_old);
        }

        if (enableSpawnedGO == true)
        {
            SetActiveRecursive(GO);
        }

        return GO;
    }

    public override GameObject RenderInWorld()
    {
        return GetMeshObj_New(true);
    }

    /// <summary>
    /// Runs the same attachment loop as GetMeshObj but skips the UI layer, extraObjs tracking and
    /// mesh combining; FakeCenterPivot may return a different object, which is why GO is
    /// reassigned.
    /// </summary>
    public GameObject GetMeshObj_New(bool center)
    {

        HairMesh h = hairMesh;
        if (hairMesh == null) h = null;

        GameObject GO = ShopManager.HairMeshOnMannequin(h, ItemLibrary.Get().headMannequin_forHair, GraphicsLibrary.Get().hairMaterial);
        for (int i = 0; i < wearableProperties.wearableMeshes.Length; i++)
        {
            WearableMesh wm = wearableProperties.wearableMeshes[i];

            GameObject goMesh = null;
            if (wm.prefab_alt != null)
            {
                goMesh = Instantiate(wm.prefab_alt);
            }
            else if (wm.mesh != null)
            {
                goMesh = HelperMonkey.MakeMesh(wm.mesh, null);
            }

            if (goMesh != null)
            {
                goMesh.transform.parent = GO.transform.Find(wm.hook.ToString().ToLower());
                goMesh.transform.localPosition = wm.pos;
                goMesh.transform.localRotation = Quaternion.Euler(wm.rot);
                goMesh.transform.localScale = wm.scale;

                if (wm.prefab_alt != null)
                {
                    goMesh.transform.SetParent(GO.transform.parent, true);
                }
            }
        }

        //Center mesh
        if (center == true)
        {
            GO = HelperMonkey.FakeCenterPivot(GO);
        }

        return GO;
    }

    private void SetActiveRecursive(GameObject o)
    {
        o.SetActive(true);
        Transform t = o.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject childGO = t.GetChild(i).gameObject;
            SetActiveRecursive(childGO);
        }
    }

    public override Mesh GetUIMesh(bool center = false)
    {
        Mesh m;
        // Only the combined mesh is kept, but the call still refreshes extraObjs and pivotOffset
        // for RenderUIMesh.
        GetMeshObj(out m, center);
        return m;
    }

    private List<Transform> extraObjs = new List<Transform>();
    public override void RenderUIMesh(RenderUIMesh msh)
    {
        base.RenderUIMesh(msh);
        GameObject rendered = msh.GetRendereredMesh();
        for (int i = 0; i < extraObjs.Count; i++)
        {
            // With worldPositionStays false, the local pose is kept relative to the rendered mesh
            // and then shifted by pivotOffset; for example, a local y of 1.2 with an offset y of
            // 0.5 ends at 0.7.
            extraObjs[i].SetParent(rendered.transform, false);
            extraObjs[i].localPosition -= pivotOffset;
        }
    }

    public override void DrawSprite(Image img)
    {
        img.sprite = Sprite;
        img.transform.localScale = Vector3.one * 2;
    }
}
