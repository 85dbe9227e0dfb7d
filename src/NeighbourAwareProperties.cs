/*
 * Asset pairing tile shape settings with meshes; it has no logic.
 */
using UnityEngine;

public class NeighbourAwareProperties : ScriptableObject
{
	public TileMesh[] tiles;

	public Mesh[] meshes;
}
