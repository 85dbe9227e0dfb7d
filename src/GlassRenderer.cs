/*
 * Puts a material on each glass mesh whose texture is filled by one static camera. That camera is
 * created by the first renderer, parented to the main camera, limited by a culling mask and
 * blurred. On the listed PC quality tiers the camera stays active; on any other tier it renders
 * once and is switched off, leaving a snapshot. The last renderer to be destroyed removes the
 * shared camera.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[RequireComponent(typeof(MeshRenderer))]
public class GlassRenderer : MonoBehaviour
{
    public static Camera glassCamera;
    /// <summary>
    /// When this is false, Start returns early, so the mesh keeps its own material and no camera is
    /// made.
    /// </summary>
    public static bool glassShader = true;

    public Material material;
    
   private void Start()
    {
        if (!glassShader)
            return;
        
        GenerateRenderTexture();
    }


    void GenerateRenderTexture()
    {
        material.mainTexture = GlimmyGlobeLibrary.Get().glassTexture;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;
        
        // Once the camera exists, later renderers only refresh it.
        if (glassCamera != null)
        {
            RefreshGlassCamera();
            return;
        }

        Camera cameraMain = Camera.main;

        glassCamera = new GameObject().AddComponent<Camera>();
        glassCamera.transform.parent = cameraMain.transform;

        HelperMonkey.ZeroTransform(glassCamera.transform);
        glassCamera.fieldOfView = 100;
        glassCamera.targetTexture = GlimmyGlobeLibrary.Get().glassTexture;
        glassCamera.cullingMask = GlimmyGlobeLibrary.Get().everythingExceptSnowglobe;
        
        BlurOptimized blur = glassCamera.gameObject.AddComponent<BlurOptimized>();
        
        blur.blurShader = UILibrary.Get().blurShader;
        blur.blurSize = 0.5f;
        // A blur size of 0.5 with one iteration gives a light blur on what the glass shows.
        blur.blurIterations = 1;
        
        RefreshGlassCamera();
    }

    public void RefreshGlassCamera()
    {
        if (glassCamera == null)
            return;
        
        MetaManager.Quality qual = MetaManager.GetCurrentQuality();
        
        if (qual == MetaManager.Quality.pc_fantastic || qual == MetaManager.Quality.pc_beautiful || qual == MetaManager.Quality.pc_good)
        { 
            glassCamera.gameObject.SetActive(true);
            
            return;
        }
        
        // The camera is switched on just long enough for one manual Render, and then switched off.
        glassCamera.gameObject.SetActive(true);
        glassCamera.Render();
        glassCamera.gameObject.SetActive(false);
    }
    
    void OnDestroy()
    {
        
        // The camera is destroyed only when this is the last GlassRenderer found.
        bool atLeastOne = false;
        GlassRenderer[] allOfem = FindObjectsOfType<GlassRenderer>();
    
        foreach (GlassRenderer glassRenderer in allOfem)
        {
            if (glassRenderer != this)
                atLeastOne = true;
        }
        
        if (atLeastOne || glassCamera == null)
            return; 
        
        GameObject.Destroy(glassCamera.gameObject);
    }
}
