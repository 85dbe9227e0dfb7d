/*
 * Runs a turn-based card battle between the player's team and an enemy team, from the teleport
 * into the arena to the return to the world. AttemptToInitiateBattle stores the BattleData and
 * starts TeleportAllParticipants, which moves the player, the follower ooblets, the opposing NPC
 * and its ooblets while the screen is black, then calls BeginBattle. BeginBattle forms teams,
 * makes the rings and waits until everyone stands in place before entering playerBeginTurn. From
 * then on every state change goes through TransitionState, which waits while doingSomething is
 * set; ReallyTransitionState then deals hands, ticks effects, performs moves through coroutines or
 * ends the battle. Update draws the target line and rings, pulses a global shader colour to the
 * music tempo and reads confirm and direction input. A win or a loss sets battleHasEnded and plays
 * XP and rewards, and EndBattle restores the world and destroys this object.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static BattleData;
using static BattleMove_New;
public class BattleHandler : ManagerSingleton<BattleHandler>
{
    /// <summary>
    /// Set true when a battle is started and false as the first step of EndBattle, so it is already
    /// false during the closing fade.
    /// </summary>
    public static bool currentlyInBattle;
    public static NPCController npcInBattle;
    private BattleOoblet lastSelectedPlayerCreature;
    /// <summary>
    /// Set by the won and lost state routines. It stops Update and lets BeginBattleCoroutine
    /// restore default raycasting.
    /// </summary>
    public bool battleHasEnded;
    public BattleData battleData;
    Transform selectionArrows;
    public BattleTeam playerTeam;
    public BattleTeam enemyTeam;
    /// <summary>
    /// The move being targeted or performed by whichever team is acting. For the opponent it is
    /// filled by OpponentChooseMove; CollectInvolvedOoblets fills its targets and participants.
    /// </summary>
    public MoveInBattle chosenMove_new;
    /// <summary>
    /// Created once by LayoutGroup() and destroyed in EndBattleCleanup.
    /// </summary>
    public Transform layoutGroup;
    public GameObject arena;

    /// <summary>
    /// Incremented at each begin-turn of either team, so one round is two turns. RoundsRemaining
    /// halves it and WhoHasWon compares it with maxRounds * 2 + 1.
    /// </summary>
    public int currentTurnID;
    /// <summary>
    /// Incremented for every performed move of either team and passed to CompleteMove as the move
    /// ID. currentMoveID_withinTurn is reset to 0 at each begin-turn.
    /// </summary>
    public int currentMoveID;
    public int currentMoveID_withinTurn;


    protected override bool Persistent => false;
    /// <summary>
    /// One shared helper transform, created lazily by CT(). The centre and card-target methods all
    /// move this same object.
    /// </summary>
    Transform movingCameraTarget;

    public int roundsSoFar;
    public int roundsRemaining;

    public bool cutsceneWillHappenAfterBattle;
    public const bool fancyDark = false;
    public const bool butBoth = false;
    /// <summary>
    /// Turn counters for each team, each incremented when that team's turn begins.
    /// </summary>
    int battleFatigueValue_team0;
    int battleFatigueValue_team1;
    public float targetColorAmt;
    /// <summary>
    /// Written every frame by Update from the tempo-driven colour pulse.
    /// </summary>
    public float colorAmt;
    public Color shaderColor;
    [System.NonSerialized]
    BattleOoblet lastSelectedOoblet;
    /// <summary>
    /// Added to both ends of the target line in Lines.
    /// </summary>
    public Vector3 helpOffset;
    public Gradient gradient;

    /// <summary>
    /// Count of player ooblets, set in TeleportAllParticipants. It selects PointsTarget and indexes
    /// the per-size hand and action-point tables at participantsNumber - 1, so one ooblet reads
    /// entry 0.
    /// </summary>
    public int participantsNumber = 1;




    /// <summary>
    /// Uses the current battle area's arena hook when the area has one, otherwise the scene-wide
    /// hook. Both GetArena and LayoutGroup position themselves on it.
    /// </summary>
    public Transform GetBattleHook()
    {
        Transform battleHook;

        SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
        if (area != null && area.arenaBattleHook != null)
        {
            battleHook = area.arenaBattleHook;
        }
        else
        {
            battleHook = SceneData.instance.arenaBattleHook;
        }

        return battleHook;
    }

    /// <summary>
    /// Creates the layout prefab once and caches it, so later calls return the same object even if
    /// the battle area changes. The first battleLayoutPrefabs entry is used unless the area
    /// supplies an override, and it is placed at the battle hook.
    /// </summary>
    public Transform LayoutGroup()
    {

        if (layoutGroup != null)
        {
            return layoutGroup;
        }

        Transform sceneHook = GetBattleHook();
        GameObject src = DataLibrary.Get().battleLayoutPrefabs[0];

        SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
        if (area != null && area.layoutGroupPrefabOverride != null)
        {
            src = area.layoutGroupPrefabOverride;
        }

        GameObject layoutGroup_OB = Instantiate(src, sceneHook.position, sceneHook.rotation);
        layoutGroup = layoutGroup_OB.transform;
        return layoutGroup;
    }


    /// <summary>
    /// Static so it can still draw its buttons when no handler exists. Each level-match button
    /// passes a fixed array of levels and a count, and page picks which instance panel is shown
    /// below them.
    /// </summary>
    public static void Static_DebugGUI(int page = 0)
    {



        if (GUILayout.Button("test level match - 3,3,3"))
        {
            LevelMatchEnemyOoblets(new int[] { 3, 3, 3 }, 3);
        }
        if (GUILayout.Button("test level match - 2,2,2"))
        {
            LevelMatchEnemyOoblets(new int[] { 2, 2, 2 }, 3);
        }
        if (GUILayout.Button("test level match - 1"))
        {
            LevelMatchEnemyOoblets(new int[] { 1 }, 1);
        }
        if (GUILayout.Button("test level match - 1,2"))
        {
            LevelMatchEnemyOoblets(new int[] { 1, 2 }, 2);
        }
        if (GUILayout.Button("test level match - 1,2,3"))
        {
            LevelMatchEnemyOoblets(new int[] { 1, 2, 3 }, 3);
        }
        if (GUILayout.Button("test level match - 3"))
        {
            LevelMatchEnemyOoblets(new int[] { 3 }, 1);
        }
        if (GUILayout.Button("test level match - 2"))
        {
            LevelMatchEnemyOoblets(new int[] { 2 }, 1);
        }
        if (GUILayout.Button("test level match - 35"))
        {
            LevelMatchEnemyOoblets(new int[] { 35 }, 1);
        }
        if (GUILayout.Button("test level match - 10,12"))
        {
            LevelMatchEnemyOoblets(new int[] { 10, 12 }, 2);
        }
        if (GUILayout.Button("test level match - 10"))
        {
            LevelMatchEnemyOoblets(new int[] { 10 }, 1);
        }




        if (!ManagerSingleton<BattleHandler>.HasInstance)
        {
            GUILayout.Box("no instance of this class exists yet");
        }
        else
        {

            if (page == 0)
            {
                ManagerSingleton<BattleHandler>.instance.Instance_DebugGUI();
            }
            else
            {
                ManagerSingleton<BattleHandler>.instance.Instance_DebugGUI2();
            }


        }
    }


    #region DebugGUI
    public void Instance_DebugGUI2()
    {
        ManagerSingleton<BattleSpectatorSystem>.I().DebugGUI();
    }

    /// <summary>
    /// Team 0 reads the player hand and any other value reads the enemy hand. A null hand counts as
    /// 0 cards.
    /// </summary>
    public int CurrentHandSizeOfTeam(int team)
    {
        var hand = team == 0 ? playerTeam.hand : enemyTeam.hand;
        if (hand != null)
        {
            return hand.Count;
        }
        return 0;
    }

    /// <summary>
    /// Debug panel that changes live battle state directly: hands, points, beats, decks and static
    /// debug flags on BattleData.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("<color=green>re-deal player hand</color>"))
        {
            playerTeam.ReDealHand(false);
        }
        if (GUILayout.Button("<color=green>re-deal player hand bigger</color>"))
        {
            playerTeam.ReDealHand(true);
        }


        if (GUILayout.Button("NEARLY WIN"))
        {
            // Leaves the team one point short of the target, because WhoHasWon ends the battle as
            // soon as points reach PointsTarget().
            playerTeam.teamPoints = PointsTarget() - 1;
        }
        if (GUILayout.Button("NEARLY LOSE"))
        {
            enemyTeam.teamPoints = PointsTarget() - 1;
        }
        if (GUILayout.Button("CLEAR POINTS"))
        {
            enemyTeam.teamPoints = 0;
            playerTeam.teamPoints = 0;
        }
        if (GUILayout.Button("MORE BEATS"))
        {
            // Both teams get an extra beat at once.
            enemyTeam.beats++;
            playerTeam.beats++;
        }
        if (GUILayout.Button("<color=red>clear enemy deck</color>"))
        {
            enemyTeam.hand = new List<MoveInBattle>();
            enemyTeam.deck = new List<MoveInBattle>();
        }
        // Each of these buttons flips a static flag, and its label shows what the next press will
        // switch to.
        if (GUILayout.Button(BattleData.DebugOobletXP ? "Give Normal XP" : "Give Lots of XP"))
        {
            BattleData.DebugOobletXP = !BattleData.DebugOobletXP;
        }


        if (GUILayout.Button(BattleData.DebugSignatureMovesOnly ? "Allow all moves" : "Signature moves only"))
        {
            BattleData.DebugSignatureMovesOnly = !BattleData.DebugSignatureMovesOnly;
        }
        if (GUILayout.Button("Add Trepidation to player"))
        {
            playerTeam.AddToDeck(BattleLibrary.Get().trepidationMove);
        }
    }

    #endregion

    /// <summary>
    /// Team 0 is the player team; any other team value is routed to the enemy team.
    /// </summary>
    public void OobletDied(BattleOoblet oob)
    {
        if (oob.team == 0)
        {
            playerTeam.OobletDied();
        }
        else
        {
            enemyTeam.OobletDied();
        }
    }

    public void AddToHand(BattleTeam team, int number, bool costsZeroThisTurn)
    {
        team.AddToHand(number, costsZeroThisTurn);
    }

    /// <summary>
    /// The second argument tells the team whether it is the player's team.
    /// </summary>
    public void DiscardRandomCard(int team, int number)
    {
        (team == 0 ? playerTeam : enemyTeam).DiscardRandomCard(number, team == 0);
    }


    #region Start Battle

    /// <summary>
    /// Marks the primary wild ooblet as seen when one exists, stores the battle data and NPC
    /// statically, starts battle music and the drum sound, and puts the game into preBattle.
    /// TeleportAllParticipants then continues on its own and ends by calling BeginBattle.
    /// </summary>
    public void AttemptToInitiateBattle(BattleData bd, int mode = 0)
    {
        BattleableOoblet oob = bd.GetPrimaryWildOoblet();
        if (oob != null)
        {
            if (oob.oob != null)
            {
                Stats.LoggedOoblet.Seen(oob.oob);
            }
        }
        BattleHandler.currentlyInBattle = true;
        battleData = bd;
        npcInBattle = battleData.enemyNPC;


        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(BattleLibrary.Get().GetBattleMusicForCurrentScene(), .5f, 1f, 0);



        ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().bongo);




        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.preBattle);
        // The player's move mode is forced to default for the battle. EndBattleCleanup later
        // detects it again.
        Player.instance.PA().SetMoveMode(MoveMode.DEFAULT);
        StartCoroutine(TeleportAllParticipants());
    }

    /// <summary>
    /// Invisible players have their renderers toggled back on so they show in the arena. The idle
    /// override is undone in EndBattleCleanup.
    /// </summary>
    public void TeleportPlayer(Transform h)
    {
        Player.instance.Teleport(h.position, h.rotation);
        if (Player.instance.invisible)
        {
            Player.instance.ToggleRenderers();
        }
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[5]);
    }

    /// <summary>
    /// Follower i stands on child i of the player hook. When HelperMonkey.OutOfRange reports i
    /// outside the hook's child count, child 0 is used instead. The hook is found by name across
    /// the whole scene.
    /// </summary>
    void TeleportPlayerOoblets()
    {

        Debug.Log("did try to teleport player ooblets");

        Transform hook = GameObject.Find("battleArena_playerHook").transform;
        var follows = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();

        for (int i = 0; i < follows.Count; i++)
        {
            Transform stand = null;
            if (HelperMonkey.OutOfRange(i, hook.childCount))
            {
                stand = hook.GetChild(0);
            }
            else
            {
                stand = hook.GetChild(i);
            }
            // Each follower is switched to spectator before it is moved. EndBattle later turns
            // them back into followers.
            follows[i].OC().BecomeSpectator();
            follows[i].OC().Teleport(stand.position, stand.rotation, false);
        }
    }

    /// <summary>
    /// NPCName.nobody means there is no opposing NPC, as in wild battles. Otherwise a duplicate NPC
    /// obtained from WorldManager is placed on the hook, and DestroyDuplicateNPCs removes these
    /// duplicates at the end.
    /// </summary>
    void TeleportNPC(Transform hook, NPCName whom)
    {
        if (whom == NPCName.nobody)
        {
            return;
        }

        var b = ManagerSingleton<WorldManager>.I().GetDuplicateNPC(whom, hook);
        if (b != null)
        {
            b.Teleport(hook.position, hook.rotation);
        }
    }

    /// <summary>
    /// Enemy ooblet i gets its stand hook from its index and the enemy count on team 1. NPC ooblets
    /// and wild friends with no world instance are spawned there, and ooblets with a controller are
    /// teleported there.
    /// </summary>
    void TelportOpponentOoblets()
    {
        var lifeforms = BD().GetEnemyOoblets();
        for (int i = 0; i < lifeforms.Count; i++)
        {
            var standHook = BD().StandHook(i, lifeforms.Count, 1);
            if (lifeforms[i].battleOobletType == BattleableOoblet.BattleOobletType.npcOoblet && lifeforms[i].oob.oobletInWorld == null)
            {
                lifeforms[i].oob.oobletType.SpawnOoblet(lifeforms[i].oob, standHook.position, standHook.rotation);
            }
            else if (lifeforms[i].battleOobletType == BattleableOoblet.BattleOobletType.wildFriend && lifeforms[i].oob.oobletInWorld == null)
            {
                lifeforms[i].oob.oobletType.SpawnOoblet(lifeforms[i].oob, standHook.position, standHook.rotation);
            }
            else if (lifeforms[i].oob.OC() != null)
            {
                lifeforms[i].oob.OC().Teleport(standHook.position, standHook.rotation, false);
            }
        }
    }

    /// <summary>
    /// Waits Timing(10) and then aims the camera at the layout group's allOpponents_cameraTarget
    /// child.
    /// </summary>
    IEnumerator Delay_LookAtOpponentOoblets()
    {
        yield return new WaitForSeconds(Timing(10));
        CameraLerp.instance.ChangeTarget(LayoutGroup().Find("allOpponents_cameraTarget"), false);
    }

    /// <summary>
    /// Ooblets without a controller in the world are skipped.
    /// </summary>
    void OverrideIdles(OobletAnimationGroup anim)
    {
        foreach (var involved in BD().involvedOoblets)
        {
            OobletController o = involved.oob.OC();
            if (o == null)
            {
                continue;
            }
            o.OverrideIdle(anim, 1f);
        }
    }

    /// <summary>
    /// Starts a fade to black and waits while it runs, so every teleport happens off screen. With
    /// fast set, the fades take 0.1 s and the two waits shrink to a quarter. The ooblet lists are
    /// fetched after teleporting; the player count becomes participantsNumber, then the screen
    /// fades in on the spinning camera and BeginBattle runs.
    /// </summary>
    IEnumerator TeleportAllParticipants(bool fast = false)
    {
        Debug.Log("teleporting all participants");

        StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(fast ? .1f : .5f, fast ? .1f : .5f));
        while (FadeInFadeOut.I().alreadyFading)
        {
            yield return null;
        }

        if (UI_SecurityServer.instance != null)
        {
            UI_SecurityServer.instance.BeginInstantClose();
        }

        SceneData.instance.OnBattleStart();
        TeleportPlayer(GetArena().Find("battleArena_playerHook"));
        TeleportPlayerOoblets();
        GameObject opponentStandPoint = GameObject.Find("opponentStandPoint");
        Transform battleArena_opponentHook = GetArena().Find("battleArena_opponentHook");
        // A scene object named opponentStandPoint takes priority over the arena's own opponent
        // hook.
        Transform hook = opponentStandPoint == null ? battleArena_opponentHook : opponentStandPoint.transform;
        TeleportNPC(hook, BD().enemyNPC_whom);
        TelportOpponentOoblets();





        OverrideIdles(OobletLibrary.Get().standardIdles[1]);

        // The returned list shadows the playerTeam field; only its count is used here.
        BD().FetchPlayerOoblets();
        var playerTeam = BD().GetPlayerOoblets();
        BD().FetchEnemyOoblets();



        participantsNumber = playerTeam.Count;

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.preBattle);
        // Example: a Timing(11) of 2 s becomes 0.5 s when fast.
        yield return new WaitForSeconds(Timing(11) * (fast ? .25f : 1));
        StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(fast ? .1f : 1f, 0));
        OverrideIdles(OobletLibrary.Get().danceIdles[2]);
        CameraLerp.instance.ChangeTarget(GetArena().Find("battleArena_centre"), false);
        CameraLerp.instance.SwitchState("battleInit_cameraSpin");
        CameraLerp.instance.InstantSnapToState();
        yield return new WaitForSeconds(Timing(12) * (fast ? .25f : 1));

        BeginBattle();
    }

    /// <summary>
    /// Instantiates the arena once and caches it. The area's override prefab replaces the default
    /// when present, and the arena is aligned to the battle hook.
    /// </summary>
    public Transform GetArena()
    {
        if (arena != null)
        {
            return arena.transform;
        }

        GameObject src = BattleLibrary.Get().necessaryBattleAssetsPrefab;

        SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
        if (area != null && area.battleArenaPrefabOverride != null)
        {
            src = area.battleArenaPrefabOverride;
        }

        arena = Object.Instantiate(src);
        Transform battleHook = GetBattleHook();
        arena.transform.position = battleHook.position;
        arena.transform.rotation = battleHook.rotation;

        return arena.transform;
    }
    #endregion


    #region Begin Battle
    /// <summary>
    /// battleRings is laid out as player normal, enemy normal, player target, enemy target.
    /// Example: team 1 with target set reads index 1 + 2 = 3.
    /// </summary>
    Mesh GetRing(int team, bool target)
    {
        return BattleLibrary.Get().battleRings[team + (target ? 2 : 0)];
    }

    /// <summary>
    /// One ring per living member of each team, with shadows off. It runs after FormTeams in
    /// BeginBattle because it walks both teams. The selection arrows are created here, hidden until
    /// a target is picked.
    /// </summary>
    void CreateBattleRings()
    {
        for (int i = 0; i < playerTeam.LivingMembers().Count; i++)
        {
            GameObject ring = HelperMonkey.MakeMesh_CustomMaterial(GetRing(0, false), GraphicsLibrary.Get().specMat);
            playerTeam.LivingMembers()[i].ring = ring;
            ring.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        }
        for (int i = 0; i < enemyTeam.LivingMembers().Count; i++)
        {
            GameObject ring = HelperMonkey.MakeMesh_CustomMaterial(GetRing(1, false), GraphicsLibrary.Get().specMat);
            ring.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            enemyTeam.LivingMembers()[i].ring = ring;
        }
        selectionArrows = Instantiate(BattleLibrary.Get().selectionArrows).transform;
        selectionArrows.gameObject.SetActive(false);
    }

    /// <summary>
    /// While confirming a target or move, every ring swaps to its team's target mesh. Outside
    /// target confirmation the arrows are hidden.
    /// </summary>
    void Rings_StateChanged()
    {
        bool selecting = false;
        if (battleState_new == BattleState.playerConfirmTarget || battleState_new == BattleState.playerConfirmMove)
        {
            selecting = true;
        }

        foreach (var participant in BD().involvedOoblets)
        {
            if (participant.BattleOoblet().ring == null)
            {
                continue;
            }
            participant.BattleOoblet().ring.GetComponent<MeshFilter>().sharedMesh = GetRing(participant.BattleOoblet().team, selecting);
        }
        if (battleState_new != BattleState.playerConfirmTarget)
        {
            selectionArrows.gameObject.SetActive(false);
        }
    }

    public static bool StateIsNot(BattleState state)
    {
        return !StateIs(state);
    }

    /// <summary>
    /// Returns false when no handler exists, so StateIsNot is true for every state in that case.
    /// </summary>
    public static bool StateIs(BattleState state)
    {
        if (!ManagerSingleton<BattleHandler>.HasInstance)
        {
            return false;
        }

        return ManagerSingleton<BattleHandler>.instance.battleState_new == state;
    }

    /// <summary>
    /// Runs every frame. It lerps each ring toward a scale chosen by state: 0.454 for the owner of
    /// the selected card while choosing a move, 0.45 for valid targets and 1 for the final target
    /// while confirming. Later checks override earlier ones, and a dead ooblet always ends at 0.
    /// </summary>
    void BattleRings()
    {
        if (BD() == null)
        {
            return;
        }

        if (BD().involvedOoblets == null)
        {
            return;
        }

        for (int i = 0; i < BD().involvedOoblets.Count; i++)
        {
            BattleOoblet ooblet = BD().involvedOoblets[i].BattleOoblet();
            if (ooblet == null)
            {
                continue;
            }

            GameObject ring = ooblet.ring;
            if (ring == null)
            {
                continue;
            }

            float scale = 0;

            if (battleState_new == BattleState.playerChooseMove)
            {
                if (BattleCardInHand.selectedCard != null)
                {
                    if (BattleCardInHand.selectedCard.move.owner == ooblet)
                    {
                        scale = 0.4544499f;
                    }
                }
            }

            if (battleState_new == BattleState.playerConfirmTarget && chosenMove_new != null && chosenMove_new.appropriateTargets != null)
            {
                if (chosenMove_new.appropriateTargets.Contains(ooblet))
                {
                    scale = 0.4500000f;
                }
                if (chosenMove_new.finalTarget == ooblet)
                {
                    scale = 1;
                }
            }

            if (ooblet.Stats().dead)
            {
                scale = 0;
            }

            // A factor of deltaTime * 8 closes about 13% of the gap per frame at 60 fps. The ring
            // sits 0.04 above the ooblet so it does not clash with the ground.
            ring.transform.localScale = Vector3.Lerp(ring.transform.localScale, Vector3.one * scale, Time.deltaTime * 8);
            ring.transform.position = ooblet.transform.position + (Vector3.up * 0.04f);
        }

        // Keeps the arrows facing the same way as the camera.
        if (lastSelectedOoblet != null)
        {
            selectionArrows.rotation = CameraLerp.instance.transform.rotation;
        }
    }

    /// <summary>
    /// GetRelativeDirectionCreature returns the starting ooblet itself when nothing lies that way.
    /// An arrow is therefore shown only when the result differs from the current selection.
    /// </summary>
    void SelectedOobletChanged()
    {
        bool confirmingTarget = battleState_new == BattleState.playerConfirmTarget;

        var relativeLeft = GetRelativeDirectionCreature(confirmingTarget, Vector3.left, lastSelectedOoblet);
        bool canLeft = relativeLeft != null && relativeLeft != lastSelectedOoblet;


        var relativeRight = GetRelativeDirectionCreature(confirmingTarget, Vector3.right, lastSelectedOoblet);
        bool canRight = relativeRight != null && relativeRight != lastSelectedOoblet;


        var relativeForward = GetRelativeDirectionCreature(confirmingTarget, Vector3.forward, lastSelectedOoblet);
        bool canForward = relativeForward != null && relativeForward != lastSelectedOoblet;


        var relativeBack = GetRelativeDirectionCreature(confirmingTarget, Vector3.back, lastSelectedOoblet);
        bool canBack = relativeBack != null && relativeBack != lastSelectedOoblet;

        if (selectionArrows != null)
        {
            selectionArrows.Find("left").gameObject.SetActive(canLeft);
            selectionArrows.Find("right").gameObject.SetActive(canRight);
            selectionArrows.Find("forward").gameObject.SetActive(canForward);
            selectionArrows.Find("back").gameObject.SetActive(canBack);
        }

        UI_BattleOobletSelector.instance.StateChanged();
    }

    /// <summary>
    /// Polls until the ring's x scale drops to 0.01 or below, then destroys it. It relies on the
    /// ring being shrunk elsewhere, as BattleRings does for dead ooblets.
    /// </summary>
    IEnumerator DestroyWhenZero(Transform ring)
    {
        while (ring.localScale.x > .01f)
        {
            yield return null;
        }
        Destroy(ring.gameObject);
    }

    public BattleData BD()
    {
        return battleData;
    }

    /// <summary>
    /// Order matters: the player starts walking to its point and the UI panels exist before the
    /// teams are formed, and the rings are made only after FormTeams so they have members to attach
    /// to.
    /// </summary>
    public void BeginBattle()
    {

        ManagerSingleton<BattleSpectatorSystem>.I().Go();

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.battle);

        PlayerStandAtPoint();

        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletButtons>();
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>();

        BattleHandler_NewStuff.FormTeams();

        StartCoroutine(BeginBattleCoroutine());

        CreateBattleRings();
    }

    /// <summary>
    /// Waits one frame after snapping the camera, then waits until AllPiecesInPlace or until 30 s
    /// have passed, so a stuck walker cannot block the battle. It then limits raycasts to creatures
    /// and fires the battle-began hooks before the first player turn. The routine stays alive until
    /// the battle ends so it can restore default raycasting.
    /// </summary>
    IEnumerator BeginBattleCoroutine()
    {
        float timeout = Time.time + 30f;
        CameraLerp.instance.SwitchState("pre-pre-battle_npc");
        CameraLerp.instance.InstantSnapToState();
        yield return null;
        while (AllPiecesInPlace() == false)
        {
            if (Time.time >= timeout)
            {
                break;
            }
            yield return null;
        }
        ManagerSingleton<InputController>.I().RaycastCreaturesOnly();
        yield return new WaitForSeconds(1);
        Accessories_BattleBegan();

        TransitionState(BattleState.playerBeginTurn);
        while (battleHasEnded == false)
        {
            yield return null;
        }
        ManagerSingleton<InputController>.I().RaycastDefault();
    }

    /// <summary>
    /// Goes back to choosing a move only from the three targeting states; any other state ignores
    /// the request.
    /// </summary>
    public void BackState()
    {
        if (battleState_new == BattleState.playerConfirmTarget || battleState_new == BattleState.playerConfirmMove || battleState_new == BattleState.playerChooseTarget)
        {
            TransitionState(BattleState.playerChooseMove);
        }
    }

    /// <summary>
    /// Library timings are scaled by 0.5 * 0.83333 ≈ 0.4167. Example: an entry of 2.4 gives about
    /// 1.0 s.
    /// </summary>
    public float Timing(int index)
    {
        return BattleLibrary.Get().battleTiming[index] * .5f * .83333f;
    }

    /// <summary>
    /// Waits Timing(0) and then switches the camera to the second choose-target state.
    /// </summary>
    IEnumerator PlayerChooseTargetRoutine()
    {
        Transform source = chosenMove_new.owner.transform;
        yield return new WaitForSeconds(Timing(0));
        CameraLerp.instance.SwitchState("Battle_ChooseTarget2");
    }

    /// <summary>
    /// Every call returns the same transform. A camera following it moves whenever another centre
    /// or card-target call repositions it.
    /// </summary>
    Transform CT()
    {
        if (movingCameraTarget == null)
        {
            movingCameraTarget = new GameObject().transform;
            movingCameraTarget.gameObject.name = "movingCameraTarget";
        }
        return movingCameraTarget;
    }

    /// <summary>
    /// Averages the stand points' positions and forward vectors and turns CT() to face along the
    /// average. Example: stand points at (0,0,0) and (2,0,0) put it at (1,0,0).
    /// </summary>
    public Transform CentreOfCreatureTargets(List<BattleOoblet> creatures)
    {
        Vector3 centre = Vector3.zero;
        Vector3 forward = Vector3.zero;
        for (int i = 0; i < creatures.Count; i++)
        {
            centre += creatures[i].StandPoint().position;
            forward += creatures[i].StandPoint().forward;
        }

        centre.x /= creatures.Count;
        centre.y /= creatures.Count;
        centre.z /= creatures.Count;

        forward.x /= creatures.Count;
        forward.y /= creatures.Count;
        forward.z /= creatures.Count;

        CT().position = centre;
        CT().LookAt(centre + forward);
        return CT();
    }

    /// <summary>
    /// Same averaging as CentreOfCreatureTargets, but from the ooblets' current transforms, so it
    /// follows them while they move.
    /// </summary>
    public Transform CentreOfCreatures(List<BattleOoblet> creatures)
    {
        Vector3 centre = Vector3.zero;
        Vector3 forward = Vector3.zero;
        for (int i = 0; i < creatures.Count; i++)
        {
            centre += creatures[i].transform.position;
            forward += creatures[i].transform.forward;
        }

        centre.x /= creatures.Count;
        centre.y /= creatures.Count;
        centre.z /= creatures.Count;

        forward.x /= creatures.Count;
        forward.y /= creatures.Count;
        forward.z /= creatures.Count;

        CT().position = centre;
        CT().LookAt(centre + forward);
        return CT();
    }

    public Transform CentreOfAppropriateTargets()
    {
        return CentreOfCreatures(chosenMove_new.appropriateTargets);
    }

    /// <summary>
    /// Hides the arrows and moves to performing only from the two confirm states.
    /// </summary>
    public void ConfirmOobletSelected()
    {
        if (selectionArrows != null)
        {
            selectionArrows.gameObject.SetActive(false);
        }

        if (battleState_new == BattleState.playerConfirmTarget || battleState_new == BattleState.playerConfirmMove)
        {
            TransitionState(BattleState.playerPerformMove);
        }
    }

    #endregion

    #region WinLosePrompt

    /// <summary>
    /// Closes the battle UI and spawns confetti at the arena centre, plus a looping burst 3 units
    /// higher. Then it makes four passes over the player's ooblets, petting each with a 0.25 s gap.
    /// Example: 3 ooblets give 12 pets over 3 s.
    /// </summary>
    public IEnumerator ConfettiRoutine()
    {
        CloseAllBattleUI();
        GameObject battleCentre = GameObject.Find("battleArena_centre");
        Vector3 pos = battleCentre.transform.position;
        Instantiate(DataLibrary.Get().battleWinConfetti, pos, Quaternion.identity);
        Instantiate(DataLibrary.Get().battleWinConfettiLoop, pos + Vector3.up * 3, Quaternion.identity);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().confettiSequence);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[4]);

        for (int i = 0; i < 4; i++)
        {
            foreach (var item in BD().involvedOoblets)
            {
                if (item.team == 1)
                {
                    continue;
                }
                item.oob.OC().PlayPetting();
                ServiceSingleton<AudioManager>.I().MobletJibberish(true);
                yield return new WaitForSeconds(0.25f);
            }
        }

    }

    /// <summary>
    /// Hands the XP to the panel and waits until its static flag clears, so the callers can award
    /// ooblets one at a time.
    /// </summary>
    IEnumerator ApplyCreatureXP(OobletStats oob, int xp)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_OobletEarnXP>().EarnXP(oob, xp);
        while (UI_OobletEarnXP.earnRoutineInProgress)
        {
            yield return null;
        }
    }

    void HighlightAppropriateTargets()
    {
        foreach (var item in chosenMove_new.appropriateTargets)
        {
            item.AmAppropriateTarget(true);
        }
    }

    /// <summary>
    /// Clears the highlight on every living ooblet, not only the current targets, so nothing stays
    /// marked from an earlier move.
    /// </summary>
    void ClearAppropriateTargets()
    {
        foreach (var item in AllLivingOoblets())
        {
            item.AmAppropriateTarget(false);
        }
    }

    /// <summary>
    /// Integer division counts full rounds and also updates the public fields. Example:
    /// currentTurnID 5 gives 2 rounds so far and 7 remaining when maxRounds is 9.
    /// </summary>
    int RoundsRemaining()
    {
        roundsSoFar = currentTurnID / 2;
        roundsRemaining = maxRounds - roundsSoFar;
        return roundsRemaining;
    }

    /// <summary>
    /// Server battles effectively have no round limit; every other type lasts 9 rounds.
    /// </summary>
    public int maxRounds
    {
        get
        {
            if (battleData.plan.battleType == BattlePlan.BattleType.ochServer)
            {
                return 999;
            }
            return 9;
        }
    }

    /// <summary>
    /// Returns 0 for a player win, 1 for an enemy win and -1 while the battle continues. Enemy
    /// checks come first, so the enemy wins if both teams have an instant win or both reach the
    /// points target. After the round limit, with 9 rounds that means currentTurnID 19 or more, the
    /// player needs strictly more points, and a tie goes to the enemy.
    /// </summary>
    int WhoHasWon()
    {
        if (enemyTeam.instantWin)
        {
            return 1;
        }
        if (playerTeam.instantWin)
        {
            return 0;
        }
        if (enemyTeam.teamPoints >= PointsTarget())
        {
            return 1; // enemy team
        }
        if (playerTeam.teamPoints >= PointsTarget())
        {
            return 0; // player team
        }
        if (currentTurnID >= maxRounds * 2 + 1)
        {
            if (playerTeam.teamPoints > enemyTeam.teamPoints)
            {
                return 0; // player team wins on points
            }
            return 1; // enemy team wins on points
        }
        return -1;
    }

    /// <summary>
    /// Server battles need 60 points. Otherwise the target is 20 plus 5 for each player ooblet
    /// beyond the first, capped at 40 for five or more. Example: 3 ooblets need 30.
    /// </summary>
    public int PointsTarget()
    {
        if (battleData.plan.battleType == BattlePlan.BattleType.ochServer)
        {
            return 60;
        }
        switch (participantsNumber)
        {
            case 1:
                {
                    return 20;
                }
            case 2:
                {
                    return 25;
                }
            case 3:
                {
                    return 30;
                }
            case 4:
                {
                    return 35;
                }
            default:
                {
                    return 40;
                }
        }
    }

    /// <summary>
    /// Undoes the battle's changes to the world: shader flash, player idle and scale, NPC ooblets,
    /// the arena, arrows and layout objects, ooblet sizes, and every ooblet and team effect.
    /// Move-mode detection sits in its own try so a failure there is logged and the rest still
    /// runs.
    /// </summary>
    void EndBattleCleanup()
    {
        SetColorFlashToNone();
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        // Sets the player back to a 1.1 scale, replacing the 1.1 × layout point scale set by
        // PlayerStandAtPoint.
        Player.instance.transform.localScale = Vector3.one * 1.1f;
        try
        {
            Player.instance.PA().DetectMoveMode();
        }
        catch
        {
            Debug.LogError("could not detect move mode");
        }
        BD().ReviveNPCOoblets();
        if (arena != null)
        {
            Destroy(arena);
        }
        if (selectionArrows != null)
        {
            Destroy(selectionArrows.gameObject);
        }
        foreach (BattleableOoblet item in BD().involvedOoblets)
        {
            BattleOoblet o = item.BattleOoblet();
            o.ScaleToAppropriateSize(1f);
            ClearEffects(o.effects, o);
        }
        ClearEffects_Team(playerTeam);
        ClearEffects_Team(enemyTeam);
        DestroyDuplicateNPCs();
        if (layoutGroup != null)
        {
            Destroy(layoutGroup.gameObject);
        }
        if (arena != null)
        {
            Destroy(arena);
        }

        SceneData.instance.OnBattleEnd();
    }

    /// <summary>
    /// Treats each integer from 0 to the number of NPCName names minus one as an NPC. Each one's
    /// duplicate left in the scene is destroyed.
    /// </summary>
    void DestroyDuplicateNPCs()
    {
        int npcCount = System.Enum.GetNames(typeof(NPCName)).Length;
        int i = 0;
        while (i < npcCount)
        {
            NPCName n = (NPCName)i;
            if (!(NPCStatus.Get(n) == null))
            {
                if (!(NPCStatus.Get(n).duplicateNpcInScene == null))
                {
                    Destroy(NPCStatus.Get(n).duplicateNpcInScene.gameObject);
                }
            }
            int current = i;
            i = current + 1;
        }
    }

    /// <summary>
    /// Calls End for each effect on the ooblet so it can undo what it did; a null array is skipped.
    /// </summary>
    void ClearEffects(BattleEffect[] effects, BattleOoblet who)
    {
        if (effects == null)
        {
            return;
        }
        foreach (var item in effects)
        {
            item.End(who);
        }
    }

    /// <summary>
    /// Empties the team-wide effects and lets the team recompute from nothing.
    /// </summary>
    void ClearEffects_Team(BattleTeam team)
    {
        team.teamEffects = null;
        team.RefreshEffects();
    }

    /// <summary>
    /// NPC and tournament battles, or a flagged cutscene, mean something else follows the battle,
    /// so EndBattle leaves the game state for it to change.
    /// </summary>
    bool CutsceneOrDialogueWillHappenAfterBattle()
    {
        if (cutsceneWillHappenAfterBattle)
        {
            return true;
        }
        if (BD().plan.battleType == BattlePlan.BattleType.npc || BD().plan.battleType == BattlePlan.BattleType.tournament)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each step has its own try and is logged with a numbered tag, so one failing step cannot stop
    /// the rest of the return to the world. The map is restored, the camera reset and tournament
    /// and world events are told the result while the screen is black; then music changes, the
    /// screen fades in, and stats, game state, dialogue, UI and followers are handled before the
    /// handler destroys itself.
    /// </summary>
    IEnumerator EndBattle()
    {
        try
        {
            ServiceSingleton<GameManager>.I().normalTimeScale = 1f;
            BattleHandler.currentlyInBattle = false;
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 0", e, false, false, "battle");
        }

        // Waits for the fade coroutine and then also polls until the screen is fully black before
        // any world changes.
        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(1f, 1f));
        while (FadeInFadeOut.TotallyBlack() == false)
        {
            yield return null;
        }

        try
        {
            ManagerSingleton<BattleSpectatorSystem>.I().End();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 1", e, false, false, "battle");
        }
        try
        {
            EndBattleCleanup();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 2", e, false, false, "battle");
        }
        try
        {
            BD().ReturnEveryoneToScenePositions(ManagerSingleton<OobletManager>.I().playerWonLastBattle);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 3", e, false, false, "battle");
        }
        try
        {
            if (SceneData.instance.objToHideForBattle != null)
            {
                SceneData.instance.objToHideForBattle.SetActive(true);
            }
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("Map not re-enabled", e, false, false, "battle");
        }
        try
        {
            WorldEventChain.ReturnedFromBattle(ManagerSingleton<OobletManager>.I().playerWonLastBattle);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 4", e, false, false, "battle");
        }
        try
        {

            CameraLerp.instance.DefaultState();
            CameraLerp.instance.ChangeTarget(Player.instance.transform, false);
            CameraLerp.instance.InstantSnapToState();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 5", e, false, false, "battle");
        }


        try
        {
            if (BD().plan.battleType == BattlePlan.BattleType.tournament)
            {
                // The tournament interactor is located by scene search and told the NPC, the
                // result and the stage.
                FindObjectOfType<TournamentInteractor>().BattleEnded(BD().plan.npcName, ManagerSingleton<OobletManager>.I().playerWonLastBattle, BD().plan.tournamentStage);
            }
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 6", e, false, false, "battle");
        }





        yield return new WaitForSeconds(.5f);



        try
        {

            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(AudioLibrary.Get().GetAmbienceFor(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).RandomMusicBecauseSceneChanged(), 1f, 2f, 0.5f);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 7", e, false, false, "battle");
        }

        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(.5f, 0));
        try
        {
            ManagerSingleton<Stats.Statistics>.I().BattleEnded(this.BD().plan.battleType, ManagerSingleton<OobletManager>.I().playerWonLastBattle);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 8", e, false, false, "battle");
        }
        try
        {
            // Normal state is restored only when no dialogue or cutscene will take over.
            if (!CutsceneOrDialogueWillHappenAfterBattle())
            {
                ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
            }
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 9", e, false, false, "battle");
        }
        try
        {
            if (BD().plan.battleType == BattlePlan.BattleType.npc)
            {
                DialogueHandler.I().PostBattleDialogue(BD().plan.npcName, ManagerSingleton<OobletManager>.I().playerWonLastBattle);
            }
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 10", e, false, false, "battle");
        }
        try
        {
            CloseAllBattleUI();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 11", e, false, false, "battle");
        }
        try
        {
            foreach (var follow in ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies())
            {
                // Followers turn from spectators back into followers of the player.
                follow.OC().BecomeFollowBaby().ReturnedFromBattle(Player.instance);
            }
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 12", e, false, false, "battle");
        }
        try
        {
            Tournament.ReturnedFromBattle(BD().plan.battleType, ManagerSingleton<OobletManager>.I().playerWonLastBattle);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle 14", e, false, false, "battle");
        }

        // Destroying the object also stops its coroutines and Update.
        Destroy(gameObject);
    }

    void CloseAllBattleUI()
    {
        UI_BattleOobletButtons.CloseIfOpen();
        UI_BattleShowHand.CloseIfInstanced();
        UI_BattleOobletSelector.CloseIfOpen();
    }
    #endregion

    #region Lighting

    /// <summary>
    /// Tells the arena's disco lights, when present, to focus on nothing again after a move.
    /// </summary>
    void LightScene(BattleOoblet[] oobs)
    {
        if (DiscoLightSystem.BattleArena() != null)
        {
            DiscoLightSystem.BattleArena().FocusOnNothing();
        }
    }

    void LightScene(BattleOoblet performer)
    {

    }

    /// <summary>
    /// Focuses the arena's disco lights on the performing ooblets when the arena has them.
    /// </summary>
    public void DarkScene(BattleOoblet[] oobs)
    {
        if (DiscoLightSystem.BattleArena() != null)
        {
            DiscoLightSystem.BattleArena().FocusOnThese(oobs);
        }
    }

    public void DarkScene(BattleOoblet performer)
    {
    }

    #endregion

    #region Performing Moves



    /// <summary>
    /// A movePlayedTwice modification on this move ID makes it run twice. A green or red true/false
    /// tag is built for the log. Participants count one performed move even when the move runs
    /// twice.
    /// </summary>
    void CompleteMove(int moveID)
    {
        int moveUsageCount = BattleTeam.Get(chosenMove_new.team).GetModificationCount_Move(BattleTeam.Modification.movePlayedTwice, moveID);
        bool willBePerformedTwice = moveUsageCount >= 1;
        string performTwiceString = "<color=cool>[bool]</color>";
        performTwiceString = performTwiceString.Replace("cool", willBePerformedTwice ? "green" : "red");
        performTwiceString = performTwiceString.Replace("[bool]", willBePerformedTwice.ToString());


        Debug.Log("<color=yellow>PERFORM TWICE?:TRUEFALSE</color>".Replace("TRUEFALSE", performTwiceString));

        Debug.Log(moveID.ToString());
        for (int i = 0; i < chosenMove_new.participants.Count; i++)
        {
            chosenMove_new.participants[i].movesPerformed++;
        }
        if (willBePerformedTwice)
        {
            StartCoroutine(CompleteMove_Success_Twice(chosenMove_new));
        }
        else
        {
            StartCoroutine(CompleteMove_Success(chosenMove_new, false));
        }
    }

    /// <summary>
    /// Clones end at once, so only the original effect plays the finishing animation. The owner and
    /// any extra participants animate in place, then each action of the move's level is passed,
    /// with the busy effect, to ApplyMoveDoToTargets.
    /// </summary>
    IEnumerator EndMultiturnMove(MoveInBattle src, bool isClone, BattleOoblet ooblet, BattleEffect busyeffect)
    {
        if (isClone)
        {
            yield break;
        }

        List<BattleOoblet> participants = new List<BattleOoblet>();
        participants.Add(ooblet);
        if (busyeffect.additionalParticipants != null)
        {
            foreach (var item in busyeffect.additionalParticipants)
            {
                participants.Add(item);
            }
        }
        yield return StartCoroutine(AnimateParticipants(participants.ToArray(), src, true));

        BattleMoveLevel lvl = src.move.GetLvl(src.level);
        for (int i = 0; i < lvl.actions.Length; i++)
        {
            ApplyMoveDoToTargets(lvl.actions[i], src, busyeffect);
        }
    }

    /// <summary>
    /// Participants walk to their stand positions one after another unless skipped. After Timing(6)
    /// the move's audio plays, every participant animates with only the first flagged as the lead,
    /// and the routine waits out the move's duration.
    /// </summary>
    IEnumerator AnimateParticipants(BattleOoblet[] participants, MoveInBattle move, bool skipMoveToPosition = false)
    {

        foreach (BattleOoblet item in participants)
        {
            if (skipMoveToPosition == false)
            {
                yield return StartCoroutine(item.MoveToStandPosition(move));
            }
        }

        yield return new WaitForSeconds(Timing(6));

        ServiceSingleton<AudioManager>.I().PlaySequence(move.move.audio);
        for (int i = 0; i < participants.Length; i++)
        {
            var item = participants[i];
            item.AnimateMove(move.move, i == 0);
            ManagerSingleton<BattleVisualsHelper>.I().PlayParticles(item.transform, item.transform, move.move.performer_particles);
        }

        yield return new WaitForSeconds(move.move.moveDuration);
    }

    /// <summary>
    /// The first run is marked as played twice, so it applies the move without changing state. The
    /// second run is started without waiting and performs the normal state transition when it
    /// finishes.
    /// </summary>
    IEnumerator CompleteMove_Success_Twice(MoveInBattle move)
    {
        yield return StartCoroutine(CompleteMove_Success(move, true));
        StartCoroutine(CompleteMove_Success(move));
    }

    /// <summary>
    /// Darkens onto the performers and hides the ooblet buttons while they animate. Stand-near
    /// movers walk back, then after Timing(7) the target particles, spectator reaction, ApplyMove
    /// and EndMove run in that order. After Timing(8), busy effects that have run out on the acting
    /// team finish. Only the final run flees dead ooblets, picks the next state and relights the
    /// scene.
    /// </summary>
    IEnumerator CompleteMove_Success(MoveInBattle move, bool playedTwice = false)
    {
        var participants = move.participants.ToArray();
        DarkScene(participants);
        int team = move.team;
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletButtons>().hideAll_cuzCutscene = true;
        yield return StartCoroutine(AnimateParticipants(participants, move));
        foreach (var item in participants)
        {
            if (move.move.RequiresStandNear())
            {
                StartCoroutine(item.ReturnToPosition());
            }
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletButtons>().hideAll_cuzCutscene = false;
        yield return new WaitForSeconds(Timing(7));
        AnimateTargets(move);

        BattleSpectatorSystem.SpectatorsReact(move.move, team);

        move.ApplyMove();
        foreach (var item in participants)
        {
            item.EndMove();
        }

        yield return new WaitForSeconds(Timing(8));
        yield return StartCoroutine(EndAllMultiTurnsIfApplicable(BattleTeam.Get(team)));

        if (playedTwice == false)
        {
            BD().FleeDeadOoblets();
            EndMoveTransitionState(team);
            LightScene(participants);
        }
    }

    /// <summary>
    /// Plays the move's target particles on the first ooblet from GetPerformingParticipants.
    /// Nothing plays when that list is null or empty.
    /// </summary>
    void AnimateTargets(MoveInBattle move)
    {
        var participants = GetPerformingParticipants(move.move, move.team, move.owner);
        if (participants == null || participants.Count == 0)
        {
            return;
        }
        ManagerSingleton<BattleVisualsHelper>.I().PlayParticles(participants[0].transform, participants[0].transform, move.move.target_particles);
    }

    /// <summary>
    /// Team 0's opponents are the enemy team and vice versa. The legacy types give the same lists
    /// as their newer counterparts, and the stunned-ally list may include the owner while the
    /// busy-ally list excludes it. A null move gives an empty list and an unlisted type gives null.
    /// </summary>
    public List<BattleOoblet> GetAppropriateTargets(BattleMove_New move, int team, BattleOoblet owner)
    {
        if (move == null)
        {
            return new List<BattleOoblet>();
        }

        List<BattleOoblet> targets;
        switch (move.targetType)
        {
            case TargetType.moot:
                {
                    return new List<BattleOoblet>();
                }
            case TargetType.legacy_entireEnemyTeam:
                {
                    return team == 0 ? enemyTeam.LivingMembers() : playerTeam.LivingMembers();
                }
            case TargetType.anyOpponent:
                {
                    return team == 0 ? enemyTeam.LivingMembers() : playerTeam.LivingMembers();
                }
            case TargetType.legacy_self:
                {
                    targets = new List<BattleOoblet>();
                    targets.Add(owner);
                    return targets;
                }
            case TargetType.legacy_entireAlliedTeam:
                {
                    return team == 0 ? playerTeam.LivingMembers() : enemyTeam.LivingMembers();
                }
            case TargetType.anyAlly:
                {
                    return team == 0 ? playerTeam.LivingMembers() : enemyTeam.LivingMembers();
                }
            case TargetType.anyAlly_notOwner:
                {
                    targets = team == 0 ? playerTeam.LivingMembers() : enemyTeam.LivingMembers();
                    targets.Remove(owner);
                    return targets;
                }
            case TargetType.anyAlly_stunned:
                {
                    targets = new List<BattleOoblet>();
                    foreach (var item in BattleTeam.Get(team).LivingMembers())
                    {
                        if (item.IsStunned())
                        {
                            targets.Add(item);
                        }
                    }
                    return targets;
                }

            case TargetType.anyBusyAlly:
                {
                    targets = new List<BattleOoblet>();
                    foreach (var item in BattleTeam.Get(team).LivingMembers())
                    {
                        if (item.IsBusy())
                        {
                            targets.Add(item);
                        }
                    }
                    targets.Remove(owner);
                    return targets;
                }
            case TargetType.anyBusyOpponent:

                {
                    targets = new List<BattleOoblet>();
                    int opponentTeam = (team == 0 ? 1 : 0);
                    foreach (var item in BattleTeam.Get(opponentTeam).LivingMembers())
                    {
                        if (item.IsBusy())
                        {
                            targets.Add(item);
                        }
                    }
                    return targets;
                }
        }

        return null;
    }

    /// <summary>
    /// A target-only animation plays on the owner alone. Enemy-team uses the acting team's
    /// opposite, and own-team or any other setting uses team 1's enemies or else the player team.
    /// </summary>
    public List<BattleOoblet> GetRecievingParticipants(MoveInBattle move)
    {
        switch (move.move.targetAnimationOn)
        {
            case TargetAnimationOn.target:
                {
                    return HelperMonkey.ArrayToList(new BattleOoblet[] { move.owner });
                }
            case TargetAnimationOn.enemyTeam:
                {
                    return move.team == 0 ? enemyTeam.LivingMembers() : playerTeam.LivingMembers();
                }
            case TargetAnimationOn.ownTeam:
            default:
                {
                    return move.team == 1 ? enemyTeam.LivingMembers() : playerTeam.LivingMembers();
                }
        }
    }

    /// <summary>
    /// A solo move is performed by its owner only when the owner is neither busy nor stunned;
    /// otherwise, and for unlisted types, the result is null. A group move uses the acting team's
    /// LivingMembers(true, true).
    /// </summary>
    public List<BattleOoblet> GetPerformingParticipants(BattleMove_New move, int team, BattleOoblet owner)
    {
        switch (move.participantType)
        {
            case ParticipantType.solo:
                {
                    if (owner.IsBusy() == false && owner.IsStunned() == false)
                    {
                        return HelperMonkey.ArrayToList(new BattleOoblet[] { owner });
                    }
                    return null;
                }
            case ParticipantType.group:
                {
                    return team == 0 ? playerTeam.LivingMembers(true, true) : enemyTeam.LivingMembers(true, true);
                }
            default:
                {
                    break;
                }
        }
        return null;
    }

    /// <summary>
    /// Recomputed on entering both the choose-target and the confirm-target states, so both lists
    /// match the current move.
    /// </summary>
    public void CollectInvolvedOoblets()
    {
        BattleMove_New m = chosenMove_new.move;
        BattleOoblet owner = chosenMove_new.owner;
        chosenMove_new.appropriateTargets = GetAppropriateTargets(m, chosenMove_new.team, owner);
        chosenMove_new.participants = GetPerformingParticipants(m, chosenMove_new.team, owner);
    }

    public void CalculateXP()
    {
        BD().CalculateXP();
    }

    /// <summary>
    /// Team 0 goes to playerEndTurn, which chains straight into opponentBeginTurn.
    /// </summary>
    public void SkipMove(int team)
    {
        TransitionState(team == 0 ? BattleState.playerEndTurn : BattleState.opponentEndTurn);
    }

    /// <summary>
    /// Subscribed to the flee confirmation dialog; fleeing counts as losing. ReturnToBattle is its
    /// cancel action.
    /// </summary>
    public void FleeBattle()
    {
        TransitionState(BattleState.lostBattle);
    }

    public void ReturnToBattle()
    {
        TransitionState(BattleState.playerChooseMove);
    }

    #endregion

    #region Getting into position
    /// <summary>
    /// True only when every involved ooblet is at its point and the player has reached its path
    /// target.
    /// </summary>
    bool AllPiecesInPlace()
    {
        foreach (var item in BD().involvedOoblets)
        {
            if (item.BattleOoblet().AtPoint() == false)
            {
                return false;
            }
        }
        if (Player.instance.ReachedTarget() == false)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scales the player to 1.1 times the layout point's scale and sends it walking to the point,
    /// facing along the point's forward.
    /// </summary>
    void PlayerStandAtPoint()
    {
        var tr = LayoutGroup().Find("playerPoint");
        Vector3 pos = tr.transform.position;
        Vector3 target = pos + tr.forward;
        Vector3 scale = tr.localScale * 1.1f;
        Player.instance.transform.localScale = scale;
        Player.instance.SetPathTargetWithFixedOrientation(pos, target);
    }
    #endregion

    #region Player Target Choosing
    /// <summary>
    /// Null selections are ignored. Arrow visibility is recomputed only when the selection changes.
    /// The arrows sit in front of the ooblet by 0.3 plus 30% of its extra battle scale. Example:
    /// battleScale 2 puts them 0.6 ahead.
    /// </summary>
    void SelectPlayerTarget(BattleOoblet ooblet)
    {
        if (ooblet == null)
        {
            return;
        }

        if (selectionArrows != null)
        {
            selectionArrows.gameObject.SetActive(true);
        }

        bool changed = ooblet != lastSelectedOoblet;
        lastSelectedOoblet = ooblet;

        if (changed)
        {
            SelectedOobletChanged();
        }
        
        float useScale = (ooblet.battleScale - 1f) * .3f;

        selectionArrows.position = lastSelectedOoblet.transform.position + lastSelectedOoblet.transform.forward * (0.3f + useScale);

        chosenMove_new.finalTarget = ooblet;
        CameraLerp.instance.ChangeTarget(chosenMove_new.finalTarget.transform, false);
    }

    /// <summary>
    /// Only while choosing a move, and only when a card is selected, is the card's owner reported;
    /// otherwise null.
    /// </summary>
    public BattleOoblet PlayerIsCurrentlyLookingAt()
    {
        if (battleState_new == BattleState.playerChooseMove)
        {
            if (BattleCardInHand.selectedCard == null)
            {
                return null;
            }

            return BattleCardInHand.selectedCard.move.owner;
        }
        return null;
    }
    #endregion

    #region States

    LineRenderer lineRenderer;
    BattleOoblet lineFrom;
    BattleOoblet lineTo;
    /// <summary>
    /// While true, TransitionStateWhenReady holds any queued state change.
    /// </summary>
    public bool doingSomething;
    public BattleState battleState_new;

    /// <summary>
    /// A missing pair or a line from an ooblet to itself removes the renderer. Otherwise 100 points
    /// are placed from fraction 0 to 0.99 between the two points half a unit in front of the stand
    /// points, each raised by the library's offset curve.
    /// </summary>
    void Lines()
    {
        if (lineFrom == null || lineTo == null || lineFrom == lineTo)
        {
            if (lineRenderer != null)
            {
                Destroy(lineRenderer.gameObject);
            }
            return;
        }
        if (lineRenderer == null)
        {
            lineRenderer = Instantiate(BattleLibrary.Get().linePrefab).GetComponent<LineRenderer>();
        }

        Vector3 from = lineFrom.StandPoint().position + lineFrom.StandPoint().forward * .5f;
        Vector3 to = lineTo.StandPoint().position + lineTo.StandPoint().forward * .5f;
        Vector3[] positions = new Vector3[100];
        for (int i = 0; i < 100; i++)
        {
            float fr = .01f * i;
            positions[i] = Vector3.Lerp(from + helpOffset, to + helpOffset, fr);
            float amt = BattleLibrary.Get().battleLineOffset.Evaluate(fr);
            positions[i].y += amt;
        }
        lineRenderer.positionCount = 100;
        // Falls back to a default gradient when none has been set.
        lineRenderer.colorGradient = gradient == null ? new Gradient() : gradient;
        lineRenderer.SetPositions(positions);
    }

    public static void SetColorFlashToNone()
    {
        SetColorFlashTo(Color.white, 0f);
    }

    /// <summary>
    /// Writes two global shader values by name, so every shader using them darkens or tints at
    /// once. SetColorFlashToNone writes white with amount 0.
    /// </summary>
    public static void SetColorFlashTo(Color color, float alpha)
    {
        Shader.SetGlobalColor(battleFlash_colorName, color);
        Shader.SetGlobalFloat(battleFlash_amtName, alpha);
    }

    public const string battleFlash_colorName = "toonLit_darkener";
    public const string battleFlash_amtName = "toonLit_darkenerAmt";

    /// <summary>
    /// Does nothing once the battle has ended, so the closing sequence runs without battle input or
    /// visuals.
    /// </summary>
    void Update()
    {
        if (battleHasEnded)
        {
            return;
        }

        #region Basics
        Lines();
        BattleRings();
        #endregion

        #region Darker Battle Shader

        // Phase = unscaled time × (BPM / 120) × multiplier, wrapped to 0–1. Example: 120 BPM with
        // multiplier 1 gives one pulse per second whatever the time scale. The gradient's alpha
        // becomes the darkening amount.
        float evl = (((Time.unscaledTime * (ManagerSingleton<MusicManager>.I().currentBPM / 120f) * GraphicsLibrary.Get().darkBattleTimingMultiplier) % 1));
        shaderColor = GraphicsLibrary.Get().test.Evaluate(evl);
        colorAmt = shaderColor.a;
        SetColorFlashTo(shaderColor, colorAmt);
        #endregion

        #region Rewired Input

        InputController co;
        Rewired.Player r;

        InputController.GetInputObjects(out co, out r);

        // In confirm-move the confirm button performs the move at once. In every other state
        // except confirm-target, the target line is cleared.
        if (battleState_new == BattleState.playerConfirmMove && co.ConfirmButton(r))
        {
            TransitionState(BattleState.playerPerformMove);
        }
        else
        {
            if (battleState_new != BattleState.playerConfirmTarget)
            {
                DrawLine(null, null);
            }
            if (battleState_new == BattleState.playerConfirmTarget)
            {
                if (co.ConfirmButton(r))
                {
                    ConfirmOobletSelected();
                }
                DrawLine(chosenMove_new.owner, chosenMove_new.finalTarget);
                // Screen down and up map to back and forward relative to the camera, matching
                // GetRelativeDirectionCreature.
                if (RepeatInput.I().down.now)
                {
                    SelectPlayerTarget(GetRelativeDirectionCreature(true, Vector3.back, chosenMove_new.finalTarget));
                }
                if (RepeatInput.I().up.now)
                {
                    SelectPlayerTarget(GetRelativeDirectionCreature(true, Vector3.forward, chosenMove_new.finalTarget));
                }
                if (RepeatInput.I().right.now)
                {
                    SelectPlayerTarget(GetRelativeDirectionCreature(true, Vector3.right, chosenMove_new.finalTarget));
                }
                if (RepeatInput.I().left.now)
                {
                    SelectPlayerTarget(GetRelativeDirectionCreature(true, Vector3.left, chosenMove_new.finalTarget));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// An unchanged pair returns early, so the gradient is looked up only when the pair changes. A
    /// null pair keeps the old gradient, and Lines removes the renderer.
    /// </summary>
    public void DrawLine(BattleOoblet from, BattleOoblet to)
    {
        if (lineFrom == from && lineTo == to)
        {
            return;
        }
        lineFrom = from;
        lineTo = to;
        if (from != null && to != null)
        {
            gradient = BattleLibrary.Get().GetGradient(from.team, from.teamIndex, to.team, to.teamIndex);
        }
    }


    /// <summary>
    /// Ignored when no battle handler exists.
    /// </summary>
    public static void OobletWasClickedOn(OobletController oob)
    {
        if (!ManagerSingleton<BattleHandler>.HasInstance)
        {
            return;
        }

        ManagerSingleton<BattleHandler>.instance.OobWasClickedOn(oob);
    }

    /// <summary>
    /// Maps a world controller to its living battle ooblet and stops at the first match.
    /// </summary>
    public void OobWasClickedOn(OobletController oob)
    {
        Debug.Log("oob clicked on");
        foreach (var item in AllLivingOoblets())
        {
            if (item.OC() == oob)
            {
                OobWasClickedOn(item);
                break;
            }
        }
    }

    /// <summary>
    /// A click on a valid target while choosing enters confirm-target and selects it; while already
    /// confirming it just moves the selection.
    /// </summary>
    public void OobWasClickedOn(BattleOoblet oob)
    {
        Debug.Log("clicked on " + oob.Stats().oobletType.species.ToString());
        if (battleState_new == BattleState.playerChooseTarget && chosenMove_new.appropriateTargets.Contains(oob))
        {
            TransitionState(BattleState.playerConfirmTarget);
            SelectPlayerTarget(oob);
        }
        if (battleState_new == BattleState.playerConfirmTarget && chosenMove_new.appropriateTargets.Contains(oob))
        {
            SelectPlayerTarget(oob);
        }
    }

    /// <summary>
    /// Builds a new list each call, player members first, then enemy members.
    /// </summary>
    public List<BattleOoblet> AllLivingOoblets()
    {
        List<BattleOoblet> _oobs = new List<BattleOoblet>();
        foreach (var item in playerTeam.LivingMembers())
        {
            _oobs.Add(item);
        }
        foreach (var item in enemyTeam.LivingMembers())
        {
            _oobs.Add(item);
        }
        return _oobs;
    }

    /// <summary>
    /// Each other living ooblet, limited to valid targets if asked, gets a flat direction from the
    /// starting ooblet rotated into camera space with both axes rounded. Example: 20° right of
    /// camera forward gives (0.34, 0, 0.94), which rounds to forward, while 45° gives (1, 0, 1) and
    /// matches no direction. The nearest match wins, and with none the starting ooblet is returned.
    /// </summary>
    BattleOoblet GetRelativeDirectionCreature(bool appropriateTargetsOnly, Vector3 direction, BattleOoblet relative)
    {
        List<BattleOoblet> relativeOnes = new List<BattleOoblet>();
        var AllOoblets = AllLivingOoblets();
        for (int i = 0; i < AllOoblets.Count; i++)
        {
            if (AllOoblets[i] == relative)
            {
                continue;
            }

            if (appropriateTargetsOnly && chosenMove_new.appropriateTargets.Contains(AllOoblets[i]) == false)
            {
                continue;
            }
            Vector3 pos = AllOoblets[i].transform.position - relative.transform.position;
            pos.y = 0;
            pos.Normalize();
            pos = Quaternion.Euler(0, -CameraLerp.instance.transform.localEulerAngles.y, 0) * pos;
            pos.x = Mathf.Round(pos.x);
            pos.z = Mathf.Round(pos.z);
            if (pos == direction)
            {
                relativeOnes.Add(AllOoblets[i]);
            }
        }
        if (relativeOnes.Count == 0)
        {
            return relative;
        }
        float lowestDist = 100000;
        int lowestDistID = -1;
        for (int i = 0; i < relativeOnes.Count; i++)
        {
            float dist = Vector3.Distance(relative.transform.position, relativeOnes[i].transform.position);
            if (dist < lowestDist)
            {
                lowestDistID = i;
                lowestDist = dist;
            }
        }
        return relativeOnes[lowestDistID];
    }
    #endregion

    #region Begin State

    /// <summary>
    /// The three wild battle types earn the seed reward after a win.
    /// </summary>
    bool SeedBattle()
    {
        return BD().plan.battleType == BattlePlan.BattleType.aggressiveWild || BD().plan.battleType == BattlePlan.BattleType.voluntaryWild || BD().plan.battleType == BattlePlan.BattleType.specialWild;
    }

    bool TournamentBattle()
    {
        return BD().plan.battleType == BattlePlan.BattleType.tournament;
    }

    /// <summary>
    /// Highlights the valid targets and preselects the first, which SelectPlayerTarget ignores if
    /// null. The area's camera state is used when it has one.
    /// </summary>
    void State_PlayerChooseTarget()
    {
        HighlightAppropriateTargets();
        SelectPlayerTarget(HelperMonkey.SafeFetch_List(0, chosenMove_new.appropriateTargets));
        SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
        if (area != null && area.selectEnemyTarget != null)
        {
            CameraLerp.instance.SwitchState(area.selectEnemyTarget);
        }
        else
        {
            CameraLerp.instance.SwitchState("Battle_SelectEnemyTarget");
        }

    }

    /// <summary>
    /// Multi-target moves skip single selection; after Timing(13) the camera frames the centre of
    /// all valid targets.
    /// </summary>
    IEnumerator State_PlayerConfirmMove()
    {
        yield return new WaitForSeconds(Timing(13));
        CameraLerp.instance.SwitchState("Battle_ShowTargets 1");
        CameraLerp.instance.ChangeTarget(CentreOfAppropriateTargets(), false);
    }

    /// <summary>
    /// A loss pauses 0.7 s between zooms instead of 0.3 s, and only a win shakes the camera a
    /// second time.
    /// </summary>
    IEnumerator YouWin_Routine(bool lose = false)
    {
        string msg = lose ? UI_KapowText.youLose : UI_KapowText.youWin;
        yield return new WaitForSeconds(1);
        ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>().Go_ScreenPosition(msg, GraphicsLibrary.Get().youWinKapow1, lose ? GraphicsLibrary.Get().youLoseKapow1Deets: GraphicsLibrary.Get().youWinKapow1Deets);
        CameraLerp.instance.Zoom(1f, true);
        CameraLerp.instance.Shake(2f, 3f);
        yield return new WaitForSeconds(lose ? .7f : .3f);
        CameraLerp.instance.Zoom(1f, true);
        if (!lose)
        {
            CameraLerp.instance.Shake(2f, 3f);
        }
    }

    /// <summary>
    /// Records the win and the opponent, then stops Update through battleHasEnded. Confetti and the
    /// win text play, then each player ooblet with at least 1 XP is shown and awarded in turn. Wild
    /// battles add seed rewards and tournaments add stage rewards, a win at stage 2 being logged as
    /// a tournament win, before EndBattle.
    /// </summary>
    public IEnumerator State_PlayerWonBattle()
    {

        ManagerSingleton<OobletManager>.I().playerWonLastBattle = true;
        ManagerSingleton<OobletManager>.I().playerLastBattledWhom = ManagerSingleton<BattleHandler>.I().BD().enemyNPC_whom;
        battleHasEnded = true;
        yield return new WaitForSeconds(Timing(14));
        StartCoroutine(ConfettiRoutine());
        CameraLerp.instance.SwitchState("Battle_end");
        CameraLerp.instance.ChangeTarget(LayoutGroup().Find("cameraTarget"), false);
        StartCoroutine(YouWin_Routine());
        yield return new WaitForSeconds(Timing(33));
        CameraLerp.instance.SwitchState("Battle_earnxp");
        foreach (var item in BD().involvedOoblets)
        {
            if (item.team == 1)
            {
                continue;
            }

            if (item.XPEarned() >= 1)
            {
                CameraLerp.instance.ChangeTarget(item.BattleOoblet().transform, false);
                yield return StartCoroutine(ApplyCreatureXP(item.oob, item.XPEarned()));
            }
        }
        if (SeedBattle())
        {
            yield return StartCoroutine(OobletSeedRewardRoutine());
        }

        if (TournamentBattle())
        {
            if (BD().plan.tournamentStage == 2)
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.wonTournament, 1);
            }
            yield return StartCoroutine(TournamentRewardRoutine());
        }

        yield return new WaitForSeconds(Timing(30));
        StartCoroutine(EndBattle());
    }

    /// <summary>
    /// Polls the rewarder each frame until it finishes, then ends it.
    /// </summary>
    IEnumerator OobletSeedRewardRoutine()
    {
        ManagerSingleton<BattleRewarder>.I().Go();
        while (ManagerSingleton<BattleRewarder>.I().Going())
        {
            yield return null;
        }

        ManagerSingleton<BattleRewarder>.I().End();
    }

    IEnumerator TournamentRewardRoutine()
    {
        yield return StartCoroutine(TournamentInteractor.instance.RewardRoutine(BD().plan.tournamentStage));
    }

    /// <summary>
    /// Uses real-time waits so the slowed time scale does not stretch them. The scale is set to the
    /// given value after 0.25 s and back to 1 after the duration.
    /// </summary>
    IEnumerator SlowForABit_Routine(float duration, float to)
    {
        yield return new WaitForSecondsRealtime(0.25f);
        ServiceSingleton<GameManager>.I().normalTimeScale = to;
        yield return new WaitForSecondsRealtime(duration);
        ServiceSingleton<GameManager>.I().normalTimeScale = 1;
    }

    /// <summary>
    /// Mirrors the win routine without confetti or rewards. XP is still awarded, the music reflects
    /// whether any ooblet earned XP, and a tournament loss is logged.
    /// </summary>
    IEnumerator State_PlayerLostBattle()
    {
        ManagerSingleton<OobletManager>.I().playerWonLastBattle = false;
        ManagerSingleton<OobletManager>.I().playerLastBattledWhom = ManagerSingleton<BattleHandler>.I().BD().enemyNPC_whom;
        battleHasEnded = true;
        yield return new WaitForSeconds(Timing(17));
        CameraLerp.instance.SwitchState("Battle_end_Lose");
        CameraLerp.instance.ChangeTarget(GetArena().Find("battleArena_centre"), false);
        StartCoroutine(YouWin_Routine(true));
        ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(2, DidAnyOobletsEarnXP());
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().loseBattle);
        yield return new WaitForSeconds(3f);
        foreach (var item in BD().involvedOoblets)
        {
            if (item.team == 1)
            {
                continue;
            }

            if (item.XPEarned() >= 1)
            {
                CameraLerp.instance.SwitchState("Battle_LookAtCreature_slowLerp");
                CameraLerp.instance.ChangeTarget(item.BattleOoblet().transform, false);
                yield return StartCoroutine(ApplyCreatureXP(item.oob, item.XPEarned()));
            }
        }

        if (TournamentBattle())
        {
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.loseTournament, 1);
        }
        StartCoroutine(EndBattle());
    }

    /// <summary>
    /// Only player-team ooblets are checked; one with at least 1 XP is enough.
    /// </summary>
    bool DidAnyOobletsEarnXP()
    {
        foreach (var item in BD().involvedOoblets)
        {
            if (item.team == 1)
            {
                continue;
            }

            if (item.XPEarned() >= 1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts the move coroutines, then refreshes the hand. PerformanceText shows nothing for the
    /// player's own moves.
    /// </summary>
    void State_PlayerPerformMove(int moveID)
    {
        CompleteMove(moveID);
        PerformanceText();
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>().RefreshHand();
    }

    /// <summary>
    /// Only opponent moves show the performed card on screen.
    /// </summary>
    void PerformanceText()
    {
        if (chosenMove_new.team == 0)
        {
            return;
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowCard>().Go(chosenMove_new);
    }

    /// <summary>
    /// If no move was chosen, nothing happens after the first wait. Otherwise the camera shows the
    /// arena centre, using the area's override state when set, before the move runs.
    /// </summary>
    IEnumerator State_OpponentPerformMove(int moveID)
    {
        yield return new WaitForSeconds(Timing(19));
        if (chosenMove_new != null)
        {
            SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
            if (area != null && area.opponentMoveInProgress != null)
            {
                CameraLerp.instance.SwitchState(area.opponentMoveInProgress);
            }
            else
            {
                CameraLerp.instance.SwitchState("Battle_opponentMoveInProgress_lessMovement");
            }
            CameraLerp.instance.ChangeTarget(GetArena().Find("battleArena_centre"), false);
            yield return new WaitForSeconds(Timing(20));
            CompleteMove(moveID);
            PerformanceText();
        }
    }

    /// <summary>
    /// Effects that act this tick get a camera cut to the ooblet, by team, and pauses around the
    /// tick. A busy effect also plays its multi-turn finish first. Effects that do nothing visible
    /// are ticked silently.
    /// </summary>
    public IEnumerator TickEffectOnOoblet(BattleEffect effect, BattleOoblet oob, bool isOurTurn)
    {
        if (effect.DoesSomethingThisTick(isOurTurn))
        {
            CameraLerp.instance.ChangeTarget(oob.transform, false);
            CameraLerp.instance.SwitchState(oob.team == 0 ? "EndMultiturn_pt" : "EndMultiturn_ot");
            CameraLerp.instance.InstantSnapToState();
            yield return new WaitForSeconds(Timing(24));

            if (effect.type == BattleMoveDo.busy)
            {
                yield return StartCoroutine(EndMultiturnMove(effect.src, effect.isCloneOf != null, oob, effect));
            }

            effect.Tick_Ooblet(oob, isOurTurn);
            yield return new WaitForSeconds(Timing(25));
        }
        else
        {
            effect.Tick_Ooblet(oob, isOurTurn);
            yield break;
        }
    }

    /// <summary>
    /// Iterates a list copy of each effects array, so effects removed while ticking do not break
    /// the loop. Busy effects with no turns left finish their move and are ticked once.
    /// </summary>
    public IEnumerator EndAllMultiTurnsIfApplicable(BattleTeam team)
    {

        foreach (var item in team.LivingMembers())
        {
            if (item.effects == null)
            {
                continue;
            }
            List<BattleEffect> effects = HelperMonkey.ArrayToList(item.effects);
            for (int i = 0; i < effects.Count; i++)
            {
                BattleEffect e = effects[i];
                if (e.type == BattleMoveDo.busy && e.Turns() <= 0)
                {
                    yield return StartCoroutine(EndMultiturnMove(e.src, e.isCloneOf != null, item, e));
                    e.Tick_Ooblet(item, true);
                }
            }
        }
    }

    /// <summary>
    /// Ticks every player-ooblet effect, then every enemy-ooblet effect, one at a time. Each side
    /// is told whether the turn is theirs. After Timing(28), if the battle is not over, the current
    /// begin-turn state decides whether the player or the opponent chooses next.
    /// </summary>
    IEnumerator State_PersistantAndFatigue(int team)
    {
        bool playerTurn = team == 0;
        #region player team

        #region Persistant Damage


        List<BattleOoblet> pTeam = playerTeam.LivingMembers();
        for (int i = 0; i < pTeam.Count; i++)
        {
            BattleOoblet oob = pTeam[i];
            if (oob.effects == null)
            {
                continue;
            }
            List<BattleEffect> effects = HelperMonkey.ArrayToList(oob.effects);
            for (int j = 0; j < effects.Count; j++)
            {
                BattleEffect e = effects[j];
                yield return StartCoroutine(TickEffectOnOoblet(e, oob, playerTurn));
            }
        }
        #endregion

        #endregion


        #region enemy team

        #region Persistant Damage


        List<BattleOoblet> eTeam = enemyTeam.LivingMembers();
        for (int i = 0; i < eTeam.Count; i++)
        {
            BattleOoblet oob = eTeam[i];
            if (oob.effects == null)
            {
                continue;
            }
            List<BattleEffect> effects = HelperMonkey.ArrayToList(oob.effects);
            for (int j = 0; j < effects.Count; j++)
            {
                BattleEffect e = effects[j];
                yield return StartCoroutine(TickEffectOnOoblet(e, oob, !playerTurn));
            }
        }
        #endregion

        #endregion







        yield return new WaitForSeconds(Timing(28));
        if (!BattleEndTransitionState())
        {
            TransitionState(battleState_new == BattleState.playerBeginTurn ? BattleState.playerChooseMove : BattleState.opponentChooseMove);
        }
    }

    /// <summary>
    /// Moves to the won or lost state when WhoHasWon reports a result, and returns whether it did.
    /// </summary>
    bool BattleEndTransitionState()
    {
        bool battleEnded = WhoHasWon() != -1;
        if (battleEnded)
        {
            TransitionState(WhoHasWon() == 0 ? BattleState.wonBattle : BattleState.lostBattle);
        }
        return battleEnded;
    }

    /// <summary>
    /// Frames the selected card's owner, using the area's camera state when set; a card must be
    /// selected.
    /// </summary>
    public void ChosenCardChanged()
    {
        SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
        if (area != null && area.chooseTarget != null)
        {
            CameraLerp.instance.SwitchState(area.chooseTarget);
        }
        else
        {
            CameraLerp.instance.SwitchState("Battle_ChooseTarget");
        }
        CameraLerp.instance.ChangeTarget(CreatureCardTarget(BattleCardInHand.selectedCard.move.owner), false);
    }

    /// <summary>
    /// Copies the ooblet's stand point into CT(). With no ooblet, the centre of the player team's
    /// stand points is used.
    /// </summary>
    public Transform CreatureCardTarget(BattleOoblet oob)
    {
        if (oob != null)
        {
            CT().position = oob.StandPoint().position;
            CT().rotation = oob.StandPoint().rotation;
        }
        else
        {
            Transform t = CentreOfCreatureTargets(playerTeam.LivingMembers());
            CT().position = t.position;
            CT().rotation = t.rotation;
        }
        return CT();
    }

    /// <summary>
    /// After a move the same team chooses again unless the battle is over. A turn ends through
    /// SkipMove or, for the opponent, when the AI finds no move.
    /// </summary>
    public void EndMoveTransitionState(int performerTeam)
    {
        if (WhoHasWon() == -1)
        {
            TransitionState(performerTeam == 0 ? BattleState.playerChooseMove : BattleState.opponentChooseMove);
        }
        else
        {
            if (WhoHasWon() == 0)
            {
                TransitionState(BattleState.wonBattle);
            }
            else
            {
                TransitionState(BattleState.lostBattle);
            }
        }
    }
    /// <summary>
    /// While one request is waiting, later requests are dropped, so the first request wins.
    /// </summary>
    bool isTransitioningState;
    public void TransitionState(BattleState to)
    {
        if (isTransitioningState)
        {
            return;
        }

        StartCoroutine(TransitionStateWhenReady(to));
    }

    /// <summary>
    /// The flag is cleared before ReallyTransitionState runs. Transitions requested inside it start
    /// at once, because StartCoroutine runs a coroutine up to its first yield.
    /// </summary>
    IEnumerator TransitionStateWhenReady(BattleState to)
    {
        isTransitioningState = true;
        while (doingSomething)
        {
            yield return null;
        }
        try
        {
            isTransitioningState = false;
            ReallyTransitionState(to);
        }
        catch (System.Exception e)
        {
            // A failing transition is logged rather than thrown, so the routine still finishes.
            DebugGUI.OobletsException("Failed to transition state", e, true, true, "");
        }
    }

    private const bool performanceString = false;
    /// <summary>
    /// Re-entering the current state is ignored. The old state is ended first, then the card
    /// display is reset and the rings updated for the new state.
    /// </summary>
    void ReallyTransitionState(BattleState to)
    {
        if (to == BattleState.lostBattle)
        {
            Debug.Log("who did this");
        }
        if (to == battleState_new)
        {
            return;
        }
        EndState(battleState_new);

        battleState_new = to;
        UI_BattleShowCard.ResetIfRunning();
        Rings_StateChanged();
        // Hides the hand and asks for confirmation; confirm flees, cancel returns to choosing a
        // move.
        if (to == BattleState.playerAttemptingToFlee)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>().Init();
            UI_BattleShowHand.instance.HideHand();
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init(UI_BattleOobletSelector.fleeBattleQ, 0f, false);
            UI_ConfirmationDialog.instance.action += FleeBattle;
            UI_ConfirmationDialog.instance.cancelAction += ReturnToBattle;
        }
        else if (to == BattleState.playerBeginTurn)
        {
            // The end check runs before dealing, so a battle past its round limit or points target
            // ends here. The hand uses the action-point and hand-size tables for the team size,
            // and the effect coroutine then moves on to choosing a move.
            currentMoveID_withinTurn = 0;
            currentTurnID++;
            BattleTeam.Get(0).RefreshEffects();
            playerTeam.movesPerformedThisTurn = 0;
            battleFatigueValue_team0++;

            if (BattleEndTransitionState())
            {
                return;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>().RoundsRemaining(RoundsRemaining());
            ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>().Go_ScreenPosition(UI_KapowText.yourTurn, BattleLibrary.Get().alrtKapow, BattleLibrary.Get().alrtKapowDeets2);
            AudioLibrary.Get().cards_newDeck.Play();
            playerTeam.DealHand(BattleLibrary.Get().defaultActionPoints_player[participantsNumber - 1], BattleLibrary.Get().defaultHandSize_player[participantsNumber - 1]);
            StartCoroutine(State_PersistantAndFatigue(0));

            Accessories_TurnBegan(0);
        }
        else if (to == BattleState.playerChooseMove)
        {
            CameraLerp.instance.SwitchState("Battle_ChooseTarget_Nuh");
            CameraLerp.instance.ChangeTarget(CentreOfCreatures(playerTeam.LivingMembers()), false);
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>().Init();
            ManagerSingleton<UIManager>.I().BeginCutSceneMode(false);
        }
        else if (to == BattleState.playerChooseTarget)
        {
            CollectInvolvedOoblets();
            UI_BattleOobletSelector.instance.StateChanged();
        }
        else if (to == BattleState.playerConfirmTarget)
        {
            // Multi-target moves go straight to confirming the whole move; single-target moves
            // begin target selection.
            CollectInvolvedOoblets();
            if (chosenMove_new.move.IsMultiTarget())
            {
                TransitionState(BattleState.playerConfirmMove);
            }
            else
            {
                State_PlayerChooseTarget();
            }
        }
        else if (to == BattleState.playerPerformMove)
        {
            // The move's beat cost is paid and the card consumed before the move plays.
            currentMoveID++;
            currentMoveID_withinTurn++;
            ManagerSingleton<UIManager>.I().BeginCutSceneMode(true);
            playerTeam.DepleteActionPoints(chosenMove_new.GetBeatsCost());
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>().ActionPointsDepleted(0);
            playerTeam.ConsumeMove(chosenMove_new);
            State_PlayerPerformMove(currentMoveID);
        }
        else if (to == BattleState.opponentBeginTurn)
        {
            currentMoveID_withinTurn = 0;
            currentTurnID++;
            BattleTeam.Get(1).RefreshEffects();
            enemyTeam.movesPerformedThisTurn = 0;
            battleFatigueValue_team1++;
            if (BattleEndTransitionState())
            {
                return;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>().RoundsRemaining(RoundsRemaining());
            ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>().Go_ScreenPosition(UI_KapowText.theirTurn, BattleLibrary.Get().alrtKapow, BattleLibrary.Get().alrtKapowDeets);

            UI_BattleShowHand.CloseIfInstanced();
            enemyTeam.DealHand(BattleLibrary.Get().defaultActionPoints_enemy[participantsNumber - 1], BattleLibrary.Get().defaultHandSize_enemy[participantsNumber - 1]);
            StartCoroutine(State_PersistantAndFatigue(1));

            Accessories_TurnBegan(1);
        }
        else if (to == BattleState.opponentChooseMove)
        {
            OpponentChooseMove();
        }
        else if (to == BattleState.playerEndTurn)
        {
            TransitionState(BattleState.opponentBeginTurn);
        }
        else if (to == BattleState.opponentPerformMove)
        {
            // Same bookkeeping as the player's move, with the card consumed before the beats are
            // paid. The move itself plays after the camera delay in State_OpponentPerformMove.
            currentMoveID++;
            currentMoveID_withinTurn++;
            ManagerSingleton<UIManager>.I().BeginCutSceneMode(true);
            enemyTeam.ConsumeMove(chosenMove_new);
            enemyTeam.DepleteActionPoints(chosenMove_new.GetBeatsCost());
            StartCoroutine(State_OpponentPerformMove(currentMoveID));
        }
        else if (to == BattleState.wonBattle)
        {
            CloseAllBattleUI();
            StartCoroutine(State_PlayerWonBattle());
        }
        else if (to == BattleState.lostBattle)
        {
            CloseAllBattleUI();
            StartCoroutine(State_PlayerLostBattle());
        }
        else if (to == BattleState.playerConfirmMove)
        {
            StartCoroutine(State_PlayerConfirmMove());
        }
    }
    #endregion

    #region End State

    /// <summary>
    /// Leaving a player move clears target highlights and ends cutscene mode.
    /// </summary>
    void EndState(BattleState state)
    {
        if (state == BattleState.playerPerformMove)
        {
            ClearAppropriateTargets();
            ManagerSingleton<UIManager>.I().BeginCutSceneMode(false);
        }
    }
    #endregion

    #region Opponent Move choosing
    /// <summary>
    /// The AI picks from the enemy's beats and hand. With no move the player's next turn begins.
    /// Targeting moves aim at the first chosen target and others have no final target.
    /// </summary>
    void OpponentChooseMove()
    {
        BattleEnemyAI.ChooseMove(enemyTeam.beats, enemyTeam.hand);
        if (BattleEnemyAI.chosenMove == null)
        {
            TransitionState(BattleState.playerBeginTurn);
            return;
        }
        chosenMove_new = BattleEnemyAI.chosenMove;
        chosenMove_new.finalTarget = chosenMove_new.move.IsTargeting() ? BattleEnemyAI.chosenTargets[0] : null;
        TransitionState(BattleState.opponentPerformMove);
    }

    /// <summary>
    /// Ends the turn of the team that skipped; the player's end chains into the opponent's turn.
    /// </summary>
    void State_OpponentSkippedMove()
    {
        TransitionState(BattleState.opponentEndTurn);
    }

    void State_PlayerSkippedMove()
    {
        TransitionState(BattleState.playerEndTurn);
    }
    #endregion

    #region Multi-Turn

    /// <summary>
    /// True when any living member of the team has at least one effect.
    /// </summary>
    bool EffectOnOobletExists(int team)
    {
        foreach (var item in BattleTeam.Get(team).LivingMembers())
        {
            if (item.effects != null && item.effects.Length >= 1)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Accessories


    /// <summary>
    /// Runs each living member's stats hook at the start of its team's turn.
    /// </summary>
    void Accessories_TurnBegan(int team)
    {
        List<BattleOoblet> involved = team == 0 ? playerTeam.LivingMembers() : enemyTeam.LivingMembers();

        for (int i = 0; i < involved.Count; i++)
        {
            involved[i].Stats().OnBattleTurnBegan(involved[i]);
        }
    }

    /// <summary>
    /// Runs once, after every participant is in place and before the first player turn.
    /// </summary>
    void Accessories_BattleBegan()
    {
        List<BattleOoblet> involved = AllLivingOoblets();

        for (int i = 0; i < involved.Count; i++)
        {
            involved[i].Stats().OnBattleBegan(involved[i]);
        }
    }

    #endregion

    /// <summary>
    /// Visible flow: playerBeginTurn → playerChooseMove → playerChooseTarget → playerConfirmTarget,
    /// or playerConfirmMove for multi-target moves, → playerPerformMove → playerChooseMove.
    /// playerEndTurn leads to opponentBeginTurn → opponentChooseMove → opponentPerformMove, and
    /// wonBattle or lostBattle end the battle.
    /// </summary>
    public enum BattleState
    {
        none,

        playerChooseMove,
        playerConfirmTarget,
        playerPerformMove,
        playerEndTurn,

        playerConfirmMove,

        opponentBeginTurn,
        opponentPerformMove,
        opponentEndTurn,
        opponentChooseMove,

        playerBeginTurn,
        wonBattle,
        lostBattle,

        playerAttemptingToFlee,
        playerChooseTarget
    }
}
