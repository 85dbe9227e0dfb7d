/*
 * Drives a reconstitooter in the world from a record keyed by identifier: interaction buttons
 * either open its interface or deposit the held item straight in. Each frame Update watches
 * whether the record is processing, turning animations and a looping sound on or off on each
 * change, and opens or closes a HUD panel. Opening the interface goes through a cutscene state, a
 * fixed camera and a one second wait; ready then lets the cancel button leave it, and Exit
 * restores the normal state and camera.
 */
using System.Collections;
using UnityEngine;

public class NewReconstitooter : MonoBehaviour, IInteractable {
	public CameraSetting camSetting;
    private RegionData.ReconstitooterData recon;
    public string identifier;
    public Transform top;
    public SinScaleAnimate bouncyAnimate;
    public SpinAThing spinyAnimate;
    private AudioSource mProcessingSound;
    private bool mWasProcessing;
    public string sanimation = "yay";
    public Transform pickupHook;

	#region init Methods

	public bool ready = false;

	public Transform playerHook;

	/// <summary>
	/// The record is fetched by identifier and created if absent, so each identifier maps to one
	/// record shared by any component using it.
	/// </summary>
	void Awake()
    {
        recon = RegionData.ReconstitooterData.Get(identifier);
		if (recon == null)
		{
			recon = RegionData.ReconstitooterData.Add(identifier);
		}
		// The same handlers are removed in OnDestroy so the record stops calling into a destroyed
		// component.
		recon.OnProcessItem += OnProcessItem;
        recon.OnAddSlurry += OnAddSlurry;
        // Animations start off; Update turns them on when processing begins.
        EnableAnimations(false);
    }
    void EnableAnimations(bool enable)
    {
        if (bouncyAnimate != null)
            bouncyAnimate.enabled = enable;
        if (spinyAnimate != null)
            spinyAnimate.enabled = enable;
    }
    void OnDestroy() {
        if (mProcessingSound != null) {
            GameObject.Destroy(mProcessingSound.gameObject);
        }

		if (recon != null)
		{
			recon.OnProcessItem -= OnProcessItem;
			recon.OnAddSlurry -= OnAddSlurry;
		}
	}
    void OnProcessItem() 
    {
        ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().reconstitootAddItemSound, GetSoundPosition());
    }
    void OnAddSlurry() 
    {
        ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().reconstitootFinishSound, GetSoundPosition());
    }


	

    #endregion

    public void DetermineAction(PlayerInteraction i) {

		if (TownProjectState.Get(TownProjects.TownProjectTag.reconstitooterNew).Status == TownProjects.TownProjectStatus.hidden)
		{
			// While the project is hidden, neither button registers an action.
			return;
		}

		// Button 0 always registers BeginReconstitoot; button 1 registers a direct deposit only
		// when the held hotbar item is present and passes CanReconstitoot.
		if (i.btnPress == 0) {
			i.completeAction += this.BeginReconstitoot;
		} 
		
		if (i.btnPress == 1) {
			// If the held item can be reconstitooted, we can initiate the process from the outside.
			if (!i.hotbarItem.IsEmpty()) {
				if(UI_NewReconstitooter.CanReconstitoot(i.hotbarItem)) {
					i.completeAction += this.DirectDeposit;
				}
			}
		}
	}
    void DirectDeposit(PlayerInteraction i)
    {
        // The hotbar item is checked again when the action completes, not only when it was
        // registered.
        if (i.hotbarItem.IsEmpty()) return;

        // A full machine shows the full error and stops before any deposit.
        bool full = UI_NewReconstitooter.ReconstitooterIsFull(recon);
        bool valid = UI_NewReconstitooter.CanReconstitoot(i.hotbarItem);
		if (full)
		{
			UI_NewReconstitooter.ItsFullError();
			return;
		}

		if (!valid)
		{
			UI_NewReconstitooter.CantReconstitootError();
		}
		UI_NewReconstitooter.AddToReconstitooter_S(recon, i.hotbarItem);
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
    
    public void BeginReconstitoot(PlayerInteraction i) 
{			
		// Build Reconsitooter (new)
		if(TownProjectState.Get(TownProjects.TownProjectTag.reconstitooterNew).Status == TownProjects.TownProjectStatus.available)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>()
				.Init(TownProjects.TownProjectTag.reconstitooterNew, transform);
			UI_TinstleTaskInitiate.instance.action += TownProjectState.Get(TownProjects.TownProjectTag.reconstitooterNew).Begin;
		}
		// Otherwise, open the Reconstitooter interface
		else
		{
			StartCoroutine(BeginReconstitoot_Routine());
		}
	}


	IEnumerator BeginReconstitoot_Routine() {
		// The cutscene state is set first; Update treats any non-normal state as a reason to close
		// the HUD.
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

		//move camera
		CameraLerp.instance.ChangeTarget(transform);
		CameraLerp.instance.SwitchState(camSetting);
		CameraLerp.instance.InstantSnapToState();

		Player.instance.navMeshAgent.isStopped = true;
		// The player is stopped and snapped to playerHook so they stand in place for the fixed
		// camera.
		Player.instance.transform.position = playerHook.transform.position;
		Player.instance.transform.rotation = playerHook.rotation;

		// WaitForSeconds follows scaled time, so this pause stretches if the game is slowed or
		// paused.
		yield return new WaitForSeconds(1f);
		ManagerSingleton<UIManager>.I().GetPanel<UI_NewReconstitooter>().Init(this);
		// Setting ready enables the cancel handling at the end of Update.
		ready = true;
	}


	public static void Exit() {
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0);
		CameraLerp.instance.DefaultState();
		CameraLerp.instance.ChangeTargetToPlayer();
		CameraLerp.instance.InstantSnapToState();
	}

	Vector3 GetSoundPosition()
    {
        return transform.position;
    }
    bool IsProcessing()
    {
        // Null checks keep this false when the record or its list is missing.
        return (recon != null && recon.processingItems != null && recon.processingItems.Count > 0);
    }
    bool HasSlurry()
    {
        return (recon != null && recon.slurry > 0);
    }
    void Update()
    {
        bool processing = IsProcessing();
        // Work runs only when the processing state changes, so animations and the running sound
        // toggle once per transition rather than every frame.
        if (mWasProcessing != processing)
        {
            mWasProcessing = processing;
            EnableAnimations(processing);
            if (processing)
            {
                if (mProcessingSound == null)
                {
                    AudioSequence seq = AudioLibrary.Get().reconstitootRunningSound;
                    if (seq != null)
                    {
                        // Only the first clip of the running sequence is played, and the returned
                        // source is kept so it can be destroyed when processing stops or the
                        // object is destroyed.
                        mProcessingSound = ServiceSingleton<AudioManager>.I().Play3D(seq.chain[0], GetSoundPosition());
                    }
                }
            }
            else
            {
                if (mProcessingSound != null)
                {
                    GameObject.Destroy(mProcessingSound.gameObject);
                    mProcessingSound = null;
                }
            }
        }

        // The HUD should show when there is slurry or processing, the full interface is closed,
        // the game state is normal and no modal is open.
        bool valid = ((HasSlurry() || processing) && UI_NewReconstitooter.instance == null);
        // Disable HUD if we enter into any other gamestate (e.g., pause)
        if ((int)ServiceSingleton<GameManager>.I().currentState != (int)GameManager.GameState.normal || ManagerSingleton<UIManager>.I().modalOpen) {
            valid = false;
        }
        bool isValid = (!UI_ReconstitooterHUD.ClosedOrClosing());
        // Opening or closing happens only when the wanted state differs from the HUD's current
        // one, e.g. slurry appears while it is closed, so Init runs once.
        if(valid != isValid)
        {
            if(valid)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ReconstitooterHUD>().Init(this, recon);
            }
            else
            {
                UI_ReconstitooterHUD.instance.BeginClose();
            }
        }


        // ONLY DEAL WITH INPUT IF WE ARE INITIALIZED
        if (!this.ready){
		    return;
        }

        InputController.GetInputObjects(out var input, out var player);
        // Cancel closes the interface panel if open, restores the camera and state, and clears
        // ready so this runs once.
        if (input.CancelBtn(player)) {
            UI_NewReconstitooter.CloseIfInstanced();
            Exit();
            ready = false;
        }
	}

	void Reconstitoot() {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().reconstitoot);
        InventoryManager.PlayerInv().ConsumeThis(FullItemLibrary.Get().GetItem("TrashItem"), 1);

        HelperMonkey.I().PopThis(transform);


        UI_ReconstitootTooltip.Boop();

        FindObjectOfType<PlayerAnimator>().PlayClip(sanimation);

	    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.reconstitootedACan, 1);
        if (HelperMonkey.PercentBasedChance(77, 100))
        {
            GiveGummy();
        }
        else if (HelperMonkey.PercentBasedChance(85, 100))
        {
            GiveNurny();
        }
        else
        {
            GiveToken();
        }
        
    }


	void GiveToken()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("GotsaponToken"), 1, pickupHook.position, .55f);
	}

    void GiveGummy()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("GummiesItem"), 1, pickupHook.position, .55f);
	}
	void GiveNurny()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("nurny"), 1, pickupHook.position, .55f);
    }
}
