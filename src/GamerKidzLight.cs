/*
 * Cycles a light, a flare and a renderer tint through one gradient. Each instance starts at a
 * random phase and gets its own copy of the material.
 */
using UnityEngine;

public class GamerKidzLight : MonoBehaviour
{
    public float speed = 0.25f;
    public Gradient colors;
    public Light light;
    public LensFlare flare;
    public new Renderer renderer;

    private Material mat;

    private float offset;

    private void Awake()
    {
        if (renderer != null)
        {
            // Copying the material keeps this tint from changing every other renderer that shares
            // it.
            renderer.sharedMaterial = Instantiate(renderer.sharedMaterial);
        }

        offset = Random.Range(0f, 1f);
    }

    private void Update()
    {
        if (light != null)
        {
            // With speed 0.25, the gradient loops once every four seconds.
            light.color = colors.Evaluate((Time.time * speed + offset) % 1f);
        }

        if (flare != null)
        {
            flare.color = colors.Evaluate((Time.time * speed + offset) % 1f);
        }

        if (renderer != null)
        {
            renderer.sharedMaterial.SetColor("_TintColor", colors.Evaluate((Time.time * speed + offset) % 1f));
        }
    }
}
