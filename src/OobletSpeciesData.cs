/*
 * Describes one ooblet species and builds game objects from it. Both spawn paths, SpawnOoblet for
 * the world and SpawnUIMoblet for menus, go through MakeOobletAsset. It instantiates the variation
 * chosen by the stats' rarity, runs the caller's callback, places accessory visuals and then sets
 * a uniform scale from GetLevelScale, while MakeOobletShiny adds the gleamy effects. Biome
 * membership and friendships are not stored but worked out from OobletLibrary's biome lists on
 * each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UIManager;

public class OobletSpeciesData : ReferenceableObject
{
	public OobletSpecies species;
	public OobletTier tier;
	public ItemLibrary.ItemAndAmountGroup favouriteFoods;
	public string notes;

    public OobletRarity rarity;
    public string visualName;
    /// <summary>
    /// Each read creates a TextObject keyed by the species name, with visualName passed along, and
    /// returns its string.
    /// </summary>
    public string visualName_obj { get { return TextObject.Create("oobletSpeciesData/visualName_" + species.ToString(), visualName).ToString(); } }
    
    public enum RigType { stubbyBoy, longLeg, quadStack }
    public RigType rigType;

    /// <summary>
    /// The variations array is indexed by (int)Rarity: 0 is common, 1 unusual and 2 gleamy, an
    /// order that MakeOobletAsset and GetLevelScale rely on.
    /// </summary>
    [Serializable] public class SpeciesVariation
	{
		public GameObject prefab;
		public GameObject prefab_runtimeAnim;
		public int researchValue;
		public string variationName;
        public enum Rarity { common, unusual ,gleamy }
        public Rarity rarity;
		public float unscaledHeight;

		public Mesh[] bodyMeshes;
		public bool secret;
		/// <summary>
		/// Secret variations borrow shrumbo's first-variation meshes.
		/// </summary>
		public Mesh[] BodyMeshes()
		{
			if (secret)
			{
				return OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).variations[0].bodyMeshes;
			}
			return bodyMeshes;
		}

        public GameObject Prefab() {
           
            if (prefab_runtimeAnim == null)
            {
                return prefab;
            }
            return prefab_runtimeAnim; 
        }
	}

	public SpeciesVariation[] variations;

    [Serializable] public class OobletLevelUnlock
    {
        public int xpRequiredToUnlock;
        public int maxHP;
    }

    [Serializable]
    public class SpeciesUIScaleAndOffset
    {
        public float scale;
        public Vector2 anchoredPosition;
    }

    /// <summary>
    /// With nothing set, each call builds a new group of one quib crop with amount 1.
    /// </summary>
    public ItemLibrary.ItemAndAmountGroup FavouriteFoods()
	{
		if (favouriteFoods == null || favouriteFoods.IsEmpty())
			return new ItemLibrary.ItemAndAmountGroup().BuildFrom( new CollectableItem[] { FullItemLibrary.Get().GetCropItem(WorldItemManager.CropTag.quib) }, new int[] { 1 });
		return favouriteFoods;
		
	}

    public string[] temp_navMeshAgentDataAsJSON;
	public float followBaby_walkSpeed;
	public float followBaby_animatorMultiplier;
	
    [Serializable]
	public class HerdingPreferences
	{
		public float animatorMultiplier;
        public float fleeSpeed, trotSpeed, runSpeed;
		public float fleeFromProximity, trotDistance, runDistance;
        public enum HerdingBehaviourType { timid, neutral, aggressive }
        public HerdingBehaviourType herdingBehaviourType;
	}
	
    public HerdingPreferences herdingPreferences;


    public bool secretOoblet, noHands, noLegs;
	public int baseHP;


	public static OobletSpeciesData Get(OobletSpecies sp)
	{
		return OobletLibrary.Get().allCreatures[(int)sp];
    }

    /* UI
	 */

    public Sprite sprite;
	public Material UIOverrideMat;
	private Material runtimeUIOverrideMat;

    public OobletStats[] defaultStats;
    public BattleMoveSet idealMoveSet;


    public UIManager.SpritePosition battlePortrait;
	
	/* physical properties
	*/
	[Serializable]
	public class ColliderBounds
	{
		public Vector3 center;
		public float radius, height;
		public void CopyTo(CapsuleCollider c)
		{
			c.center = center;
			c.radius = radius;
			c.height = height;
		}
	}
	public ColliderBounds colliderBounds;
	public float scaleMultiplierInUI;

	public SeedItem seed;
	public SeedItem gleamySeed;
	public SeedItem unusualSeed;

	public FaceRoutine neutralFace;
	public FaceRoutine perturbedFace;
	public FaceRoutine happyFace;
	

	/// <summary>
	/// Other appropriate species with the same tier whose first biome matches this species' first
	/// biome. Since species in no biome list fall back to undefined, two such species of one tier
	/// count as friends.
	/// </summary>
	public List<OobletSpecies> Friends
	{
		get
		{
			List<OobletSpecies> friends = new List<OobletSpecies>();
			List<OobletSpecies> allOoblets = OobletLibrary.Get().AppropriateOoblets();
			for (int i = 0; i < allOoblets.Count; i++)
			{
				if (allOoblets[i] == species) continue;
				List<Biome> b = Get(allOoblets[i]).WhatBiomesAmIIn();
				if (b.Count == 0) continue;
				if(WhatBiomesAmIIn().Count > 0)
				{
					if (b[0] == WhatBiomesAmIIn()[0])
					{
						OobletTier otherTier = Get(allOoblets[i]).tier;
						if (otherTier == tier) friends.Add(allOoblets[i]);
					}
				}
				
			}
			return friends;
		}
	}

	[NonSerialized]
	private List<Biome> biomes_cached;
	/// <summary>
	/// Rebuilt on each call: every Biome value except forceSpecificSpecies is checked against its
	/// static species list, matches are added in enum order, and undefined alone is returned if
	/// none match.
	/// </summary>
	public List<Biome> WhatBiomesAmIIn()
	{
		biomes_cached = null;
        if (biomes_cached != null) return biomes_cached;
        biomes_cached = new List<Biome>();
		
		int numBiomes = System.Enum.GetNames(typeof(Biome)).Length;
		for (int i = 0; i < numBiomes; i++)
		{
			bool inThisBiome = false;
			Biome b = (Biome)i;
			if (b == Biome.forceSpecificSpecies) continue;
			foreach (var item in OobletLibrary.Get().GetSpeciesForThisBiome(b))
			{
				if (item == species)
				{
					inThisBiome = true;
					break;
				}
			}
			if (inThisBiome) biomes_cached.Add(b);
		}
		if (biomes_cached.Count == 0) biomes_cached.Add(Biome.undefined);
		return biomes_cached;
	}

	public string cardsStatus = "";

	public BattleMoveSet ClonedMovesetForLevel(int level, bool doUpgradeSomeCards = false)
	{
		return BattleMoveSet.ClonedMoveset_Simple(idealMoveSet, level);
	}

	/// <summary>
	/// Appends s unless the localized name already ends in a lowercase s; an uppercase final S
	/// still gets one. The name must not be empty.
	/// </summary>
	public string PluralName()
	{
		if (visualName_obj[visualName_obj.Length - 1] == "s"[0])
		{
			return visualName_obj;
		}
		else return visualName_obj + "s";

	}

    /// <summary>
    /// Returns the entry one past currentLevel, passing the last entry, 2500, to
    /// HelperMonkey.SafeFetch as the fallback. For example, level 2 gives 250.
    /// </summary>
    public int XPTargetForNextMobletLevel(int currentLevel)
    {
        int[] levels = XPs();
        int jackpot = levels[levels.Length - 1];
        return HelperMonkey.SafeFetch(currentLevel + 1, levels, jackpot);
    }

	/// <summary>
	/// Eleven entries for levels 0 through 10, built anew on each call.
	/// </summary>
	public int[] XPs()
	{
		return new int[] { 0, 1, 100, 250, 500, 850, 1200, 1500, 1800, 2100, 2500 };
	}

    /// <summary>
    /// Caps xpToEarn at the sum of the entries after currentLevel minus currentXp. For example,
    /// level 8 with currentXp 300 gives 2100 + 2500 - 300 = 4300; level 10 or more earns nothing.
    /// </summary>
    public int ClampEarnableXP(int currentLevel, int xpToEarn, int currentXp)
    {
        if (currentLevel >= 10) return 0;// at max level already?
        int max = 0;
        for (int i = currentLevel + 1; i < XPs().Length; i++)
        {
            max += XPs()[i];
        }
        max -= currentXp;
        if (xpToEarn >= max) return max;
        return xpToEarn;
    }

    /// <summary>
    /// Uses index 0 whenever HelperMonkey.OutOfRange reports var as out of range for variations.
    /// </summary>
    public SpeciesVariation SafeRangeVariation(int var)
    {
        return variations[HelperMonkey.OutOfRange(var, variations.Length) ? 0 : var];
    }

    /// <summary>
    /// Computes level factor x variation prefab's x scale x levelScaleMultiplier x
    /// EmbiggenedToMultiplier. Levels past the table use its last entry, so with ten entries level
    /// 14 uses levelScales[9]. Only the x scale is read, and MakeOobletAsset applies the result on
    /// all axes.
    /// </summary>
    public float GetLevelScale(OobletStats stats)
    {
        int lvl = stats.level;
        float sizeMult_base = 0;
        float[] scales = OobletLibrary.Get().levelScales;

        if (lvl > scales.Length - 1)
            sizeMult_base = scales[scales.Length - 1];
        else sizeMult_base = scales[lvl];
        float others = stats.EmbiggenedToMultiplier();

        return sizeMult_base * variations[(int)stats.rarity].Prefab().transform.localScale.x * OobletLibrary.Get().levelScaleMultiplier * others;
    }
	

    public float groundHideAmount;
    [TextArea(2, 4)]
    public string infoAboutOoblet2;
    public string infoAboutOoblet_obj { get { return TextObject.Create("oobletSpeciesData/infoAboutOoblet_" + species.ToString(), infoAboutOoblet2).ToString(); } }

    /// <summary>
    /// Not serialized; filled lazily and rebuilt only when null or empty.
    /// </summary>
    [NonSerialized]
    public OobletStats[] variationPreviewHelpers;
    /// <summary>
    /// Holds one instantiated copy of the first default stats per variation, with rarity set to its
    /// index, so helper i previews variation i.
    /// </summary>
    public OobletStats[] GetVariationPreviewHelpers()
    {
        if (variationPreviewHelpers == null || variationPreviewHelpers.Length == 0)
        {
            variationPreviewHelpers = new OobletStats[this.variations.Length];
            for (int i = 0; i < variationPreviewHelpers.Length; i++)
            {
                variationPreviewHelpers[i] = UnityEngine.Object.Instantiate(defaultStats[0]);
                variationPreviewHelpers[i].rarity = (SpeciesVariation.Rarity)i;
            }
        }
        return variationPreviewHelpers;
    }

    public OobletSpeciesJointOffsets animationOffsets;
    /// <summary>
    /// The callback runs inside MakeOobletAsset, before accessories and scale, and is what assigns
    /// ret; RenderOnUILayer below depends on it having run.
    /// </summary>
    public UIOoblet SpawnUIMoblet(OobletStats m, bool renderAsGleamyIfApplicable, bool allowParticles)
    {
        UIOoblet ret = null;

        Action<GameObject> createAction = (go) =>
        {
            OobletController oController = go.GetComponent<OobletController>();
            oController.stats = m;
            // Destroy takes effect at the end of the frame, so the stats and idle set just before
            // still reach a live controller.
            oController.OverrideIdle(OobletLibrary.Get().standardIdles[1], 1);
            GameObject.Destroy(oController);

            if (!allowParticles)
            {
                var allPartyCles = go.GetComponentsInChildren<ParticleSystem>();
                foreach (var item in allPartyCles)
                {
                    GameObject.Destroy(item);
                }
            }

            // This runs before the UIOverrideMat swap, so on layers 0 and 13 the override material
            // replaces the shiny swatch too.
            if (m.AmGleamy() && renderAsGleamyIfApplicable)
            {
                MakeOobletShiny(go, true);
            }

            GameObject.Destroy(go.GetComponent<UnityEngine.AI.NavMeshAgent>());

            Animator anim = go.GetComponentInChildren<Animator>();
            anim.SetBool("moving", false);
            // Unscaled time keeps the menu ooblet animating while the game's time scale is paused.
            anim.updateMode = AnimatorUpdateMode.UnscaledTime;
            anim.SetFloat("cycleOffset", UnityEngine.Random.Range(0f, 1f));

            // The UIOoblet goes on a new holder named uiMoblet, with the ooblet as a child at its
            // origin.
            Transform holder = new GameObject().transform;
            holder.gameObject.name = "uiMoblet";

            go.transform.parent = holder;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;

            ret = holder.gameObject.AddComponent<UIOoblet>();

            if (UIOverrideMat != null)
            {
                // A fresh copy of UIOverrideMat is made per spawn and overwrites
                // runtimeUIOverrideMat; particle renderers and renderers on other layers keep
                // their materials.
                runtimeUIOverrideMat = new UnityEngine.Material(UIOverrideMat);
                Renderer[] meshesToReplaceMaterials = holder.gameObject.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < meshesToReplaceMaterials.Length; i++)
                {
                    if (meshesToReplaceMaterials[i] is ParticleSystemRenderer)
                        continue;
                    if (meshesToReplaceMaterials[i].gameObject.layer == 0
                         || meshesToReplaceMaterials[i].gameObject.layer == 13)
                        meshesToReplaceMaterials[i].sharedMaterial = runtimeUIOverrideMat;
                }
            }
            ret.Init(go, m);
        };



        var before = MakeOobletAsset(m, Vector3.zero, Quaternion.identity, createAction);
        ret.RenderOnUILayer();
        return ret;
    }

    /// <summary>
    /// Returns null with a warning for stats not yet instanced. The setup is appended to the
    /// caller's callback, so the caller's code runs first; then oobletInWorld is set and the
    /// controller initialised, if the prefab has one.
    /// </summary>
    public GameObject SpawnOoblet(OobletStats o, Vector3 position, Quaternion rotation, Action<GameObject> afterInstanitateCallback = null)
    {
        if (!o.hasBeenInstanced)
        {
            Debug.LogWarning("you didn't instantiate the mobletsstats first dum dum");
            return null;
        }
        afterInstanitateCallback += (go) =>
        {
            if (go.TryGetComponent<OobletController>(out OobletController oobletController))
            {
                o.oobletInWorld = go;
                oobletController.Init(o);
            }
        };

        GameObject variationPrefab = MakeOobletAsset(o, position, rotation, afterInstanitateCallback);

        // Applied after MakeOobletAsset, so the material swap also covers anything
        // PlaceAccessoryVisuals put under the ooblet.
        if (o.AmGleamy())
        {
            MakeOobletShiny(variationPrefab);
        }
        return variationPrefab;
    }

	/// <summary>
	/// Hands and belly are found by fixed child paths, with the root used when a path is missing.
	/// World ooblets get shinyFX 0 on each hand plus 1 and 2 on the belly, while UI ooblets get
	/// only shinyFX 3, so shinyFX needs indices 0 to 3. MeshRenderers whose sharedMaterial is
	/// biggerSwatch itself, compared by reference, switch to shinySwatch; copies of it are not
	/// matched.
	/// </summary>
	public void MakeOobletShiny(GameObject ooblet, bool ui = false)
	{
        Transform handL = ooblet.transform.Find("root/leftArm/hand");
        Transform handR = ooblet.transform.Find("root/rightArm/hand");
        Transform stomach = ooblet.transform.Find("root/belly");

		if (!ui)
		{
            GameObject.Instantiate(OobletLibrary.Get().shinyFX[0], handL == null ? ooblet.transform : handL);
            GameObject.Instantiate(OobletLibrary.Get().shinyFX[0], handR == null ? ooblet.transform : handR);
            GameObject.Instantiate(OobletLibrary.Get().shinyFX[1], stomach == null ? ooblet.transform : stomach);
            GameObject.Instantiate(OobletLibrary.Get().shinyFX[2], stomach == null ? ooblet.transform : stomach);
        }

		if(ui)
		{
            GameObject.Instantiate(OobletLibrary.Get().shinyFX[3], stomach == null ? ooblet.transform : stomach);
        }

 
        foreach (MeshRenderer m in ooblet.GetComponentsInChildren<MeshRenderer>())
        {
            if (m.sharedMaterial == GraphicsLibrary.Get().biggerSwatch)
            {
                m.sharedMaterial = GraphicsLibrary.Get().shinySwatch;
            }
        }
    }

    /// <summary>
    /// The callback sees the bare prefab before accessories and scale are applied. The final
    /// localScale replaces the prefab's own, which GetLevelScale has already multiplied in.
    /// </summary>
    GameObject MakeOobletAsset(OobletStats o, Vector3 position, Quaternion rotation, Action<GameObject> afterInstanitateCallback = null)
    {
        GameObject variationPrefab = GameObject.Instantiate(variations[(int)o.rarity].Prefab(), position, rotation);

        if (afterInstanitateCallback != null)
            afterInstanitateCallback(variationPrefab);

        o.PlaceAccessoryVisuals(variationPrefab.transform, variations[(int)o.rarity].BodyMeshes(), true);

        variationPrefab.transform.localScale = Vector3.one * GetLevelScale(o);
        return variationPrefab;
    }

	/* naming
	 */
	public string[] oobletNicknameVariations;
	/// <summary>
	/// Otherwise picks a template and replaces every "oob" in it with a random nickname, so "Big
	/// oob" becomes "Big " plus the nickname. oobletNicknameVariations needs at least one entry.
	/// </summary>
	public string RandomOobletName(bool justSpeciesName = false)
    {
		if(justSpeciesName)
		{
            return visualName_obj;

        }
        string[] template = new string[] { "Lil oob", "Good lil oob", "Ice oob", "oob jones", "Bestest oob", "Cutest oob", "Lil Blep oob",
        "Biddlebuddy oob", "Da Real oob", "Big oob", "oob Train", "Flippin oob", "Supa Dupa oob", "oob Rhymez", "Smooth oob", "Wicky Woop oob", "The oob", "oob" };
		return template[UnityEngine.Random.Range(0, template.Length)].Replace("oob", oobletNicknameVariations[UnityEngine.Random.Range(0, oobletNicknameVariations.Length)]);
	}

	public Color[] rainbow;
}
