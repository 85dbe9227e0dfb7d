/*
 * Drives the glimmy globe station. Interacting in spring switches the game to a frameless cutscene
 * state, walks the player to one of four hooks and opens the design panel. LookAtSnowGlobeInstance
 * steps through the hooks cyclically, moving the player and camera and recording the current hook
 * in the static spotLookingAt, which Exit clears. FullCreateRoutine plays the creation sequence by
 * starting one coroutine per configured AnimationAction, each waiting its own delay. A "spawn"
 * action builds either a species globe from the static providedFigurine or a recipe item mesh,
 * then grows and spins it into place, and after seven seconds the panel's take button appears.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class SnowglobeInteractor : MonoBehaviour, IInteractable
{
    public AnimationAction[] animationActions;

    public float spawnTime;

    /// <summary>
    /// Static, so it must be set before a spawn action runs on a figurine hook, because DoAction
    /// reads species and rarity from it.
    /// </summary>
    static public FigurineItem providedFigurine;

    public float rotDur;
    public EaseType rotEase;
    /// <summary>
    /// Hook indices wrap within 0 to 3, and the upper check in LookAtSnowGlobeInstance uses the
    /// literal 3, so this count and that check have to change together.
    /// </summary>
    public const int numberOfSpots = 4;

    public AudioSequence audio;
    /// <summary>
    /// -1 means no hook is being viewed; being static, the value is shared by every instance.
    /// </summary>
    public static int spotLookingAt = -1;
    public Transform[] hooks;

    /// <summary>
    /// One step of the creation sequence: type selects the branch in DoAction or DoAction_Basic,
    /// obj holds the prefab or CameraSetting, waitTime is the delay from the routine's start,
    /// stringValue is the clip name and ease shapes the spawn scale tween.
    /// </summary>
    [System.Serializable]
    public class AnimationAction
    {
        public string type;
        public Object obj;
        public float waitTime;
        public string stringValue;
        public EaseType ease;
    }

    /// <summary>
    /// Any nonzero value replaces the species passed to GenerateSnowglobe.
    /// </summary>
    public OobletSpecies overrideSpec;

    #region interactable stuff

    public bool CanBeInteractedWith()
    {
        return GameManager.SpringDate();
    }

    void Awake()
    {
        // Hook i is reset with recipes[i], so recipes needs at least as many entries as hooks.
        for (int i = 0; i < hooks.Length; i++)
        {
            hooks[i].GetComponent<GlimmyGlobeSpot>()
                .Reset(GlimmyGlobeLibrary.Get().recipes[i]); //new behaviour: it remembers all 4's statuses
        }
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button 0 does anything; OpenSnowglobe is queued to run when the interaction
        // completes.
        if (i.btnPress == 0)
        {
            i.completeAction += OpenSnowglobe;
        }
    }

    #endregion

    public void WalkToHook(int index)
    {
        hooks[index].GetComponent<GlimmyGlobeSpot>()
            .Reset(GlimmyGlobeLibrary.Get().recipes[index]); //new behaviour: it remembers all 4's statuses
        // The player paths to the animHook's position and ends up facing along its forward
        // direction.
        var t = hooks[index].Find("animHook");
        Player.instance.SetPathTargetWithFixedOrientation(t.position, t.position + t.forward);
        PlayerAnimator.overrideTarget = hooks[index];
    }

    /// <summary>
    /// Static form of DoAction for sequences outside this class; a "custom" action is handed to the
    /// caller's callback, which must then be non-null, and unknown types do nothing after the wait.
    /// </summary>
    public static IEnumerator DoAction_Basic(AnimationAction act, System.Action<AnimationAction> customIfApplicable)
    {
        yield return new WaitForSeconds(act.waitTime);

        switch (act.type)
        {
            case "camera":
                CameraLerp.instance.SwitchState(act.obj as CameraSetting);
                CameraLerp.instance.InstantSnapToState();
                break;

            case "animation":
                Player.instance.PA().PlayClip(act.stringValue);
                break;

            case "custom":
                customIfApplicable(act);
                break;

            default:
                break;
        }
    }

    IEnumerator DoAction(AnimationAction act, int hkIndex)
    {
        // Hooks that UI_EnclosureDesignB reports as salad indices spawn the recipe's output item
        // mesh; every other hook spawns a figurine globe.
        bool figurine = !UI_EnclosureDesignB.IsSaladIndex(hkIndex);

        yield return new WaitForSeconds(act.waitTime);

        switch (act.type)
        {
            case "particles":
                Instantiate(act.obj as GameObject, hooks[hkIndex].position, (act.obj as GameObject).transform.rotation);
                break;

            case "camera":
                CameraLerp.instance.SwitchState(act.obj as CameraSetting);
                CameraLerp.instance.InstantSnapToState();
                break;

            case "animation":
                Player.instance.PA().PlayClip(act.stringValue);
                break;

            case "spawn":

                GameObject sg;
                if (figurine)
                {
                    // Size and index are both the hook index, so each hook always uses the same
                    // globe size preset.
                    sg = GenerateSnowglobe(providedFigurine.species, providedFigurine.rar, hkIndex, hkIndex);
                }
                else
                {
                    sg = HelperMonkey.MakeMesh(GlimmyGlobeLibrary.Get().recipes[hkIndex].outItem.itm.GetMesh(0),
                        null);
                    sg.transform.position = hooks[hkIndex].position;
                    GraphicsLibrary.ResizeMesh(sg.transform, sg.GetComponent<MeshRenderer>(),
                        RenderUIMesh.SizeAdjusterMethod.width, 1f);
                }

                // The original x scale is read and the object waits two frames 200 units above the
                // hook; only then is it shrunk to 0.01 and brought back down, so it reappears
                // already at the start of its grow tween.
                sg.transform.position += Vector3.up * 200;

                float size = sg.transform.localScale.x;

                yield return null;
                yield return null;

                sg.transform.localScale = Vector3.one * 0.01f;

                // Only the x component was recorded, so the object grows back to a uniform scale
                // over spawnTime.
                sg.transform.ZKlocalScaleTo(Vector3.one * size, spawnTime).setEaseType(act.ease).start();
                
                sg.transform.position -= Vector3.up * 200;

                // The hook's bowl and clumps are hidden so only the new object shows at that spot.
                hooks[hkIndex].GetComponent<GlimmyGlobeSpot>().bowl.SetActive(false);
                hooks[hkIndex].GetComponent<GlimmyGlobeSpot>().clumpsRoot.gameObject.SetActive(false);

                var simpleQuat = sg.transform.localRotation;

                // A 180° turn about y is applied and then tweened back to the saved local rotation
                // over rotDur, giving a half spin as it appears.
                sg.transform.rotation *= Quaternion.Euler(0, 180, 0);

                sg.transform.ZKlocalRotationTo(simpleQuat, rotDur).setEaseType(rotEase).start();

                break;

            default:
                break;
        }
    }

    public IEnumerator FullCreateRoutine(int index)
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(audio);

        // The player is snapped straight to the animHook pose instead of walking there.
        Player.instance.transform.position = hooks[index].Find("animHook").position;
        Player.instance.transform.rotation = hooks[index].Find("animHook").rotation;

        // Every action starts at once, so each waitTime counts from this moment rather than from
        // the previous action's end.
        for (int i = 0; i < animationActions.Length; i++)
        {
            StartCoroutine(DoAction(animationActions[i], index));
        }
        
        // This fixed seven-second wait does not depend on the actions' own wait times.
        yield return new WaitForSeconds(7f);

        ManagerSingleton<UIManager>.I().GetPanel<UI_EnclosureDesignB>().ShowTakeButton();
    }

    void OpenSnowglobe(PlayerInteraction pi)
    {
        // Resetting to -1 makes the +1 step below land on hook 0.
        spotLookingAt = -1;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame);
        LookAtSnowGlobeInstance(+1);
        ManagerSingleton<UIManager>.I().GetPanel<UI_EnclosureDesignB>().Init(spotLookingAt, this);
    }

    public void Exit()
    {
        CameraLerp.InstantDefault();
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        spotLookingAt = -1;
    }

    public bool LookAtSnowGlobeInstance(int v)
    {
        // Example: at hook 3 a step of +1 gives 4, which wraps to 0; at hook 0 a step of -1 gives
        // -1, which wraps to 3. Only one wrap is applied, so steps must stay within -4 to +4.
        v += spotLookingAt;

        if (v < 0)
            v += numberOfSpots;
        if (v > 3)
            v -= numberOfSpots;

        WalkToHook(v);

        CameraLerp.instance.ChangeTarget(hooks[v]);
        // Every hook uses the same camera setting, cams[1], with only the target changing.
        var cam = GlimmyGlobeLibrary.Get().cams[1];
        CameraLerp.instance.SwitchState(cam);

        spotLookingAt = v;
        return true;
    }

    public GameObject GenerateSnowglobe(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rar, int size, int index)
    {
        if (overrideSpec != 0)
        {
            spec = overrideSpec;
        }

        // A new empty GameObject is the globe's parent, placed at the hook and turned 90° about y
        // from it.
        var locQ = new GameObject().transform;
        locQ.position = hooks[index].position;
        locQ.rotation = (hooks[index].rotation * Quaternion.Euler(0, 90, 0));

        var ggp = GlimmyGlobeLibrary.GetPreset(spec, size);
        var sg = Instantiate(ggp.prefab, locQ);
        sg.GetComponent<Snowglobe>().Init(spec, rar, this, size, index, ggp);
        // The hook's spot records the spawned globe.
        hooks[index].GetComponent<GlimmyGlobeSpot>().spawnedGlimmy = sg;

        return sg;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
}
