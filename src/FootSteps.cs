/*
 * Handles footstep animation events. FootA plays the left dust emitter and FootB the right; both
 * then play a footstep sound chosen from the move mode, the ground tag at this position and an
 * optional special ID. The last sound argument is 1.3 while running, judged from the parent NPC's
 * state or, with no NPC, the player's sprint flag.
 */
using UnityEngine;

public class FootSteps : MonoBehaviour {

    public bool justUseAnimationEvents = true; 

    public ParticleSystem rightFootDust;
    public ParticleSystem leftFootDust;

    public bool disableDust = false;

    public float volume = 1f; 

    IMoveMode mMoveModeComp;
    NPCController mNpc;

    private void Awake()
    {
        mMoveModeComp = GetComponentInParent<IMoveMode>();
        mNpc = GetComponentInParent<NPCController>();
    }

    public FootTag CheckGroundTag()
    {
        // Without scene data, grass is assumed.
        if (SceneData.instance == null)
            return FootTag.grass;
        return SceneData.instance.GetFootAudioTag(transform.position); 

    }
    public void FootA()
    {
        if(leftFootDust != null && !disableDust)
            leftFootDust.Play();
        PlayFoot();
    }
    public void FootB()
    {
        if (rightFootDust != null && !disableDust)
            rightFootDust.Play();
        PlayFoot();
    }
    string specialID = ""; 

    public void FootSpecial(AnimationEvent evnt)
    {
            // The event's string sets the special ID for this one step only and is cleared
            // afterward; intParameter 0 plays FootA, any other value FootB.
            specialID = evnt.stringParameter;
        if (evnt.intParameter == 0)
            FootA();
        else
            FootB();
        specialID = ""; 
    }

    void PlayFoot()
    {
        MoveMode mode = MoveMode.DEFAULT;

        if(mMoveModeComp != null)
        {
            mode = mMoveModeComp.GetMoveMode();
        }

        FootTag me = CheckGroundTag();

        AudioProperties ap = AudioLibrary.Get().GetRandomFootStepSound(mode, me, specialID);
        if (ap == null)
            return;

        bool running = false;
        if(mNpc)
        {
            running = mNpc.GetState() == NPCController.BehaviourType.wanderRun; 
        }
        else
        {
            running = Player.playerIsSprinting; 
        }
        // A null sound from the library skips playback, so steps with no matching sound stay
        // silent.
        AudioManager.Play3DClip(ap, transform.position, volume, running ? 1.3f : 1f);
    }
}
