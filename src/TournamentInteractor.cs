/*
 * Runs the tournament sign-up interaction as a chain of coroutines and UI callbacks. Pressing
 * button 0 queues AskLaunch, which frames the sign-up sheet and opens the ledger panel. The
 * ledger's go action builds a battle plan for the next battle, fades, and asks for confirmation
 * before opening the battle planner, while the cancel paths restore the camera and game state. The
 * battlePlan field carries the plan from CreateBattlePlan into LaunchRoutine, LaunchBattlePlanner
 * and the cancel routine. BattleEnded and RewardRoutine are public entry points, reachable through
 * the static instance, that play post-battle dialogue and hand out rewards by stage.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Interactable))]
public class TournamentInteractor : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static TournamentInteractor instance;

    private BattlePlan battlePlan;
    private void Awake()
    {
        instance = this;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button index 0 reacts, and the handler goes on completeAction, so the launch starts
        // when the interaction completes rather than during this call.
        if (i.btnPress == 0) { i.completeAction += AskLaunch; }
    }

    private void AskLaunch(PlayerInteraction i = null)
    {
        StartCoroutine(Init_Routine());
    }

    private IEnumerator Init_Routine()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        CameraLerp.InstantSwitch(transform, "lookAtSignupSheet");
        Player.instance.BeVisible(false);
        yield return new WaitForSeconds(2f);
        // If the ledger's Init fails, the error is only logged and the routine still attaches its
        // handlers to UI_TournamentLedger.instance below.
        try
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TournamentLedger>().Init();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        // Go leads into Launch and the battle flow; cancel restores camera, game state and player
        // visibility through NormalView.
        UI_TournamentLedger.instance.goAction += Launch;
        UI_TournamentLedger.instance.cancelAction += NormalView;
    }

    private void NormalView()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        CameraLerp.InstantDefault();
        Player.instance.BeVisible(true);
    }

    private void Launch()
    {
        StartCoroutine(LaunchRoutine());
        // The player is made visible at once, while LaunchRoutine carries on over later frames.
        Player.instance.BeVisible(true);
    }

    private IEnumerator FadeOut()
    {
        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(0.5f));
    }

    private IEnumerator FadeIn(float delay)
    {
        // A zero or negative delay skips the wait, so the fade starts in the same frame.
        if(delay>0) yield return new WaitForSeconds(delay);
        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.5f));
    }

    private IEnumerator LaunchRoutine()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        yield return StartCoroutine(FadeOut());
        // CreateBattlePlan runs only after the fade to black has finished, so its camera switch
        // and preview setup happen on a black screen.
        CreateBattlePlan();
        // When NextBattle returned -1 the plan stays null: the view is restored, the screen fades
        // back in with no delay, and the routine stops before any dialog opens.
        if (battlePlan == null)
        {
            NormalView();
            yield return StartCoroutine(FadeIn(0f));
            yield break;
        }
        // With a plan, the fade-in waits one second first and only then is the confirmation dialog
        // shown.
        yield return StartCoroutine(FadeIn(1f));

        UI_ConfirmationDialog confirmation = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>();
        // The confirmation reads battlePlan, which is the plan just built above.
        confirmation.Init(battlePlan.GetMsg(), -300f);
        // Confirm opens the battle planner with this same plan; cancel tears it down through
        // CancelTournamentBattle.
        UI_ConfirmationDialog.instance.action += LaunchBattlePlanner;
        UI_ConfirmationDialog.instance.cancelAction += CancelTournamentBattle;
        yield break;
    }

    private void LaunchBattlePlanner()
    {
        UI_BattlePlanner battleplanner = ManagerSingleton<UIManager>.I().GetPanel<UI_BattlePlanner>();
        battleplanner.Init(battlePlan);
        UI_BattlePlanner.instance.cancelAction += CancelTournamentBattle;
    }

    private void CancelTournamentBattle()
    {
        StartCoroutine(CancelTournamentBattleRoutine());
    }

    private IEnumerator CancelTournamentBattleRoutine()
    {
        yield return StartCoroutine(FadeOut());
        // This path is reached only from the confirmation dialog or the planner, both opened after
        // a non-null plan was built.
        battlePlan.Cancel_Version2();
        // Retarget, default state and instant snap all happen while the screen is black, so the
        // camera jump is not seen.
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.InstantSnapToState();
        yield return StartCoroutine(FadeIn(0f));
        // The state returns to normal only after the fade-in has completed.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        yield break;
    }

    private void CreateBattlePlan()
    {
        // Cleared first so that a plan from an earlier launch is not reused when no battle
        // remains.
        battlePlan = null;
        int b = Tournament.Get().NextBattle();
        // -1 leaves battlePlan null, which LaunchRoutine treats as nothing to start.
        if (b == -1) return;

        battlePlan = new BattlePlan();

        // The second argument maps index b to b + 1 (b = 0 gives 1, b = 2 gives 3); any b outside
        // 0 to 2 would throw on that array.
        battlePlan.CreateBattlePlan_Tournament
        (
            Tournament.Get().battleWhom[b],
            new int[] { 1, 2, 3 }[b],
            b,
            Tournament.Get()
        );
        // The preview scene and the camera both anchor on the scene object named oobletSpotThing,
        // looked up by name on each call.
        battlePlan.CreatePreviewScene(GameObject.Find("oobletSpotThing").transform);
        // I don't want to have to move these cameras
        CameraLerp.InstantSwitch(GameObject.Find("oobletSpotThing").transform, "cutsceneZommedInCam2");
    }

    public void BattleEnded(NPCName whom, bool won, int stage)
    {
        StartCoroutine(BattleEnded_Routine(whom, won, stage));
    }

    private IEnumerator BattleEnded_Routine(NPCName whom, bool won, int stage)
    {
        WorldEventChain.ManuallyHookNPC("tournamentSpot", whom);

        string[] replacements = StaticNPCData.Get(whom).PostTournamentDialogues(won);
        // One line, picked at random from the win or loss set, fills the [replaceMeTournament]
        // token; the integer Random.Range excludes its upper bound, so the index stays in range,
        // but an empty array would throw.
        DialogueHandler.I().AddStringReplacer("[replaceMeTournament]", replacements[UnityEngine.Random.Range(0, replacements.Length)]);

        DialogueHandler.I().JustSpeak(whom, NPCLibrary.Get().postTournament_npc, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerWalk);
        // Polls once per frame until the dialogue state is left, so the fade does not start
        // mid-conversation.
        while (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            yield return null;
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        yield return StartCoroutine(FadeOut());
        // The NPC is destroyed under black; any exception is reported and the fade-in still runs.
        try
        {
            if (NPCController.Get(whom) != null)
            {
                Destroy(NPCController.Get(whom).gameObject);
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't destroy npc", e);
        }
        yield return StartCoroutine(FadeIn(1.5f));
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        yield break;
    }

    public IEnumerator RewardRoutine(int stage)
    {
        Reward[] rewards = null;

        // Stage 0 gives 20 and stage 1 gives 50 of the zowie item, stage 2 gives the grand prize,
        // and any other stage would index past the quantity array.
        if (stage != 2)
        {
            rewards = new Reward[] { new Reward() { rewardType = Reward.RewardType.item, item = ItemLibrary.Get().zowie, quantity = new int[] { 20, 50 }[stage] } };
        }
        else
        {
            OobletsItem grand = Tournament.GrandPrize(0);
            // The grand prize is granted as a recipe when it is a CraftingRecipe, otherwise as a
            // single item.
            Reward r = new Reward()
            {
                rewardType = grand is CraftingRecipe ? Reward.RewardType.recipe : Reward.RewardType.item,
                quantity = 1,
                item = grand
            };
            rewards = new Reward[] { r };
        }

        UI_JunkGet_Simple junk = ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>();
        junk.Go(rewards);

        // A caller that yields on this routine resumes only once the reward panel is closed or
        // closing.
        while (!UI_JunkGet_Simple.ClosedOrClosing())
        {
            yield return null;
        }

        yield break;
    }
}
