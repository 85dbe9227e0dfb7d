/*
 * Spawns a courier creature off screen at a point with a complete nav path to the player, and has
 * it follow the player. When it is within 0.25 units of a spot beside the player and the moment is
 * suitable, it plays a cutscene that opens a badge mail, awards badgeToGive and removes itself.
 * Update drives the following until giving is set; from then on only the GiveBadge coroutine acts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class DeliveryOoblet : OobletBehaviour
{
    public static DeliveryOoblet instance;
    bool giving;
    public Badges.BadgeTag badgeToGive;
    void Awake()
    {
        transform.position = FindPositionToSPawn();
        OC().SetPropsofNavAgentToDefault();
        // Moves 2 units per second faster than the default agent speed.
        OC().NavAgent().speed += 2f;
    }

    /// <summary>
    /// Waits for the mail window to close (its instance becomes null) before the badge award. It
    /// then restores the default camera and the normal game state before poofing away.
    /// </summary>
    IEnumerator GiveBadge()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        CameraLerp.InstantSwitch(transform, "deliveryOoblet");
        yield return new WaitForSeconds(1);

        MailBox.OpenMail_Static(GetBadgeMail());
        while (UI_MailMessage.instance != null)
            yield return null;
        
        yield return new WaitForSeconds(1);
        yield return StartCoroutine(ManagerSingleton<Badges.BadgeManager>.I().EarnBadge_Routine(badgeToGive));
        yield return new WaitForSeconds(1);

        CameraLerp.InstantDefault();
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        OC().PoofDestroy();
    }

    /// <summary>
    /// Suitable only when BadgeObject.InAppropriateTime(2f) is false and the player has no
    /// interaction in progress.
    /// </summary>
    bool AppropriateTime() => Badges.BadgeObject.InAppropriateTime(2f) == false && Player.instance.HasInteraction() == false;
    
    SentMail GetBadgeMail()
    {
        // Picks the greeting at the current use count. If none comes back, it picks a random one
        // from index 1 upward; integer Random.Range excludes the max, and index 0 is never chosen.
        // The count goes up either way.
        SendableMailData mail = HelperMonkey.SafeFetch(ManagerSingleton<Badges.BadgeManager>.I().badgeGreetingsUsed, Badges.BadgeLibrary.Get().badgeMail);
        if (mail == null)
            mail = Badges.BadgeLibrary.Get().badgeMail[Random.Range(1, Badges.BadgeLibrary.Get().badgeMail.Length)];
        ManagerSingleton<Badges.BadgeManager>.I().badgeGreetingsUsed++;
        SentMail sentMail = new SentMail(mail, NPCName.tinstle);
        if (Badges.BadgeObject.Get(badgeToGive).ContainsCustomReward())
        {
            sentMail.template = SentMail.MailMessageTemplate.customBadge;
            sentMail.helperInt = (int)badgeToGive;
        }
        return sentMail;
    }

    void Update()
    {
        if (giving)
            return;
        if (ReachedDist(PPos()) && AppropriateTime())
        {
            giving = true;
            StartCoroutine(GiveBadge());
        }
        else
        {
            // While the agent has a pending or active path it is left to finish; direct steering
            // resumes only when it has none.
            if (OC().NavAgent().pathPending)
                return;
            if (OC().NavAgent().hasPath)
                return;
            Follow(PPos());
        }
    }

    Vector3 PPos() {
        // Flattened camera right added to the player position, so the target sits to the
        // screen-right of the player.
        Vector3 right = Camera.main.transform.right;
        right.y = 0;
        return right + Player.instance.transform.position;
    }

    void Follow(Vector3 target)
    {
        CheckBlocked(target);
        if (blocked == false)
        {
            if (OC().NavAgent().isOnNavMesh)
                OC().NavAgent().ResetPath();
            // With a clear straight line on the navmesh, it steers with a velocity proportional to
            // the offset, capped at 4. If the line is blocked, it pathfinds instead.
            Vector3 toVelocity = (target - transform.position) * NumberLibrary.Get().followBaby_Distance2;
            toVelocity = HelperMonkey.ClampMagnitude(toVelocity, 4f); ;
            OC().NavAgent().velocity = toVelocity;
        }
        else
        {
            OC().NavAgent().SetDestination(target);
        }
    }

    bool ReachedDist(Vector3 pos)
    {
        return Vector3.Distance(pos, transform.position) <= 0.25f;
    }

    /// <summary>
    /// Tries up to 200 random candidates and falls back to the player's own position if none
    /// succeeds.
    /// </summary>
    Vector3 FindPositionToSPawn(int maxIterations = 200)
    {
        bool foundPath = false;
        Vector3 foundPosition = Vector3.one;
        int iterations = 0;
        while (foundPath == false)
        {
            iterations++;
            if (iterations > maxIterations)
            {
                return Player.instance.transform.position;
            }
            if (FindPositionOffScreen(out foundPosition))
            {
                foundPath = true;
            }

        }
        return foundPosition;
    }

    /// <summary>
    /// A candidate within 25 units of the player is rejected if it is on screen at ground level or
    /// 1.5 units up. It also needs ground found straight below, and a complete navmesh path to the
    /// player. The ground position is written out even when the path check fails.
    /// </summary>
    bool FindPositionOffScreen(out Vector3 position)
    {
        position = Vector3.one;
        Vector3 pos = HelperMonkey.GetRandomPositionInsideRadius(Player.instance.transform.position, 25f);

        if (HelperMonkey.PositionIsOnScreen(pos))
            return false;

        if (HelperMonkey.PositionIsOnScreen(pos + Vector3.up * 1.5f))
            return false;

        if (!HelperMonkey.I().FindDownwardPositionOnPath(pos + Vector3.up, 1000, out Vector3 spawnPosition, rayWidth : 0.25f))
        {
            return false;
        }


        NavMeshPath path = new NavMeshPath();

        NavMesh.CalculatePath(spawnPosition, Player.instance.transform.position, NavMesh.AllAreas, path);

        bool pathWorked = path.status == NavMeshPathStatus.PathComplete;
        position = spawnPosition;
        return pathWorked;
    }

    NavMeshHit hit;
    bool blocked;

    void CheckBlocked(Vector3 dest)
    {
        // Stores the result in the blocked field, which Follow reads right after.
        blocked = NavMesh.Raycast(transform.position, dest, out hit, NavMesh.AllAreas);
    }
}
