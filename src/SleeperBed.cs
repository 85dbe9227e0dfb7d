/*
 * Decides from time of day, energy and the sleepy-tea effect which sleep option the bed offers.
 * Confirmation dialogs start coroutines that tuck the player in and call GameManager.BeginSleepTil
 * with a target minute of the day. The energy to grant is left in the static resultingEnergy.
 * WakeUp later places the player at a wake hook and restores control, and it applies grogginess if
 * sleptPoorly was set. The Begin* methods must set the static flags before DoSleepRoutine reads
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class SleeperBed : MonoBehaviour, IInteractable
{
    [System.Serializable]
    public class SleepHook
    {
        /// <summary>
        /// sleepHook is where the player lies down, and wakeupHook is where the wake animation
        /// plays. finalPositionHook is where control returns; FindBestHook chooses between hooks by
        /// this one.
        /// </summary>
        public Transform sleepHook, wakeupHook, finalPositionHook;
        
        public string wakeupAnimation = "wakeup", goSleepAnimation = "goSleep";
        /// <summary>
        /// Index into PlayerAnimationLibrary's playerIdles used as the idle pose while asleep.
        /// </summary>
        public int sleepIdleIndex = 14;
    }

    public SleeperBed.SleepHook[] hooks;

    /// <summary>
    /// The bed the player is sleeping in. It is set by every sleep entry point and cleared when
    /// WakeUp_Routine starts.
    /// </summary>
    public static SleeperBed currentBed;
    public static bool sleptPoorly;
    public static bool doDaySummary = false;
    public static bool doChangeMusic = false;
    
    /// <summary>
    /// Energy chosen by the last DoSleepRoutine, stored just before BeginSleepTil. SleepTilTime
    /// reuses whatever value is here.
    /// </summary>
    public static int resultingEnergy;
    
    /// <summary>
    /// Filled only by LocalizeStrings, which must run before any dialog method calls ToString on
    /// them.
    /// </summary>
    private static TextObject cantSleep, notSleepy, overSlept, takeANap, sleepTilMorning;

    /// <summary>
    /// Hour boundaries of the sleep windows below.
    /// </summary>
    public const int sleepWindow_bad = 6;
    public const int sleepWindow_good = 20;
    public const int sleepWindow_soon = 23;

    public float wait;
    private Transform lastKnownPlayerHook;

    public static void LocalizeStrings()
    {
        cantSleep     = TextObject.Create("UI_Misc/cantSleep", "You can’t sleep at a time like this!", "bed");
        notSleepy     = TextObject.Create("UI_Misc/notSleepy", "You're not even sleepy!", "bed");
        overSlept     = TextObject.Create("UI_Misc/overslept", "You overslept, so you'll be a bit groggier today!", "bed");
        takeANap       = TextObject.Create("UI_Misc/takeANap", "Take a nap?", "bed");
        sleepTilMorning = TextObject.Create("UI_Misc/sleepTilMorning", "Sleep until morning?", "bed");
    }
    
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            // With the sleep system toggled off, every press shows the can't-sleep dialog.
            if (!SystemToggle.Get().sleep)
            {
                i.completeAction += NoSleepDialog;
                return;
            }

            // With timed sleep off, no checks apply: the bed always sleeps until minute 480
            // (08:00) at full energy cap.
            if (!SystemToggle.Get().sleepForDuration)
            {
                i.completeAction += SleepTilEight;
                return;
            }

            bool drinkingTea = SleepyTeaEffect();
            bool lowEnergy = PlayerHasLowEnergy();
            // The order of the checks below decides the result. At 14:00 with 40% energy and no
            // tea, the player is just tired and gets a nap. At 21:00 (1260 > 1200), a full good
            // sleep follows. At 03:00 (180 < 360), the sleep is poor even with tea, because the
            // nap check is skipped but the poor check comes before the good one. At 14:00 with tea
            // and full energy, the player is sleepy without any window and falls through to a good
            // sleep.
            bool fullSleepCondition = SleepWindow_LateNight() || SleepWindow_EarlyNight();
            bool sleptCondition_poor = SleepWindow_LateNight();
            
            bool isSleepy = fullSleepCondition || drinkingTea || lowEnergy;
            bool isJustTired = lowEnergy && !fullSleepCondition; //"poor" option
            if (drinkingTea)
            {
                isJustTired = false;
            }
            
            if (!isSleepy)
            {
                isJustTired = false;
            }
            
            if (!isSleepy)
            {
                i.completeAction += NotSleepyDialog;
                return;
            }

            if (isJustTired)
            {
                i.completeAction += ConfirmTakeNap;
                return;
            }
            
            if (sleptCondition_poor)
            {
                i.completeAction += ConfirmSleepPoorly;
                return;
            }

            if (fullSleepCondition)
            {
                i.completeAction += ConfirmSleepWell;
                return;
            }
            
            if (isSleepy)
            {
                i.completeAction += ConfirmSleepWell;
                return;
            }
            
            i.completeAction += NotSleepyDialog;
        }
    }

    public static bool SleepWindow_LateNight()
    {
        // Time is in minutes from midnight, so sleepWindow_bad*60 is 06:00.
        if (GameManager.I().timeOfDayInTicks < sleepWindow_bad*60) return true;
        return false;
    }
    
    public static bool SleepSoon()
    {
        // True after minute 1380 (23:00); the boundary itself is excluded.
        if (GameManager.I().timeOfDayInTicks > sleepWindow_soon*60) return true;
        return false;
    }

    public static bool NoSleepWindow()
    {
        return !SleepWindow_LateNight() && !SleepWindow_EarlyNight();
    }
    
    public static bool SleepWindow_EarlyNight()
    {
        // Strict comparison: at exactly 20:00 (minute 1200) this is still false.
        if (GameManager.I().timeOfDayInTicks > sleepWindow_good*60) return true;
        return false;
    }


    public bool NotEvenSleepy()
    {
        return !SleepIsAppropriate();
    }
    
    /// <summary>
    /// Same sleepiness rule that DetermineAction uses for isSleepy: tea, either night window, or
    /// low energy.
    /// </summary>
    public bool SleepIsAppropriate()
    {
        if (SleepyTeaEffect()) return true;
        if (SleepWindow_EarlyNight() || SleepWindow_LateNight()) return true;
        return PlayerHasLowEnergy();
    }

    bool PlayerHasLowEnergy()
    {
        // Low means half or less. With an energy size of 100, 50 counts as low and 51 does not.
        return ((float) InventoryManager.I().currentPlayerEnergy/ (NumberLibrary.PlayerEnergySize() * 1.0f) <= 0.5f);
    }
    
    bool SleepyTeaEffect()
    {
        // An empty or null entry in the sleepy-tea effect slot means no tea.
        HarvestedItem.PlayerEffect eff = HelperMonkey.SafeFetch<HarvestedItem.PlayerEffect>((int)HarvestedItem.ItemConsumeEffect.sleepyTea, InventoryManager.I().playerEffectSlots);
        return !(eff == null || eff.IsNull());
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }
    
    public void NoSleepDialog(PlayerInteraction i)
    {
        OpenWarningDialog(cantSleep.ToString());
    }
    
    public void NotSleepyDialog(PlayerInteraction i)
    {
        OpenWarningDialog(notSleepy.ToString());
    }

    public void OpenWarningDialog(string txt)
    {
        // The info dialog is requested with arguments (null, 1), the same pair the confirmation
        // dialogs below use.
        UIManager.I().GetPanel<UI_InfoDialog>(null, 1).ShowText(txt);
    }

    public void SleepTilEight(PlayerInteraction i)
    {
        currentBed = this;
        StartCoroutine(SleepTilEight_Routine());
    }

    public void ConfirmSleepWell(PlayerInteraction i)
    {
        UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(sleepTilMorning.ToString(), 0, false);
        // The dialog's action fires only on confirmation, which leads to BeginSleepWell.
        UI_ConfirmationDialog.instance.action += BeginSleepWell;
    }

    public void BeginSleepWell()
    {
        doDaySummary = true;
        sleptPoorly = false;
        currentBed = this;
        // Good and poor sleep both switch to sleepy music. Naps and SleepTilEight don't set this
        // flag, so DoSleepRoutine leaves the music alone for them.
        doChangeMusic = doDaySummary;
        // Wakes at 06:00 with the full energy cap.
        StartCoroutine(SleepTilMorning_Routine(6, 1f));
    }
    
    public void ConfirmSleepPoorly(PlayerInteraction i)
    {
        UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(sleepTilMorning.ToString(), 0, false);
        UI_ConfirmationDialog.instance.action += BeginSleepPoorly;
    }
    
    public void BeginSleepPoorly()
    {
        doDaySummary = true;
        sleptPoorly = true;
        currentBed = this;
        
        doChangeMusic = doDaySummary;
        // Wakes later, at 10:00, with 75% of the cap (for example a cap of 100 gives 75).
        // WakeUp_Routine then adds grogginess because sleptPoorly is true.
        StartCoroutine(SleepTilMorning_Routine(10, 0.75f));
    }

    public void ConfirmTakeNap(PlayerInteraction i)
    {
        UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(takeANap.ToString(), 0, false);
        UI_ConfirmationDialog.instance.action += BeginTakeNap;
    }
    
    void BeginTakeNap()
    {
        currentBed = this;
        StartCoroutine(NapRoutine());
    }

    public void SleepTilTime(int time)
    {
        currentBed = this;
        // Grants whatever resultingEnergy holds from the previous sleep, not a new value.
        StartCoroutine(DoSleepRoutine(time, resultingEnergy));
    }

    public void WakeUp()
    {
        StartCoroutine(WakeUp_Routine());
    }

    SleepHook FindBestHook()
    {
        // Of the hooks whose final position has a NavMesh path to the scene entrance, picks the
        // one closest to the player. Hooks 9999 units or more from the player are never picked.
        Vector3 dest = FindObjectOfType<SceneEntrance>().transform.position;
        SleepHook result = null;
        float shortestDistance = 9999;
        for (int i = 0; i < hooks.Length; i++)
        {
            if (NavMesh.CalculatePath(hooks[i].finalPositionHook.position, dest, NavMesh.AllAreas, new NavMeshPath()))
            {
                float distanceToPlayer = Vector3.Distance(hooks[i].finalPositionHook.position, Player.instance.transform.position);
                if (distanceToPlayer < shortestDistance)
                {
                    shortestDistance = distanceToPlayer;
                    result = hooks[i];
                }
            }
        }

        // Without hooks it falls back to the bed's own transform for every hook in that
        // fallback.
        if (hooks.Length == 0)
        {
            DebugGUI.OobletsException($"Sleep hooks not configured for prefab: {name}", new System.Exception(), true);
            result = new SleepHook(){finalPositionHook = transform, wakeupHook = transform, sleepHook = transform};
        }
        else if(result == null)
        {
            DebugGUI.OobletsException($"Failed to find valid path to bed: {name}", new System.Exception(), true);
            result = hooks[0];
        }

        return result;
    }

    IEnumerator WakeUp_Routine()
    {
        StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.5f));
        currentBed = null;
        SleepHook hk = FindBestHook();
        // The fade starts first and runs alongside this wait, so the player is moved while the
        // screen brightens.
        yield return new WaitForSeconds(wait);
        HookPlayer(hk.wakeupHook);
        Player.instance.PA().PlayClip(hk.wakeupAnimation);
        if (TryGetComponent<Animator>(out Animator anim))
        {
            anim.SetTrigger("Wake");
        }
        yield return new WaitForSeconds(0.5f);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        yield return null;
        // Holds the player at the wake hook until the whole-body gesture ends. Only then are they
        // moved to the final hook and given control back.
        while (Player.instance.performingWholeBodyGesture)
        {
            yield return null;
        }
        HookPlayer(hk.finalPositionHook);
        Player.instance.ResumePlayerControl();
        GameManager.I().TransitionState(GameManager.GameState.normal, 0);
        GameManager.ReturnToFormerMusic();
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.InstantSnapToState();
        
        Player.instance.GetComponentInChildren<ToolJoint>().ShowTool();
        
        WorldEventChain.WokeUp();
        if (sleptPoorly) {
            // Oversleeping adds the groggy effect with 720 and -25 as its arguments and shows the
            // overslept message. The flag is then cleared so it applies only once.
            InventoryManager.I().SlotEffect(HarvestedItem.ItemConsumeEffect.groggy, 720, -25f);
            OpenWarningDialog(overSlept.ToString());
        }

        sleptPoorly = false;
        PlayerAnimator.sleepinessAllowed = true;
    }

    void HookPlayer(string hkName)
    {
        // Looks for a direct child first, then under animationHooks/. If neither exists, null is
        // passed on.
        Transform hk = transform.Find(hkName);
        if (hk == null)
        {
            hk = transform.Find("animationHooks/" + hkName);
        }
        
        HookPlayer(hk);
    }
    
    void HookPlayer(Transform hk)
    {
        Player.instance.transform.position = hk.position;
        Player.instance.transform.rotation = hk.rotation;
    }

    IEnumerator SleepTilEight_Routine()
    {
        // 60 * 8 is minute 480, and the player wakes with full energy cap.
        yield return StartCoroutine(DoSleepRoutine(60 * 8, NumberLibrary.PlayerCharacterProperties.EnergyCap()));
    }

    IEnumerator SleepTilMorning_Routine(int hour, float energyFactor)
    {
        // Rounded down: a cap of 99 at 0.75 gives 74.
        int lolenergy = Mathf.FloorToInt(NumberLibrary.PlayerCharacterProperties.EnergyCap() * energyFactor);
        yield return StartCoroutine(DoSleepRoutine(60 * hour, lolenergy));
    }

    IEnumerator NapRoutine()
    {
        // Example: a nap at 23:30 (1410) targets 1530, which wraps to 90, that is 01:30. With a
        // cap of 100 and 70 current energy, the nap grants 85. With 90 current energy, the 105 is
        // clamped to 100.
        int until = GameManager.I().timeOfDayInTicks + 120;
        if (until > 1440) until -= 1440; //if you sleep past midnight, reset to start of day
        
        const float napFactor = 0.15f; //sleeping for two hours gives 15% of full energy cap
        float energy = NumberLibrary.PlayerCharacterProperties.EnergyCap() * napFactor; //get that amount of energy from sleeping 
        energy += InventoryManager.I().currentPlayerEnergy;
        if (energy >= NumberLibrary.PlayerCharacterProperties.EnergyCap())
        {
            energy = NumberLibrary.PlayerCharacterProperties.EnergyCap();
        }
        
        yield return StartCoroutine(DoSleepRoutine(until, Mathf.FloorToInt(energy)));
        Stats.Statistics.I().LogAction(Stats.ActionType.tookNap);
    }

    public float animationLength = 2;
    public static MusicTag sleepMusic_previous;
    
    IEnumerator DoSleepRoutine(int until, int energyResult)
    {
        // Saves the current music before switching to sleepy music. The flag is cleared right
        // after, so it affects only this one sleep.
        if (doChangeMusic)
        {
            sleepMusic_previous = MusicManager.I().currentMusic;
            MusicManager.I().TransitionToThisMusic(MusicTag.sleepy);
        }

        doChangeMusic = false;
        
        PlayerAnimator.sleepinessAllowed = false;
        ToolJoint tj = Player.instance.GetComponentInChildren<ToolJoint>();
        tj.HideTool();
        NewVerticalLerper nvl = Player.instance.GetComponentInChildren<NewVerticalLerper>();
        if (nvl != null)
        {
            nvl.enabled = false;
        }

        GameManager.I().TransitionState(GameManager.GameState.cutscene, 0);
        // A fresh empty GameObject marks where the player stood before being moved into bed.
        lastKnownPlayerHook = new GameObject().transform;
        lastKnownPlayerHook.position = Player.instance.transform.position;
        yield return new WaitForSeconds(0.5f);
        AudioManager.I().PlaySequence(AudioLibrary.Get().yawn);
        Player.instance.DisableForBeingMovedInCode();
        SleepHook hk = FindBestHook();
        HookPlayer(hk.sleepHook);
        // The player is placed on the sleep hook and the camera snaps to the bed before the
        // go-to-sleep animation starts.
        CameraLerp.InstantSwitch(transform, "cutsceneZommedInCam5");
        Player.instance.PA().PlayClip(hk.goSleepAnimation);
        if (TryGetComponent<Animator>(out Animator anim))
        {
            anim.SetTrigger("Sleep");
        }
        yield return new WaitForSeconds(0.5f);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[hk.sleepIdleIndex]);
        // Together with the earlier half second, this waits animationLength seconds after the
        // player is placed.
        yield return new WaitForSeconds(animationLength-0.5f);
        // Must be set before BeginSleepTil, so the sleep that follows reads this run's energy.
        resultingEnergy = energyResult;
        GameManager.I().BeginSleepTil(until);
    }
}
