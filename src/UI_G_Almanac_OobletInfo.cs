/*
 * Shows an ooblet species in the almanac as three variants, each with its own model hook and
 * status row. Render fetches the logged record, stores the three OobletStats and calls Refresh.
 * Refresh sets each variant's frozen or greyed look and its icons, the species name, the biome
 * tags and, once the species has been seen, its favourite foods. Update draws all three models
 * every frame while ooblet is set, and Hide clears ooblet to stop that.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Stats;

public class UI_G_Almanac_OobletInfo : MonoBehaviour
{

	/// <summary>
	/// The three variants passed to Render. UI_G_Almanac_OobletList supplies
	/// GetVariationPreviewHelpers entries 0, 1 and 2.
	/// </summary>
	private OobletStats ooblet;
	private OobletStats u_ooblet;
	private OobletStats g_ooblet;
	public Transform oobletHook;
	public Transform u_oobletHook;
	public Transform g_oobletHook;
	public ContainedText oobletSpecies;
	private LoggedOoblet lo;
	public ListBehaviourHandler generalInfoList;
	public ListBehaviourHandler likesList;
	public Transform c_root;
	public Transform u_root;
	public Transform g_root;

	public void Hide()
	{
		gameObject.SetActive(false);
		// Only ooblet is cleared, which is enough for Update to stop drawing.
		ooblet = null;
	}

	public void Render(OobletStats o, OobletStats u_o, OobletStats g_o)
	{
		lo = Statistics.I().GetLoggedOoblet( o.oobletType.species, false );
		gameObject.SetActive(true);
		ooblet = o;
		u_ooblet = u_o;
		g_ooblet = g_o;
		Refresh();
	}

	/// <summary>
	/// Static so that the static predicate ItemIsSeedForOoblet can read the variant being set up.
	/// It has to be assigned before GetFilteredItemList runs below.
	/// </summary>
	private static OobletStats cache;
	private void SetupVisOfOoblet(OobletStats oob, bool seen, Transform root)
	{
		cache = oob;

		LoggedOoblet logged = Statistics.I().GetLoggedOoblet( oob.oobletType.species, false );
		// Ownership here is per rarity, through RarityHasOwned.
		bool ownedThis = logged != null && logged.RarityHasOwned( oob );

		bool researched = WorldManager.ResearchOoblet.OobletHasBeenResearched( oob );

		// Owned variants are unfrozen. Variants of a seen species are frozen with material A, and
		// unseen ones with material B.
		if ( ownedThis )
		{
			oob.UIOoblet( 1, true,false,false ).TryFreeze( false, null );
		}
		else if ( seen )
		{
			oob.UIOoblet( 1, false, false, false ).TryFreeze( true, GraphicsLibrary.Get().greyedOutOoblet_A_noStencil);
		}
		else
		{
			oob.UIOoblet( 1, false, false, false ).TryFreeze( true, GraphicsLibrary.Get().greyedOutOoblet_B_noStencil );
		}
		// True when the inventory holds at least one bulb seed matching this variant's species and
		// rarity.
		bool hasBulb = InventoryManager.I().playerInventory.GetFilteredItemList(ItemIsSeedForOoblet).Count >= 1;
		bool isPlanted = Statistics.I().CountTilesPlantedWithOoblet(oob.oobletType.species, oob.rarity) >= 1;

		// The label is drawn at half alpha until this variant is owned, then fully opaque.
		root.GetComponentInChildren<TMP_Text>().color = !ownedThis ? HelperMonkey.HexToColor_Alpha( 0x7867B1, .5f  ) : HelperMonkey.HexToColor_Alpha( 0x3BBE70,1 );
		root.Find("checkbox/check").gameObject.SetActive( ownedThis );
		// The rugnolia icon shows for an owned variant that has not been researched.
		root.Find("infoIcons/rugnolia").gameObject.SetActive( !researched & ownedThis);
		root.Find("infoIcons/planted").gameObject.SetActive( isPlanted);
		root.Find("infoIcons/seedFound").gameObject.SetActive(hasBulb);
	}

	/// <summary>
	/// Seed filter checked against cache. It returns false when cache is null, when the item is not
	/// a SeedItem, or when crop, species or rarity differ.
	/// </summary>
	static bool ItemIsSeedForOoblet(CollectableItem itm)
	{
		if ( cache == null )
		{
			return false;
		}
		SeedItem si = itm as SeedItem;
		if ( si == null )
		{
			return false;
		}
		if ( si.associatedCrop == WorldItemManager.CropTag.oobletBulb
		    && si.associatedOoblet == cache.oobletType.species
		    && si.oobletRarity == cache.rarity
			)
		{
			return true;
		}
		return false;
	}

	public void Refresh()
	{
		// Species-wide flags, unlike the per-rarity ownership in SetupVisOfOoblet.
		bool ownedThis = LoggedOoblet.OobletHasOwned( ooblet.oobletType.species );
		bool seen = LoggedOoblet.OobletWasSeen( ooblet.oobletType.species );
                
		// setup vis of each
		SetupVisOfOoblet( ooblet, seen, c_root );
		SetupVisOfOoblet( u_ooblet, seen, u_root );
		SetupVisOfOoblet( g_ooblet, seen, g_root );
		// The name is shown once the species is seen or owned, otherwise "?".
		oobletSpecies.SetText( seen | ownedThis ? ooblet.oobletType.visualName_obj : "?" );

		SetupGeneralInfo(generalInfoList, RenderGeneralInfo, ooblet);

		if ( seen )
		{
			// Kept in a field because RenderFavItem indexes into it for each row.
			likes = ooblet.oobletType.FavouriteFoods().AsFlatItemList();
			likesList.Reset();
			likesList.renderDelegate += RenderFavItem;
			likesList.FillList( likes.Count  );
		}
		likesList.transform.parent.gameObject.SetActive( seen );
	}

	public void RenderFavItem(int index, Transform root)
	{
		UI_OobletChallengePopup2.RenderFavItem_S(index, root, likes);
	}

	/// <summary>
	/// Rebuilds a list with one row per biome the species lives in, using the given render
	/// delegate.
	/// </summary>
	public static void SetupGeneralInfo(ListBehaviourHandler lbh, ListBehaviourHandler.ItemDelegate delgert, OobletStats ooblet)
	{
		lbh.Reset();
		lbh.renderDelegate += delgert;
		lbh.FillList(ooblet.oobletType.WhatBiomesAmIIn().Count);
	}

	List<CollectableItem> likes;
	public void RenderGeneralInfo(int index, Transform root)
	{
		RenderGeneralInfo(ooblet.oobletType, index,root);
	}

	/// <summary>
	/// Row index selects the biome. Its colour pair is looked up by the enum's int value, with A
	/// for the container background and B for the text.
	/// </summary>
	public static void RenderGeneralInfo(OobletSpeciesData oobletType, int index, Transform root)
	{
		List<Biome> biomes = oobletType.WhatBiomesAmIIn();
		root.Find("50").gameObject.SetActive(true);
		ContainedText ct = root.GetComponentInChildren<ContainedText>(false);
		NumberLibrary.ColourPairing cp = OobletLibrary.Get().biomeColors[(int)biomes[index]];
		string biomeName = SceneInfo.BiomeName(biomes[index]);
		ct.SetText(biomeName);
		ct.textComponent.color = cp.B;
		ct.container.GetComponent<Image>().color = cp.A;
	}

	/// <summary>
	/// Draws each variant into its hook every frame. All three must be set whenever ooblet is.
	/// </summary>
	void Update()
	{
		if ( ooblet == null )
		{
			return;
		}
		ooblet.UIOoblet( 1, false,false,false ).BeDrawn( oobletHook );
		u_ooblet.UIOoblet( 1, false,false,false ).BeDrawn( u_oobletHook );
		g_ooblet.UIOoblet( 1, false,false,false ).BeDrawn( g_oobletHook );
	}
}
