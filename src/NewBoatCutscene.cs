/*
 * Runs the boat cutscene. BeginCutscene forces intro lighting, seats the player and the boatman on
 * hooks in the boat, and starts the UI panel, boat sound and ocean ambience. It also sets going,
 * so Update moves the boat forward and keeps the cloud generator on it. Jump moves the boat to
 * jumptohere, hides the listed objects, sets speed to 3 and shows the animated logo. End fades the
 * sound out, and EndRoutine then raises endAction, waits for full black, frees the player and
 * destroys this object.
 */
using System.Collections;
using Prime31.ZestKit;
using UnityEngine;

public class NewBoatCutscene : MonoBehaviour
{
    public delegate void DoThis();

    /// <summary>
    /// Assigned in BeginCutscene, so it refers to this object only after that call.
    /// </summary>
    public static NewBoatCutscene instance;

    public Transform boat;

    public CameraSetting cs1;

    CloudGenerator cloudGenerator;

    bool going;

    public Transform playerHook;
    public Transform captainHook;
    public Transform jumptohere;
    public GameObject[] disableTheseAtEnd;

    public float speed = 1;

    /// <summary>
    /// Subscribers run one second after End is called, before the wait for a black screen.
    /// </summary>
    public event DoThis endAction;

    public void BeginCutscene()
    {
        ((LightingSystem.instance == null) ? FindObjectOfType<LightingSystem>() : LightingSystem.instance).ForceLightSettings(DataLibrary.Get().introLighting);

        // GameObject.Find only sees active objects, so an active object with exactly this name
        // must exist.
        GameObject.Find("boatcutsceneDisableMe").SetActive(false);
        instance = this;
        cloudGenerator = FindObjectOfType<CloudGenerator>();
        PutPlayerInBoat();
        PutBoatmanInBoat();
        ManagerSingleton<UIManager>.I().GetPanel<UI_BoatCutscene>().Play(boat);
        going = true;// play boat sound too
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);

        PlayBoatSound();
        ManagerSingleton<AmbienceManager>.I().PlayAmbience(AudioLibrary.AmbientAudioProperties.AmbienceFromTag(AudioLibrary.AmbienceTag.ocean));
    }

    void PlayBoatSound()
    {
        var source = boat.GetComponentInChildren<AudioSource>();
        // Volume is zeroed around Play and then tweened to 0.2 over 4 seconds, independent of time
        // scale, so the sound fades in.
        source.volume = 0;
        source.Play();
        source.volume = 0;
        source.ZKvolumeTo(0.2f, 4).setIsTimeScaleIndependent().start();
    }

    void EndBoatSound()
    {
        boat.GetComponentInChildren<AudioSource>().ZKvolumeTo(0f, 4).setIsTimeScaleIndependent().start();
        ManagerSingleton<AmbienceManager>.I().PlayAppropriateAmbience(ServiceSingleton<GameManager>.I().IsNight());
    }

    void PutPlayerInBoat()
    {
        // Control is disabled and the player is parented at the hook with zero local offset, so
        // the player rides along as the boat moves.
        Player.instance.DisableForBeingMovedInCode(true);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[15]);
        Player.instance.transform.parent = playerHook;
        Player.instance.transform.localPosition = Vector3.zero;
        Player.instance.transform.localRotation = Quaternion.identity;
    }

    void PutBoatmanInBoat()
    {
        var b = ManagerSingleton<WorldManager>.I().InstanceNPC(NPCName.boatman, captainHook, false, true);
        b.transform.parent = captainHook;
        NPCMovementManager.HookUsingJustInteractionHook(captainHook.GetComponent<InteractionHook>(), NPCName.boatman, true);
    }
    void Update()
    {
        if (!going)
        {
            return;
        }
        
        if (cloudGenerator != null)
        {
            cloudGenerator.transform.position = boat.transform.position;
        }

        // speed is in units per second along the boat's forward axis: 1 by default, 3 after Jump.
        boat.transform.position += boat.transform.forward* Time.deltaTime*speed;
    }

    public void Jump()
    {
        LightingSystem.instance.FetchAppropriateLightingSettings(true);
        LightingSystem.instance.NewCalculate();

        boat.transform.position = jumptohere.transform.position;
        boat.transform.rotation = jumptohere.transform.rotation;
        for (int i = 0; i< disableTheseAtEnd.Length; i++)
        {
            disableTheseAtEnd[i].gameObject.SetActive(false);
        }
        speed = 3;


        ManagerSingleton<UIManager>.I().GetPanel<UI_AnimatedLogo>().Init(Vector2.zero, 0.45f, false);
    }

    public void End()
    {
        StartCoroutine(EndRoutine());
        EndBoatSound();
    }

    IEnumerator EndRoutine()
    {
        yield return new WaitForSeconds(1f);
        if (endAction != null)
        {
            endAction.Invoke();
        }

        // Polls each frame until the screen is fully black, so the player is released and the
        // object removed while hidden.
        for(; ; )
        {
            if(FadeInFadeOut.TotallyBlack())
            {
                break;
            }
            yield return null;
        }

        // The player is detached from the hook before Destroy. The lines after Destroy still run,
        // because destruction takes effect at the end of the frame.
        Player.instance.transform.parent = null;
        Player.instance.ResumePlayerControl(false);
        Destroy(gameObject);
        // Passing null clears the idle override set in PutPlayerInBoat.
        Player.instance.PA().OverrideIdleAnimation((AnimationClip)null);

        LightingSystem.instance.FogOverride(false, -1, -1);
    }


}
