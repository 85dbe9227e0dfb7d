/*
 * Asset pairing a hair mesh with placement offsets and non-hair geometry.
 */
using UnityEngine;

public class HairMesh : ScriptableObject
{
    public Mesh mesh;
    public Vector3 pos, rot, scale;
    public string notes;
    public Mesh nonHairGeometry;
}
