/*
 * Serves as its own single herd spot and copies the inspector's species, timid and random-skip
 * overrides into a herd radius that the caller passes in.
 */
using LaundryBear;
using UnityEngine;

public class HerdRadiiHelper : MonoBehaviour, IHerderSpotHelper
{
	public Transform[] GetHerdSpots {
		get
		{
			return new Transform[]{ transform };
		}
	}

	public OobletSpecies[] speciesOverrides;
	public SceneInfo.HerdRadius.TimidOverride timideOverride;
	public bool skipWhenPickingRandomRadii;

	/// <summary>
	/// The three fields are written into the caller's obj; index is not read.
	/// </summary>
	public void HerdRadiiConfig (ref SceneInfo.HerdRadius obj, int index)
	{
		obj.speciesOverrides = speciesOverrides;
		obj.skipWhenPickingRandomRadii = skipWhenPickingRandomRadii;
		obj.timidOverride = timideOverride;
	}
}
