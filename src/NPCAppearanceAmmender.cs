/*
 * A ScriptableObject asset that changes how an NPC looks. Wear attaches the optional prefab to a
 * named child joint through the NPC controller. It then hides hair meshes when the removeNPCsHair
 * rule says yes for that NPC, and swaps the body texture when one is set. Finally it calls Wear on
 * each asset in additionalProps, so one asset can bundle several changes. BoolForNPC is the
 * reusable per-NPC yes/no rule used for these choices.
 */
using UnityEngine;
public class NPCAppearanceAmmender : ScriptableObject
{
	[System.Serializable]
	public class BoolForNPC
	{
		public NPCName[] some;
		public Should should;
		public enum Should
		{
			all,
			none,
			some,
			allExcept
		}

		/// <summary>
		/// The all and none cases ignore the array. The some case is true only if whom is listed.
		/// The allExcept case, and any other value, is true only if whom is absent. Example:
		/// should=some and some=[A,B] gives Yes(C) = false.
		/// </summary>
		public bool Yes(NPCName whom)
		{
			switch (should)
			{
				case Should.all:
					return true;

				case Should.none:
					return false;

				case Should.some:
					return System.Array.IndexOf(some, whom) != -1;

				case Should.allExcept:
				default:
					return System.Array.IndexOf(some, whom) == -1;
			}
		}
	}

	public string forceNPC;
	public BoolForNPC npcCanWear;
	public BoolForNPC npcShouldWear;
	public BoolForNPC removeNPCsHair;
	public GameObject prefab;
	public string joint;
	public Texture2D overrideTexture;
	public NPCAppearanceAmmender[] additionalProps;
	internal void Wear(NPCController npc, NPCName whom)
	{
		if (prefab != null)
		{
			// The offset passed to the attach call is the fresh instance's own local position,
			// Euler angles and x scale, so the prefab's authored transform becomes its placement
			// relative to the joint.
			var tool = GameObject.Instantiate(prefab);
			var localPos = tool.transform.localPosition;
			var localAngles = tool.transform.localEulerAngles;
			var localScale = tool.transform.localScale.x;
			Transform joinTrans = HelperMonkey.FindInChildren(npc.transform, joint);
			npc.AttachSpecialAccessory(tool, localPos, localAngles, localScale, false, joinTrans);
		}
		if (removeNPCsHair.Yes(whom))
			TryToRemoveHair(npc);
		if (overrideTexture != null)
			TryToOverrideTexture(overrideTexture, npc);

		// additionalProps must be a non-null array, and each entry is worn with the same NPC and
		// name.
		for (int i = 0; i < additionalProps.Length; i++)
		{
			additionalProps[i].Wear(npc, whom);
		}

	}

	/// <summary>
	/// The material is taken from the first SkinnedMeshRenderer found and cloned before its texture
	/// is changed, so the shared asset material stays unchanged. Only renderers under this NPC that
	/// use that exact material get the clone. If there is no skinned renderer or material, nothing
	/// happens.
	/// </summary>
	private static void TryToOverrideTexture(Texture2D wth, NPCController npc)
	{
		var mr = npc.GetComponentInChildren<SkinnedMeshRenderer>();
		Material bodyMat = null, newMat = null;
		if (mr != null)
			bodyMat = mr.sharedMaterial;
		if (bodyMat == null)
			return;
		newMat = GameObject.Instantiate(bodyMat);
		newMat.mainTexture = wth;
		var mrs = npc.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < mrs.Length; i++)
		{
			if (mrs[i] != null && mrs[i].sharedMaterial == bodyMat)
			{
				mrs[i].sharedMaterial = newMat;
			}
		}
	}

	private static void TryToRemoveHair(NPCController npc)
	{
		var maras = npc.GetComponentsInChildren<MeshFilter>();
		var meshFilterNames = new string[] {
		   "polysurface225", "pursa","bowlerhat2",
			"npchair_tansel2","cosyhat","ponytail","redbob","hairchippybob","pompador",
			"__huppi","__beanie","sunhathair","hathair1","topbun","taffyHat", "pabbyHair",
			"fig_hair","arven_hair"
		};
		// Lowering the names once here, and lowering mesh and object names below, makes the
		// matching case-insensitive.
		for (int i = 0; i < meshFilterNames.Length; i++)
			meshFilterNames[i] = meshFilterNames[i].ToLower();
		foreach (var mara in maras)
		{
			try
			{
				if (mara.sharedMesh == null) continue;
				for (int i = 0; i < meshFilterNames.Length; i++)
				{
					// A match is either a mesh name that contains the entry or a GameObject name
					// equal to it. Only the MeshRenderer is disabled; the object stays in place.
					if (mara.sharedMesh.name.ToLower().Contains(meshFilterNames[i])
						|| (mara.gameObject.name.ToLower() == meshFilterNames[i]))
					{
						var meshRenderer = mara.GetComponent<MeshRenderer>();
						if (meshRenderer != null)
						{
							meshRenderer.enabled = false;
						}
					}
				}
			}
			catch
			{
				// An exception on one filter is logged with the NPC's name, and the loop goes on
				// to the next filter.
				UnityEngine.Debug.LogError("err with " + npc.gameObject.name);
			}
		}
	}

}
