/*
 * Serializable pairing of a tag with a normal material and two alternates.
 */
using UnityEngine;

[System.Serializable]
public class MaterialCollection {
    public string tag;
    public Material normalMaterial, alt1, alt2;
}
