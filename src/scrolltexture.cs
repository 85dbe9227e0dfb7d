/*
 * Scrolls a renderer's main texture sideways at speed offset units per second, on a copy of its
 * material.
 */
using UnityEngine;

public class scrolltexture : MonoBehaviour
{
    private Material mat;

    private Renderer rendererAsRenderer;

    public LineRenderer renderer;
    public MeshRenderer meshRenderer;

    public float speed = 10;

    void Start()
    {
        if(renderer != null)
        {
            rendererAsRenderer = renderer;
        }

        // If both renderers are set, the mesh renderer is the one used.
        if(meshRenderer != null)
        {
            rendererAsRenderer = meshRenderer;
        }

        mat = rendererAsRenderer.sharedMaterial;
        // Copying the material keeps the offset change off the shared asset and other renderers
        // that use it.
        mat = Instantiate(mat);

        rendererAsRenderer.sharedMaterial = mat;

    }

    // Update is called once per frame
    void Update()
    {
        mat.mainTextureOffset += Vector2.right * speed * Time.deltaTime;
    }
}
