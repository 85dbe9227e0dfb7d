/*
 * Runs a potion-brewing cutscene at a cauldron. Pressing the first interact button walks the
 * player to standHook, switches camera, lighting and music, and opens UI_CauldronBrew, which calls
 * SelectedCard with a recipe and an index, and Exit to leave. SelectedCard picks a weighted random
 * reward, and BrewPotionRoutine then plays the stirring animations, drops each input item into the
 * pot, shifts the liquid to the index's colour group and raises the reward out. The brewing flag
 * blocks Exit for the whole routine, and spawned item models are tracked in instancedMeshes and
 * destroyed together.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class CauldronInteractor : MonoBehaviour, IInteractable
{
    public CameraSetting cauldronSetting;
    public Transform standHook;
    public Transform lookHook;
    [System.Serializable]
    public class ColorGrp
    {
        public Color colorA;
        public Color colorB;
        public Color colorC;
        public Color colorD;
    }
    public ColorGrp[] colorGrps;
    public ParticleSystem stirBubbles;
    /// <summary>
    /// Index 0 to 3 into a group's colours, used for the stir bubbles.
    /// </summary>
    public int colorToUseForStir;
    public Material materialA;
    public Material materialB;
    public ParticleSystem particlesC;
    public ParticleSystem particlesD;
    public ParticleSystem splash;
    public ParticleSystem drips;
    public LightingSettings lightingOverride;
    ParticleSystem instancedDrips;
    public MusicTag music;
    MusicTag formerMusic;

    public Transform camTarget;
    bool brewing;

    CollectableItem finalItem;

    public CameraSetting cameraSetting2;
    public SnowglobeInteractor.AnimationAction[] anims;

    public const bool debugging = false;

    GameObject instancedSpoon;
    public GameObject spoonPrefab;

    public float raiseTime;
    public EaseType raiseEase;
    public Transform raiseFrom;
    public Transform raiseTo;

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button 0 registers an action, so other presses do nothing here.
        if (i.btnPress == 0)
        {
            i.completeAction += Brew;
        }
    }

    int currentColor = -1;
    private void Awake()
    {
        // Group 3 is the starting look, so colorGrps needs at least four entries.
        currentColor = 3;
        ApplyColor(colorGrps[3], colorGrps[3], 1f);
    }

    public float time = 1f;

    IEnumerator TransitionColor(int to, float t)
    {
        // currentColor changes only when a transition finishes, so a transition to the current
        // group is skipped.
        if (currentColor == to) yield break;
        // A bare GameObject is created at the origin, and its y position, tweened from 0 to 1 over
        // t seconds, serves as the blend factor.
        Transform cubeHelper = new GameObject().transform;
        ColorGrp current = colorGrps[currentColor];
        ColorGrp desired = colorGrps[to];
        Color stirBubbleColor = (new Color[] { desired.colorA, desired.colorB, desired.colorC, desired.colorD })[colorToUseForStir];
        stirBubbles.Play();
        var tween = cubeHelper.ZKpositionTo(Vector3.up, t); tween.start();
        while (tween.isRunning())
        {
            float delta = cubeHelper.transform.position.y;
            ApplyColor(current, desired, delta);
            yield return null;
        }
        currentColor = to;
    }

    private void Update()
    {
        // The drip tint is materialB's colour at 65% brightness, e.g. (1, 0.5, 0.2) becomes (0.65,
        // 0.325, 0.13); the factor's alpha is 1, so alpha is unchanged. It is reapplied every
        // frame so it follows colour transitions.
        Color dripsCol = materialB.color * new Color(0.65f, 0.65f, 0.65f);
        if(instancedDrips != null)
        {
            GraphicsLibrary.RecolourParticles(instancedDrips.transform, dripsCol, false, false);
        }
        GraphicsLibrary.RecolourParticles(splash.transform, dripsCol, false, true);
        GraphicsLibrary.RecolourParticles(stirBubbles.transform, dripsCol, false, false);
    }

    void ApplyColor(ColorGrp A, ColorGrp B, float amt)
    {
        materialA.SetColor("_MainColor", Color.Lerp(A.colorA, B.colorA, amt));
        materialB.color = Color.Lerp(A.colorB, B.colorB, amt);
        GraphicsLibrary.RecolourParticles(particlesC.transform, Color.Lerp(A.colorC, B.colorC, amt), false, false);
        GraphicsLibrary.RecolourParticles(particlesD.transform, Color.Lerp(A.colorD, B.colorD, amt), false, false);
    }

    void Brew(PlayerInteraction i)
    {
        WalkToCauldron();
    }

    #region MAIN
    public void WalkToCauldron()
    {
        StartCoroutine(WalkToCauldronRoutine());
    }

    private IEnumerator WalkToCauldronRoutine()
    {
        Transform player = standHook;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        Player.instance.SetPathTargetWithFixedOrientation(player.position, player.position + player.forward);
        HelperMonkey.Timeout timeout = new HelperMonkey.Timeout();
        // Waiting stops after 10 s so that a blocked path cannot stall the cutscene.
        while (!Player.instance.ReachedTarget() && !timeout.TimedOut(10f))
        {
            yield return null;
        }
        PlayerAnimator.overrideTarget = lookHook;
        yield return new WaitForSecondsRealtime(1.5f);
        CameraLerp.InstantSwitch(camTarget, cauldronSetting, false);
        OverrideLighting(true);
        // Returns the liquid to group 3 when an earlier brew left another colour; otherwise the
        // transition is skipped.
        StartCoroutine(TransitionColor(3, 1f));
        ManagerSingleton<UIManager>.I().GetPanel<UI_CauldronBrew>(null, 0, 120).Init(this);

        // The current track is saved here and restored by Exit.
        formerMusic = ManagerSingleton<MusicManager>.I().currentMusic;
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music, 0.5f, 1f, 0f);
        yield break;
    }

    private void OverrideLighting(bool toggle)
    {
        if (toggle)
        {
            LightingSystem.instance.enabled = false;
            LightingSystem.instance.ApplyTweenedSettings(lightingOverride, lightingOverride, 1f, 1f, 1f);
            Shader.SetGlobalFloat("toonLit_saturation", lightingOverride.swatchSaturation);
        }
        else
        {
            LightingSystem.instance.enabled = true;
        }
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    internal void Exit()
    {
        // Exit is ignored while a brew is running, so the UI cannot tear down the scene
        // mid-animation.
        if (brewing) return;
        OverrideLighting(false);
        CameraLerp.InstantDefault();
        ServiceSingleton<GameManager>.I().GoToNormalState();
        PlayerAnimator.overrideTarget = null;
        DestroyInstancedMeshes();
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(formerMusic, 0.5f, 1f, 0f);
    }

    List<GameObject> instancedMeshes;
    void DestroyInstancedMeshes()
    {
        // Handles a list that was never created and entries that are already destroyed, then
        // starts a fresh list.
        for (int i = 0; i < (instancedMeshes?.Count ?? 0); i++)
        {
            if (instancedMeshes[i] != null)
                Destroy(instancedMeshes[i]);
        }
        instancedMeshes = new List<GameObject>();
    }
    #endregion

    #region Brew
    internal void SelectedCard(CraftingRecipe craftingRecipe, int index)
    {
        // The index selects both the reward set here and the colour group used later, so the two
        // tables must line up.
        ItemLibrary.RandomizationHelper source = ItemLibrary.Get().halloweenPotionItems[index].helper;
        ItemLibrary.RandomizationHelper randomizer = new ItemLibrary.RandomizationHelper();
        List<Object> availableItems = new List<Object>();
        List<int> availableVals = new List<int>();
        for (int i = 0; i < source.items.Length; i++)
        {
            CollectableItem item = source.items[i] as CollectableItem;
            // Items marked for singular ownership are left out once the player has owned one;
            // every other item stays, with its weight kept in step in availableVals.
            if (!item.IsSingularOwn() || !ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(item))
            {
                availableItems.Add(item);
                availableVals.Add(source.vals[i]);
            }
        }
        randomizer.items = availableItems.ToArray();
        randomizer.vals = availableVals.ToArray();
        finalItem = randomizer.GetRandom() as CollectableItem;

        UI_FloatingGenericDescriber.CloseIfInstanced(false);
        brewing = true;
        StartCoroutine(BrewPotionRoutine(craftingRecipe, index));
    }

    IEnumerator BrewPotionRoutine(CraftingRecipe rec, int index)
    {
        for (int i1 = 0; i1 < anims.Length; i1++)
        {
            // The animation actions run in parallel; their custom actions attach or remove the
            // spoon.
            StartCoroutine(SnowglobeInteractor.DoAction_Basic(anims[i1], CustomAnimAction));
        }

        CameraLerp.InstantSwitch(camTarget, cameraSetting2, false);
        yield return new WaitForSecondsRealtime(0.5f);

        // Each unit of each input item gets its own plop: two of one item and one of another start
        // plops at 0, 0.25 and 0.5 s with the default spacing.
        for (int i = 0; i < rec.inItems.Length; i++)
            for (int j = 0; j < rec.inItems[i].amt; j++)
            {
                StartCoroutine(PlopItem(rec.inItems[i].itm));
                yield return new WaitForSecondsRealtime(waitTimeBetween);
            }
        StartCoroutine(TransitionColor(index, 2f));
        yield return new WaitForSeconds(1.5f);
        // brewing stays true until the reward has been shown and the brew panel has reopened.
        yield return StartCoroutine(RaiseItem());
        brewing = false;
    }

    private void CustomAnimAction(SnowglobeInteractor.AnimationAction obj)
    {
        switch (obj.stringValue)
        {
            case "attachSpoon":
                if (instancedSpoon == null)
                {
                    instancedSpoon = Instantiate(spoonPrefab, PropJoint.Get().rightHand);
                }
                break;
            case "destroySpoon":
                if (instancedSpoon != null)
                {
                    Destroy(instancedSpoon);
                    instancedSpoon = null;
                }
                break;
            default:
                break;
        }
    }

    public float waitTimeBetween = 0.25f;
    public float wait2 = 3f;
    public float meshSize = 0.5f;

    IEnumerator RaiseItem()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence3D(bubble, plopSpot.position);

        // The reward model is 1.5 times the usual size and spins at 40; this local shadows the
        // raiseFrom field, which only supplies the start position.
        Transform raiseFrom = GenerateMeshOfItem(this.raiseFrom, finalItem, 1.5f, 40f).transform;
        instancedDrips = Instantiate(drips.gameObject).GetComponent<ParticleSystem>();
        // The drips are parented to the model's first child and emit from a MeshFilter mesh found
        // on that child or below it.
        HelperMonkey.ZeroParent(instancedDrips.transform, raiseFrom.GetChild(0), true);
        var shape = instancedDrips.shape;
        MeshFilter meshFilter = instancedDrips.transform.parent.GetComponent<MeshFilter>();
        if (meshFilter == null)
            meshFilter = instancedDrips.transform.parent.GetComponentInChildren<MeshFilter>();
        shape.mesh = meshFilter.sharedMesh;
        instancedDrips.Play();
        var tween = raiseFrom.transform.ZKpositionTo(raiseTo.position, raiseTime).setEaseType(raiseEase);
        tween.start();
        while (tween.isRunning())
            yield return null;

        yield return new WaitForSeconds(wait2);
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>(null, 0, -1).Go(finalItem, true);

        // While the reward panel is open, the lighting override is reapplied once the panel starts
        // closing, and again after it is gone.
        while (UI_JunkGet_Simple.instance != null)
        {
            if (UI_JunkGet_Simple.instance.closing)
                OverrideLighting(true);
            yield return null;
        }
        OverrideLighting(true);
        yield return new WaitForSeconds(1.5f);

        ManagerSingleton<UIManager>.I().GetPanel<UI_CauldronBrew>(null, 0, 120).Init(this);

        // Models from this brew, including the plopped items, are destroyed after the brew panel
        // reopens.
        DestroyInstancedMeshes();
    }

    public GameObject GenerateMeshOfItem(Transform at, CollectableItem itm, float multiplier = 1f, float spinSpeed = 100f)
    {
        // The size is meshSize times multiplier; for example, 0.5 and 1.5 give 0.75.
        GameObject g = ItemLibrary.CollectableItem_RenderInWorld(itm, meshSize * multiplier);
        g.transform.SetPositionAndRotation(at.position, HelperMonkey.GetRandomRotation(true, true, true));
        var spin = g.gameObject.AddComponent<SpinAThing>();
        spin.z = true;
        spin.x = true; spin.y = true;
        spin.speed = spinSpeed;

        // Every generated model is recorded so that DestroyInstancedMeshes can remove it.
        if (instancedMeshes == null) instancedMeshes = new List<GameObject>();
        instancedMeshes.Add(g);
        return g;
    }

    public Transform spawnItemSpot;
    public Transform plopSpot;

    public EaseType ease1;
    public EaseType ease2;

    public Transform plopSpot2;

    public float time1;
    public float time2;

    public CraftingRecipe recPlaceholder;

    public AudioSequence plop;

    public AudioSequence bubble;

    IEnumerator PlopItem(CollectableItem itm)
    {
        Transform msh = GenerateMeshOfItem(spawnItemSpot, itm).transform;

        var tween = msh.transform.ZKpositionTo(plopSpot.position, time1).setEaseType(ease1);
        tween.start();
        splash.Play();
        // The first tween is stopped 0.02 s before its end, as the plop sound plays, and a second
        // tween then carries the item on to plopSpot2.
        yield return new WaitForSeconds(time1 - 0.02f);
        ServiceSingleton<AudioManager>.I().PlaySequence3D(plop, plopSpot.position);
        (tween as ITweenable).stop(true);
        tween = msh.transform.ZKpositionTo(plopSpot2.position, time2).setEaseType(ease2);
        tween.start();
        yield return null;
    }
    #endregion
}
