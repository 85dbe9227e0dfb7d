/*
 * Drives the default event chain: each new day it sends scheduled mail keyed to the day number,
 * the weather and license availability; on scene loads it updates the shop manager and sets up
 * scene-specific content; and on waking it may run a one-time tutorial about wishies.
 * Dialogue-triggered methods either advance the current NPC's dialogue at once or first play a
 * cutscene through DialogueYieldWhileCutscene, which restores the camera and then resumes the
 * dialogue. The tutorial steps are chained through UI_TutorializedText.instance.doneAction, so
 * each step subscribes the next one before its text is dismissed.
 */
using System.Collections;
using UnityEngine;
using Stats;

public class EventChain_Default : WorldEventChain
{
    EventTemplate qt;
    public override void InitializeEventChain(bool firstTime)
    {
        // The template is fetched on every initialization, but the default state is loaded only
        // the first time, so later initializations do not reapply it.
        qt = DataLibrary.Get().et_default;
        if(firstTime)
            LoadDefaultState(qt);
    }
    public override void NewDay_Instance(int day, GameManager.DayTag newDayTag)
    {
        // Each day check is a separate if rather than an else-if, so the snow and license checks
        // below still run on listed days; unlisted days such as 10, 12 or 13 send no dated mail.
        if(day == 2)
        {
            QuestLibrary.Get().scheduledMail_day2b.Send(NPCName.melda);
            QuestLibrary.Get().scheduledMail_day3a.Send(NPCName.churles);
        }
        // The snow mail is sent only on a snowy day while the snowOccured action count is still
        // zero.
        if(newDayTag == GameManager.DayTag.snowy
            && Stats.Statistics.I().GetCountOfAction(ActionType.snowOccured) == 0)
        {
            QuestLibrary.Get().scheduledMail_snowDay.Send(NPCName.meed);
        }
        if(day == 3)
        {
            QuestLibrary.Get().scheduledMail_day3b.Send(NPCName.zuffle);
            QuestLibrary.Get().scheduledMail_speedyGrow.Send(NPCName.meed);
            QuestLibrary.Get().scheduledMail_day4.Send(NPCName.padrig);
        }
        if(day == 4)
        {
            QuestLibrary.Get().scheduledMail_day5.Send(NPCName.sprin);
            QuestLibrary.Get().scheduledMail_day5b.Send(NPCName.tinstle);
            QuestLibrary.Get().scheduledMail_day5c.Send(NPCName.churles);
        }
        if(day == 5)
        {
            QuestLibrary.Get().scheduledMail_day6.Send(NPCName.outgrid);
        }
        if(day == 6)
        {
            QuestLibrary.Get().scheduledMail_day7.Send(NPCName.sprin);
            QuestLibrary.Get().scheduledMail_day7b.Send(NPCName.outgrid);
        }
        if(day == 7)
        {
            QuestLibrary.Get().scheduledMail_day8.Send(NPCName.rugnolia);
        }
        if(day == 8)
        {
            QuestLibrary.Get().scheduledMail_day9.Send(NPCName.tinstle);
        }   
        if(day == 9)
        {
            QuestLibrary.Get().scheduledMail_day10b.Send(NPCName.arah);
        } 
        if(day == 11)
        {
            QuestLibrary.Get().scheduledMail_day12.Send(NPCName.videon);
        } 
        if(day == 14)
        {
            QuestLibrary.Get().scheduledMail_day15.Send(NPCName.dubble);
        }
        if(day == 19)
        {
            QuestLibrary.Get().scheduledMail_day20.Send(NPCName.churles);
        }
		// This runs on every new day while licenses are available, independent of the day number.
		if(QuestManager.I().licensesAvailable)
		{
			TP_EventHandler_OpenDMV.SendOobmobileMail();
		}
    }
    public void GiveMoney()
    {
        StartCoroutine(DialogueYieldWhileCutscene("GiveMoneyCutscene"));
    }
    public void BalloonUI()
    {
        StartCoroutine(DialogueYieldWhileCutscene("BalloonUIRoutine"));
    }
    /// <summary>
    /// Saves the camera target and setting before the cutscene so both can be restored afterwards.
    /// The cutscene is started by method name through StartCoroutine(string), so the name must
    /// match an IEnumerator method on this component, such as "FrunbunsCutscene". Dialogue resumes
    /// with the current NPC's next node only after the cutscene finishes.
    /// </summary>
    IEnumerator DialogueYieldWhileCutscene(string cutsceneRoutine)
    {
        Transform originalTarget = CameraLerp.instance.cameraTarget;
        CameraSetting originalSetting = CameraLerp.instance.cameraSetting;

        yield return StartCoroutine(cutsceneRoutine);
        
        CameraLerp.instance.SwitchState(originalSetting);
        CameraLerp.instance.ChangeTarget(originalTarget, false);
        PerformNextNodeOfCurrentNPC();
    }
    /// <summary>
    /// Does the same camera save, restore and dialogue resume as above, but takes an
    /// already-created IEnumerator instead of a method name.
    /// </summary>
    IEnumerator DialogueYieldWhileRoutine(IEnumerator routine)
    {
        Transform originalTarget = CameraLerp.instance.cameraTarget;
        CameraSetting originalSetting = CameraLerp.instance.cameraSetting;

        yield return StartCoroutine(routine);

        CameraLerp.instance.SwitchState(originalSetting);
        CameraLerp.instance.ChangeTarget(originalTarget, false);
        PerformNextNodeOfCurrentNPC();
    }
    public override void AnySceneLoaded(SceneTag scene)
    {
        ShopManager.I().SceneLoaded(scene);
        // The scene-specific handlers run after the shop manager update, and SeasonalAsset.Auto
        // runs last on every scene load.
        if(scene == SceneTag.newBadgetown_whitebox)
        {
            LoadedBadgetown_SpringEvent();
        }
        if(scene == SceneTag.testingScene1)
            LoadedPatootRoom();
        SeasonalAsset.Auto();
    }

    void LoadedPatootRoom()
    {
        ManagerSingleton<Patoots.PatootManager>.I().PatootRoomLoaded();
    }

    void LoadedBadgetown_SpringEvent()
    {
                // Outside the spring date nothing is spawned; otherwise a single interactor is
                // placed at a fixed position each time this scene loads.
                if(!GameManager.SpringDate())
				    return;

				var GlobePosition = new Vector3 (-46.7391586f, 0.088003f, -13.25f);
				GameObject.Instantiate (GlimmyGlobeLibrary.Get().interactor, GlobePosition, Quaternion.identity);
    }

    /// <summary>
    /// Mossprouts and Peaksnubs advance dialogue immediately, while Frunbuns first plays
    /// FrunbunsCutscene.
    /// </summary>
    public void JoinMossprouts() {
        PerformNextNodeOfCurrentNPC();
    }
    public void JoinFrunbuns() {
        StartCoroutine(DialogueYieldWhileCutscene("FrunbunsCutscene"));
    }
    public void JoinPeaksnubs()
    {
        PerformNextNodeOfCurrentNPC();
    }

    public void FrunbunsSignup()
    {
    }
    /// <summary>
    /// The tutorial runs at most once per save: it is skipped if the flag is already set or if
    /// there are no daily challenges, and the flag is set just before the first step.
    /// </summary>
    public override void WokeUp_Instance()
    {
        if (GameManager.I().eventOccured_wishiesSplained)
            return;
        if (!QuestManager.I().HasDailyChallenges())
            return;
        StartCoroutine(WaitForGameHud());
    }
    /// <summary>
    /// Polls once per frame until UI_GameHUD.instance exists, because the first step opens and
    /// highlights HUD panels.
    /// </summary>
    IEnumerator WaitForGameHud()
    {
        while (UI_GameHUD.instance == null)
            yield return null;
        GameManager.I().eventOccured_wishiesSplained = true;
        SplainWishies1();
    }
    /// <summary>
    /// The first step moves the game into the nonGame state, shows the first text and places the
    /// highlight; subscribing SplainWishies2 to doneAction is what advances the sequence.
    /// </summary>
    void SplainWishies1()
    {
        GameManager.I().TransitionState(GameManager.GameState.nonGame);
        UIManager.I().GetPanel<UI_GameHUD>();
        TTL().splainWishies.ShowIfNotShowing();
        UIManager.I().GetPanel<UI_LookAtThis>().matchPosition = new Vector3(180, 120, 0);
        UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(0xc003d), 2.6f, 0.7f);
        UI_TutorializedText.instance.doneAction += SplainWishies2;
    }
    /// <summary>
    /// Opens the sparkle spend panel and puts tutorial guidance on it before showing the second
    /// text; the highlight keeps the same colour but becomes larger.
    /// </summary>
    void SplainWishies2()
    {
        Debug.Log("splain2");
        UIManager.I().GetPanel<UI_SparkleSpend>().Init();
        UIManager.I().TutorialGuidiance(UI_SparkleSpend.instance, "", true);
        UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(0xc003d), 6f, 0.7f);
        TTL().splainWishies2.ShowIfNotShowing();
        UI_TutorializedText.instance.doneAction +=SplainWishies3;
    }
    void SplainWishies3()
    {
        Debug.Log("splain3");
        UIManager.I().GetPanel<UI_LookAtThis>().matchPosition =  new Vector3(403.2f, 1066.7f, 0);
        UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(0xc003d), 2.5f, 0.7f);
        TTL().splainWishies3.ShowIfNotShowing();
        UI_TutorializedText.instance.doneAction += Splain4;
    }
    /// <summary>
    /// The last step undoes the earlier steps: it closes the image, panel and highlight, releases
    /// guidance, returns to the normal state and ends the tutorial text.
    /// </summary>
    void Splain4()
    {
        Debug.Log("splain4");
        UI_TutorialImage.CloseIfInstanced();
        UIManager.I().GetPanel<UI_SparkleSpend>().BeginClose();
        UI_LookAtThis.instance.BeginClose();
        UIManager.I().ReleaseTutorialGuidance();
        GameManager.I().GoToNormalState();
        TTL().End();
    }
    /// <summary>
    /// Gives the player a clone of the template ooblet that follows them, waits one frame, then
    /// registers the [clubhouse] replacement so later dialogue shows Frunbuns.
    /// </summary>
    IEnumerator FrunbunsCutscene()
    {
        ManagerSingleton<OobletManager>.I().MakePlayerOoblet(OobletLibrary.Get().GetTemplate("petula_runtling").Clone()).InstanceAsFollowBaby(Player.instance.transform);
        yield return null;
        DialogueHandler.I().AddStringReplacer("[clubhouse]", "Frunbuns");
    }
}
