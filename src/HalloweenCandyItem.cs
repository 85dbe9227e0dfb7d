/*
 * Candy variant of NurnyItem. Its UI mesh is a random pick from meshes, and its junk-get size
 * multiplier is 1 instead of the base 1.5.
 */
using UnityEngine;

public class HalloweenCandyItem : NurnyItem
{
	public override Mesh GetUIMesh(bool center = false)
	{
		if (center)
		{
			// With center, a random mesh is copied with Instantiate and then centered. Each
			// centered call therefore returns a new mesh.
			Mesh mesh = UnityEngine.Object.Instantiate(GetUIMesh());
			CollectableItem.CenterObjectPivot(mesh);
			return mesh;
		}
		return meshes[GetRandomVariation()];
	}

	public override float GetJunkGetSizeMultiplier()
	{
		return 1f;
	}
}
