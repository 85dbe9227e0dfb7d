/*
 * Serializable tile settings: rotation, x and z flip flags, one of eighteen shapes, and a current
 * mesh index.
 */
using System;

[Serializable]
public class TileMesh
{
	public enum NeighbourAwareShape
	{
		shape0,
		shape1,
		shape2,
		shape3,
		shape4,
		shape5,
		shape6,
		shape7,
		shape8,
		shape9,
		shape10,
		shape11,
		shape12,
		shape13,
		shape14,
		shape15,
		shape16,
		shape17
	}

	public int rot;

	public bool flipx;

	public bool flipz;

	public NeighbourAwareShape shapeToUse;

	public int currentMeshIndex;
}
