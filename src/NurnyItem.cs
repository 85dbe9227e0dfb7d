/*
 * Items with several mesh variations. GetMesh selects one by index, with -1 meaning random, and
 * falls back to the single mesh field when the index gives nothing. Three UUIDs have random wild
 * quantities.
 */
using UnityEngine;

public class NurnyItem : CollectableItem
{
	public Mesh[] meshes;

	public override Mesh GetMesh(int itemVariation = 0)
	{
		if (itemVariation == -1)
		{
			// -1 becomes a random index in [0, meshes.Length).
			itemVariation = Random.Range(0, meshes.Length);
		}
		// The local mesh hides the field. When SafeFetch returns null, the inherited this.mesh is
		// returned instead.
		Mesh mesh = HelperMonkey.SafeFetch(itemVariation, meshes);
		if (!(mesh == null))
		{
			return mesh;
		}
		return this.mesh;
	}

	public override int WildQuantity()
	{
		// Integer Random.Range excludes the upper bound, so these give 3 to 5, 3 to 7 and 3 to 10.
		switch (referenceUUID)
		{
		case "7333deb21c7dd4b43abcc8a06104ed22":
			return Random.Range(3, 6);
		case "0c83ade8f73779846a848d2f84bbc9c8":
			return Random.Range(3, 8);
		case "e5ffd1ae959dcae4e8acedadada84b48":
			return Random.Range(3, 11);
		default:
			return base.WildQuantity();
		}
	}

	public int GetRandomVariation()
	{
		return UnityEngine.Random.Range(0, meshes.Length);
	}
}
