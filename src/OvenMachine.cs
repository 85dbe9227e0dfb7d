/*
 * Runs the crafting cutscene at a cooking station. Begin puts the player into a cutscene at
 * playerHook with the station's camera, a spoon or kettle setup and a working sound. The
 * CraftAnimation_PT1 coroutine advances craftingProgress to 1 while updating the meter, then pops
 * out the crafted mesh, or for a kettle shows a filling cup instead. End undoes Begin's changes to
 * pot, spoon, sound, tool, game state, camera and idle animation. Awake overwrites the animation
 * names and idle indexes according to ovenType.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Prime31.ZestKit;

public class OvenMachine : MonoBehaviour
{
    public Transform playerHook;
    public Transform pot;
    public Transform itemAppear;
    public Transform playerLookTarget;
    [System.NonSerialized]
    public float craftingProgress;
    public GameObject spoonPrefab;
    GameObject instancedSpoon;
    public GameObject puff;
    public ParticleSystem[] systems;

    public CameraSetting cameraSetting;
    public OvenType ovenType;

    public string preCraftAnim;
    public string endCraftAnim;
    /// <summary>
    /// Indexes into PlayerAnimationLibrary's playerIdles; Awake overwrites them for every oven
    /// type, replacing inspector values.
    /// </summary>
    public int idleLoop;
    public int craftingLoop;

    public CupAnimationAssets[] cupAnimationAssets;
    public Transform cupHk;

    public AudioSequence audioSequence;

    AudioSource mWorkingAudioSource;

    [System.Serializable]
    public class CupAnimationAssets
    {
        public string uuidOfItem;
        public GameObject cupPrefab;
        /// <summary>
        /// Returns the first entry whose uuid matches and falls back to the first entry, so an
        /// empty array throws.
        /// </summary>
        internal static CupAnimationAssets Find(string uuid, CupAnimationAssets[] from)
        {
            for (int i = 0; i < from.Length; i++)
            {
                if (from[i].uuidOfItem == uuid)
                    return from[i];
            }
            return from[0];
        }
    }
    public enum OvenType
    {
        hotplate,
        fabricuter,
        kettle,
        oven,
        oldTimeyOven
    }
    private void Awake()
    {
        switch(ovenType)
        {
            case OvenType.hotplate:
                preCraftAnim = "cooking_pre";
                endCraftAnim = "cooking_end";
                craftingLoop = 13;
                idleLoop = 12;
                break;
            case OvenType.fabricuter:
                // The fabricuter uses the same clip before and after crafting.
                preCraftAnim = "noWater";
                endCraftAnim = "noWater";
                idleLoop = 0;
                craftingLoop = 10;
                break;
            case OvenType.kettle:
                idleLoop = 18;
                craftingLoop = 17;
                preCraftAnim = "talking_rubbinghands";
                // The kettle has no end clip.
                endCraftAnim = "";
                break;
            case OvenType.oven:
            case OvenType.oldTimeyOven:
                preCraftAnim = "cooking2_pre";
                endCraftAnim = "cooking2_end";
                craftingLoop = 20;
                idleLoop = 19;
                break;
            
        }
    }

    void BeginCup(CupAnimationAssets assets, float time)
    {
        StartCoroutine(BeginCupRoutine(assets, time));
    }

    IEnumerator BeginCupRoutine(CupAnimationAssets assets, float time)
    {
        var cup = Instantiate(assets.cupPrefab, cupHk);
        var liquid = cup.transform.Find("liquid");
        // The liquid starts at 30% height and grows over time minus 0.3 s; the cup shrinks after
        // time plus 0.5 s. With a duration of 4: full at 3.7 s, shrinking from 4.5 s to 4.75 s.
        liquid.localScale = new Vector3(1, 0.3f, 1);
        liquid.ZKlocalScaleTo(new Vector3(1, 1, 1), time - 0.3f).setEaseType(Prime31.ZestKit.EaseType.Linear).start();
        yield return new WaitForSeconds(time + 0.5f);
        StartCoroutine(DestroyItem(cup, 0.25f));
    }

    public IEnumerator CraftAnimation_PT1(Mesh msh, UI_LinearMeter mtr, Transform meterBG, Transform meter, CraftingRecipe rec)
    {
        
        if (ovenType == OvenType.kettle)
        {
            // The cup prefab is chosen by the recipe output's uuid.
            BeginCup(CupAnimationAssets.Find(rec.outItem.itm.referenceUUID, cupAnimationAssets), rec.craftDuration);
        }

        int i = 0;
        for (i = 0; i < systems.Length; i++)
        {
            systems[i].Play();
        }

        switch (ovenType)
        {
            case OvenType.fabricuter:
                ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fabricatorCraftingSound);
                break;
            case OvenType.kettle:

                ServiceSingleton<AudioManager>.I().PlaySequence(audioSequence);
                break;
        }

        // animate the player
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[craftingLoop]);
        Player.instance.PA().PlayClip(preCraftAnim, 1f);
        while (craftingProgress < 1f)
        {
            // The meter is set before the increment, so the loop's last frame shows the value from
            // before it crossed 1.
            mtr.HardSet(craftingProgress, 1f);
            // Per-frame gain is speed * deltaTime / craftDuration. With an oven (speed 2) and a
            // duration of 4 s, progress reaches 1 in about 2 s.
            craftingProgress += CraftingSpeed() * Time.deltaTime * (1 / rec.craftDuration);
            yield return null;
        }
        Player.instance.PA().PlayClip(endCraftAnim, 1f);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[idleLoop]);

        // Both meter objects are hidden once crafting completes.
        meterBG.gameObject.SetActive(false);
        meter.gameObject.SetActive(false);
        if (ovenType != OvenType.kettle)
        {
            var _itm = HelperMonkey.MakeMesh(msh).transform;
            // Scaled by width to 0.25 for a hotplate and 0.34 for the other non-kettle types.
            GraphicsLibrary.ResizeMesh(_itm.transform, _itm.GetComponent<MeshRenderer>(), RenderUIMesh.SizeAdjusterMethod.width, ovenType == OvenType.hotplate ? 0.25f : 0.34f);
            _itm.position = itemAppear.position;
            
            Instantiate(puff, _itm.position, Quaternion.identity);
            // Rises 0.25 units over 0.45 s; PT2 starts shrinking it after 0.75 s.
            _itm.ZKpositionTo(_itm.transform.position + (Vector3.up * 0.25f), 0.45f).setEaseType(EaseType.BackOut).start();
            StartCoroutine(CraftAnimation_PT2(_itm));
        }
        for (i = 0; i < systems.Length; i++)
        {
            systems[i].Stop();
        }
    }

    float CraftingSpeed()
    {
        switch (ovenType)
        {
            // The default case covers the fabricuter.
            default:
                return 1;
            case OvenType.oldTimeyOven:
                return 1.5f;
            case OvenType.oven:
                return 2;
            case OvenType.kettle:
            case OvenType.hotplate:
                return 1;
        }
    }

    IEnumerator CraftAnimation_PT2(Transform item)
    {
        yield return new WaitForSeconds(0.75f);
        StartCoroutine(DestroyItem(item.gameObject));
    }

    IEnumerator DestroyItem(GameObject itm, float scaleTime = 0.5f)
    {
        var scaleFix = itm.transform.ZKlocalScaleTo(Vector3.zero, scaleTime).setEaseType(EaseType.SineOut);
        scaleFix.start();
        // Polls every frame until the tween finishes, so the object is only destroyed once it has
        // shrunk to zero.
        while (scaleFix.isRunning())
        {
            yield return null;
        }

        Destroy(itm);
    }

    public void Begin()
    {
        if (playerLookTarget != null)
        {
            // The static look target is cleared again in End.
            PlayerAnimator.overrideTarget = playerLookTarget;
        }
        switch(ovenType)
        {
            case OvenType.hotplate:
            case OvenType.oven:
            case OvenType.oldTimeyOven:
                pot.gameObject.SetActive(true);
                // The spoon is parented to the player's right hand; End destroys it for the same
                // oven types.
                instancedSpoon = Instantiate(spoonPrefab, PropJoint.Get().rightHand);
                var soundSequence = AudioLibrary.Get().hotplateCookingSound;
                if(soundSequence != null)
                mWorkingAudioSource = ServiceSingleton<AudioManager>.I().Play2D(soundSequence.chain[0], 1, 1);
                break;
            case OvenType.kettle:
                // The kettle hides the pot during crafting and End shows it again, the reverse of
                // the other types.
                pot.gameObject.SetActive(false);

                break;
        }
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[idleLoop]);
        CameraLerp.instance.ChangeTarget(transform, false);
        CameraLerp.instance.SwitchState(cameraSetting);
        // The camera snaps to the station setting instantly.
        CameraLerp.instance.InstantSnapToState();
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        ToolJoint.Get().Cutscene_NoTool(true);
        // The nav agent is stopped before the player is moved, so it does not steer them off the
        // hook.
        Player.instance.navMeshAgent.isStopped = true;
        Player.instance.transform.position = playerHook.position;
        Player.instance.transform.rotation = playerHook.rotation;

    }

    public void End()
    {
       
        switch (ovenType)
        {
            case OvenType.hotplate:
            case OvenType.oven:
            case OvenType.oldTimeyOven:
                pot.gameObject.SetActive(false);
                if (instancedSpoon != null)
                    Destroy(instancedSpoon);
                if (mWorkingAudioSource != null)
                {
                    Destroy(mWorkingAudioSource.gameObject);
                    mWorkingAudioSource = null;
                }
                break;
            case OvenType.kettle:
                pot.gameObject.SetActive(true);
                break;
        }
        ToolJoint.Get().Cutscene_NoTool(false);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
        CameraLerp.InstantDefault();
        // Restores the idle animation to playerIdles[0] whatever ovenType set.
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        PlayerAnimator.overrideTarget = null;
    }
}
