/*
 * Holds shared UI assets and resolves panel prefabs. It loads panel collections through
 * Addressables on first use and caches them in collections until OnDestroy releases them. GetNext
 * steps through the grumboirePages order with wrap-around.
 */
using System;
using UnityEngine;
using Badges;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
public class UILibrary : ScriptableObject {
	public int moveTo;
	public string toMove;
	public GameObject fadeInFadeOut;
	public GameObject uiCamera;
	public UIPanelTween emptyTween;
	public UIPanelTween slidingTween;
	public UIPanelTween slidingTween_R;
	public UIPanelTween oobnetPetitionTween;
	public UIPanelTween[] slidingTweens;
	public Mesh arrowMesh;
	public LayerMask noLayers, uiLayer;
	public Sprite gummiesSprite;
	public Sprite recipesSprite;
	public Sprite blueprintsSprite;
	public Sprite stickiesSprite;
	public Color[] oobletAccessoryColorCodes;
	public int find = 0;
	public NumberLibrary.ColourPairing[] alertColors;
	public UIPanelReference[] panelRefs;
	public GrumboirePage[] grumboirePages;
	public Shader blurShader;
	[NonSerialized]
	public UICollection[] collections;

	//This is NOT to be used on your startup, we have built in singleton cross-scene securing already
	public static UILibrary Get() {
		// Resolves through the DataManager service rather than a static field.
		return ServiceSingleton<DataManager>.I().UILibrary;
	}

	public GrumboirePage GetNext(GrumboirePage from, int dir) {
		// A page not in the array leaves find at -1, so a dir of 1 lands on the first entry.
		int find = -1;
		for(int i = 0; i < grumboirePages.Length; i++) {
			if(from == grumboirePages[i]) {
				find = i;
				break;
			}
		}

		find += dir;
		// A single added length wraps a negative step: with 10 pages, index 0 and dir -1 gives 9,
		// and index 9 with dir 1 gives 10 % 10 = 0.
		if(find < 0) {
			find += grumboirePages.Length;
		}
		find %= grumboirePages.Length;

		return grumboirePages[find];
	}

	public GameObject GetPanelPrefabByType(Type type, int index, int knownCollection) {
		// Type.ToString gives the namespace-qualified name, which must match the names stored in
		// panelRefs and in each holder's desc.
		return GetPanelPrefabByType(type.ToString(), index, knownCollection);
	}
	public GameObject GetPanelPrefabByType(string panelName, int index, int knownCollection) {
		//This is some dirty business but this will work for now
		//This is easily optimized

		int collIndex = knownCollection == -1 ? GetPanelCollection(panelName) : knownCollection;

		// The cache is grown to collIndex + 1 slots when it is missing or too short.
		if(collections == null || HelperMonkey.OutOfRange(collIndex, collections.Length)) {
			collections = HelperMonkey.ResizeArray<UICollection>(collections, collIndex + 1);
		}

		if(collections[collIndex] == null) {
			AsyncOperationHandle<UICollection> handle = Addressables.LoadAssetAsync<UICollection>("Assets/Data/Libraries/UICollections/collection" + collIndex + ".asset");
			// Blocks until the asset finishes loading, so the first request for a collection
			// stalls the caller.
			handle.WaitForCompletion();
			collections[collIndex] = handle.Result;
		}

		UICollection col = collections[collIndex];

		for(int i = 0; i < col.panels.Length; i++) {
			if(col.panels[i].desc == panelName) {
				// index picks a variant within the matching holder and must be within
				// panelPrefabs.
				return col.panels[i].panelPrefabs[index];
			}
		}

		return null;
	}

	private int GetPanelCollection(string panelName) {
		for(int i = 0; i < panelRefs.Length; i++) {
			if(panelRefs[i].panelName == panelName) {
				return panelRefs[i].collectionIndex;
			}
		}
		Debug.LogError("panel " + panelName + " is not in UILibrary");
		return -1;
	}

	[Serializable]
	public class UIPanelHolder {
		public string desc;
		public GameObject[] panelPrefabs;
	}

	[Serializable]
	public class UIPanelReference {
		public string panelName;
		public int collectionIndex;
	}

	private void OnDestroy() {
		if(collections == null) {
			return;
		}
		// Releases each loaded collection back to Addressables; slots that were never loaded stay
		// null and are skipped.
		for(int i = 0; i < collections.Length; i++) {
			if(collections[i] != null) {
				Addressables.Release<UICollection>(collections[i]);
			}
		}
	}

	public enum GrumboirePage { inventory, main, friends, unused2, unused, ooblets, followBaby, badges, almanac, newOoblets };

	public enum OobnetWebpage { home, furniture, clothes, webpages, plennys, petition, groceries }
}
