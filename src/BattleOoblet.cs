/*
 * Drives one creature during a battle. It places the creature on its hook, walks it to a stand
 * spot for a move and back, and keeps its effect visuals and idle animation in step with its
 * effect list. Init must run first: it sets the team and the hook transform (myPoint) that stand
 * targets, ReturnToPosition, Die and Update read. RefreshEffects turns the effects array, plus the
 * team's shared effects, into at most one FX object per effect type, and Update moves those
 * objects each frame. All stand targets reuse one helper transform, so each new target moves the
 * one handed out before.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static BattleMove_New;

public class BattleOoblet : OobletBehaviour {
    public int teamIndex;
    public int team;
    private Transform myPoint;
    public bool appropriateTarget;
    bool mouseover;
    public MeshRenderer[] meshRenderers;
    public GameObject ring;
    public bool selectable;
    public int movesPerformed;
    public BattleEffect[] effects;
    /// <summary>
    /// Indexed by the integer value of BattleMoveDo; a null slot means no FX is showing for that
    /// type. RefreshEffects creates it on first use, and until then Update does nothing.
    /// </summary>
    private GameObject[] currentEffectFX;

    /// <summary>
    /// Holds the last multiplier passed to ScaleToAppropriateSize, 1 until that is called.
    /// </summary>
    public float battleScale = 1f;

    public float angleA;
    public float angleB = 205f;

    private void Awake()
    {
        OC().GetAnimator();
        // Danceidles[2] is also the idle RefreshEffects falls back to when the creature is neither
        // stunned nor busy.
        OC().OverrideIdle(OobletLibrary.Get().danceIdles[2]);
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        OC().SetPropsofNavAgentToDefault();
    }

    /// <summary>
    /// Rebuilds the array without every element equal to the ended effect, keeping the order of the
    /// rest. Unlike GetEffectOfType, this expects effects to be non-null.
    /// </summary>
    public void EffectEnded(BattleEffect effect)
    {
        List<BattleEffect> newEffectsList = new List<BattleEffect>();
        foreach(BattleEffect be in effects)
        {
            if (effect == be)
                continue;
            newEffectsList.Add(be);
        }
        effects = newEffectsList.ToArray();
    }

    /// <summary>
    /// The mapping is crossed: team 0 takes colour pairing 1, and every other team takes pairing 0.
    /// </summary>
    public NumberLibrary.ColourPairing Color() => BattleLibrary.Get().oobletColors[team == 0 ? 1 : 0];
    public void Die()
    {
        OC().AnimateFaceAndThenRevert(Stats().oobletType.perturbedFace, 2f);
        // Backs the creature off to 3 units behind its hook, against the hook's forward direction,
        // while the perturbed face plays for 2 seconds.
        OC().GoHere(StandPoint().position - StandPoint().forward * 3f);
    }

    private const bool normalWait = false;

    public bool IsStunned() => GetEffectOfType(BattleMove_New.BattleMoveDo.stun) != null;

    public bool IsBusy() => GetEffectOfType(BattleMove_New.BattleMoveDo.busy) != null;

    /// <summary>
    /// Always returns false, whatever effects are present.
    /// </summary>
    public bool IsHyped() => false;

    /// <summary>
    /// Returns the first match in array order, or null when the array is null or has no effect of
    /// that type.
    /// </summary>
    public BattleEffect GetEffectOfType(BattleMove_New.BattleMoveDo type)
    {
        if (effects == null)
            return null;
        foreach(BattleEffect ef in effects)
        {
            if (ef.type == type)
                return ef;
        }
        return null;
    }

    public void RefreshEffects()
    {
        bool onlyShowFirstEffectOfEachType = true;
        // Each BattleMoveDo value is used directly as an index, so every value must fall in 0 to
        // count-1 of the enum's names.
        int indexLength = System.Enum.GetNames(typeof(BattleMove_New.BattleMoveDo)).Length;
        bool[] shouldFX = new bool[indexLength];
                    
        if (currentEffectFX == null)
        {
            currentEffectFX = new GameObject[indexLength];
        }

        for (int i = 0; i < (effects == null ? 0 : effects.Length); i++)
        {
            shouldFX[(int)effects[i].type] = true;
        }

        // The flag is always true here, so the team's shared effects are always merged in: the
        // player team for team 0, the enemy team otherwise.
        if (onlyShowFirstEffectOfEachType)
        {
            BattleTeam bt = team == 0 ? ManagerSingleton<BattleHandler>.I().playerTeam : ManagerSingleton<BattleHandler>.I().enemyTeam;
            for (int i = 0; i < (bt.teamEffects == null ? 0 : bt.teamEffects.Count); i++)
            {
                shouldFX[(int)bt.teamEffects[i].type] = true;
            }
        }

        // Stun overrides the busy and babbify visuals, so those two are switched off when stun is
        // present.
        if (shouldFX[(int)BattleMove_New.BattleMoveDo.stun])
        {
            shouldFX[(int)BattleMove_New.BattleMoveDo.busy] = false;
            shouldFX[(int)BattleMove_New.BattleMoveDo.babbify] = false;
        }

        // A diff pass: a slot changes only where the wanted state differs from what exists, so FX
        // already running keep playing. For example, with stun and busy both present, busy is
        // cleared above, so an existing busy FX is destroyed and a stun FX is created if absent.
        for (int i = 0; i < currentEffectFX.Length; i++)
        {
            bool haveFXActive = currentEffectFX[i] != null;
            if (shouldFX[i] == haveFXActive)
            {
                continue;
            }
            if (shouldFX[i] == false)
            {
                // The slot is cleared before the object is handed to the particle auto-destroy
                // with zero delay, so Update stops moving it at once.
                GameObject g = currentEffectFX[i];
                currentEffectFX[i] = null;
                NewAutoDestroy.Particles(g, 0f);
            }
            else
            {
                currentEffectFX[i] = BattleLibrary.Get().CreateEffectForEffectType((BattleMove_New.BattleMoveDo)i, this);
            }
        }
    
        // Idle priority is stun, then busy, then default. These checks read only this creature's
        // own effects, not team effects, although the FX above also use team effects.
        if (IsStunned())
        {
            OC().OverrideIdle(OobletLibrary.Get().standardIdles[1], 1f);
        }
        else if (IsBusy())
        {
            OC().OverrideIdle(OobletLibrary.Get().danceIdles[13], 1f);
        }
        else
        {
            OC().OverrideIdle(OobletLibrary.Get().danceIdles[2], 1f);
        }

        UI_BattleOobletInfo.RefreshEffects();

    }

    public void ExitBattle()
    {
        // Walks 3 units straight back from the current facing.
        OC().GoHere(transform.position + transform.forward * -3f);
    }

    public void AnimateMove(BattleMove_New move, bool firstOoblet)
    {
        ServiceSingleton<AudioManager>.I().MobletJibberish(true);
        ManagerSingleton<BattleVisualsHelper>.I().Move_PlayAppropriateAnimationQueue(move.performerAnimation, OC());
        // The camera is only changed for the player team's first creature. It falls back to a
        // named state when the battle area has no moveInProgress state, then snaps with no lerp.
        if ((team == 0) && firstOoblet)
        {
            SceneData.BattleAreas area = SceneData.instance.GetBattleArea();
            if (area != null && area.moveInProgress != null)
                CameraLerp.instance.SwitchState(area.moveInProgress);
            else
                CameraLerp.instance.SwitchState("Battle_danceTest_player");
            CameraLerp.instance.ChangeTarget(GameObject.Find("battleArena_centre").transform, false);
            CameraLerp.instance.InstantSnapToState();
            
        }
    }

    public IEnumerator MoveToStandPosition(MoveInBattle moveID)
    {

        moveID.move.IsMultiTarget();

        ServiceSingleton<AudioManager>.I().MobletJibberish(true);

        // The walk runs as a separate coroutine that is not waited on here. This coroutine then
        // spawns a ground puff every 0.15 seconds and never ends by itself; it runs until it is
        // stopped or the object is destroyed.
        if (moveID.move.RequiresStandNear())
        {
            //queue running sound and FX

            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().oobletRunSequence);
            GameObject puff = GraphicsLibrary.Get().groundPuff;
            Instantiate(puff, transform.position, puff.transform.rotation);
            Transform standTarget = GetStandTarget(moveID.move, moveID.finalTarget);
            StartCoroutine(StandAtTarget(standTarget));
            while (true)
            {
                Instantiate(puff, transform.position, puff.transform.rotation);
                yield return new WaitForSeconds(0.15f);
            }
        }
        else
        {
            // Moves with no stand-near requirement just wait 0.05 seconds and finish.
            yield return new WaitForSeconds(0.05f);
            yield break;
        }
    }

    private Transform myHelperTarget;
    /// <summary>
    /// Created on first use as a new scene object named after the species. Every GetStandTarget
    /// case repositions this same transform.
    /// </summary>
    public Transform MyHelperTarget()
    {
        if (myHelperTarget == null)
        {
            myHelperTarget = new GameObject(OC().stats.oobletType.species.ToString() + "_helperTarget").transform;
        }
        return myHelperTarget;
    }

    public Transform GetStandTarget(BattleMove_New move, BattleOoblet moveTarget_ifApplicable)
    {
        return GetStandTarget(move.standNearType, moveTarget_ifApplicable, move.standNearDistance);
    }

    /// <summary>
    /// Sets the shared helper transform and returns it, or null for an unknown type. "near" and
    /// "infront" need a target and otherwise fall back to "justForward".
    /// </summary>
    public Transform GetStandTarget(BattleMove_New.StandNearType snt, BattleOoblet moveTarget_ifApplicable, float standNearDistance)
    {
        switch (snt)
        {
            case BattleMove_New.StandNearType.near:
                if (moveTarget_ifApplicable != null)
                {
                    // This puts the creature standNearDistance from the target, on the side it
                    // approaches from. For example, self at (0,0,0), target at (10,0,0) and
                    // distance 2: the direction is (-1,0,0), so standPos is (8,0,0).
                    Vector3 standPos = transform.position - moveTarget_ifApplicable.transform.position;
                    standPos = Vector3.Normalize(standPos);
                    standPos = moveTarget_ifApplicable.transform.position + standPos * standNearDistance;
                    MyHelperTarget().position = standPos;
                    // Faces the target's hook, not the target's current body position.
                    MyHelperTarget().LookAt(moveTarget_ifApplicable.myPoint);
                    return MyHelperTarget();
                }
                else
                    return GetStandTarget(BattleMove_New.StandNearType.justForward, null, standNearDistance);
            case BattleMove_New.StandNearType.infront:
                if (moveTarget_ifApplicable != null)
                {
                    // 3 units out along the target's hook forward, turned 180 degrees to face back
                    // at that hook.
                    MyHelperTarget().position = moveTarget_ifApplicable.myPoint.position + moveTarget_ifApplicable.myPoint.forward * 3;
                    MyHelperTarget().rotation = moveTarget_ifApplicable.myPoint.rotation * Quaternion.Euler(new Vector3(0, 180, 0));
                    return MyHelperTarget();
                }
                else
                    return GetStandTarget(BattleMove_New.StandNearType.justForward, null, standNearDistance);
            case BattleMove_New.StandNearType.centerOfRing:
                MyHelperTarget().position = GameObject.Find("battleArena_centre").transform.position;
                // Uses the arena centre position but keeps this creature's own hook orientation.
                MyHelperTarget().rotation = myPoint.rotation;
                return MyHelperTarget();
            case BattleMove_New.StandNearType.justForward:
                // 1 unit ahead of its own hook; the zero Euler rotation leaves the hook rotation
                // unchanged.
                MyHelperTarget().position = myPoint.position + myPoint.forward * 1f;
                MyHelperTarget().rotation = myPoint.rotation * Quaternion.Euler(new Vector3(0, 0, 0));
                return MyHelperTarget();
            default:
                return null;
        }

    }

    public void ScaleToAppropriateSize(float multiplier = 1)
    {
        OC().ScaleToAppropriateSize(multiplier);
        battleScale = multiplier;
    }

    public Transform StandPoint()
    {
        return myPoint;
    }

    public IEnumerator ReturnToPosition()
    {
        // Runs with rotFirst and waits until the walk and final turn are done.
        yield return StartCoroutine(StandAtTarget(myPoint, true));
    }

    public void EndMove()
    {
        StartCoroutine(MultiJibber());
    }

    /// <summary>
    /// Plays multiJibberQuantity jibber sounds, each followed by multiJibberWait seconds.
    /// </summary>
    IEnumerator MultiJibber()
    {
        for (int i = 0; i < OobletLibrary.Get().multiJibberQuantity; i++)
        {
            ServiceSingleton<AudioManager>.I().MobletJibberish(true);
            yield return new WaitForSeconds(OobletLibrary.Get().multiJibberWait);
        }
    }

    /// <summary>
    /// Stops and clears the nav path, then steers by setting agent velocity directly each frame.
    /// With rotFirst, it first turns to face opposite the target's rotation, to within 5 degrees,
    /// then walks without turning, and at the end turns back to the target's rotation.
    /// </summary>
    private IEnumerator StandAtTarget(Transform target, bool rotFirst = false)
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().oobletRunToSequence);

        OC().NavAgent().isStopped = true;
        OC().NavAgent().ResetPath();

        float angle;

        if (rotFirst)
        {
            Quaternion rotTarget = Quaternion.Euler(0, 180, 0);

            angle = Quaternion.Angle(transform.rotation, target.rotation * rotTarget);
            while (angle > 5f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation * rotTarget, Time.deltaTime * BattleLibrary.Get().oobyRotateSpeed);
                angle = Quaternion.Angle(transform.rotation, target.rotation * rotTarget);
                yield return null;
            }
        }

        Vector3 targetPos = target.position;

        Vector3 dif = targetPos - transform.position;

        float currentDistance = dif.magnitude;

        // The loop ends within 0.1 units of the target. The first distance includes height; later
        // ones are flat, because y is zeroed. Velocity uses the previous frame's direction, scaled
        // by testbattlething.
        while (currentDistance > 0.1f)
        {
            Vector3 toVelocity = dif.normalized;

            toVelocity *= NumberLibrary.Get().testbattlething;

            OC().NavAgent().velocity = toVelocity;

            dif = targetPos - transform.position;
            dif.y = 0;

            currentDistance = dif.magnitude;

            if (!rotFirst)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, Time.deltaTime * BattleLibrary.Get().oobyRotateSpeed);

            yield return null;
        }



        // On arrival the base offset and velocity are zeroed and the agent stopped before the
        // final turn to within 5 degrees.
        OC().NavAgent().baseOffset = 0;
        OC().NavAgent().velocity = Vector3.zero;
        OC().NavAgent().isStopped = true;

        angle = Quaternion.Angle(transform.rotation, target.rotation);
        while (angle > 5f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, Time.deltaTime * BattleLibrary.Get().oobyRotateSpeed);
            angle = Quaternion.Angle(transform.rotation, target.rotation);
            yield return null;
        }
    }

    public void Init(int teamID, string hookPath, Transform battleGroup)
    {
        OC().MakeCollider();
        team = teamID;
        // The hook is looked up by path under the battle group. Removing the Interactable stops
        // the creature from being interacted with as it would be outside battle.
        myPoint =  battleGroup.Find(hookPath);
        Destroy(GetComponent<Interactable>());
        OC().GoHere(myPoint);
    }

    public bool AtPoint()
    {
        return OC().ReachedTarget();
    }

    private void Update()
    {
        if (currentEffectFX == null)
            return;
        // Each active FX follows the body centre, except busy and fluster, which sit at the hook
        // position.
        for (int i = 0; i < currentEffectFX.Length; i++)
        {
            if (currentEffectFX[i] == null)
                continue;
            Vector3 toPosition = OC().FindCenter().position;
            BattleMove_New.BattleMoveDo bmd = (BattleMove_New.BattleMoveDo)i;
            if (bmd == BattleMove_New.BattleMoveDo.busy)
            {
                toPosition = myPoint.position;
            }
            if (bmd == BattleMove_New.BattleMoveDo.fluster)
            {
                toPosition = myPoint.position;
            }
            
            currentEffectFX[i].transform.position = toPosition;
        }
    }

    public void AmAppropriateTarget(bool b)
    {
        appropriateTarget = b;
    }

    public void AmSelectable(bool b)
    {
        selectable = b;
    }

    public FollowBaby ReturnToFollowBaby()
    {
        // Swaps the material on the renderers cached in Awake. The new follower goes back to the
        // player for team 0, otherwise to the battle's enemy NPC.
        foreach(MeshRenderer mr in meshRenderers)
        {
            mr.sharedMaterial = GraphicsLibrary.Get().biggerSwatch;
        }

        FollowBaby fb = OC().BecomeFollowBaby();

        if (team == 0)
        {
            fb.ReturnedFromBattle(Player.instance);
        }
        else
        {
            fb.ReturnedFromBattle(ManagerSingleton<BattleHandler>.I().BD().enemyNPC);
        }
        return fb;
    }
}
