/*
 * A floating item description box that stays on screen near a world point, with a connector line
 * stretched from that point toward the box. Position with a transform caches it so Update follows
 * it every frame, while Position with a vector places the box once. The mode and text methods
 * forward to the embedded UI_SimpleItemDescriber and return the panel for chaining.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class UI_FloatingItemDescriber : UI_Panel, IRecordInstance {
	public static UI_FloatingItemDescriber instance;
	public void RecordInstance()   {	instance = this;	}

	public override float fontSizeScale {get {return 1.2f;}}

	public RectTransform root;
	public UI_SimpleItemDescriber describer;
	public RectTransform line;
	public UI_FloatingItemDescriber Position (Transform hk) {
		cachedHk = hk;
		Pos(hk.position);
		return this;
	}
	/// <summary>
	/// This overload does not clear a cached hook, so Update keeps following a hook set earlier.
	/// </summary>
	public UI_FloatingItemDescriber Position (Vector3 pos) {
		Pos(pos);
		return this;
	}

	public UI_FloatingItemDescriber Mode_None() {
		describer.Mode_None();
		return this;
	}
	public UI_FloatingItemDescriber Mode_Inventory () {
		describer.Mode_Inventory();
		return this;
	}
	public UI_FloatingItemDescriber Mode_Slurry() {
		describer.Mode_Slurry();
		return this;
	}
	/// <summary>
	/// Unlike the generic describer, this closes instantly by default.
	/// </summary>
	public static void CloseIfInstanced (bool instant = true) {
		if (instance==null || instance.closing)	return;

		if (instant)
			instance.BeginInstantClose();
		else		instance.BeginClose();
	}

	StayOnScreenElement mSos;
	void Awake () {
		mSos = GetComponent<StayOnScreenElement>();
	}

	Transform cachedHk;
	void Update () {
		if (cachedHk != null)
			Pos(cachedHk.position);
	}
	RectTransform describerRtTr;

	Canvas mCachedCanvas;
	CanvasScaler mCachedScaler;
	public void ToggleLine (bool enabled) {
		line.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// The tail is 20 units shorter than the distance to the box; for example, a distance of 120
	/// gives a tail of 100.
	/// </summary>
	void Pos (Vector3 pos) {
		mSos.UpdatePositionUICam(pos);

		line.position = pos;
		Vector3 dir = line.anchoredPosition - mSos.sizeRectTr.anchoredPosition;
		dir.z = 0;
		Quaternion rot = Quaternion.LookRotation(dir.normalized,Vector3.forward);
		line.localRotation = rot;

		RectTransform lineTail = line.GetChild(0).transform as RectTransform;
		Vector2 sd = lineTail.sizeDelta;
		sd.y = dir.magnitude-20;
		lineTail.sizeDelta = sd;
	}

	public UI_FloatingItemDescriber DescribeThis (CollectableItem itm) {
		// A null item or an empty description switches to the empty background.
		bool emptyThing = itm == null || itm.GetDescription(true) == "";
		describer.transform.parent.GetComponent<Image>().enabled = !emptyThing;
		describer.transform.parent.Find("bg").GetComponent<Image>().enabled = !emptyThing;
		describer.transform.parent.Find("bg_empty").GetComponent<Image>().enabled = emptyThing;
		describer.RenderDescription_Generic(itm);
		return this;
	}

	public void CustomDescription (string description,string header,OverallTag tag) {
		describer.CustomDescription(description,header,tag);
	}
	public UI_FloatingItemDescriber HideTag () {
		describer.HideTag();
		return this;
	}
}
