/*
 * Seed items. Buy prices are fixed at 100, or 50 when discounted, and the merchant price is 50.
 * Ooblet-bulb seeds get a generic description and a rarity-prefixed species name. Crop seeds
 * describe the harvested crop without details, followed by a highlighted grow time.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeedItem : CollectableItem
{
	public WorldItemManager.CropTag associatedCrop;

	public OobletSpecies associatedOoblet;

	public OobletSpeciesData.SpeciesVariation.Rarity oobletRarity;

	public override int BuyPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
	{
		return Price(discounted ? 50 : 100, wantedCurrency);
	}

	public override int MerchantPrice(PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
	{
		return Price(50, wantedCurrency);
	}

	public override string GetDescription(bool appendDetails = true)
	{
		// Only oobletBulb seeds use the generic text. All other crops go through SeedHelperDesc.
		return associatedCrop == WorldItemManager.CropTag.oobletBulb ? ((string)TextObject.Create("oobletsItem/genericOobletSeedDescription", "Plant me to grow a new friend!")) : SeedHelperDesc();
	}

	public override string DisplayName(bool plural = false)
	{
		if (associatedCrop == WorldItemManager.CropTag.oobletBulb)
		{
			return oobletRarity switch
			{
				OobletSpeciesData.SpeciesVariation.Rarity.common => TextObject.Create("oobletsItem/commonOobletSeed", "Common {0} Seed").ToString(OobletSpeciesData.Get(associatedOoblet).visualName_obj), 
				OobletSpeciesData.SpeciesVariation.Rarity.gleamy => TextObject.Create("oobletsItem/gleamyOobletSeed", "Gleamy {0} Seed").ToString(OobletSpeciesData.Get(associatedOoblet).visualName_obj), 
				OobletSpeciesData.SpeciesVariation.Rarity.unusual => TextObject.Create("oobletsItem/unusualOobletSeed", "Unusual {0} Seed").ToString(OobletSpeciesData.Get(associatedOoblet).visualName_obj), 
				_ => base.DisplayName(), 
			};
		}
		return base.DisplayName();
	}

	public string SeedHelperDesc()
	{
		// The lookup runs seed → CropData → HarvestedItem. A missing link at either step returns
		// "err".
		CropData cropForSeed = FarmingLibrary.Get().GetCropForSeed(this);
		if (cropForSeed != null)
		{
			HarvestedItem cropItem = FullItemLibrary.Get().GetCropItem(cropForSeed.cropTag);
			if (cropItem != null)
			{
				return cropItem.GetDescription(appendDetails: false) + " " + UI_SimpleItemDescriber.seedItemGrowTime.ToString(GrowTimeString(richText: true));
			}
		}
		return "err";
	}

	public string GrowTimeString(bool richText = false)
	{
		SeedItem seedItem = AsSeed();
		if (seedItem == null)
		{
			return "err";
		}
		// Grow time depends on oobletRarity. With richText, the number is wrapped in the same
		// green color tag used for container sizes.
		string text = NumberLibrary.PrettyFloat(FarmingLibrary.Get().GetCropForSeed(seedItem).GrowTimeInDays(oobletRarity), true);
		if (!richText)
		{
			return text;
		}
		return "<color=#76b532>" + text + "</color>";
	}
}
