/*
 * Runs the station where the player sends ooblets into the Wildlands. Interacting either offers
 * the next available Wildlands level task or opens the Wildlands UI. ChooseOobletRoutine_UI
 * freezes the follower ooblets, lists the player's ooblets and waits on depositing, which the
 * cancel callback or the end of Scan_Routine clears. Confirming a choice opens a dialog whose
 * action starts Scan_Routine. That routine walks the ooblet from oobletFrom to oobletTo under a
 * fixed camera, then deposits it into OobletManager's Wildlands data, or for a guest only removes
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Stats;
using UnityEngine.UI;

public class OobletDepositInteractor : MonoBehaviour, IInteractable, IStandHelper
{
    /// <summary>
    /// Assigned in Awake; with several stations, the last one awoken is the one stored.
    /// </summary>
    public static OobletDepositInteractor instance;

    public DoorToScene gate;

    Transform _transform;

    public CameraSetting tinstleTaskCam;

    /// <summary>
    /// The player has no stand requirement for this station.
    /// </summary>
    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        // Stand distance range of 0 to 0.
        return new NumberLibrary.MinMax(0, 0);
    }

    void Awake()
    {
        _transform = transform;
        instance = this;
        // The door of the scene connection to badgetownWilds; Scan_Routine opens it for the
        // ooblet's walk.
        gate = SceneData.instance.GetSceneConnection(SceneTag.badgetownWilds).Door() as DoorToScene;
        RefreshAlertBounce();
    }

    public void RefreshAlertBounce()
    {
        // The bobbing animator and particles run only while a Wildlands challenge exists and is
        // unseen. Otherwise the bobber is reset to its local origin and rotation and the particles
        // are stopped.
        var c = WildlandsChallenge.Get(false);
        var active = false;

        if (c != null)
            active = !c.seen;

        SinPositionAnimator sp = GetComponentInChildren<SinPositionAnimator>();
        sp.enabled = active;
        if (!active)
        {
            sp.transform.localPosition = Vector3.zero;
            sp.transform.localRotation = Quaternion.identity;
        }

        var p = GetComponentInChildren<ParticleSystem>();
        if (p != null)
        {
            if (!active)
                p.Stop();
            else
                p.Play();
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button 0 schedules LaunchDeposit on completeAction; other buttons add nothing.
        if (i.btnPress == 0)
        {
            i.completeAction += LaunchDeposit;
        }
    }

    void LaunchWildlands(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Wildlands>().Init(false);
        ManagerSingleton<OobletManager>.I().wildlandsUIOpened = true;
    }

    void LaunchDeposit(PlayerInteraction i)
    {
        var l = ManagerSingleton<WorldManager>.I().wildlandsLevel;

        // Linked town projects are refreshed before any task Status is read below.
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();

        // The level tasks are tried in the order 2, 6, 10; the first whose level is above
        // wildlandsLevel and whose task is available opens the task prompt, with Begin run on
        // confirm. Example: at level 3 with the level-6 task available, the level-6 prompt opens.
        // At level 10, or with no task available, the Wildlands UI opens.
        if (l < 2 && TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands, true).Status == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.level2Wildlands, _transform, tinstleTaskCam);
            UI_TinstleTaskInitiate.instance.action += TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands, true).Begin;
            WildlandsChallenge.Get(true);
        } else if (l < 6 && TownProjectState.Get(TownProjects.TownProjectTag.level6Wildlands, true).Status == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.level6Wildlands, _transform, tinstleTaskCam);
            UI_TinstleTaskInitiate.instance.action += TownProjectState.Get(TownProjects.TownProjectTag.level6Wildlands, true).Begin;
        } else if (l < 10 && TownProjectState.Get(TownProjects.TownProjectTag.level10Wildlands, true).Status == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.level10Wildlands, _transform, tinstleTaskCam);
            UI_TinstleTaskInitiate.instance.action += TownProjectState.Get(TownProjects.TownProjectTag.level10Wildlands, true).Begin;
        } else
            LaunchWildlands(i);
    }

    public string[] FetchHeaders()
    {
        // Always returns an empty header array.
        return new string[] { };
    }

    void FreezeOutgridsOoblets()
    {
        // Takes the outgrid NPC's instanced follow babies out of navigation control, skipping
        // missing objects and those without FollowBaby.
        GameObject[] ooblets = NPCController.Get(NPCName.outgrid).instancedFollowBabies;

        for (int i = 0; i < ooblets.Length; i++)
        {
            if (ooblets[i] == null)
                continue;

            FollowBaby fol = ooblets[i].GetComponent<FollowBaby>();

            if (fol == null)
                continue;

            fol.OC().DisableForBeingMovedInCode();
        }
    }

    void FreezePlayersOoblets(bool toggle)
    {
        List<PlayerOoblet> ooblets = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();
        for (int i = 0; i < ooblets.Count; i++)
        {
            if (ooblets[i] == null)
                continue;

            FollowBaby fol = ooblets[i].FollowBaby;

            if (fol == null)
                continue;

            if (toggle)
            {
                fol.OC().DisableForBeingMovedInCode();
                // Followers are lined up behind the player, 0.5 units apart: index 0 at 0.5, index
                // 1 at 1.0, index 2 at 1.5.
                fol.transform.position = Player.instance.transform.position - Player.instance.transform.forward * (i + 1) * 0.5f;
            }
            else
                fol.OC().ResumeNavMeshAgentControl();

        }
    }

    // Ooblet chosen
    OobletStats oobletChosen;
    /// <summary>
    /// The ooblet's start pose, its walk target, and the camera used during Scan_Routine.
    /// </summary>
    public Transform oobletFrom;
    public Transform oobletTo;
    public CameraSetting cs1;

    public IEnumerator ChooseOobletRoutine_UI()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

        // close wildlands UI
        UI_Wildlands.CloseIfNotClosed();

        // stop players ooblets
        FreezePlayersOoblets(true);

        depositing = true;
        // The cancel flag is reset at the start of each run; Wildlands_Canceled sets it.
        playerCanceledRehome = false;
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericOobletList>().Init(UI_Wildlands.rehomeTooltip.ToString(), Wildlands_ConfirmChooseOoblet, Wildlands_Canceled, true, false);
        UI_GenericOobletList.instance.EnableCancelButton();
        // Waits until depositing is cleared, by a cancel or by the end of Scan_Routine; either way
        // the Wildlands UI is then reopened with Init(false).
        while (depositing)
            yield return null;

        ManagerSingleton<UIManager>.I().GetPanel<UI_Wildlands>().Init(false);
    }

    bool tutorialing = false;
        
    void FinishedSplain()
    {
        TutorialTextLibrary.Get().End();
        tutorialing = false;
    }

    /// <summary>
    /// Public and static; set only when the player cancels, reset when a new choice starts.
    /// </summary>
    static public bool playerCanceledRehome = false;

    void Wildlands_Canceled(OobletStats ooblet)
    {
        playerCanceledRehome = true;
        depositing = false;
        FreezePlayersOoblets(false);
    }

    void Wildlands_ConfirmChooseOoblet(OobletStats playerOoblet)
    {
        var ps = ManagerSingleton<OobletManager>.I().playerOoblets;
        // With one ooblet or none, an error is shown and the list stays open, so the last ooblet
        // can never be deposited.
        if (ps.Count <= 1)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_Wildlands.atLeastOneErr.ToString(), -1, false, true, true);
            return;
        }

        oobletChosen = playerOoblet;
        // The choice is stored here; ChooseOoblet runs only if the confirmation dialog's action
        // fires.
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(UI_Wildlands.areYouSure.ToString(oobletChosen.NickName), 0f, false);
        UI_ConfirmationDialog.instance.action += ChooseOoblet;
    }

    void ChooseOoblet()
    {
        // depositing stays true while the scan runs, so ChooseOobletRoutine_UI keeps waiting until
        // Scan_Routine clears it.
        FollowBaby babyOfOoblet = oobletChosen.GetOobOfType<FollowBaby>();
        babyOfOoblet.doFollow = false;
        UI_GenericOobletList.instance.BeginClose();
        StartCoroutine(Scan_Routine(babyOfOoblet, oobletChosen));
    }

    bool oobletLeaving = false;

    bool depositing = false;

    /// <summary>
    /// Waits are 1 s after the intro and 0.5 s before the wave, then until the ooblet strictly
    /// reaches oobletTo or the timeout reports TimedOut(10), then 1 s. A guest run enters the
    /// cutscene itself, skips Deposit, shows the returned message and reopens the Wildlands UI with
    /// Init(true).
    /// </summary>
    public IEnumerator Scan_Routine(FollowBaby followBaby, OobletStats playerOoblet, bool isGuest = false)
    {
        if (isGuest)
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

            // close wildlands UI
            UI_Wildlands.CloseIfNotClosed();
        }

        // Stats are read before PoofDestroy removes the ooblet, so Deposit and the messages can
        // still use them.
        OobletStats oob = followBaby.Stats();
        OobletController babyOC = followBaby.OC();
        followBaby.doFollow = false;
        babyOC.DisableForBeingMovedInCode();
        babyOC.transform.position = oobletFrom.position;
        babyOC.transform.rotation = oobletFrom.rotation;
        babyOC.SetPropsofNavAgentToDefault();

        // move camera
        CameraLerp.InstantSwitch(_transform, cs1, false);

        babyOC.PlayStarjump();

        // open pod door
        gate.OpenDoors(4f);

        // ooblet intro
        yield return new WaitForSeconds(1f);

        // send ooblet to waddle
        babyOC.ResumeNavMeshAgentControl();
        DataLibrary.SetAgentAvoidance(babyOC.NavAgent(), DataLibrary.AvoidanceLevel.walkingNPC, true);
        babyOC.NavAgent().SetDestination(oobletTo.position);

        // watch for timeouts
        HelperMonkey.Timeout timeout = new HelperMonkey.Timeout();

        // turn on ooblet sounds until complete
        oobletLeaving = true;
        // Leaving sounds loop while oobletLeaving is true, which is cleared once the walk ends or
        // times out.
        StartCoroutine(OobletLeavingAudio(followBaby.gameObject));

        yield return new WaitForSeconds(.5f);

        // Player waves to the ooblet
        Player.instance.PA().PlayClip("wave4", 1f);

        // wait until ooblet is at place or timer
        while (!babyOC.ReachedTarget_Strict() && !timeout.TimedOut(10))
            yield return null;

        oobletLeaving = false;

        // Say goodbye
        if (!isGuest)
            Deposit(oob);
            
        // The ooblet is poofed whether or not it was deposited.
        babyOC.PoofDestroy();

        // notification
        if (!isGuest)
        {
            var s = TextObject.Create("UI_Wildlands/depositedMsg", "{0} deposited in the Wildlands", "").ToString(new string[] { oob.NickName });
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(s, 100f, "", 3, 0f, AudioLibrary.Get().scanComplete, false);
        } else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(UI_Wildlands.oobReturned.ToString(oob.NickName), 100f, "", 3, 0f, AudioLibrary.Get().scanComplete, false);
        }

        yield return new WaitForSeconds(1f);
        // Clearing depositing releases ChooseOobletRoutine_UI's wait, and the player's followers
        // get navigation control back.
        depositing = false;
        FreezePlayersOoblets(false);

        if (isGuest)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_Wildlands>().Init(true);
        }
    }

    internal static void TryRefreshBounce()
    {
        // Does nothing when the scene has no station.
        var oc = FindObjectOfType<OobletDepositInteractor>();
        if (oc != null)
            oc.RefreshAlertBounce();
    }

    IEnumerator OobletLeavingAudio(GameObject ooblet)
    {
        while (oobletLeaving)
        {
            // Plays a random oobletProcessing clip at the ooblet's position, then waits 0.75 s;
            // the flag is checked before each clip.
            ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().oobletProcessing[Random.Range(0, AudioLibrary.Get().oobletProcessing.Length)], ooblet.transform.position);
            yield return new WaitForSeconds(.75f);
        }
    }

    /// <summary>
    /// Logs the stat and moves the ooblet from playerOoblets to depositedOobletsInWildlands,
    /// creating lists when null. It marks the ooblet inWildlands, adds its species to the history,
    /// then passes the history through HelperMonkey.ClearDuplicates.
    /// </summary>
    void Deposit(OobletStats oob)
    {
        // stat
        ManagerSingleton<Stats.Statistics>.I().LogAction(ActionType.depositedAnOoblet, 1);

        // deposit an ooblet
        var pos = ManagerSingleton<OobletManager>.I();
        pos.playerOoblets.Remove(pos.GetPlayerOobletByStats(oob));
        if (pos.depositedOobletsInWildlands == null)
            pos.depositedOobletsInWildlands = new List<OobletStats>();
        pos.depositedOobletsInWildlands.Add(oob);
        oob.status = OobletStats.Status.inWildlands;
        if (pos.wildlandsHistory == null)
            pos.wildlandsHistory = new List<OobletSpecies>();
        pos.wildlandsHistory.Add(oob.oobletType.species);
        pos.wildlandsHistory = HelperMonkey.ClearDuplicates(pos.wildlandsHistory);
    }
}
