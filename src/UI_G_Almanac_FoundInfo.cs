/*
 * Shows the almanac detail panel for one collectable item in the found section. Render stores the
 * item, turns the panel on and calls Refresh. Refresh reads the collection count and ownership
 * from Statistics, then shows either the full view or a "?" name with a greyed mesh. FoundWhere
 * builds the "found in" text by testing the item against RandomizationHelperLibrary resource sets
 * and specific reference UUIDs. Hide turns the panel off and clears the item, and Refresh
 * dereferences the item with no null check, so it needs Render first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Rewired;
using Stats;

public class UI_G_Almanac_FoundInfo : MonoBehaviour
{
	public ContainedText oobletSpecies;
	/// <summary>
	/// Item currently displayed. Render sets it and Hide clears it to null.
	/// </summary>
	private CollectableItem item;
	public RenderUIMesh harvestMesh;
	/// <summary>
	/// Material for unowned items that have no replacement texture.
	/// </summary>
	public Material greyedOut;
	public ContainedText description;
	public ContainedText harvestCount;
	public TMP_Text foundIn;
	public GameObject foundAmt;


	public void Hide()
	{
		gameObject.SetActive(false);
		item = null;
	}

	private void Refresh()
	{
		// Times this specific forageable was collected. It feeds the "found:" line further down.
		int count = Statistics.I().GetCountOfAction( Stats.ActionType.forageableCollected_specific, -1, item );
		bool owned = Statistics.I().PlayerHasOwnedThis( item );
		// The description's container is visible only once the player has owned the item.
		description.transform.parent.gameObject.SetActive( owned );

		oobletSpecies.SetText( owned ? item.DisplayName(false) : "?" );

		// An unowned item with a replacement texture renders that texture with no material, so
		// greyedOut is not applied to it.
		if ( item.useReplacementTexture && !owned )
		{
			harvestMesh.Render( item.GetUIMesh( true ), null, item.replacementTexture );
		}
		else
		{
			// Traced: with a replacement texture this branch runs only when owned, giving a null
			// material plus the texture. Without one, owned gives biggerSwatch and unowned gives
			// greyedOut, both with a null texture.
			Material useMat = item.useReplacementTexture ? null : owned ? GraphicsLibrary.Get().biggerSwatch : greyedOut;
			Texture2D useTex = item.useReplacementTexture ? item.replacementTexture : null;
			harvestMesh.Render( item.GetUIMesh( true ), useMat, useTex );
		}
		
		string foundIN = FoundWhere( item );
		foundAmt.SetActive( owned );
		// An unowned item shows only the "?" name and the mesh. Its description, count and
		// location texts are not written.
		if ( !owned )
		{
			return;
		}

		description.SetText( item.GetDescription(true) );
		// owned is always true at this point, so the count line shows only when count > 0.
		harvestCount.gameObject.SetActive( owned && count > 0 );
		// The localized template gets the count in {0}. With the fallback and count 3 this gives
		// "found: " followed by 3 inside a colour tag.
		string total_foundAmtPrefix = TextObject.Create( "UI_General/foundAmtPrefix", "found: <color=#F5FF87>{0}</color>", "" ).ToString( count.ToString() );
		harvestCount.SetText( total_foundAmtPrefix );
		foundIn.text = TextObject.Create( "UI_General/foundInPrefix", "found in: <color=#FF6161>{0}</color>", "" ).ToString(foundIN);
	}

	/// <summary>
	/// Each check appends a location name, and one item can match several checks. A single scene
	/// name can be added more than once, which is why the list passes through ClearDuplicates
	/// before joining. Most entries use a SceneInfo visual name, while the ocean and pond entries
	/// use localized text instead.
	/// </summary>
	public string FoundWhere(CollectableItem item)
	{
		List<string> output = new List<string>();

		// These two sets use Contains. The later sets use ContainsIncludingProxy.
		if (RandomizationHelperLibrary.Get().resources_badgetownStandard.Contains(item)) { output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		if (RandomizationHelperLibrary.Get().resources_badgetownTrees.Contains(item)) { output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		// Items that belong to no resource set are matched by referenceUUID.
		if (item.referenceUUID == "ae71ad1177aa6ad43955213ebdf97e69"  //yummyflower
			|| item.referenceUUID == "d310b8be51bb7c4488f3b37a8e08f507" //bluewhackster
			|| item.referenceUUID == "fcc870f5e81f6204bb8f012bd4128426" //puffaplom
			|| item.referenceUUID == "4ddd89873b55fbd468f3af5ee29a2901"  //pinkflowerdusting
		) { output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		// This item adds two locations, Badgetown and the Badgetown wilds.
		if (item.referenceUUID == "0aeb9d3a37f04964198633c3cea10d3c"  //plopchid
		) { output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); output.Add(SceneInfo.Get(SceneTag.badgetownWilds).sceneVisualName_obj); }
		if (item.referenceUUID == "49ca7983b84fc7b46a1b1c044699932f")  //zillius leaves
		{ output.Add(SceneInfo.Get(SceneTag.badgetownWilds).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().resources_beachStuff.ContainsIncludingProxy( item ) ){ output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		
		if ( RandomizationHelperLibrary.Get().resources_rainplop.ContainsIncludingProxy( item ) ){ output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().resources_snowplop.ContainsIncludingProxy( item ) ) { output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }

		if ( RandomizationHelperLibrary.Get().resources_mamoonia.ContainsIncludingProxy( item )){ output.Add(SceneInfo.Get(SceneTag.mamoonia).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().resources_mamooniaCactus.ContainsIncludingProxy( item )){ output.Add(SceneInfo.Get(SceneTag.mamoonia).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().resources_nullwhere.ContainsIncludingProxy( item ) ){ output.Add(SceneInfo.Get(SceneTag.nullwhereTrail).sceneVisualName_obj); }

		if ( RandomizationHelperLibrary.Get().resources_nullwhere.ContainsIncludingProxy( item ) ){ output.Add(SceneInfo.Get(SceneTag.nullwhereTrail).sceneVisualName_obj); }
		if ( item.referenceUUID == "ed47d1be3f92e244f9ad09cb7c691d97" ){ output.Add( SceneInfo.Get(SceneTag.portForward).sceneVisualName_obj); }

		if (RandomizationHelperLibrary.Get().resources_pantsabearHill.ContainsIncludingProxy( item )){ output.Add(SceneInfo.Get(SceneTag.pantsabearHill).sceneVisualName_obj); }

		if ( item.referenceUUID == "8e15edaee793734448d8acefb6bd9ac4" ){ output.Add(SceneInfo.Get(SceneTag.tippytop).sceneVisualName_obj); }
		if ( item.referenceUUID == "3470bbec4cd83864d9055a8c4189939d" ){ output.Add(SceneInfo.Get(SceneTag.bungleMine).sceneVisualName_obj); }
		if ( item.referenceUUID == "fdb240eac1fd3bf408d26c109d700fab" ){ output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }
		if ( item.referenceUUID == "6bd482dd05a7f4e44a554b2de8c85850" ){ output.Add(SceneInfo.Get(SceneTag.newBadgetown_whitebox).sceneVisualName_obj); }

		// Bait sets map to fishing spots. The plain sets give the ocean text, the _portForward
		// sets give the portForward scene, and the _wildlands sets give the pond text.
		if ( RandomizationHelperLibrary.Get().lowQualityBait.ContainsIncludingProxy( item )  ){ output.Add( TextObject.Create( "sceneInfo/badgetownOcean", "Badgetown Ocean", "" ).ToString() ); }
		if ( RandomizationHelperLibrary.Get().highQualityBait.ContainsIncludingProxy( item )  ){ output.Add( TextObject.Create( "sceneInfo/badgetownOcean", "Badgetown Ocean", "" ).ToString() ); }
		if ( RandomizationHelperLibrary.Get().superBait.ContainsIncludingProxy( item )  ) {  output.Add( TextObject.Create( "sceneInfo/badgetownOcean", "Badgetown Ocean", "" ).ToString() ); }

		if ( RandomizationHelperLibrary.Get().lowQualityBait_portForward.ContainsIncludingProxy( item )  ){ output.Add( SceneInfo.Get(SceneTag.portForward).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().highQualityBait_portForward.ContainsIncludingProxy( item )  ){ output.Add( SceneInfo.Get(SceneTag.portForward).sceneVisualName_obj); }
		if ( RandomizationHelperLibrary.Get().superBait_portForward.ContainsIncludingProxy( item )  ) {  output.Add( SceneInfo.Get(SceneTag.portForward).sceneVisualName_obj); }

		if ( RandomizationHelperLibrary.Get().lowQualityBait_wildlands.ContainsIncludingProxy( item )  ){ output.Add( TextObject.Create( "sceneInfo/wildlandsPond", "Wildlands Pond", "" ).ToString() ); }
		if ( RandomizationHelperLibrary.Get().highQualityBait_wildlands.ContainsIncludingProxy( item ) ){ output.Add( TextObject.Create( "sceneInfo/wildlandsPond", "Wildlands Pond", "" ).ToString() ); }
		if ( RandomizationHelperLibrary.Get().superBait_wildlands.ContainsIncludingProxy( item ) ) {  output.Add( TextObject.Create( "sceneInfo/wildlandsPond", "Wildlands Pond", "" ).ToString() ); }

		// Example: an item in both resources_badgetownStandard and resources_beachStuff adds the
		// same Badgetown name twice, which is cleared to one here.
		output = HelperMonkey.ClearDuplicates( output );
		// Joins the names with ", " between entries only. ["A","B"] gives "A, B", one entry gives
		// just that name, and no matches give "".
		string full = "";
		for ( int i = 0; i < output.Count; i++ )
		{
			full += output[i];
			if ( i != output.Count - 1 )
			{
				full += ", ";
			}
		}
		return full;
	}

	/// <summary>
	/// item is assigned before Refresh runs, because Refresh reads it throughout.
	/// </summary>
	public void Render(CollectableItem collectableItem )
	{
		item = collectableItem;
		gameObject.SetActive( true );
		Refresh();
	}
}
