/*
 * Presents the player's ooblets as two stacked sections, followers and home buddies, each drawn by
 * its own list renderer under its own header. Init configures both renderers with tooltips and
 * then calls RefreshLists. RefreshLists re-fetches both sets from OobletManager, restacks the
 * visible sections vertically, rewrites the header counters and resizes the content fitter. Hover,
 * submit and alt-submit callbacks are forwarded to both renderers, so a caller sets each one once.
 * HookToBase_Arr_S is static and can stack any set of RectTransforms.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using LaundryBear;

public class UI_GenericOobletListModule : MonoBehaviour
{
	public static UI_GenericOobletListModule instance;
	public OobletListRenderer followBabyList2;
	public OobletListRenderer homebuddyList2;
	public float paddingBetweenSections = 100f;

	public bool displayOobletCounters;
	public RectTransform followBabiesHeader;
	public RectTransform homebuddiesHeader;
	public RectTransform followBabiesOnlyHeader;

	/// <summary>
	/// tooltips needs at least four entries: indices 0 and 1 go to the follower list, 2 and 3 to
	/// the home list, and a shorter array throws IndexOutOfRangeException. sortHomeByStatus reaches
	/// only the home list.
	/// </summary>
	public void Init (string[] tooltips, bool greyOutBusy = true, bool sortHomeByStatus = false)
	{
		followBabyList2.greyOutBusyOoblets = greyOutBusy;
		homebuddyList2.greyOutBusyOoblets = greyOutBusy;

		followBabyList2.Init (OobletManager.I().GetCurrentFollowBabies_Stats(), tooltips[0], tooltips[1]);
		homebuddyList2.Init (OobletManager.I().GetHomeBuddies_Stats(), tooltips[2], tooltips[3], false, sortHomeByStatus);

		// The followers-only header starts hidden; only HideHomeBuddies turns it on.
		if (followBabiesOnlyHeader != null){
			followBabiesOnlyHeader.gameObject.SetActive (false);
		}

		RefreshLists ();	
	}

	internal void SetHoverAction (System.Action<OobletStats> _hoverAction) {
		followBabyList2.SetHoverAction (_hoverAction);
		homebuddyList2.SetHoverAction (_hoverAction);
	}

	internal void SetSubmitAction (System.Action<OobletStats> _submitAction) {
		followBabyList2.SetSubmitAction (_submitAction);
		homebuddyList2.SetSubmitAction (_submitAction);
	}

	internal void SetAltSubmitAction (System.Action<OobletStats> _altSubmitAction) {
		followBabyList2.SetAltSubmitAction (_altSubmitAction);
		homebuddyList2.SetAltSubmitAction (_altSubmitAction);
	}

	/// <summary>
	/// followBabiesHeader is swapped out only when a followers-only header exists, while
	/// homebuddiesHeader is used without a null check. A later RefreshLists passes discountInactive
	/// true, so the hidden sections are left out of the stacking.
	/// </summary>
	internal void HideHomeBuddies () {
		if (followBabiesOnlyHeader != null) {
			followBabiesOnlyHeader.gameObject.SetActive (true);
			followBabiesHeader.gameObject.SetActive (false);
		}

		homebuddiesHeader.gameObject.SetActive (false);
		homebuddyList2.gameObject.SetActive (false);
	}

	/// <summary>
	/// Searches the follower list first, then the home list, and returns null if neither holds the
	/// ooblet.
	/// </summary>
	public Transform TransformOfOoblet (OobletStats oob) {
		Transform t = followBabyList2.TransformOfOoblet (oob);
		if (t == null) t = homebuddyList2.TransformOfOoblet (oob);
		return t;
	}

	/// <summary>
	/// GetComponentsInChildren without includeInactive only reaches CanvasGroups on active objects,
	/// so rows inactive at this moment keep their old interactable state.
	/// </summary>
	public void MakeInteractable (bool toggle) {
		if (followBabyList2 != null) {
			foreach (CanvasGroup cg in followBabyList2.GetComponentsInChildren<CanvasGroup>()) {
				cg.interactable = toggle;
			}
		}
		if (homebuddyList2 != null) {
			foreach (CanvasGroup cg in homebuddyList2.GetComponentsInChildren<CanvasGroup>()) {
				cg.interactable = toggle;
			}
		}
	}

    public void RefreshLists() {
		followBabyList2.Refresh (OobletManager.I().GetCurrentFollowBabies_Stats());
		homebuddyList2.Refresh (OobletManager.I().GetHomeBuddies_Stats());

		// Array order is the top-to-bottom order. Each active section is placed just below the
		// previous active one, and inactive or null entries are dropped before chaining.
		HookToBase_Arr (new Transform[]{followBabiesHeader, followBabyList2.transform, homebuddiesHeader, homebuddyList2.transform}, true);

		if (followBabiesHeader != null) {
			// The follow-baby cap is standardEntSize (8), so with 3 followers and counters on the
			// suffix reads ": 3/8".
			string counter = displayOobletCounters ? ": " + OobletManager.I().NumberOfFollowBabies(false) +"/"+OobletManager.standardEntSize : "";
			followBabiesHeader.GetComponent<ContainedText>().SetText(TextObject.Create ("UI_General/FollowBabiesHeader", "followbabies", "").ToString() + counter);
		}

		if (followBabiesOnlyHeader != null) {
			string counter = displayOobletCounters ? ": " + OobletManager.I().NumberOfFollowBabies(false) +"/"+OobletManager.standardEntSize : "";
			followBabiesOnlyHeader.GetComponent<ContainedText>().SetText(TextObject.Create ("UI_General/FollowBabiesHeader", "followbabies", "").ToString()+counter);
		}

		if (homebuddiesHeader != null) {
			int numFollowers = OobletManager.I().NumberOfFollowBabies (false);
			// Example: 10 player ooblets, 3 of them following, and MaxPlayerOoblets 20 give ":
			// 7/17", because followers are taken out of both the count and the cap.
			string counter = displayOobletCounters ? ": " + (OobletManager.I().playerOoblets.Count - numFollowers) +"/"+ (OobletManager.I().MaxPlayerOoblets() - numFollowers) : "";
			homebuddiesHeader.GetComponent<ContainedText>().SetText(TextObject.Create ("UI_General/HomeBuddiesHeader", "homebuddies", "").ToString()+counter);
		}

		// Runs after every section has been repositioned, so the fitter measures the final layout.
		GetComponentInChildren<MyContentSizeFitter>().Resize (true);
    }

	void HookToBase_Arr (Transform[] arr, bool discountInactive = false) {
		HookToBase_Arr_S (arr,paddingBetweenSections, discountInactive);
	}

	/// <summary>
	/// The first remaining element keeps its position and anchors the chain. Every later element is
	/// positioned relative to the one before it.
	/// </summary>
	public static void HookToBase_Arr_S (Transform[] arr, float padding, bool discountInactive = false) {
		List<Transform> list = HelperMonkey.ArrayToList (arr);
		list = HelperMonkey.ClearNulls (list);

		if (discountInactive) {
			List<Transform> activeSections = new List<Transform> ();
			// activeSelf checks only the object's own flag, not whether a parent is inactive.
			for (int i = 0; i < list.Count; i++) {
				if (list[i].gameObject.activeSelf) {
					activeSections.Add (list [i]);
				}
			}
			list = activeSections;
		}

		// Each step reads the previous element's already-updated position, so moves cascade down
		// from the first element.
		for (int i = 0; i < list.Count; i++) {
			if (i != 0) {
				HookToBase ((RectTransform)list [i], (RectTransform)list[i-1], padding);
			}
		}	

	}

	public void SelectFirstOoblet () {
		followBabyList2.SelectFirstOoblet ();
	}

	/// <summary>
	/// Gives a the anchored position of b shifted down by b's height plus padding, with x copied
	/// from b. Example: b at y -50 with height 200 and padding 100 puts a at y -350.
	/// </summary>
	static void HookToBase (RectTransform a, RectTransform b, float padding) {
		Vector2 ap = b.anchoredPosition;
		ap.y -= b.sizeDelta.y;
		ap.y -= padding;
		a.anchoredPosition = ap;
	}
}
