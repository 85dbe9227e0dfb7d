/*
 * Figurine items tied to an ooblet species and a rarity. The default mesh variation shows the
 * figure raised above a shared pedestal mesh from FigurineLibrary, merged into one mesh and cached
 * for ten seconds. The display name is a localized template with a rarity prefix, filled with the
 * species' visual name.
 */
using System;
using UnityEngine;

public class FigurineItem : CollectableItem
{
	public OobletSpecies species;

	public OobletSpeciesData.SpeciesVariation.Rarity rar;

	private Mesh cachedFigMesh;

	/// <summary>
	/// The caller's overrideScale and findBase are ignored, so figurines are always drawn at 0.4
	/// scale with findBase false.
	/// </summary>
	public override Transform DrawOnSurface(bool inUI, int rot, int index, float overrideScale = 0f, bool findBase = true)
	{
		return base.DrawOnSurface(inUI, rot, index, 0.4f, findBase: false);
	}

	public override Mesh GetMesh(int itemVariation = 0)
	{
		// Only variation 0 gets the pedestal. Any other variation returns the plain mesh.
		if (itemVariation == 0)
		{
			if (cachedFigMesh == null)
			{
				// A temporary parent holds two children so CombineThese can merge them. Child 0 is
				// the figure, lifted 0.1 so it sits on top of the base mesh.
				GameObject gameObject = new GameObject();
				HelperMonkey.MakeMesh(mesh).transform.parent = gameObject.transform;
				gameObject.transform.GetChild(0).localPosition = new Vector3(0f, 0.1f, 0f);
				HelperMonkey.MakeMesh(FigurineLibrary.Get().baseMesh).transform.parent = gameObject.transform;
				cachedFigMesh = CombineMeshes.CombineThese(gameObject);
				// The temporary object is destroyed once the combined mesh exists. Only
				// cachedFigMesh is kept.
				UnityEngine.Object.Destroy(gameObject);
				// Calls within ten seconds share one combined mesh. After the delegate clears the
				// cache, the next call builds it again.
				HelperMonkey.I().DoThisInXSeconds(10f, delegate
				{
					cachedFigMesh = null;
				});
			}
			return cachedFigMesh;
		}
		return mesh;
	}

	public override string DisplayName(bool plural = false)
	{
		// Any rarity other than these three gives an empty name.
		return rar switch
		{
			OobletSpeciesData.SpeciesVariation.Rarity.common => TextObject.Create("oobletsItem/commonFigurine", "Common {0} Figurine").ToString(OobletSpeciesData.Get(species).visualName_obj), 
			OobletSpeciesData.SpeciesVariation.Rarity.gleamy => TextObject.Create("oobletsItem/gleamyFigurine", "Gleamy {0} Figurine").ToString(OobletSpeciesData.Get(species).visualName_obj), 
			OobletSpeciesData.SpeciesVariation.Rarity.unusual => TextObject.Create("oobletsItem/unusualFigurine", "Unusual {0} Figurine").ToString(OobletSpeciesData.Get(species).visualName_obj), 
			_ => "", 
		};
	}
}
