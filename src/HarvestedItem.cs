/*
 * Harvested crop items that carry energy and ego values, an extra consume effect and a treabie
 * shrine effect. For player-edible items, the description adds highlighted energy text and, where
 * it applies, run-speed text. The Oobnet price is three times the base price. Wild quantity, the
 * consume side effect and world sizing are chosen by matching specific referenceUUID values. The
 * nested PlayerEffect is a saveable record whose null state comes from the isNotNull flag.
 */
using System;
using UnityEngine;

public class HarvestedItem : CollectableItem
{
	[Serializable]
	public class PlayerEffect : SaveableClass
	{
		public float value;

		public int duration;

		/// <summary>
		/// A new PlayerEffect has isNotNull false, so IsNull reports true until the flag is set.
		/// </summary>
		public bool isNotNull;

		public int savedIndex { get; set; }

		public bool isSaved { get; set; }

		public bool isImportantInstance => true;

		/// <summary>
		/// Saving passes this instance to a new OobSave.HarvestedItemPlayerEffect_Save.
		/// </summary>
		public void Save(OobSave.NewSaveManager saveManager)
		{
			new OobSave.HarvestedItemPlayerEffect_Save().Save(saveManager, this);
		}

		public bool IsNull()
		{
			return !isNotNull;
		}
	}

	public enum ItemConsumeEffect
	{
		none,
		unused1,
		unused2,
		incRunSpeed,
		incSprintDuration,
		decEnergyDrain,
		unused000,
		unused3,
		unused4,
		unuuuused,
		unused888,
		groggy,
		sleepyTea
	}

	/// <summary>
	/// TreabieDesc casts this value to an index into treabieShrineDesc, so the enum order must
	/// match that array's order.
	/// </summary>
	public enum TreabieShrineEffect
	{
		normal,
		mamoonia,
		portforward,
		elswair,
		nullwhere,
		uncommon,
		gleamy
	}

	public WorldItemManager.CropTag associatedCrop2;

	public ItemConsumeEffect additionalConsumeEffect;

	public int additionalConsumeValue;

	public int additionalConsumeDuration;

	public int playerEnergyInc;

	public int oobletEgoInc;

	public TreabieShrineEffect treabieShrineEffect;

	public int PlayerEnergyInc => playerEnergyInc;

	public string TreabieDesc()
	{
		return TextLibrary.Get().treabieShrineDesc[(int)treabieShrineEffect];
	}

	public override int OobnetPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
	{
		// The base price is tripled. For example, a base of 20 gives 60.
		return base.OobnetPrice(discounted, wantedCurrency) * 3;
	}

	public override string GetDescription(bool appendDetails = true)
	{
		string description = base.GetDescription();
		string details = "";
		if (appendDetails)
		{
			// Only playerEat items get energy text. The run-speed sentence is checked only inside
			// this branch, so it never appears on items that aren't edible.
			if (IsTaggedAs(ItemTag.playerEat))
			{
				string energyText = PlayerEnergyInc.ToString();
				energyText = GraphicsLibrary.Get().HighlightRichText(energyText, "#27A9CF");
				details += TextObject.Create("UI_General/energyDesc", "Contains {0} energy.").ToString(energyText);
				if (additionalConsumeEffect == ItemConsumeEffect.incRunSpeed)
				{
					string speedText = additionalConsumeValue.ToString();
					speedText = GraphicsLibrary.Get().HighlightRichText(speedText, "#27A9CF");
					// A single space separates the energy sentence from the run-speed sentence.
					if (details != "")
					{
						details += " ";
					}
					details += runDesc.ToString(speedText);
				}
			}
			// Details go on a new line only when there are any. Other items return the base
			// description unchanged.
			if (!string.IsNullOrEmpty(details))
			{
				description = description + "\n" + details;
			}
		}
		return description;
	}

	public bool HasEffectOnOobletOtherThanEgoInc()
	{
		return false;
	}

	public override int WildQuantity()
	{
		// Two UUIDs give fixed counts of 3 and 4. Random.Range with ints excludes the upper bound,
		// so one UUID picks evenly among 1, 2, 3 and 5 and another among 1 to 3. All other items
		// give 1.
		switch (referenceUUID)
		{
		case "49ca7983b84fc7b46a1b1c044699932f":
			return 3;
		case "fda4bfbb77aa6e5438aeaaac03610150":
			return 4;
		case "05471ea45c7b376429812dfb1fb44801":
			return new int[4] { 1, 2, 3, 5 }[UnityEngine.Random.Range(0, 4)];
		case "3eafaad775e64be4588deee163ba3e93":
			return new int[3] { 1, 2, 3 }[UnityEngine.Random.Range(0, 3)];
		default:
			return 1;
		}
	}

	public override void Consumed()
	{
		// Only this one UUID has a consume effect. Every other item returns at once.
		if (!(referenceUUID == "817aef89e46e8d7459db071c9d8b9cf3"))
		{
			return;
		}
		string yellow = GraphicsLibrary.Get().HighlightRichText_Yellow(DisplayName());
		// The yellow-highlighted display name replaces the [name] placeholder before the dialog is
		// shown.
		ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText("[name] has made you very sleepy, you can now sleep in your bed until tomorrow morning.".Replace("[name]", yellow));
		ManagerSingleton<Patoots.PatootManager>.I().ActionOcurred(Patoots.PatootAction.drankTea, 1);
		// For every ManMadeEntity in the scene, HaveToSleepInBed is given time-to-live 1 and
		// strength 1. InflictedStamina is set to strength 1, while MusicPlaying and OobAFK are set
		// to 0. Each of these three is skipped when GetOrRefreshEffect returns a null effect.
		foreach (ManMadeEntity manMadeEntity in FindObjectsOfType<ManMadeEntity>())
		{
			Effect effect = manMadeEntity.effectManager.GetOrRefreshEffect(EffectType.HaveToSleepInBed);
			effect.UpdateTimeToLive(1);
			effect.UpdateStrength(1f);
			effect = manMadeEntity.effectManager.GetOrRefreshEffect(EffectType.InflictedStamina);
			if (!effect.isNull)
			{
				effect.UpdateStrength(1f);
			}
			effect = manMadeEntity.effectManager.GetOrRefreshEffect(EffectType.MusicPlaying);
			if (!effect.isNull)
			{
				effect.UpdateStrength(0f);
			}
			effect = manMadeEntity.effectManager.GetOrRefreshEffect(EffectType.OobAFK);
			if (!effect.isNull)
			{
				effect.UpdateStrength(0f);
			}
		}
	}

	public override void SetWorldSize(MeshRenderer meshRenderer)
	{
		// This UUID resets scale to one and clears rotation instead of using the base sizing.
		if (referenceUUID == "fda4bfbb77aa6e5438aeaaac03610150")
		{
			meshRenderer.transform.localScale = Vector3.one;
			meshRenderer.transform.localRotation = Quaternion.identity;
		}
		else
		{
			base.SetWorldSize(meshRenderer);
		}
	}
}
