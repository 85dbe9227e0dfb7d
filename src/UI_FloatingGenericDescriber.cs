/*
 * A floating description box placed at one hook transform and joined to a second hook by a
 * right-angled connector line. Position caches both hooks, and Update re-runs Pos every frame
 * while both are set, so the box and line follow moving targets. Pos picks whichever of the four
 * edge points is nearest the dot hook, and LineDrawer draws a three-segment line from the hook to
 * that point. The content is either header and body text or an instantiated custom module.
 * AutoSize attaches a size fitter so the root matches that content, and the setters return the
 * panel for chaining.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class UI_FloatingGenericDescriber : UI_Panel, IRecordInstance {
	public static UI_FloatingGenericDescriber instance;
	public void RecordInstance()   {	instance = this;	}
	
	public override float fontSizeScale { get {return 1.2f;}}

	public RectTransform root;
	Transform cachedHk1,cachedHk2;
	public RectTransform leftPoint,rightPoint,topPoint,bottomPoint;
	[Serializable]
	public class LineDrawer {
		public RectTransform horizontalLineA,horizontalLineB,verticalLineA,verticalLineB,dotA,dotB;
		public float endSize = 20;
		public float strokeWeight = 8;
		/// <summary>
		/// The last segment gets this share of the offset and the first segment gets the rest. For
		/// example, with 0.4 and a horizontal offset of 100, the first bar is 60 long, the vertical
		/// bar covers the full vertical offset, and the last bar is 40 long.
		/// </summary>
		public float factor = 0.4f;


		/// <summary>
		/// true draws horizontal, vertical, horizontal; false draws vertical, horizontal, vertical.
		/// </summary>
		public void DrawLine (Transform pointA,Transform pointB,bool directionalPreference) {
			if (directionalPreference)
				DrawLineB(pointA,pointB,factor);
			else
				DrawLineC(pointA,pointB,factor);
		}
		public void DrawLineB (Transform pointA,Transform pointB,float f) {
			// The offset is measured in UI camera screen coordinates, and bar lengths are taken
			// from that offset.
			Vector2 ptA = ManagerSingleton<UIManager>.I().UICam().WorldToScreenPoint(pointA.position);
			Vector2 ptB = ManagerSingleton<UIManager>.I().UICam().WorldToScreenPoint(pointB.position);

			Dots(pointA,pointB);


			Vector2 dif = new Vector2(ptB.x-ptA.x,ptB.y-ptA.y);

			verticalLineB.gameObject.SetActive(false);
			horizontalLineB.gameObject.SetActive(true);

			horizontalLineA.position = pointA.position;
			HorizontalSize(horizontalLineA,dif,1-f);

			// Each bar is anchored at the far end of the previous one, so the order of these calls
			// matters: a bar's size must be set before the next bar is anchored to it.
			AnchorToEnd_Hor(verticalLineA,horizontalLineA);
			VerticalSize(verticalLineA,dif);

			AnchorToEnd_Vert(horizontalLineB,verticalLineA);
			HorizontalSize(horizontalLineB,dif,f);
		}
		
		void Dots (Transform pointA,Transform pointB) {
			dotA.position = pointA.position;
			dotB.position = pointB.position;
			dotA.sizeDelta = Vector2.one * endSize;
			dotB.sizeDelta = Vector2.one * endSize;
		}

		public void DrawLineC (Transform pointA,Transform pointB,float f) {

			Vector2 ptA = ManagerSingleton<UIManager>.I().UICam().WorldToScreenPoint(pointA.position);
			Vector2 ptB = ManagerSingleton<UIManager>.I().UICam().WorldToScreenPoint(pointB.position);

			Dots(pointA,pointB);

			Vector2 dif = new Vector2(ptB.x-ptA.x,ptB.y-ptA.y);

			verticalLineB.gameObject.SetActive(true);
			horizontalLineB.gameObject.SetActive(false);

			verticalLineA.position = pointA.position;
			VerticalSize(verticalLineA,dif,1-f);

			AnchorToEnd_Vert(horizontalLineA,verticalLineA);
			HorizontalSize(horizontalLineA,dif);

			AnchorToEnd_Hor(verticalLineB,horizontalLineA);
			VerticalSize(verticalLineB,dif,f);
		}
		void AnchorToEnd_Hor (RectTransform anchorThis,RectTransform toThis) {
			// A pivot near 1 means HorizontalSize made the bar grow leftward, so its end lies one
			// width to the left; otherwise it grows rightward.
			if (toThis.pivot.x > 0.9) {
				anchorThis.anchoredPosition = toThis.anchoredPosition - new Vector2(toThis.sizeDelta.x,0);
			} else {
				anchorThis.anchoredPosition = toThis.anchoredPosition + new Vector2(toThis.sizeDelta.x,0);
			}
		}
		void AnchorToEnd_Vert (RectTransform anchorThis,RectTransform toThis) {
			if (toThis.pivot.y > 0.9) {
				anchorThis.anchoredPosition = toThis.anchoredPosition - new Vector2(0,toThis.sizeDelta.y);
			} else {
				anchorThis.anchoredPosition = toThis.anchoredPosition + new Vector2(0,toThis.sizeDelta.y);
			}
		}

		void VerticalSize (RectTransform line,Vector2 size,float factor=1) {
			// The pivot moves to the top when the offset is negative, so the bar extends downward
			// from its anchor. Its length is the absolute offset times factor, and its thickness
			// is strokeWeight.
			line.pivot = new Vector2(0.5f,size.y<0?1:0);
			line.sizeDelta = new Vector2(strokeWeight,Mathf.Abs(size.y*factor));
		}
		void HorizontalSize (RectTransform line,Vector2 size,float factor=1) {
			line.pivot = new Vector2(size.x<0?1:0,0.5f);
			line.sizeDelta = new Vector2(Mathf.Abs(size.x*factor),strokeWeight);
		}
	}
	public LineDrawer lineDrawerB;


	public UI_FloatingGenericDescriber Position (Transform dotHook,Transform describerHook) {
		cachedHk1 = dotHook;
		cachedHk2 = describerHook;

		Pos(cachedHk1,cachedHk2);

		return this;
	}
	/// <summary>
	/// Does nothing when there is no instance or it is already closing; by default the close is
	/// animated.
	/// </summary>
	public static void CloseIfInstanced (bool instant=false) {
		if (instance == null || instance.closing)	return;

		if (instant)
			instance.BeginInstantClose();
		else		instance.BeginClose();
	}



	public ContainedText header;
	public ContainedText body;
	[Space]
	public GameObject[] backgrounds;

	void Update () {
		if (cachedHk1 != null && cachedHk2 != null)
			Pos(cachedHk1,cachedHk2);
	}

	public GameObject instancedCustomModule;
	/// <summary>
	/// Depends on UseCustomModule having created instancedCustomModule first.
	/// </summary>
	internal void AutoSizeToModule() {
		AutoSize(instancedCustomModule);
	}

	public UI_FloatingGenericDescriber SetText (string header,string body,bool autoSizeContainer=true) {
		this.header.text = header;
		this.body.text = body;
		if (autoSizeContainer)
			AutoSize(this.body.gameObject);
		return this;
	}

	/// <summary>
	/// Hides the header and body, and optionally all backgrounds, then creates the module under
	/// root and makes sure the copy is active. If the prefab itself is active in the hierarchy, it
	/// is deactivated.
	/// </summary>
	public UI_FloatingGenericDescriber UseCustomModule (GameObject modulePrefab,bool hideBackgrounds) {
		if (hideBackgrounds) {
			foreach (GameObject go in backgrounds)
				go.SetActive(false);
		}
		header.gameObject.SetActive(false);
		body.gameObject.SetActive(false);

		instancedCustomModule = GameObject.Instantiate(modulePrefab,root,false);
		if (!instancedCustomModule.activeInHierarchy)
			instancedCustomModule.SetActive(true);
		if (modulePrefab.activeInHierarchy)
			modulePrefab.SetActive(false);
		return this;
	}

	/// <summary>
	/// Accepts a RectTransform or a GameObject whose transform is a RectTransform; for other input
	/// the target stays null and an error is logged. Each call adds another MyContentSizeFitter to
	/// root.
	/// </summary>
	public void AutoSize (UnityEngine.Object to) {
		RectTransform toRTr = null;
		
		if (to is Transform || to is RectTransform)
			toRTr = to as RectTransform;
		if (to is GameObject)
			toRTr = (to as GameObject).transform as RectTransform;

		if (toRTr == null)
			Debug.LogError("can't auto-size, maybe need to add extra object type support");

		root.gameObject.AddComponent<MyContentSizeFitter>().matchThis = toRTr;
	}

	/// <summary>
	/// Ties keep the earlier point, because only a strictly smaller distance replaces the current
	/// choice. The left and right points get horizontal-first lines, and the top and bottom points
	/// get vertical-first lines.
	/// </summary>
	void Pos (Transform dotHk,Transform describerHk) {
		root.position = describerHk.position;

		RectTransform[] rtrs = new RectTransform[] {leftPoint,rightPoint,topPoint,bottomPoint};
		float closest = 0;
		int closestIndex = -1;
		for (int i=0;i<rtrs.Length;i++) {
			float d = Vector3.Distance(rtrs[i].position,dotHk.position);
			if (closestIndex==-1 || d<closest) {
				closest = d;
				closestIndex = i;
			}
		}
		bool[] directionPref = new bool[] {true,true,false,false};

		lineDrawerB.DrawLine(dotHk,rtrs[closestIndex],directionPref[closestIndex]);
	}
}
