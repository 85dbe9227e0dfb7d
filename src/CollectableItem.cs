/*
 * Defines a configurable item template on top of OobletsItem that handles pricing, tag lookup,
 * mesh choice, shelf and world placement, and wearable data. Every price goes through Price or
 * FloatPrice, which read the base cost from ItemCostLibrary and scale it by a percentage;
 * BuyPrice, MerchantPrice, OobnetPrice and GotsaplopPrice only choose that percentage. Tag checks
 * share one lazily built bool array indexed by ItemTag, sized from an enum count held in a static
 * field. GetSurfaceObject uses prefabIfApplicable whenever it is set, while RenderInWorld and
 * RenderUIMesh use it only when the item also has the spriteMeshUsePrefab tag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Patoots;

public class CollectableItem : OobletsItem {

    public bool canBeDeleted = true;
    public bool canBeTransferedToOtherInventory = true;

    /// <summary>
    /// worldSizeMultiplier scales the unit-size result of SetWorldSize, and shelfSizeMultiplier
    /// scales the 0.35 target size in DrawOnSurface.
    /// </summary>
    public float worldSizeMultiplier = 1f;
	public float shelfSizeMultiplier = 1f;
	public float uiMultiplier_sparkleSpend = 1f;

	public float basePrice;

    public int slurryValue = 3;
    public HoldableItemProperties holdableItemProperties;

    public Mesh forSaleMesh;
    public Mesh uiMesh;
	public bool uiMeshCenterPivot;

	public Mesh[] wildMeshes;


	public bool excludeFromItemLibrary;

    public ItemTag[] tags;

    [System.Serializable]
    public class HandyProperties {
        public int integerProperty;
        public string stringProperty;
    }
    public HandyProperties handyProperties;

    public List<MerchantData.MerchantSellType> sellTypes;
    public bool canBeCrafted;
	public bool canBeGrown;

	public PurchaseDisplayType displayType;

	public bool flipDisplay;
	public bool doesntGoInInventory;

	public OverallTag overallTag;
	public GameObject prefabIfApplicable;

	[System.NonSerialized]
	public CraftingRecipe cachedProcessorRecipe;

	public static TextObject runDesc;
	/// <summary>
	/// Must run before runDesc is read, because runDesc stays null until then; {0} is the slot that
	/// callers fill with the speed amount.
	/// </summary>
	internal static void CollectableItemLocalizeStrings() {
		runDesc = TextObject.Create("UI_General/runDesc", "Increases run speed by {0}.", "");
	}

	/// <summary>
	/// Scales the renderer so its bounds diagonal becomes one unit times worldSizeMultiplier, for
	/// example a size of (3,4,0) gives magnitude 5 and scale 0.2, or 0.4 with a multiplier of 2.
	/// The bounds are in world space, so the result depends on the renderer's current scale and its
	/// parents.
	/// </summary>
	public virtual void SetWorldSize(MeshRenderer meshRenderer) {
        float desiredSize = 1f;
        float extents = meshRenderer.bounds.size.magnitude;
        float scale = desiredSize * ( 1f / extents );
        meshRenderer.transform.localScale = (Vector3.one * scale) * worldSizeMultiplier;
    }

	/// <summary>
	/// With a prefab and the spriteMeshUsePrefab tag, the UI shows a prefab instance that has its
	/// pivot re-centred and its transform zeroed; otherwise the base mesh rendering is used.
	/// </summary>
	public override void RenderUIMesh(RenderUIMesh msh) {
		if (prefabIfApplicable && IsTaggedAs_DontCache(ItemTag.spriteMeshUsePrefab)) {
			GameObject go = RenderInWorld();
			go = HelperMonkey.FakeCenterPivot(go);
			HelperMonkey.ZeroTransform(go.transform);
			msh.Render(go);
		}
		else {
			base.RenderUIMesh(msh);
		}
	}

    /// <summary>
    /// The is checks also match subclasses of WearableItem and DecorativeItem.
    /// </summary>
    internal bool IsSingularOwn() {
        if(this is WearableItem) {
            return true;
        }
        if (this is DecorativeItem) {
            return true;
        }
        return false;
    }

	public virtual void OnBuy() {
	}

    /// <summary>
    /// Prefers a prefab instance, then a mesh built from GetMesh, which gets the replacement
    /// texture only when useReplacementTexture is set.
    /// </summary>
    public virtual GameObject GetSurfaceObject() {
        if(prefabIfApplicable != null) {
			return Instantiate(prefabIfApplicable);
		}
        if(!useReplacementTexture) {
            return HelperMonkey.MakeMesh(GetMesh(), null);
        }
        else {
            return HelperMonkey.MakeMesh(GetMesh(), GetTexture(), null);
        }
    }

    /// <summary>
    /// Wraps the surface object in a new parent named after index, sized so the largest bounds
    /// dimension becomes 0.35 times shelfSizeMultiplier and turned in 90-degree steps. For example,
    /// bounds of 2x1x0.5 with a multiplier of 1 give a scale of 0.175, and rot 3 gives 270 degrees.
    /// </summary>
    public virtual Transform DrawOnSurface( bool inUI , int rot , int index , float overrideScale = 0f,bool findBase = true) {
        Transform t;
        GameObject go = GetSurfaceObject();
        // For this one referenceUUID, every MonoBehaviour and the NavMeshAgent are switched off so
        // the displayed copy stays still; the object must have a NavMeshAgent here.
        if (referenceUUID == "edf9c1bff94e07249b124ee81a10fee5") {
            foreach (var mono in go.GetComponents<MonoBehaviour>()) {
                mono.enabled = false;
            }
            go.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        }
        if (inUI) {
            go.layer = 5;
        }
        MeshRenderer mr;
        // Falls back to the first child renderer when the root object has none.
        if(go.GetComponent<MeshRenderer>() == null) {
            mr = go.GetComponentInChildren<MeshRenderer>();
        }
        else {
            mr = go.GetComponent<MeshRenderer>();
        }
        // The bounds are captured before reparenting and scaling, so they describe the object as
        // it was spawned.
        Bounds bounds = mr.bounds;

		t = new GameObject(index.ToString()).transform;

		if (findBase) {
			t.position = new Vector3(bounds.center.x, bounds.center.y - (bounds.size.y * 0.5f), bounds.center.z);
		}

        // The order matters: t is first placed at the bottom centre of the bounds, then go is
        // parented (keeping its world position), then t moves to the origin and carries go with
        // it, so the object's base sits at t's origin. Without findBase, t starts at the origin
        // and go keeps its spawn offset.
        go.transform.parent = t;
        t.position = Vector3.zero;
        if (overrideScale == 0f) {
            float bigDim = HelperMonkey.BiggestNumber(new float[] { bounds.size.x, bounds.size.y, bounds.size.z }, false);
            t.localScale = (Vector3.one * 0.35f) * shelfSizeMultiplier * (1f / bigDim);
        } else {
            // A non-zero overrideScale skips both the bounds and shelfSizeMultiplier.
            t.localScale = (Vector3.one * overrideScale);
        }
        go.transform.localRotation = Quaternion.Euler(0, rot * 90, 0);
        return t;
    }

    public SeedItem AsSeed() {
        if(this is SeedItem) {
            return (SeedItem)this;
        }
        return null;
    }

    /// <summary>
    /// When forSaleMesh is not set, a green sphere from DrawSphere is returned.
    /// </summary>
    public virtual GameObject CreateForSaleMesh(int quantity) {
        if (forSaleMesh == null) {
            return HelperMonkey.DrawSphere(Vector3.zero, Color.green, 0.5f, -1f);
        }
        else {
            return HelperMonkey.MakeMesh(forSaleMesh, null);
        }
    }

    /// <summary>
    /// With center set, it works on an Instantiate copy, so moving the pivot leaves the shared mesh
    /// asset unchanged. Otherwise the fallback order is uiMesh, then mesh, then the gummies mesh.
    /// </summary>
    public override Mesh GetUIMesh(bool center = false) {
        if(center) {
            Mesh m = Instantiate(GetUIMesh());
            CenterObjectPivot(m);
			return m;
		}
        else {
            if (uiMesh != null) {
                return uiMesh;
            }
            else if (mesh != null) {
                return mesh;
            } else {
                return GraphicsLibrary.Get().gummiesMesh;
            }
        }
    }


    public override float GetSparkleSpendMultiplier() {
        return uiMultiplier_sparkleSpend;
    }

    public override bool PreciousOrRare() {
        return IsTaggedAs(ItemTag.preciousOrRare);
    }

    /// <summary>
    /// Shifts every vertex so the bounds centre lands at the origin and returns the offset that was
    /// removed; for example, with a centre of (0,1,0) the vertex (0,2,0) becomes (0,1,0). A mesh
    /// that isn't readable is left untouched and returns zero.
    /// </summary>
    public static Vector3 CenterObjectPivot(Mesh mesh) {
        if (!mesh.isReadable) {
            Debug.LogError("mesh is not readable");
            return Vector3.zero;
        }
        Vector3 center = mesh.bounds.center;
        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++) {
            vertices[i] -= center;
        }
        mesh.vertices = vertices;
		return center;
    }

    /// <summary>
    /// The cost is truncated to an int first, then scaled and floored. For example, a cost of 37.9
    /// becomes 37, and at 150 percent 55.5 floors to 55.
    /// </summary>
    public int Price(int percentMultiplier = 100, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies) {
        float percent = (percentMultiplier * 0.01f);
        int price = (int)ItemCostLibrary.GetItemCost(this, wantedCurrency);
        return Mathf.FloorToInt((float)price * percent);
    }

    /// <summary>
    /// Same truncated cost as Price, but percent is a float and the result isn't floored: 25
    /// percent of 37 gives 9.25.
    /// </summary>
    public float FloatPrice(float percent, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies) {
        percent *= 0.01f;
        int price = (int)ItemCostLibrary.GetItemCost(this, wantedCurrency);
        return ((float)price * percent);
    }

    public virtual int MerchantPrice(PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies) {
        return Price(100 , wantedCurrency);
    }

	/// <summary>
	/// Buying normally costs double and the discount halves that; the dontDoublePriceToBuy tag
	/// starts from the base price instead. With a base of 40: 80 or 40 discounted, and with the tag
	/// 40 or 20.
	/// </summary>
	public virtual int BuyPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies) {
		if(IsTaggedAs(ItemTag.dontDoublePriceToBuy)) {
            return Price(discounted? 50 : 100, wantedCurrency);
        }
		return Price( discounted? 100 : 200 , wantedCurrency);
	}
	public virtual int OobnetPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies) {
		return BuyPrice(discounted, wantedCurrency);
	}

	/// <summary>
	/// The level indexes a per-tier percentage table in QuestLibrary, with a separate table for the
	/// plus variant; a level at or past the table length logs an error and returns 0.
	/// </summary>
	public float GotsaplopPrice(int level, bool isPlentyPlus = false) {
		if(!isPlentyPlus) {
			if (QuestLibrary.Get().plennysTierPrecentages.Length <= level) {
				Debug.LogError("Quest Library doesn't have entry for Plennys teir " + level);
				return 0;
			}
			return FloatPrice(QuestLibrary.Get().plennysTierPrecentages[level]);
		} else {
			if (QuestLibrary.Get().plennysPlusTierPrecentages.Length <= level) {
				Debug.LogError("Quest Library doesn't have entry for Plennys Plus teir " + level);
				return 0;
			}
			return FloatPrice(QuestLibrary.Get().plennysPlusTierPrecentages[level]);
		}
	}

    /// <summary>
    /// This is an exact type match, so subclasses of HarvestedItem don't count; IsPlaceable works
    /// the same way.
    /// </summary>
    public bool IsGiftable() {
        return GetType() == typeof(HarvestedItem);
    }

	public virtual bool IsShoes() {
		return false;
	}

	/// <summary>
	/// The array is built on first access from tags, so tags must be non-null by then, and changes
	/// to tags after that point aren't seen. tagEnumCount is shared by all items and computed once,
	/// and indexing by (int)tag relies on ItemTag values running from 0 to count minus 1.
	/// </summary>
	[System.NonSerialized] bool [] mIsTaggedAs;
	bool []isTaggedAs {
		get {
			if (mIsTaggedAs == null || mIsTaggedAs.Length == 0) {
				if(tagEnumCount == 0) {
					tagEnumCount = System.Enum.GetValues(typeof(ItemTag)).Length;
				}
				mIsTaggedAs = new bool[tagEnumCount];
				for (int i = 0; i < tags.Length; i++) {
					mIsTaggedAs[(int)tags[i]] = true;
				}
			}
			return mIsTaggedAs;
		}
	}
	static int tagEnumCount = 0;

	public bool IsTaggedAs(ItemTag tag) {
		if(tags == null) {
			return false;
		}
		return isTaggedAs[(int)tag];
	}

	/// <summary>
	/// Delegates to IsTaggedAs, so it reads the same cached array.
	/// </summary>
	public bool IsTaggedAs_DontCache(ItemTag tag) {
		return IsTaggedAs(tag);
	}

	/// <summary>
	/// Only balloons report anything: the quantity and the recipient's enum value are passed to the
	/// patoot balloonGifted action.
	/// </summary>
	internal void Gifted(int quantity, NPCName toWhom) {
		if(IsTaggedAs(ItemTag.balloon)) {
			ManagerSingleton<PatootManager>.I().ActionOcurred(PatootAction.balloonGifted, quantity, (int)toWhom, "");
		}
	}

	/// <summary>
	/// Returns true on the first search tag the item has; an empty search array returns false.
	/// </summary>
	public bool IsTaggedAs(ItemTag[] searchTags) {
        if (tags == null) {
            return false;
        }
        for (int i = 0; i < searchTags.Length; i++) {
            if(isTaggedAs[(int)searchTags[i]]) {
                return true;
            }
        }
        return false;
    }

    public bool IsPlaceable() {
        return GetType() == typeof(PlaceableItem);
    }

    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so any index of wildMeshes can be
    /// picked; with no wild meshes, the plain mesh is used.
    /// </summary>
    public virtual Mesh GetWildMesh() {
        if (wildMeshes == null || wildMeshes.Length == 0) {
            return mesh;
        }
        return wildMeshes[Random.Range(0, wildMeshes.Length)];
    }

    public virtual void SpecialMeshRender(GameObject renderedMesh) {
    }

    /// <summary>
    /// A btnPress of 1 adds nothing; an asset named musicalInstrument adds Toot to completeAction
    /// each time this runs.
    /// </summary>
    public virtual void DetermineAction(PlayerInteraction i) {
        if (i.btnPress == 1) {
            return;
        }
        if(name == "musicalInstrument") {
            i.completeAction += Toot;
        }
    }

    /// <summary>
    /// Plays the template of the item in the hotbar, not necessarily this asset.
    /// </summary>
    public void Toot(PlayerInteraction i) {
        CollectableItem itemInHand = i.hotbarItem.template;
        Player.instance.Toot(itemInHand);
    }


    /// <summary>
    /// Trinkets have no description. Otherwise every [int] is replaced with the coloured
    /// integerProperty, for example "Heals [int]" with 5 becomes "Heals
    /// &lt;color=#6e67ff&gt;5&lt;/color&gt;".
    /// </summary>
    public override string GetDescription(bool appendDetails = true) {
        if (overallTag == OverallTag.trinket) {
            return "";
        }
        string output = Highlight(description_obj);
        if (handyProperties != null) {
            string itemNumerical = "<color=#6e67ff>" + handyProperties.integerProperty + "</color>";
            output = output.Replace("[int]", itemNumerical);
        }
        return output;
    }

    public static string Highlight(string src) {
        return GraphicsLibrary.Highlight(src);
    }

    public virtual int WildQuantity() {
        return 1;
    }

    public virtual void Consumed() {

    }

    /// <summary>
    /// The coroutine runs on the HelperMonkey instance; items without the balloon tag are left as
    /// they are.
    /// </summary>
    internal void ReleaseHeldItem(GameObject instanced) {
		if(IsTaggedAs(ItemTag.balloon)) {
			HelperMonkey.I().StartCoroutine(ReleaseBalloon(instanced));
		}
	}

	/// <summary>
	/// Unparents the balloon so it moves in world space, raises it 1.2 units per second until y
	/// reaches 100, then destroys it; starting from y 0, that takes about 83 seconds.
	/// </summary>
	IEnumerator ReleaseBalloon(GameObject instanced) {
		instanced.transform.parent = null;
		while(instanced.transform.position.y < 100) {
			instanced.transform.position += Vector3.up * Time.deltaTime * 1.2f;
			yield return null;
		}
		Destroy(instanced);
	}

    #region Recipes
    public virtual HoldableItemProperties Holdable {
        get {
            return holdableItemProperties;
        }
    }



    /// <summary>
    /// Returns the first recipe whose output item is this exact asset; if none is found, it logs a
    /// warning and returns null.
    /// </summary>
    public CraftingRecipe GetRecipe(CraftingRecipe[] allRecipes) {
        foreach (var recipe in allRecipes) {
            if(recipe.outItem.itm == this) {
                return recipe;
            }
        }
        Debug.LogWarning("couldn't find recipe for this item " + this.name);
        return null;
    }

    public CraftingRecipe GetRecipe() {
        return GetRecipe(ItemLibrary.Get().allRecipes);
    }
	#endregion


	/// <summary>
	/// Builds a default English label, then looks up a localised one under "UI_General/OverallTag_"
	/// plus the enum name. none and unused default to empty, and unlisted tags default to their
	/// enum name.
	/// </summary>
	internal static string OverallTagString(OverallTag tag) {
		string output = "";
		switch (tag) {
			case OverallTag.none:
			case OverallTag.unused:
				output = "";
				break;
			case OverallTag.oobletAccessory:
				output = "ooblet accessory";
				break;
			case OverallTag.rawFood:
				output = "raw food";
				break;
			case OverallTag.genericSeed:
				output = "seed";
				break;
			case OverallTag.oobletSeed:
				output = "ooblet seed";
				break;

			default:
				output = tag.ToString();
				break;
		}
		return TextObject.Create("UI_General/OverallTag_" + tag.ToString(), output, "").ToString();
	}

	/// <summary>
	/// True if the item is marked as a legacy asset or has the legacyItem or WIP tag.
	/// </summary>
	public bool LegacyOrWip() {
        if(legacyUnusedAsset) {
            return true;
        }
        if (IsTaggedAs(ItemTag.legacyItem)) {
            return true;
        }
        if (IsTaggedAs(ItemTag.WIP)) {
            return true;
        }
        return false;
    }

    public virtual bool DisplayNameIsPlayerFacing() {
        if (LegacyOrWip()) {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Uses the prefab only together with the spriteMeshUsePrefab tag, matching RenderUIMesh.
	/// </summary>
	public override GameObject RenderInWorld() {
		if (prefabIfApplicable != null && IsTaggedAs_DontCache(ItemTag.spriteMeshUsePrefab)){
			return Instantiate(prefabIfApplicable);
		}
		return base.RenderInWorld();
	}

	[System.Serializable]
	public class WearableProperties {
		public int increasesInventorySize;
		public WearableType wearableType;
		[Tooltip("Offsets the character vertically so character doesn't clip through the ground. !Only works for wearableType.boots!")]
		public float verticalOffset;
		public WearableMesh[] wearableMeshes;

		public string skin;

		public enum CustomWearableBehaviourTag {
			none,
			lantern,
			binocculars,
			pantsabearCostume,
			gloopyLongLegs,
			coldWeatherCoat,
			sillyArms,
			babbify,
		}

		public enum FullbodyOverride {
			None,
			Gloopy,
			Zombie
		}


		public Texture2D skinTexture;
		public Texture2D secondarySkinTextureIfApplicable;

		public bool hideLowerBody;
		public bool addTextureRegardless;

		public MoveMode moveMode;

		public FullbodyOverride fullBodyOverride;
		public CustomWearableBehaviourTag behaviourTag;

		/// <summary>
		/// Only boots use verticalOffset, as the tooltip says.
		/// </summary>
		public bool UseVerticalOffset() {
			return wearableType == WearableType.boots;
		}

		/// <summary>
		/// For the first two UUIDs, the second mesh is used on the player farm or in the player
		/// house and the first mesh elsewhere, so those items need at least two entries. The third
		/// UUID shows its meshes only on a mannequin and returns an empty array otherwise.
		/// </summary>
		public WearableMesh[] GetWearableMeshes(string uuid, bool forMannequin) {
			var fr = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse;
            switch (uuid) {
                case "33c9944cefcbc53498f98d0faecc7dea": return new WearableMesh[] { fr ? wearableMeshes[1] : wearableMeshes[0] };
                case "bd1e00a52ae7d5249b73fdab1eef3bb9": return new WearableMesh[] { fr ? wearableMeshes[1] : wearableMeshes[0] };
				case "438d6282ac14f874a88110451ef43ae3":
					if (forMannequin) {
						return wearableMeshes;
					} else {
						return new WearableMesh[] { };
					}
            }
			return wearableMeshes;
		}

		/// <summary>
		/// Gloopy replaces the whole list with the undressed, skin and secondary textures and is
		/// the only case that returns true. Zombie swaps the first entry for playerSkins[6], so the
		/// list must not be empty. Every other case appends skinTexture.
		/// </summary>
		internal bool AddSkinTextures(List<Texture2D> textures) {
			switch (fullBodyOverride) {
				case FullbodyOverride.Gloopy:
					textures.Clear();
					textures.Add(PlayerCreator.GetUndressedTexture());
					textures.Add(skinTexture);
					textures.Add(secondarySkinTextureIfApplicable);
					return true;

				case FullbodyOverride.Zombie:
					textures.RemoveAt(0);
					textures.Insert(0, ItemLibrary.Get().playerSkins[6].texture);
					return false;
				default:
					textures.Add(skinTexture);
					return false;
			}
		}

		/// <summary>
		/// Only Gloopy forces fixed upper and lower outfit names; every other case passes the input
		/// names through and returns false.
		/// </summary>
		internal bool DoOverrideSkin(out string out_upper, out string out_lower, string in_upper, string in_lower) {
			switch (fullBodyOverride) {
				case FullbodyOverride.Gloopy:
					out_upper = "longSleevedSweater";
					out_lower = "underShorts";
					return true;
			}
			out_upper = in_upper;
			out_lower = in_lower;
			return false;
		}

        /// <summary>
        /// global:: points to the top-level WearableMesh type rather than the nested class of the
        /// same name below.
        /// </summary>
        public void OnWear() {
            global::WearableMesh.Refresh();
        }
        public void OnUnWear() {
            global::WearableMesh.Refresh();
        }


    }

	[System.Serializable]
	public class WearableMesh {
		public WearableHook hook;
		public Mesh mesh;
		public GameObject prefab_alt;
		public bool keepMaterial;
		public Vector3 pos, rot, scale;

		/// <summary>
		/// A mesh takes priority over prefab_alt when both are set.
		/// </summary>
		public Object Attachable() {
			if (mesh != null) {
				return mesh;
			}
			return prefab_alt;
		}

		/// <summary>
		/// A prefab is instantiated under its own name, which drops the "(Clone)" suffix; a mesh is
		/// built with the biggerSwatch material. The result is null when neither is set.
		/// </summary>
		internal GameObject CreateAttachable() {
			var at = Attachable();
			if (at == null) {
				return null;
			}
			if ((at as GameObject) != null) {
				var go = GameObject.Instantiate((at as GameObject));
				go.name = at.name;
				return go;
			} else {
				return HelperMonkey.MakeMesh_CustomMaterial(at as Mesh, GraphicsLibrary.Get().biggerSwatch);
			}
		}
	}
}
