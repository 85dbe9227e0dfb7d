/*
 * Pops up short messages as per-character animated text on a UI canvas. Each Go_ call works out a
 * canvas position and starts PlayKapow_Custom. That routine clones the customGroup template and
 * measures each character's centre with TMP. It spawns a foreground and a background copy per
 * character and scales them in one by one while the group drifts, then fades and destroys the
 * clone. Kapow supplies timing, eases and materials, and KapowDeets supplies colours, size and
 * position. The static TextObjects stay null until LocalizeStrings runs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Prime31.ZestKit;
using UnityEngine.UI;

public class UI_KapowText : UI_Panel, IRecordInstance {
	public static UI_KapowText instance;

    public static TextObject youWin, youLose, levelUp, earnedXp, 
        xPerformsBattleMove, theFirewallTeamname, yourTurn, theirTurn;

    public static void LocalizeStrings() {
        string fid = "UI_KapowText/";
        youWin                 = TextObject.Create(fid + "youWin",                 "You win!",           "");
        youLose                = TextObject.Create(fid + "youLose",                "you lose...",        "");
        levelUp                = TextObject.Create(fid + "levelUp",                "LEVEL UP!",          "");
        earnedXp               = TextObject.Create(fid + "xpEarned",               "{0} earned {1} xp!", "");
        xPerformsBattleMove    = TextObject.Create(fid + "xPerformsBattleMove",    "{0} performs",       "");
        theFirewallTeamname    = TextObject.Create(fid + "theFirewallTeamName",    "The Firewall",       "");
        yourTurn               = TextObject.Create(fid + "yourTurn",               "your turn!",         "");
        theirTurn              = TextObject.Create(fid + "theirTurn",              "their turn!",        "");
    }
    
    public void RecordInstance() {
        instance = this;
    }

	/// <summary>
	/// Timing, easing and material settings for one kapow. All times are seconds of real time,
	/// since every wait and tween here ignores time scale.
	/// </summary>
	[System.Serializable]
	public class Kapow {
		public float delay;
        public float delayBetweenCharacters = 0.06f;
		public Material bgMat;
		public Material fgMat;
		public float bgScaleTime = 0.3f;
		public float charScaleTime = 0.45f;
		public EaseType bgEase = EaseType.BounceOut;
		public EaseType charEase = EaseType.BackInOut;
		public float fadeTime = 0.5f;
		public float fadeDelay = 0.3f;
		public float rootTranslateTime = 1.09f;
		public EaseType rootTranslateEaseType = EaseType.SineIn;
		public Vector2 rootTranslateAmount = new Vector2(-100, 0);
	}
	[System.Serializable]
	public class KapowDeets {
		public Color color;
		public Color colorbg = Color.white;
		public float size;
		public Vector2 screenPosOrOffset;
	}

    public GameObject customGroup;

    /// <summary>
    /// Cached in Awake; PlayKapow_Custom converts the position only when a CanvasScaler was found.
    /// </summary>
    UnityEngine.UI.CanvasScaler mCachedScaler;

    void Awake() {
        mCachedScaler = gameObject.GetComponent<UnityEngine.UI.CanvasScaler>();
    }

    public void Go_ScreenPosition(string msg, Kapow k, KapowDeets kd) { // wrapper
        Go_ScreenPosition(k, kd.screenPosOrOffset, msg, kd.color, kd.size, kd.colorbg);
    }

    /// <summary>
    /// Warns once about rejected ease types before the routine silently swaps them.
    /// </summary>
    public void Go_ScreenPosition(Kapow k, Vector2 sp, string msg, Color c, float size, Color c2) {
        DebugEaseType(k.charEase, true);
        DebugEaseType(k.bgEase, true);
        StartCoroutine(PlayKapow_Custom(msg, k, sp, c, size, c2));
    }

    public void Go_WorldPosition(string msg, Vector3 worldPosition, Kapow kapow, KapowDeets kd) {
        // Converts the world point to screen pixels, then divides by the canvas scale factor to
        // get canvas units, and adds the KapowDeets value as an offset. With no camera the base is
        // zero, so only the offset remains.
        Vector2 ray = ScreenPosition(worldPosition) / GetComponent<Canvas>().scaleFactor;
        Go_ScreenPosition(kapow, ray + kd.screenPosOrOffset, msg, kd.color, kd.size, kd.colorbg);
    }
	
	/// <summary>
	/// Lays out msg in the template and returns each character's centre as the midpoint of its
	/// quad's vertices 0 and 2; corners (0,0) and (10,20) give (5,10). Later indexing assumes one
	/// character entry per char of msg.
	/// </summary>
	Vector2[] GetTMPPositions(TMP_Text t, string msg) {
		t.text = msg;
		t.ForceMeshUpdate();
		TMP_TextInfo textInfo = t.textInfo;
		int characterCount = textInfo.characterCount;
		TMP_MeshInfo[] meshInfo = textInfo.CopyMeshInfoVertexData();
		Vector2[] retArray = new Vector2[characterCount];
		for (int i = 0; i < characterCount; ++i) {
			TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
			int charMaterialRefIndex = textInfo.characterInfo[i].materialReferenceIndex;
			int charVertexIndex = textInfo.characterInfo[i].vertexIndex;
			Vector3[] vertices = meshInfo[charMaterialRefIndex].vertices;
            Vector2 pos = (Vector2) ((vertices[charVertexIndex] + vertices[charVertexIndex + 2]) / 2f);
			retArray[i] = pos;
		}

		return retArray;
	}

    /// <summary>
    /// Each copy clones src in its current state, so the colour set on src before the call carries
    /// into the copies.
    /// </summary>
    void FillChars(Transform parent, Vector2[] positions, string msg, TMP_Text src, Material material) {
        for (int i = 0; i < positions.Length; i++) {
            TMP_Text t = Instantiate(src.gameObject).GetComponent<TMP_Text>();
            t.fontSharedMaterial = material == null ? null : material;
            t.text = msg[i].ToString();
            t.transform.SetParent(parent, true);
            t.transform.localPosition = positions[i];
        }
    }
    
    IEnumerator PlayKapow_Custom(string msg, Kapow k, Vector2 screenPosition, Color c, float size, Color c2, string id = "null") {
        
        if (k.delay > 0) {
			yield return new WaitForSecondsRealtime(k.delay);
		}

        GameObject go = customGroup;
        GameObject instRoot = Instantiate(go).gameObject;
        instRoot.transform.SetParent(go.transform.parent, false);
        
		TMP_Text back = instRoot.transform.Find("referenceText").GetComponent<TMP_Text>();
		
		back.fontSize = size;
		back.color = c;
		Vector2[] positions = GetTMPPositions(back, msg);

		FillChars(instRoot.transform.Find("chars"), positions, msg, back, k.fgMat);
        // The background colour is set only after the foreground copies exist, because FillChars
        // clones the template as it is at that moment.
        back.color = c2;
        FillChars(instRoot.transform.Find("bgs"), positions, msg, back, k.bgMat);

		back.gameObject.SetActive(false);

		RectTransform rt = instRoot.transform as RectTransform;

		Canvas myCanvas = gameObject.GetComponent<Canvas>();
		UnityEngine.UI.CanvasScaler scaler = gameObject.GetComponent<UnityEngine.UI.CanvasScaler>();
		
		if(mCachedScaler != null) {
			screenPosition = HelperMonkey.ReferenceResPointToScaledScreenPoint(screenPosition, myCanvas, scaler, rt);
		}

		rt.anchoredPosition = screenPosition;

        CanvasGroup cg = instRoot.GetComponent<CanvasGroup>();
        
		rt.ZKanchoredPositionTo(rt.anchoredPosition + k.rootTranslateAmount, k.rootTranslateTime).setIsTimeScaleIndependent().setEaseType(k.rootTranslateEaseType).start();
		
		// All copies start at zero scale and are then scaled to one in order,
		// k.delayBetweenCharacters apart. Example with the defaults and 5 characters: 0.3 s of
		// staggering, a 0.3 s fade delay, then 1.5 s before the clone is destroyed.
		for (int i = 0; i < positions.Length; i++) {
			Transform t = instRoot.transform.Find("bgs").GetChild(i);
		 	Transform t2 = instRoot.transform.Find("chars").GetChild(i);
			t.localScale = Vector3.zero;
			t2.localScale = Vector3.zero;
		}
        cg.alpha = 1;
		for (int i = 0; i < positions.Length; i++) {
			EaseType easeType = DebugEaseType(k.bgEase);
			EaseType easeType2 = DebugEaseType(k.charEase);
			instRoot.transform.Find("bgs").GetChild(i).ZKlocalScaleTo(Vector3.one, k.bgScaleTime).setIsTimeScaleIndependent().setEaseType(easeType).start();
			instRoot.transform.Find("chars").GetChild(i).ZKlocalScaleTo(Vector3.one, k.charScaleTime).setIsTimeScaleIndependent().setEaseType(easeType2).start();
			if (k.delayBetweenCharacters > 0) {
				yield return new WaitForSecondsRealtime(k.delayBetweenCharacters);
			}
		}
		yield return new WaitForSecondsRealtime(k.fadeDelay);
		cg.ZKalphaTo(0, k.fadeTime).setIsTimeScaleIndependent().start();
		yield return new WaitForSecondsRealtime(k.fadeTime + 1f);

		Destroy(instRoot);
	}

	/// <summary>
	/// BackIn and BackInOut are replaced by BackOut; warn only controls whether a warning is
	/// logged.
	/// </summary>
	EaseType DebugEaseType(EaseType et, bool warn = false) {
		if (et == EaseType.BackInOut || et == EaseType.BackIn) {
			if (warn) {
				Debug.LogWarning("ease type will result in negative values which was causing visual bugs, cannot use these");
			}
            return EaseType.BackOut;
		} else {
			return et;
		}
	}
    
	/// <summary>
	/// Falls back to Camera.main and caches it; returns the origin when no camera is found.
	/// </summary>
	private Vector3 ScreenPosition(Vector3 worldPosition) {
		if (!cam) {
            cam = Camera.main;
        }
        if (!cam) {
            return new Vector3(0, 0, 0);
        }
		return cam.WorldToScreenPoint(worldPosition);
	}
	Camera cam;
}
