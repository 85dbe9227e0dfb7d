/*
 * Auto swaps the shared mesh of active MeshFilters for the seasonal mesh that GraphicsLibrary
 * returns, and only when GameManager.SpringDate() is true. Filters without a Renderer, or whose
 * Renderer is statically batched, are left alone. The instance Update is empty.
 */
using UnityEngine;

/// <summary>
/// Asset that registers its mesh to be swapped for a seasonal version.
/// </summary>
public class SeasonalAsset : MonoBehaviour
{
    public static void Auto()
    {
        var graphics = GraphicsLibrary.Get();

        if (!GameManager.SpringDate())
            return;
            

        // FindObjectsOfType returns only active objects, so meshes on inactive objects, or objects
        // spawned later, keep their normal version.
        MeshFilter[] meshes = FindObjectsOfType<MeshFilter>();

        Debug.Log(meshes.Length);

        foreach (var m in meshes)
        {
            var r = m.gameObject.GetComponent<Renderer>();
            if (r == null)
                continue;

            if (r.isPartOfStaticBatch)
                continue;
            
            Mesh seasonalMesh = graphics.SeasonalMesh(m.sharedMesh);
            // A null result means the mesh has no seasonal version, so it is kept.
            if (seasonalMesh == null)
                continue;
            
            m.sharedMesh = seasonalMesh;
        }
    }

    void Update()
    {
        
    }


}
