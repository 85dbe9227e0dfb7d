/*
 * Crossfades two groups of mesh renderers when the player enters or leaves an area made of box
 * colliders, judged on the horizontal plane only. Awake stores each renderer slot's original
 * material and alpha under an "instanceID_slot" key. Update watches for the player crossing the
 * area edge, and Trigger restarts the fade coroutine. _Fade swaps every slot onto a transparent
 * copy and blends alpha over 0.2 s. It then puts the original materials back and leaves only one
 * group enabled: enableOnTrigger while inside, disableOnTrigger while outside.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerTriggerMeshToggle : MonoBehaviour
{
    [SerializeField]
    private BoxCollider[] areaColliders;
    [SerializeField]
    private MeshRenderer[] enableOnTrigger;
    [SerializeField]
    private MeshRenderer[] disableOnTrigger;

    /// <summary>
    /// Holds which side the player was last seen on, and selects which transition Update reacts to.
    /// </summary>
    bool wasTriggered;

    int colorPropId = Shader.PropertyToID("_MainColor");
    int colorPropIdAlt = Shader.PropertyToID("_Color");

    #region Fade

    WaitForEndOfFrame mWait = new WaitForEndOfFrame();
    Timer mFadeTimer = new();

    IEnumerator mIEFade;
    /// <summary>
    /// Transparent replacement materials, one per key. They are built on the first fade and reused
    /// afterwards.
    /// </summary>
    Dictionary<string, Material> mFadeMats = new();
    Dictionary<string, Material> defaultMats = new();

    /// <summary>
    /// Alpha each slot had at load, read from _MainColor, else from _Color, else taken as 1. Fades
    /// scale from this value.
    /// </summary>
    Dictionary<string, float> defaultAlphaValues = new();

    /// <summary>
    /// Fade position kept between fades. 1 means disableOnTrigger is fully shown, 0 means
    /// enableOnTrigger is fully shown.
    /// </summary>
    float curAlpha;
    Material mFadeMat;

    #endregion

    private void Awake()
    {
        for (int i = 0; i < enableOnTrigger.Length; i++)
        {
            var mesh = enableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                // A renderer listed in both arrays keeps its first entry rather than throwing on a
                // duplicate key.
                if (defaultMats.ContainsKey(key) == false)
                {
                    defaultMats.Add(key, mats[j]);
                    var val = 1f;
                    if (mats[j].HasProperty(colorPropId))
                    {
                        val = mats[j].GetColor(colorPropId).a;
                    }
                    else if (mats[j].HasProperty(colorPropIdAlt))
                    {
                        val = mats[j].GetColor(colorPropIdAlt).a;
                    }
                    defaultAlphaValues.Add(key, val);
                }
            }
        }

        // Records the second group the same way, into the same dictionaries.
        for (int i = 0; i < disableOnTrigger.Length; i++)
        {
            var mesh = disableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                if (defaultMats.ContainsKey(key) == false)
                {
                    defaultMats.Add(key, mats[j]);
                    var val = 1f;
                    if (mats[j].HasProperty(colorPropId))
                    {
                        val = mats[j].GetColor(colorPropId).a;
                    }
                    else if (mats[j].HasProperty(colorPropIdAlt))
                    {
                        val = mats[j].GetColor(colorPropIdAlt).a;
                    }
                    defaultAlphaValues.Add(key, val);
                }
            }
        }
    }

    void Start()
    {
        // Starting from the opposite of the real state makes the first Update fire once and settle
        // the meshes: inside gives Trigger(true), outside gives Trigger(false).
        wasTriggered = !IsPlayerWithin();
    }

    // Update is called once per frame
    void Update()
    {
        // Outside the normal game state no crossing is detected. A crossing made then is picked up
        // on the first normal frame, because wasTriggered still holds the old side.
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
            return;

        var within = IsPlayerWithin();

        if (!wasTriggered && within)
        {
            Trigger(true);
        }
        else if (wasTriggered && !within)
        {
            Trigger(false);
        }
    }

    bool IsPlayerWithin()
    {
        if (Player.HasInstance == false)
            return false;

        var pos = Player.instance.transform.position;
        for (int i = 0; i < areaColliders.Length; i++)
        {
            var c = areaColliders[i];
            var closestPt = c.ClosestPoint(pos);
            // ClosestPoint returns the position itself when it lies inside the box. Comparing only
            // x and z counts the player as within even when above or below it.
            if (Mathf.Approximately(closestPt.x, pos.x) && Mathf.Approximately(closestPt.z, pos.z))
            {
                return true;
            }
        }

        return false;
    }

    void Trigger(bool active)
    {
        wasTriggered = active;

        // A running fade is stopped so that its material restore at the end does not run on top of
        // the new fade.
        if (mIEFade != null)
        {
            StopCoroutine(mIEFade);
        }
        mIEFade = _Fade(active);
        StartCoroutine(mIEFade);
    }

    IEnumerator _Fade(bool active)
    {
        mFadeTimer.StartTimer(0.2f);
        // Starting from the current curAlpha lets a reversed fade continue from where the
        // interrupted one stopped, for example from 0.6 back up to 1, instead of jumping.
        var start = curAlpha;

        if (mFadeMats == null || mFadeMats.Count == 0)
        {
            foreach (var kvp in defaultMats)
            {
                // Grey copies of the transparent toon swatch, each starting with its slot's stored
                // alpha.
                var instance = new Material(GraphicsLibrary.Get().transparentToonSwatch);
                instance.name += "(instance)";
                instance.SetColor(colorPropId, new Color(0.5f, 0.5f, 0.5f, defaultAlphaValues[kvp.Key]));
                mFadeMats.Add(kvp.Key, instance);
            }
        }

        // Keys of the group shown while inside. The blend below uses this set to give that group
        // the complementary alpha.
        var enableKeys = new HashSet<string>();
        for (int i = 0; i < enableOnTrigger.Length; i++)
        {
            var mesh = enableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                enableKeys.Add(key);
                // Every slot is switched to its transparent copy and every mesh is enabled, so
                // both groups are visible during the blend.
                mats[j] = mFadeMats[key];
            }
            mesh.materials = mats;

            mesh.enabled = true;
        }

        for (int i = 0; i < disableOnTrigger.Length; i++)
        {
            var mesh = disableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                mats[j] = mFadeMats[key];
            }
            mesh.materials = mats;

            mesh.enabled = true;
        }

        while(mFadeTimer.IsFinished() == false)
        {
            var comp = mFadeTimer.GetCompletePercent();
            var target = active ? 0f : 1f;

            foreach (var kvp in mFadeMats)
            {
                var mat = kvp.Value;
                var curColor = mat.GetColor(colorPropId);
                // curAlpha is how far disableOnTrigger is shown, so enableOnTrigger takes the rest:
                // the group being hidden fades toward 0 and the one being shown to its stored alpha.
                curAlpha = Mathf.Lerp(start, target, comp);
                // For example, a slot in enableOnTrigger with stored alpha 0.8 at curAlpha 0.25
                // gets 0.8 × 0.75 = 0.6.
                curColor.a = defaultAlphaValues[kvp.Key] * (enableKeys.Contains(kvp.Key) ? 1f - curAlpha : curAlpha);
                mat.SetColor(colorPropId, curColor);
            }

            mFadeTimer.OnTick();
            yield return mWait;
        }

        // Once the timer ends, the original materials return and each group is switched fully on
        // or off, so no mesh stays on a transparent copy.
        for (int i = 0; i < enableOnTrigger.Length; i++)
        {
            var mesh = enableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                mats[j] = defaultMats[key];
            }
            mesh.materials = mats;

            mesh.enabled = active;
        }

        for (int i = 0; i < disableOnTrigger.Length; i++)
        {
            var mesh = disableOnTrigger[i];
            var mats = mesh.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                var key = $"{mesh.GetInstanceID()}_{j}";
                mats[j] = defaultMats[key];
            }
            mesh.materials = mats;

            mesh.enabled = active == false;
        }
    }

}
