using UnityEngine;

public class PhotoRenderer : MonoBehaviour
{
    public bool thumbOnly = false;
    public bool fullsizeLoaded = false;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    internal void RenderPhoto(InventoryManager.PhotoLibraryPhoto photo)
    {
        Texture2D thumb = photo.Thumb();
        RenderPhoto(thumb);

        // Thumb-only renderers never start the full-size load, so fullsizeLoaded stays false for
        // them.
        if (thumbOnly)
            return;

        // The thumbnail shows at once, and the full image replaces it once its asynchronous load
        // finishes.
        photo.LoadFullImage(tex => {
            RenderPhoto(tex);
            fullsizeLoaded = true;
        });
    }

    public void RenderPhoto (Texture2D tex)
    {
        // Instantiate a new material for it so I don't edit the shared material 
        Material mat = Instantiate(GraphicsLibrary.Get().biggerSwatch);
        mat.mainTexture = tex;

        // Each call makes a new material copy, so the textures of different photos never share one
        // material.
        GetComponent<MeshRenderer>().sharedMaterial = mat;
    }
}
