/*
 * Drives an interactive factory machine that plays a scripted cutscene when the player uses it.
 * Play runs each element in order through PlayElement. It then asks EventChain_BungleFactory
 * whether all machines are flipped and, if so, plays the security-guard reaction before returning
 * to normal play. Rewind and Warm_Done put the machine's props into their start or finished pose
 * without a cutscene. NumberCompletedInThisScene counts activated machines through a static cache
 * shared by every instance.
 */
using System.Collections;

using UnityEngine;

using Prime31.ZestKit;

public class FactoryMachineInteraction : MonoBehaviour, IInteractable
{
    public Type type;

    [System.Serializable]
    public class InteractionCutsceneElement
    {
        public CSElementType csElementType;
        public Transform transform;
        public CameraSetting cameraSetting;
        public ParticleSystem particleSystem;
        public AnimationClip animationClip;
        public NPCName whom;
        public float wait;
    }
    public enum CSElementType
    {
        none, cameraChange, particlePlay, raiseLiquid, reset, playerCharacterAnimation, alarm, npcReact, beltSpeed, lowerShutter, marcotReact,
    }
    /// <summary>
    /// The main cutscene for this machine. GetElement looks only here, not in elements2.
    /// </summary>
    public InteractionCutsceneElement[] elements;
    public InteractionCutsceneElement[] elements2;

    public bool activated;
    public AudioSequence audio;

    /// <summary>
    /// Blocked after its own use and once the quest has reached machinesTriggered.
    /// </summary>
    public bool CanBeInteractedWith() { return !activated && ManagerSingleton<QuestManager>.I().bungleFactory_state < EventChain_BungleFactory.EventState.machinesTriggered; }
    /// <summary>
    /// Only the primary button press (btnPress 0) queues Interact on the interaction's complete
    /// action.
    /// </summary>
    public void DetermineAction(PlayerInteraction i) { if (i.btnPress == 0) i.completeAction += Interact; }

    void Awake()
    {
    }


    private void Interact(PlayerInteraction i)
    {
        // activate
        StartCoroutine(Play());
    }

    /// <summary>
    /// Marks the machine activated before anything else, so CanBeInteractedWith is false throughout
    /// the cutscene. Each element finishes, including its wait, before the next starts.
    /// </summary>
    IEnumerator Play()
    {
        //play audio
        activated = true;
        ServiceSingleton<AudioManager>.I().PlaySequence(audio);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        for (int i = 0; i < elements.Length; i++)
        {
            yield return StartCoroutine(PlayElement(elements[i]));
        }

        EventChain_BungleFactory.RefreshChaos();
        if (EventChain_BungleFactory.MachinesFlipped())
        {
            EventChain_BungleFactory.instance.AllMachinesTriggered();
            yield return StartCoroutine(SecurityGuardReact());
        }

        CameraLerp.InstantDefault();
        // The NPC reload runs as a coroutine on the event chain object, so it keeps going
        // independently of this machine.
        EventChain_BungleFactory.instance.StartCoroutine(EventChain_BungleFactory.instance.ReloadNPCs());
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);

        EventChain_BungleFactory.RefreshChaos();
        yield break;
    }
    /// <summary>
    /// The local elements2 hides the field. The guard reaction comes from whichever tankOverflow
    /// machine in the scene is found last, not from this machine.
    /// </summary>
    IEnumerator SecurityGuardReact()
    {
        InteractionCutsceneElement[] elements2 = null ;
        var machines = FindObjectsOfType<FactoryMachineInteraction>();
        for (int i = 0; i < machines.Length; i++)
        {
            if(machines[i].type == Type.tankOverflow)
                elements2 = machines[i].elements2;
        }
        for (int i = 0; i < elements2.Length; i++)
        {
            yield return StartCoroutine(PlayElement(elements2[i]));
        }
        yield break;
    }

    /// <summary>
    /// Every case falls through to a wait of el.wait seconds, so the wait paces each step even for
    /// the none type.
    /// </summary>
    IEnumerator PlayElement(InteractionCutsceneElement el)
    {
        switch(el.csElementType)
        {
            case CSElementType.cameraChange:
                CameraLerp.InstantSwitch(el.transform, el.cameraSetting);
                break;
            case CSElementType.particlePlay:
                el.particleSystem.Play();
                break;
            case CSElementType.raiseLiquid:
                el.transform.gameObject.GetComponent<Animation>().Play(); 
                break;
            case CSElementType.reset:
                Rewind();
                break;
            case CSElementType.playerCharacterAnimation:
                Player.instance.Teleport(el.transform);
                Player.instance.PA().QuickPlayClip(el.animationClip);
                break;
            case CSElementType.alarm:
                el.transform.GetComponent<FactoryAlarm>().on = true;
                break;
            case CSElementType.npcReact:
                NPCController.Get(el.whom).PerformGesture(DialogueGroup.DialogueGesture.headScratchNo, DialogueGroup.DialogueFX.alarmed);
                NPCController.Get(el.whom).GetComponentInChildren<FaceAnimator>().PlayEmotion(DialogueGroup.DialogueEmote.horror);
                CameraLerp.InstantSwitch(NPCController.Get(el.whom).transform, el.cameraSetting);
                break;
            case CSElementType.beltSpeed:
                ConvBelt.Goofy("speedyBelt");
                break;
            case CSElementType.lowerShutter:
                el.transform.ZKlocalScaleTo(Vector3.one, 0.25f).setEaseType(EaseType.QuartOut).start();
                break;
            case CSElementType.marcotReact:
                NPCMovementManager.HookUsingJustInteractionHook(InteractionHook.Find("marcot2_hk"), NPCName.bungleFactory_marcot, false, true);
                NPCController.Get(NPCName.bungleFactory_marcot).SwitchState(NPCController.BehaviourType.wanderRun);
                break;
        }
        yield return new WaitForSeconds(el.wait);
        yield break;
    }
    static FactoryMachineInteraction[] inThisScene;
    /// <summary>
    /// Rebuilds the static cache when it is empty. If any cached machine has been destroyed, it
    /// drops the cache and recurses once to rescan. Example: three machines with two activated
    /// returns 2.
    /// </summary>
    internal static int NumberCompletedInThisScene()
    {
        if (inThisScene == null || inThisScene.Length == 0) inThisScene = FindObjectsOfType<FactoryMachineInteraction>() ;
        int completed = 0;
        for (int i = 0; i < inThisScene.Length; i++)
        {
            if(inThisScene[i] == null)
            {
                inThisScene = null;
                return NumberCompletedInThisScene();
            }
            if(inThisScene[i].activated) completed++;
        }

        return completed;
    }

    /// <summary>
    /// Returns the props to their start pose. The tank's liquid animation is sampled at time 0. The
    /// belt loses its speed-up and the shutter is set back to y-scale 0.1, the reverse of the
    /// lowerShutter tween to full scale.
    /// </summary>
    void Rewind()
    {
        switch (type)
        {
            case Type.tankOverflow:
                InteractionCutsceneElement el = GetElement(CSElementType.raiseLiquid);
                el.transform.gameObject.GetComponent<Animation>().Stop();
                el.transform.gameObject.GetComponent<Animation>().clip.SampleAnimation(el.transform.gameObject, 0f);
                break;

            case Type.beltSpeed:
                ConvBelt.DeGoofy("speedyBelt");
                GetElement(CSElementType.lowerShutter).transform.localScale = new Vector3(1, 0.1f, 1);
                break;
        }
    }

    void Warm_NotDone()
    {
    }

    /// <summary>
    /// Finished pose: the tank's liquid animation is sampled at its clip length and the alarm
    /// switched on. For a burst tank the particles play and the alarm is switched on.
    /// </summary>
    void Warm_Done()
    {
        switch (type)
        {
            case Type.tankOverflow:
                InteractionCutsceneElement el = GetElement(CSElementType.raiseLiquid);
                el.transform.gameObject.GetComponent<Animation>().Stop();
                el.transform.gameObject.GetComponent<Animation>().clip.SampleAnimation(el.transform.gameObject, el.transform.gameObject.GetComponent<Animation>().clip.length);
                GetElement(CSElementType.alarm).transform.GetComponent<FactoryAlarm>().on = true;
                break;
            case Type.tankBurst:
                GetElement(CSElementType.particlePlay).particleSystem.Play();
                GetElement(CSElementType.alarm).transform.GetComponent<FactoryAlarm>().on = true;
                break;
        }
    }

    /// <summary>
    /// Returns the first element of that type, or null if there is none.
    /// </summary>
    InteractionCutsceneElement GetElement(CSElementType csElementType)
    {
        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].csElementType == csElementType) return elements[i];
        }

        return null;
    }

    public string[] FetchHeaders()
    {
        return new string[] { };
    }

    void Start()
    {
        
    }

    void Update()
    {
    }

    public enum Type
    {
        none, tankOverflow, tankBurst, beltSpeed,
    }
}
