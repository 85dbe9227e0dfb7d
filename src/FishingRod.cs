/*
 * Runs a fishing cast from start to catch. Start places an empty camera focus object by scene,
 * hides the line and the big bobber, and detaches the bobber from the rod. CastOut logs the action
 * and starts a coroutine that plays the cast, waits with ripples, pulls the rod back, dangles the
 * caught item from the bobber hook and then from the player's hand until the catch UI closes. Each
 * frame, Update moves the bobber to the animated hook, eases the line width and redraws the
 * five-point line. The item shown is read from UI_Fishing.instance.outputItem, so it must be set
 * before the pull.
 */
using System.Collections;
using UnityEngine;

public class FishingRod : MonoBehaviour
{
    public Transform bobber;
    public Transform rod_end;
    public float lineWidth = 0f;
    public LineRenderer lr;
    public Animation bobberAnim;
    public Transform bobberAnimHook;

    public GameObject dangleb;
    public ParticleSystem ripples;

    private Transform fishingTarget;
    public float fishingDuration;

    public GameObject splash;
    public GameObject dangle;

    public float waitSplash = 0.4f;

    private GameObject attached; //very easy to grab on destroy

    private void Start()
    {
        // An empty object that serves only as the camera target during the cast; its position and
        // facing depend on the current scene.
        fishingTarget = new GameObject().transform;

        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            case SceneTag.portForward:
                fishingTarget.position = new Vector3(-39.15855f, -1.72f, -76.66933f);
                fishingTarget.localEulerAngles = new Vector3(0, 90, 0);
                break;
            case SceneTag.badgetownWilds:
                fishingTarget.position = new Vector3(124.7724f, -0.5f, 0.690649f);
                fishingTarget.localEulerAngles = new Vector3(0, 90, 0);
                break;
            default:
                fishingTarget.position = new Vector3(14.91061f, -1.96f, -50.01144f);
                fishingTarget.localEulerAngles = new Vector3(0, 180, 0);
                break;
        }

        // These lookups by name replace whatever the inspector held, and GetComponent on a missing
        // object throws.
        bobberAnim = GameObject.Find("fishAnim").GetComponent<Animation>();
        ripples = GameObject.Find("ripples").GetComponent<ParticleSystem>();
        // The bobber follows this hook in Update, and the hook's first child carries the big
        // bobber mesh.
        bobberAnimHook = bobberAnim.transform.GetChild(0);

        ToggleLine(false);
        RenderBigBobber(false, false, 0);

        // Starting the width at zero keeps the line invisible; Update then eases it toward
        // lineWidth.
        lr.widthMultiplier = 0f;

        // Unparenting lets Update place the bobber in world space without it inheriting the rod's
        // transform, which is also why OnDestroy destroys it separately.
        bobber.transform.parent = null;
        bobber.transform.localRotation = Quaternion.identity;
        bobber.transform.localScale = Vector3.one;

        // Five points, matching the fixed loop in AnimateString.
        lr.positionCount = 5;

        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fishingRodPickupSound);
    }

    /// <summary>
    /// Shows or hides the big bobber mesh, either at once or through a coroutine that waits
    /// waitTime and then calls back with wait false.
    /// </summary>
    void RenderBigBobber(bool b, bool wait, float waitTime)
    {
        if (!wait)
        {
            bobberAnimHook.GetChild(0).GetComponent<MeshRenderer>().enabled = b;
        }
        else
        {
            StartCoroutine(RenderBigBobber_W(waitTime, b));
        }
    }


    IEnumerator RenderBigBobber_W(float t, bool b)
    {
        yield return new WaitForSeconds(t);
        RenderBigBobber(b, false, 0);
    }

    void ToggleLine(bool t)
    {
        // Only the target is set here; Update closes the gap at Time.deltaTime * 6, so at 60 fps
        // each frame covers 10% of the remaining difference.
        lineWidth = t ? 1 : 0;

        // The dangling bobber object shows only while the line is hidden.
        dangleb.SetActive(!t);
    }

    //WE CAST BOBBER SO VIBER WILL REMBER!!
    public void CastOut()
    {
        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.fish, 1);

        StartCoroutine(CastOut_Routine());

        ServiceSingleton<GameManager>.I().FastTickForward(20);
    }

    void OnDestroy()
    {
        // The Unity null check is false for objects that are already destroyed, so an item
        // destroyed earlier in the routine is skipped here.
        if (attached)
        {
            Destroy(attached);
        }
        if (bobber)
        {
            Destroy(bobber.gameObject);
        }
    }

    /// <summary>
    /// Builds a dangle prefab holding the caught item's mesh, parented under to at offset. The
    /// caller owns the result and must destroy it.
    /// </summary>
    GameObject AttachItem(Transform to, Vector3 offset)
    {
        CollectableItem ERMYITEM = UI_Fishing.instance.outputItem;
        int type = 0;
        // Sizes by tag: small gives 0.25, medium gives 0.5, and anything else gives 1. Large items
        // also switch on the drips_0.39 child, and the others switch on drips_0.1.
        if (ERMYITEM.IsTaggedAs(ItemTag.smallItem)) { type = 0; }
        else if (ERMYITEM.IsTaggedAs(ItemTag.mediumItem)) { type = 1; }
        else { type = 2; }


        Mesh m = GraphicsLibrary.GetCentered(UI_Fishing.instance.outputItem.mesh);

        GameObject g = Instantiate(dangle);

        Transform hook = g.transform.Find("dangleRoot/hookToMe");

        var i = UI_Fishing.instance.outputItem.useReplacementTexture ? HelperMonkey.MakeMesh(m, UI_Fishing.instance.outputItem.replacementTexture, null).transform : HelperMonkey.MakeMesh(m, null).transform;

        float size = 0;
        switch (type)
        {
            case 0:
                size = 0.25f;
                break;
            case 1:
                size = 0.5f;
                break;
            case 2:
                size = 1f;
                break;
        }

        GraphicsLibrary.ResizeMesh(i, i.GetComponent<MeshRenderer>(), RenderUIMesh.SizeAdjusterMethod.magnitude, size);

        // With worldPositionStays false, the mesh keeps its local values and sits at the hook's
        // origin.
        i.SetParent(hook, false);
        g.transform.parent = to;
        g.transform.localPosition = offset;
        g.transform.localRotation = Quaternion.identity;

        // If the named drips child is missing, Find returns null and this line throws.
        g.transform.Find("dangleRoot/drips_" + (type == 2 ? "0.39" : "0.1")).gameObject.SetActive(true);

        return g;
    }

    IEnumerator CastOut_Routine()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fishingCastSound);
        // Runs alongside the cast, so the splash lands 1.7 s after the cast begins.
        StartCoroutine(WaitSplash());
        bobberAnim.Play("CastBobber");
        ToggleLine(true);
        // The big bobber appears 0.1 s into the cast animation.
        RenderBigBobber(true, true, 0.1f);
        CameraLerp.instance.ChangeTarget(fishingTarget);
        CameraLerp.instance.SwitchState(GraphicsLibrary.Get().FishingCams()[1]);

        // Ripples start only after the cast animation has finished playing.
        while (bobberAnim.isPlaying)
        {
            yield return null;
        }

        ripples.Play();
        // The catch comes fishingDuration seconds after the ripples start, and the pull comes one
        // second after that.
        yield return new WaitForSeconds(fishingDuration);
        Player.instance.PA().PlayClip("FishingCatch", 1);
        yield return new WaitForSeconds(1f);
        ripples.Stop();
        PullRod();
        // The first copy of the item hangs from the bobber end for 1.5 s while the pull-back
        // animation runs.
        attached = AttachItem(bobberAnimHook.Find("bobb/end"), Vector3.zero);


        yield return new WaitForSeconds(1.5f);

        // Destroyed before attached is reassigned, so OnDestroy only ever holds the live copy.
        Destroy(attached);

        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[11]);
        CameraLerp.instance.ChangeTargetToPlayer();
        ToggleLine(false);
        RenderBigBobber(false, false, 0f);
        CameraLerp.instance.SwitchState(GraphicsLibrary.Get().FishingCams()[2]);
        // Snaps the camera to the new state instead of blending into it.
        CameraLerp.instance.InstantSnapToState();

        // A second copy is placed in the player's hand at this fixed offset from the tool joint.
        attached = AttachItem(ToolJoint.Get().transform, new Vector3(-0.104f, 0.039f, -0.007f));

        UI_Fishing.ShowCatchState();

        // Holds the item in the hand until the fishing UI leaves its show state.
        while (UI_Fishing.InShowState())
        {
            yield return null;
        }

        Destroy(attached);

        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[10]);
    }

    public void PullRod()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fishingRetrieveSound);
        Instantiate(splash, bobber.position, Quaternion.identity);
        bobberAnim.Play("PullBobberBack");
    }

    IEnumerator WaitSplash()
    {
        yield return new WaitForSeconds(1.7f);
        Instantiate(splash, bobber.position, Quaternion.identity);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fishingSplashSound);
    }

    private void Update()
    {
        // Runs before AnimateString so the end of the line matches the bobber's position this
        // frame.
        bobber.position = bobberAnimHook.position;
        lr.widthMultiplier = Mathf.Lerp(lr.widthMultiplier, lineWidth, Time.deltaTime * 6f);

        AnimateString();
    }

    public float[] testa;
    public float[] testb;


    void AnimateString()
    {
        for (int i = 0; i < 5; i++)
        {
            // Point i sits at fraction testa[i] along the path from rod end to bobber and is
            // lowered by testb[i], so both arrays need at least five entries. For example, testa
            // 0.5 and testb 0.3 put a point at the midpoint, 0.3 units lower.
            lr.SetPosition(i, Vector3.Lerp(rod_end.position, bobber.position, testa[i]) + (Vector3.down * testb[i]));
        }
    }

    Vector3 LerpH(Vector3 a, Vector3 b, float v, int mode)
    {
        if (mode == 0)
        {
            return Vector3.Lerp(a, b, v);
        }
        if (mode == 1)
        {
            return Vector3.MoveTowards(a, b, v);
        }

        return b;
    }
}
