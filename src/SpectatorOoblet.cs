/*
 * Moves a spectator ooblet to stand on a hook object and match its facing, then keeps its idle
 * dance in step with its team's shared animation group. Go must run first because it sets the team
 * and the hook; Update destroys the ooblet once the hook is gone. During a battle, React may
 * replay a move's animation by chance. LeaveNow backs the ooblet away until it leaves the screen,
 * 4 seconds pass or the hook disappears. At that point the ooblet is destroyed and the hook is
 * renamed "available".
 */
using System;
using System.Collections;
using UnityEngine;

public class SpectatorOoblet : OobletBehaviour
{
    /// <summary>
    /// The hook this spectator stands on; its loss destroys the spectator, and it is renamed
    /// "available" after leaving.
    /// </summary>
    GameObject		    hk;
    /// <summary>
    /// Hash of the last clip requested for this team, so the idle is only swapped when the team's
    /// clip changes.
    /// </summary>
    int			        cachedCurAnimHash;
    /// <summary>
    /// Shared by every spectator and indexed by team number through animationGroup.
    /// </summary>
    public static OobletAnimationGroup[]   globalAnimation;
    public void         Go(GameObject hook, int team)
    {
        // Must be set before DanceIdle, which uses it as the index into globalAnimation; now=true
        // swaps the idle without waiting.
        animationGroup = team;
        OC().GetAnimator();
        DanceIdle(true);
        hk = hook;
        StartCoroutine(StandAtTarget(hk.transform));
    }

    void DanceIdle(bool now = false)
    {
        if (globalAnimation == null || globalAnimation.Length == 0)
        {
            return;
        }

        int check = globalAnimation[animationGroup].Get(OC().RigType(), OC().stats.oobletType.species).GetHashCode();
        if (check == cachedCurAnimHash)
        {
            return;
        }
        cachedCurAnimHash = check;
        StartCoroutine(SwitchDanceIdleSoon(now));
    }

    IEnumerator SwitchDanceIdleSoon(bool now = false)
    {
        if (!now)
        {
            // Unless forced, waits until the animator's cycleOffset float is 0.05 or lower before
            // swapping the idle.
            while (OC().animator.GetFloat("cycleOffset") > 0.05f)
            {
                yield return null;
            }
        }

        OC().OverrideIdle(globalAnimation[animationGroup]);
    }

    bool			        leaving;

    private void Update()
    {
        if(hk == null)
		{
            Destroy(gameObject);
            return;
		}

        // After leaving starts, the dance is no longer refreshed so the exit isn't interrupted.
        if(leaving)
		{
            return;
		}

        DanceIdle();
    }

    bool		        startedDancing;
    public void LeaveNow()
    {
        if(leaving)
        {
            return;
        }
        Leave();
        leaving = true;
    }
    void Leave()
    {
        StartCoroutine(LeaveRoutine());
    }

    /// <summary>
    /// Clears the agent's path; TryLeaveThisFrame then drives velocity directly every frame until
    /// one of its exit conditions ends the loop.
    /// </summary>
    IEnumerator LeaveRoutine()
    {
        float timeStarted = Time.time;
        OC().NavAgent().isStopped = true; ;
        OC().NavAgent().ResetPath();
        bool left = false;
        while (!left)
        {
            if (TryLeaveThisFrame(timeStarted))
            {
                left = true;
            }
            yield return null;
        }

        if (hk != null)
        {
            hk.name = "available";
        }
    }

    bool TryLeaveThisFrame(float timeStarted)
    {
        if (hk == null)
        {
            OC().PoofDestroy();
            return true;
        }

        // Backs away along the hook's backward direction at speed 2.
        Vector3 dif = -hk.transform.forward * 2;
        OC().NavAgent().velocity = dif;

        if (!HelperMonkey.PositionIsOnScreen(transform.position))
        {
            OC().PoofDestroy();
            return true;
        }

        if (Time.time - timeStarted > 4)
        {
            OC().PoofDestroy();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The target position is read once. The ooblet moves at speed 2 until it is within 0.1 on the
    /// flat plane, turning at up to 400 degrees per second, then turns in place until within 5
    /// degrees of the hook's rotation.
    /// </summary>
    IEnumerator StandAtTarget(Transform target)
    {
        Vector3 targetPos = target.position;
        Vector3 dif = targetPos - transform.position;
        float currentDistance = dif.magnitude;
        while (currentDistance > 0.1f)
        {
            if (target == null)
            {
                yield break;
            }
            Vector3 mov = Vector3.Normalize(dif) * 2;
            OC().NavAgent().velocity = mov;
            dif = targetPos - transform.position;
            dif.y = 0;
            currentDistance = dif.magnitude;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, Time.deltaTime * 400);
            yield return null;
        }
        OC().NavAgent().velocity = Vector3.zero;
        OC().NavAgent().isStopped = true;

        if(target == null)
        {
            yield break;
        }

        float angle = Quaternion.Angle(transform.rotation, target.rotation);
        while(angle > 5)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, Time.deltaTime * 400);
            angle = Quaternion.Angle(transform.rotation, target.rotation);
            yield return null;
        }
    }

    /// <summary>
    /// -1 until Go assigns the team.
    /// </summary>
    int             animationGroup = -1;
    public void     React(BattleMove_New move, int moveTeam)
    {
        if(leaving)
        {
            return;
        }

        // 40% chance for a move by its own team and 80% for the other team's; never in
        // pantsabearHill.
        int reactChance = 40;
        if(moveTeam != animationGroup)
		{
            reactChance = 80;
		}

        bool isReacting = HelperMonkey.PercentBasedChance(reactChance);
        if(GameManager.I().WhatSceneAreWeIn() == SceneTag.pantsabearHill)
		{
            isReacting = false;
		}
        if (isReacting)
        {
            StartCoroutine(React_Routine(move));
        }
    }
    IEnumerator React_Routine(BattleMove_New move)
    {
        // Reacts half a second after the move instead of on the same frame.
        yield return new WaitForSeconds(.5f);
        Move_PlayAnimation(move.performerAnimation);
    }

    public void Move_PlayAnimation(BattleMoveAnimationQueue queue)
	{
        OobletSpeciesData.RigType r = this.Stats().GetRigType();

        if (queue == null)
        {
            return;
        }

        // The rig type cast to int picks the animator slot, so only rig values 0 to 2 have a slot;
        // only the queue's first clip for the rig is used.
        string[] srcAnimationName = new string[]
        {
            "Stubby_spin",
            "longLeg_buttWiggle",
            "quadstack_jump",
        };

        BattleMoveAnimationQueue.AnimationQueueClip[] k = queue.GetClips(r);
        if (k != null && k.Length > 0)
        {
            BattleMoveAnimationQueue.AnimationQueueClip j = k[0];

            OC().OverrideAnimation(j.clip, srcAnimationName[(int)r]);
            OC().PlayOnceInitialized(j.speed);
        }
        else
        {
            Debug.LogError("There's no clips in the current queue for " + r.ToString() + "!");
        }
    }
}
