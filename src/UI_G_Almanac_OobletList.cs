/*
 * Lists ooblet species for the almanac and opens UI_G_Almanac_OobletInfo for the selected one.
 * Init takes the appropriate species, drops the bee until it has been seen, and sorts by biome
 * rank. It then wires the list delegates, fills the list and selects the first row. The static
 * filters and SortOobletIf can build biome-grouped lists by repeated passes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UI_G_Almanac_OobletList : MonoBehaviour
{
	public ListBehaviourHandler list;
	private List<OobletSpecies> allOobletTypes; // unique versions of each oobletSpecies only
	public UI_G_Almanac_OobletInfo oobletInfo;

	public void Init()
	{
		gameObject.SetActive( true );
		allOobletTypes = OobletLibrary.Get().AppropriateOoblets();
		// The bee is listed only after it has been seen.
		if ( !Stats.LoggedOoblet.OobletWasSeen( OobletSpecies.bee ) )
		{
			allOobletTypes.Remove( OobletSpecies.bee );
		}
		allOobletTypes = SortOobletTypes( allOobletTypes );
		list.renderDelegate += RenderOoblet;
		list.deselectDelegate += HideOobletInfo;
		list.selectDelegate += ShowOobletInfo;
		list.FillList( allOobletTypes.Count );
		list.TryToSelectIndex_FallBacktoClosest( 0 );
	}

	public void RenderOoblet(int index, Transform root)
	{
		root.GetComponent<UI_G_Almanac_OobletListItem>().Refresh( allOobletTypes[index]  );
	}

	private void HideOobletInfo(int index, Transform root)
	{
		oobletInfo.Hide();
	}

	private void ShowOobletInfo(int index, Transform root)
	{
		// Indexes entries 0 to 2, so the species must supply at least three preview helpers.
		OobletStats[] helpers = OobletLibrary.Get().GetOobletType( allOobletTypes[index] ).GetVariationPreviewHelpers();
		oobletInfo.Render( helpers[0], helpers[1], helpers[2] );
	}

	public static List<OobletSpecies> SortOobletTypes(List<OobletSpecies> src)
	{
		// OrderBy is stable, so species with equal rank keep the source order. For example,
		// elswair and oobletIslands both rank 9.
		return src.OrderBy( x => GetBiomeValue( OobletLibrary.Get().GetOobletType( x ) ) ).ToList();
	}

	/// <summary>
	/// Ranks a species by its first biome only. A null or empty list becomes undefined, and that or
	/// any unlisted biome returns -1, which sorts before badgetown (0). bungleMine (100) sorts
	/// last.
	/// </summary>
	public static int GetBiomeValue(OobletSpeciesData dat)
	{
		List<Biome> biomes = dat.WhatBiomesAmIIn();
		Biome b = biomes == null|| biomes.Count == 0 ? Biome.undefined : biomes[0];
		switch ( b )
		{
			case Biome.badgetown: return 000;
			case Biome.mamoonia: return 001;
			case Biome.nullwhere: return 002;
			case Biome.portForward: return 003;
			case Biome.pantsabearHill: return 004;
			case Biome.tippyTop: return 005;
			case Biome.elswair: return 009;
			case Biome.oobletIslands: return 009;
			case Biome.bungleMine: return 100;
		}
		return -1;
	}

	static bool NoFilter(OobletSpecies arg)
	{
		return true;
	}

	/// <summary>
	/// These predicates test whether the biome appears anywhere in the species' list, not just
	/// first.
	/// </summary>
	static bool OobletIsElswair(OobletSpecies arg)
	{
		return OobletLibrary.Get().GetOobletType( arg ).WhatBiomesAmIIn().Contains( Biome.elswair );
	}

	static bool OobletIsPortforward(OobletSpecies arg)
	{
		return OobletLibrary.Get().GetOobletType( arg ).WhatBiomesAmIIn().Contains( Biome.portForward );
	}

	static bool OobletIsNullwhere(OobletSpecies arg)
	{
		return OobletLibrary.Get().GetOobletType( arg ).WhatBiomesAmIIn().Contains( Biome.nullwhere );
	}

	static bool OobletIsMamoonia(OobletSpecies arg)
	{
		return OobletLibrary.Get().GetOobletType( arg ).WhatBiomesAmIIn().Contains( Biome.mamoonia );
	}

	static bool OobletIsBadgetown(OobletSpecies arg)
	{
		return OobletLibrary.Get().GetOobletType( arg ).WhatBiomesAmIIn().Contains( Biome.badgetown );
	}

	/// <summary>
	/// Appends to ret each src item that passes the filter and is not already there, then returns
	/// ret itself. Example: passing the Badgetown filter and then the Mamoonia filter puts
	/// Badgetown species first, then the remaining Mamoonia ones.
	/// </summary>
	public static List<OobletSpecies> SortOobletIf(System.Func<OobletSpecies, bool> filter, List<OobletSpecies> src, List<OobletSpecies> ret)
	{
		for ( int i = 0; i < src.Count; i++ )
		{
			if ( ret.Contains( src[i] ) )
			{
				continue;
			}
			if ( filter( src[i] ) )
			{
				ret.Add( src[i] );
			}
		}
		return ret;
	}

}
