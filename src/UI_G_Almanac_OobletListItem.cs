/*
 * Renders one species row in the ooblet list. Refresh takes the species' first preview variant and
 * freezes it with a stenciled grey material unless the species has been owned. The seen and unseen
 * states use different materials. It also tints the background with the first biome's colour.
 * Update then draws the model each frame, or hides it while the owning panel closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_G_Almanac_OobletListItem : MonoBehaviour
{
	public Transform oobHook;
	private OobletStats ooblet;
	public SimpleScroller2 scroller;
	public UI_Panel panelIBelongTo;
	public Image bgColorImage;
	private bool ready;
	private Stats.LoggedOoblet loggedOob;

	public void Refresh(OobletSpecies oob)
	{
		// Only variant 0 represents the species in the list.
		ooblet = OobletLibrary.Get().GetOobletType( oob ).GetVariationPreviewHelpers()[0];

		loggedOob = Stats.Statistics.I().GetLoggedOoblet( oob, false );
		bool ownedAny = Stats.LoggedOoblet.OobletHasOwned( ooblet.oobletType.species );
		bool seen = Stats.LoggedOoblet.OobletWasSeen( ooblet.oobletType.species );
		if ( ownedAny )
		{
			ooblet.UIOoblet( 0, false, true,false ).TryFreeze( false, null );
		}
		else if ( seen )
		{
			ooblet.UIOoblet( 0, false, true,false ).TryFreeze( true, GraphicsLibrary.Get().greyedOutOoblet_C_stencil);
		}
		else
		{
			ooblet.UIOoblet( 0, false, true,false ).TryFreeze( true, GraphicsLibrary.Get().greyedOutOoblet_D_stencil);
		}
		
		// Uses the first biome, the same one GetBiomeValue sorts by.
		Biome um = OobletLibrary.Get().GetOobletType( oob ).WhatBiomesAmIIn()[0];
		NumberLibrary.ColourPairing c = OobletLibrary.Get().biomeColors[(int)um];
		bgColorImage.color = c.A;
	}

	public void Update()
	{
		// Nothing is drawn until both Refresh and the panel reference have been set.
		if ( ooblet == null )
		{
			return;
		}

		if ( panelIBelongTo == null )
		{
			return;
		}
		if ( panelIBelongTo.closing )
		{
			ooblet.UIOoblet( 0, false, true,false ).BeHidden();
		}
		else
		{
			ooblet.UIOoblet( 0, false, true,false ).BeDrawn( oobHook );
		}
	}

	private bool OnScreen()
	{
		// True only when IsOutsideBounds, given a 50 margin, returns -1.
		return scroller.IsOutsideBounds( transform as RectTransform, 50 ) == -1;
	}

}
