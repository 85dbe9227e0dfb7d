/*
 * Chases a lit pattern across the child MeshRenderers. Every timingInterval seconds, offset steps
 * forward modulo everyXLights, and only the lights whose index modulo everyXLights equals offset
 * get the lit material. When flare is set, Awake adds a LensFlare at each light's bounds center,
 * and that flare turns on and off with its light.
 */
using UnityEngine;

public class FlashingLights : MonoBehaviour
{
    public float timingInterval = 0.25f;
    public int everyXLights = 4;

    private float lastT;
    private int offset = 0;

    private MeshRenderer[] lights;
    private LensFlare[] flares;

    public Material unlit;
    public Material lit;

    public Flare flare;

    private void Awake()
    {
        lights = GetComponentsInChildren<MeshRenderer>();

        if (flare)
        {
            flares = new LensFlare[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                GameObject go = new GameObject("flare");
                go.transform.position = lights[i].GetComponent<MeshRenderer>().bounds.center;
                go.transform.parent = lights[i].transform;

                flares[i] = go.AddComponent<LensFlare>();
                flares[i].flare = flare;
                
                // A very high fade speed makes each flare switch almost instantly along with its
                // light.
                flares[i].fadeSpeed = 10000;
            }
        }
    }

    private void Update()
    {
        if (Time.time < lastT + timingInterval)
        {
            return;
        }

        // With everyXLights 4, offset cycles 1, 2, 3, 0; at offset 2, lights 2, 6, 10 and so on
        // are lit.
        offset++;
        offset %= everyXLights;

        lastT = Time.time;

        for (int i = 0; i < lights.Length; i++)
        {
            ToggleLight(i, i % everyXLights == offset);
        }
    }

    void ToggleLight(int index, bool toggle)
    {
        lights[index].sharedMaterial = toggle ? lit : unlit;
        if (flare)
        {
            flares[index].enabled = toggle;
        }
    }
}
