/*
 * Displays an ooblet model in the UI for as long as a caller keeps calling BeDrawn with a hook
 * transform each frame. Update hides the model once a frame passes without that call; otherwise it
 * drives the dance sync value and copies the hook's pose. Clips are swapped through an
 * AnimatorOverrideController that is created or reused on first use. Freezing swaps every mesh to
 * a grey material and restores the saved ones on thaw. Stencil toggling swaps materials for
 * maskable UI versions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIOoblet : MonoBehaviour
{
    public GameObject uiOoblet;
    OobletStats ooblet;
    public OobletStats Stats
    {
        get
        {
            return ooblet;
        }
    }

    public void Init(GameObject go, OobletStats oob)
    {
        uiOoblet = go;
        ooblet   = oob;
        // New models start on standard idle 1, and a root joint, if found, is marked as UI.
        OverrideIdle(OobletLibrary.Get().standardIdles[1]);
        Transform t = go.transform.Find("root");
        if (t != null && t.TryGetComponent(out RetargetedJoint_New r))
        {
            r.SetIsUI();
        }
    }

    /// <summary>
    /// Frame number of the last BeDrawn call.
    /// </summary>
    int lastCall;
    void Update()
    {
        // Allows one frame of slack. After BeDrawn at frame 100, frame 101 still shows the model
        // and frame 102 hides it.
        if(Time.frameCount > lastCall + 1)
        {
            BeHidden();
            return;
        }

        if(a != null)
		{
            // C# evaluates *, / and % left to right, so the whole product wraps into 0..1. At 120
            // BPM with multiplier 1 the value cycles once per second; at 240 BPM, twice per
            // second.
            a.SetFloat("cycleOffset", Time.unscaledTime * (MusicManager.I().currentBPM / 120f) * danceSyncHelperMultiplier % 1);
        }

        BeShown();
    }

    Transform hookTo;
    Animator a;
    /// <summary>
    /// Caches the first child Animator; OverrideAnimation calls this only so the field a is filled
    /// before it is used.
    /// </summary>
    Animator GetAnimator()
	{
        if(a == null)
		{
            a = GetComponentInChildren<Animator>();
        }
        return a;
    }

    public void RenderOnUILayer()
	{
        foreach (Renderer r in uiOoblet.GetComponentsInChildren<Renderer>())
        {
            // Layer 5 is Unity's built-in UI layer.
            r.gameObject.layer = 5;
        }
    }

    public bool frozen;
    public Material frozenMat;
    /// <summary>
    /// Freezing without a material uses the greyed-out material; unfreezing clears the stored
    /// material.
    /// </summary>
    public void TryFreeze(bool b, Material mat = null)
	{
        if(mat == null)
		{
            if (b)
            {
                Freeze(b, GraphicsLibrary.Get().greyedOutOobletMatA);
            }
			else
			{
                Freeze(b, null);
			}
        }
		else
		{
            Freeze(b, mat);
        }
    }
    void Freeze(bool b, Material mat)
    {
        // Repeating the same flag and material does nothing, so the animator and materials aren't
        // reset every call.
        if (frozen == b && frozenMat == mat)
        {
            return;
        }
        frozenMat = mat;
        frozen                = b;
        GetAnimator().SetBool("frozen", frozen);

        if (b)
        {
            DrawAsGrey();
        }
        else
        {
            DrawAsNormal();
        }
    }

    /// <summary>
    /// Captured only on the first grey-out, in renderer order. DrawAsNormal restores by index, so
    /// the renderer set must not change between the two calls.
    /// </summary>
    Material[] originalMats;
    void DrawAsGrey()
	{
        //save original materials
        MeshRenderer[] s = GetComponentsInChildren<MeshRenderer>(true);
        if (originalMats == null)
        {
            originalMats = new Material[s.Length];

            for (int i = 0; i < originalMats.Length; i++)
            {
                originalMats[i] = s[i].sharedMaterial;
            }
        }

        for (int i = 0; i < s.Length; i++)
        {
            s[i].sharedMaterial = frozenMat;
        }
    }

    void DrawAsNormal()
    {
        if(originalMats == null)
		{
            return;
		}
        MeshRenderer[] s = GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < s.Length; i++)
        {
            s[i].sharedMaterial = originalMats[i];
        }
    }

    /// <summary>
    /// The effect is spawned at the model and every transform in it is moved to the UI layer so UI
    /// cameras draw it.
    /// </summary>
    public void ParticleEffect(GameObject effect)
	{
        GameObject g = Instantiate(effect, uiOoblet.transform.position, uiOoblet.transform.rotation);
        Transform[] k = g.GetComponentsInChildren<Transform>();
        g.layer = 5;
        for (int i = 0; i < k.Length; i++)
        {
            k[i].gameObject.layer = 5;
        }
    }

    float danceSyncHelperMultiplier = 1f;
    /// <summary>
    /// The rig index selects both the clip and the slot name, so clips needs an entry for each rig
    /// index from 0 to 2.
    /// </summary>
    public void PlayAnimation(AnimationClip[] clips)
    {
        int j = ooblet.GetRigIndex(); ;

        string[] srcAnimationName = new string[]
        {
            "Stubby_spin",
            "longLeg_buttWiggle",
            "quadstack_jump",
        };
        OverrideAnimation(clips[j], srcAnimationName[j]);
        StartCoroutine(PlayOnceInitialized());
    }

    public void OverrideIdle(AnimationClip clip, float speed = 1f)
    {
        OverrideAnimation(clip, "oobletIdleStub");
    }

    /// <summary>
    /// Dance groups set the multiplier that Update feeds into cycleOffset; any other group resets
    /// it to 1.
    /// </summary>
    public void OverrideIdle(OobletAnimationGroup grp, float speed = 1f)
    {
        var r = ooblet.GetRigType();
        danceSyncHelperMultiplier = grp.isDance ? grp.DanceMultiplier(r) : 1;
        AnimationClip c = grp.Get(r, ooblet.oobletType.species);
        OverrideIdle(c);
    }

    AnimatorOverrideController overrideController;
    /// <summary>
    /// Uses the animator's existing override controller if it has one; otherwise wraps its
    /// controller in a new one. Later calls only replace the named slot.
    /// </summary>
    public void OverrideAnimation(AnimationClip clip, string srcAnimationName)
    {
        GetAnimator();

        if (overrideController == null)
        {
            var c = a.runtimeAnimatorController as AnimatorOverrideController;
            if (c == null)
            {
                overrideController = new AnimatorOverrideController();
                overrideController.runtimeAnimatorController = a.runtimeAnimatorController;
                a.runtimeAnimatorController = overrideController;
            }
            else
			{
                overrideController = c;
            }
        }

        overrideController[srcAnimationName] = clip;
    }

    IEnumerator PlayOnceInitialized()
    {
        // Waits until the animator is initialised, so the attack trigger isn't set before the
        // animator is ready.
        while (!GetAnimator().isInitialized)
        {
            yield return null;
        }

        GetAnimator().SetTrigger("attack");
    }

    public void BeHidden()
    {
        if (uiOoblet.activeSelf)
        {
            uiOoblet.SetActive(false);
        }
    }

    void BeShown()
    {
        if (!uiOoblet.activeSelf)
        {
            uiOoblet.SetActive(true);
            // Re-sends the frozen flag each time the model is reactivated, so the animator matches
            // frozen again.
            GetAnimator().SetBool("frozen", frozen);
        }

        if (!hookTo)
        {
            return;
        }

        uiOoblet.transform.position = hookTo.position;
        uiOoblet.transform.rotation = hookTo.rotation;
        // Copies the hook's world scale times the species' UI scale multiplier.
        uiOoblet.transform.localScale = hookTo.lossyScale * ooblet.oobletType.scaleMultiplierInUI;
    }

    Transform portraitHook;
    /// <summary>
    /// One hook, created on first use at x -100, z 150, turned 150 degrees about Y. Each call moves
    /// it to the given height and resets its scale to 0.7.
    /// </summary>
    public Transform PortraitHook(int yOffset)
	{
        if(portraitHook == null)
		{
            GameObject g = new GameObject();
            g.name = "UIMoblet_portraitHook";
            portraitHook             = g.transform;
            portraitHook.position    = new Vector3(-100, yOffset, 150);
            portraitHook.eulerAngles = new Vector3(0, 150, 0);
        }
        
        portraitHook.position = new Vector3(-100, yOffset, 150);
        portraitHook.transform.localScale = Vector3.one * 0.7f;
        return portraitHook;
    }

    public void             BeDrawn(Transform h)
    {
        lastCall = Time.frameCount;
        hookTo = h;
        BeShown();
    }

    bool usingStencilShader;
    internal void ToggleStencilShader(bool toggle)
    {
        if (toggle == usingStencilShader)
        {
            return;
        }
        MeshRenderer[] mr = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer m in mr)
        {
            if (toggle)
            {
                EnableStencil(m);
            }
            else
            {
                DisableStencil(m);
            }
        }
        usingStencilShader = toggle;
    }
    /// <summary>
    /// Materials are matched by name: the two swatches map to their maskable versions. Anything
    /// else becomes a new copy of the maskable material carrying the old texture and colour.
    /// </summary>
    void EnableStencil(MeshRenderer m)
    {
        if (m.sharedMaterial == null)
        {
            return;
        }

        string matname = m.sharedMaterial.name;
        if (matname == GraphicsLibrary.Get().biggerSwatch.name)
        {
            m.sharedMaterial = GraphicsLibrary.Get().maskableUIMaterial;
            return;
        }

        if (matname == GraphicsLibrary.Get().transparentSwatch.name)
        {
            m.sharedMaterial = GraphicsLibrary.Get().maskableTransparentUIMaterial;
            return;
        }

        m.sharedMaterial = GenerateMaterial(m.sharedMaterial, GraphicsLibrary.Get().maskableUIMaterial);
    }

    /// <summary>
    /// Makes a new material instance on every call, copying only the main texture and colour from
    /// src.
    /// </summary>
    Material GenerateMaterial(Material src, Material reference)
	{
        Material mat = Instantiate(reference);
        mat.mainTexture = src.mainTexture;
        mat.color = src.color;
        return mat;
    }

    void DisableStencil(MeshRenderer m)
    {
        if (m.sharedMaterial == null)
        {
            return;
        }

        // Unity names instantiated materials with "(Clone)" appended, so a generated material
        // won't match these names. It is rebuilt from biggerSwatch instead, keeping its texture
        // and colour.
        string matname = m.sharedMaterial.name;
        if (matname == GraphicsLibrary.Get().maskableUIMaterial.name)
        {
            m.sharedMaterial = GraphicsLibrary.Get().biggerSwatch;
            return;
        }

        if (matname == GraphicsLibrary.Get().maskableTransparentUIMaterial.name)
        {
            m.sharedMaterial = GraphicsLibrary.Get().transparentSwatch;
            return;
        }

        m.sharedMaterial = GenerateMaterial(m.sharedMaterial, GraphicsLibrary.Get().biggerSwatch);
    }
}
