/*
 * Items created at runtime from a template string and an int array. The ID
 * "runtime_<template>_<v0>_<v1>…" encodes that data, so Generate can parse it back. Two parallel
 * static lists form a registry, so a known ID returns the same instance. Only template "gg" is
 * recognized, with variationData holding size, species and rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeItem : CollectableItem
{
	public string runtimeTemplate;

	public int[] variationData;

	/// <summary>
	/// The two lists are parallel: index i in the ID list belongs to item i. Init is the only place
	/// that appends to them.
	/// </summary>
	private static List<string> existingRuntimeItems_IDs;

	private static List<RuntimeItem> existingRuntimeItems;

	internal static RuntimeItem Generate_Glimmmy(string template, int size, int species, int rarity)
	{
		// Generate_Basic does not register the item. Init adds the tags and records it in the
		// registry.
		RuntimeItem runtimeItem = Generate_Basic(template, new int[3] { size, species, rarity });
		runtimeItem.Init();
		return runtimeItem;
	}

	internal static RuntimeItem Generate_Basic(string template, int[] variationData)
	{
		RuntimeItem runtimeItem = ScriptableObject.CreateInstance<RuntimeItem>();
		// Fields are filled with empty or default objects so the runtime item has no null
		// collections, and holdPoseIndex is set to -1.
		runtimeItem.holdableItemProperties = new HoldableItemProperties();
		runtimeItem.holdableItemProperties.holdPoseIndex = -1;
		runtimeItem.tags = new ItemTag[0];
		runtimeItem.wildMeshes = new Mesh[0];
		runtimeItem.handyProperties = new HandyProperties();
		runtimeItem.sellTypes = new List<MerchantData.MerchantSellType>();
		runtimeItem.runtimeTemplate = template;
		runtimeItem.variationData = variationData;
		// Template "gg" with data [2,5,1] gives "runtime_gg_2_5_1", which is also used as the
		// asset name.
		runtimeItem.referenceUUID = DataToID(template, variationData);
		runtimeItem.name = runtimeItem.referenceUUID;
		return runtimeItem;
	}

	public override GameObject GetSurfaceObject()
	{
		string template = runtimeTemplate;
		if (template == "gg")
		{
			return Snowglobe.GenerateFromRuntimeItem(this).gameObject;
		}
		return base.GetSurfaceObject();
	}

	public override Transform DrawOnSurface(bool inUI, int rot, int index, float overrideScale = 0f, bool findBase = true)
	{
		float scale = 1f;
		try
		{
			// Any exception from the preset lookup, such as a short variationData, leaves the
			// scale at 1.
			scale = GlimmyGlobeLibrary.GetPreset(Glimmy_Ooblet(), variationData[0]).scaleOnSurface;
		}
		catch
		{
			scale = 1f;
		}
		Transform drawn = base.DrawOnSurface(inUI, rot, index, scale, findBase: false);
		if (inUI)
		{
			// Layer 5 is Unity's built-in UI layer.
			HelperMonkey.SetLayer(drawn.gameObject, 5);
		}
		return drawn;
	}

	internal static RuntimeItem Generate(string id)
	{
		// The registry is used only when both lists exist and have equal length.
		if (existingRuntimeItems != null && existingRuntimeItems_IDs != null && existingRuntimeItems.Count == existingRuntimeItems_IDs.Count)
		{
			int index = existingRuntimeItems_IDs.IndexOf(id);
			if (index != -1)
			{
				return existingRuntimeItems[index];
			}
		}
		// "runtime_gg_2_5_1" splits into parts[1] "gg" and then size 2, species 5 and rarity 1.
		// Missing or non-numeric parts are caught, reported, and give null. Any other template
		// also gives null.
		string[] parts = id.Split('_');
		string template = parts[1];
		if (template == "gg")
		{
			try
			{
				return Generate_Glimmmy(template, int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]));
			}
			catch
			{
				OobletsExceptionDisplayer.OobletsException("err glimmy", null);
				return null;
			}
		}
		return null;
	}

	public static string DataToID(string template, int[] varDat)
	{
		string id = "runtime_" + template;
		for (int i = 0; i < varDat.Length; i++)
		{
			id += "_";
			id += varDat[i];
		}
		return id;
	}

	public void Init()
	{
		string template = runtimeTemplate;
		// Registration below happens for every template. Only "gg" also receives shelvable and
		// glimmy globe tags and the trinket category.
		if (template == "gg")
		{
			tags = new ItemTag[2]
			{
				ItemTag.canBeShelved,
				ItemTag.glimmyGlobe
			};
			overallTag = OverallTag.trinket;
		}
		if (existingRuntimeItems == null)
		{
			existingRuntimeItems = new List<RuntimeItem>();
		}
		if (existingRuntimeItems_IDs == null)
		{
			existingRuntimeItems_IDs = new List<string>();
		}
		existingRuntimeItems.Add(this);
		existingRuntimeItems_IDs.Add(referenceUUID);
	}

	public override Mesh GetMesh(int itemVariation = 0)
	{
		// Every runtime item uses variation 0 of the library's oobsidian mesh.
		return ItemLibrary.Get().oobsidian.GetMesh(0);
	}

	public override Sprite Sprite => GlimmyGlobeLibrary.Get().GetSprite(Glimmy_Ooblet(), Glimmy_Rarity(), variationData[0]);

	public override string DisplayName(bool plural = false)
	{
		switch (Glimmy_Rarity())
		{
		case OobletSpeciesData.SpeciesVariation.Rarity.common:
			return TextObject.Create("oobletsItem/commonGlimmyEnclosure", "common {0} Glimmyglobe").ToString(OobletSpeciesData.Get(Glimmy_Ooblet()).visualName_obj);
		case OobletSpeciesData.SpeciesVariation.Rarity.gleamy:
			return TextObject.Create("oobletsItem/gleamyGlimmyEnclosure", "gleamy {0} Glimmyglobe").ToString(OobletSpeciesData.Get(Glimmy_Ooblet()).visualName_obj);
		case OobletSpeciesData.SpeciesVariation.Rarity.unusual:
			return TextObject.Create("oobletsItem/unusualGlimmyEnclosure", "unusual {0} Glimmyglobe").ToString(OobletSpeciesData.Get(Glimmy_Ooblet()).visualName_obj);
		default:
			return base.DisplayName();
		}
	}

	public OobletSpecies Glimmy_Ooblet()
	{
		// Index 1 is the species and index 2 the rarity. Index 0 is the size used for presets and
		// sprites.
		return (OobletSpecies)variationData[1];
	}

	public OobletSpeciesData.SpeciesVariation.Rarity Glimmy_Rarity()
	{
		return (OobletSpeciesData.SpeciesVariation.Rarity)variationData[2];
	}

	public override string GetDescription(bool appendDetails = true)
	{
		return "";
	}
}
