/*
 * Drives a home ooblet through a small state machine of wandering, fleeing the player, pausing and
 * heading to the coop. Init picks the herd area from the scene and farm size and registers an
 * Interactable pointing back here. Every 2 to 4 seconds Wander calls Target, which picks a random
 * point in the herd's radii. TottleOverThere then steers there each frame. On arrival,
 * ReachedTarget plays an animation and chooses the next state. Dialog and petting both set paused,
 * which stops Update from moving it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Prime31.ZestKit;

public class HomeBuddy : OobletBehaviour, IDynamicInteractable
{
  public OobletHerdData srcHerd;
  public enum oobstate
  {
    needTarget,
    goingToTarget,
    playerGoofedMe,
    paused,
    goIntoCoop,
    goingToCoop,
  }

  public oobstate state;

  /// <summary>
  /// Update does nothing until Init has run.
  /// </summary>
  private bool didInit;
  public void Init()
  {
    state = oobstate.needTarget;

    // A farm size other than 0 or 1 leaves srcHerd at its serialized value.
    if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm)
    {
      if (ManagerSingleton<WorldItemManager>.I().farmSize == 0)
      {
        srcHerd = OobletLibrary.Get().homebuddyHerd;
      }
      if (ManagerSingleton<WorldItemManager>.I().farmSize == 1)
      {
        srcHerd = OobletLibrary.Get().homebuddyHerd_size1;
      }
    }
    else
    {
      srcHerd = OobletLibrary.Get().coopHerd;
    }

    gameObject.AddComponent<Interactable>().interactor = this;
    homeBuddiesInScene++;
    didInit = true;
  }

  float wanderTicker;
  Transform wanderTarget;
  private void Wander()
  {
    if (Time.time > wanderTicker)
    {
      DelayNextTick(2f, 4f);
      Target();
    }

    // TottleOverThere only moves in goingToTarget or goingToCoop, so in practice 2 is the target
    // speed and 3 the coop speed.
    TottleOverThere(wanderTarget, state == oobstate.goingToTarget ? 2f : 3f);
  }
  private void DelayNextTick(float a, float b)
  {
    wanderTicker = Time.time + UnityEngine.Random.Range(a, b);
  }

  public string[] FetchHeaders()
  {
    return new string[] { };
  }
  /// <summary>
  /// Button 0 opens the dialog, button 1 pets; any other press adds no action.
  /// </summary>
  public void DetermineAction(PlayerInteraction i)
  {
    if (i.btnPress == 0)
      i.completeAction += OpenDialog;
    if (i.btnPress == 1)
      i.completeAction += PetOoblet;
  }

  private void Awake()
  {
    OC().GetAnimator();

    if (OC().stats != null)
    {
      OC().OverrideIdle(OobletLibrary.Get().standardIdles[0], 1f);
    }
  }

  public void OpenDialog(PlayerInteraction i)
  {
    state = oobstate.paused;
    OpenDialog(OC());
  }
  /// <summary>
  /// Halts the agent, opens the dialog panel and turns the ooblet linearly over 0.5 seconds to the
  /// scene's orientation angle.
  /// </summary>
  public static void OpenDialog(OobletController ooblet)
  {
    ooblet.NavAgent().isStopped = true;
    ooblet.NavAgent().velocity = Vector3.zero;
    ManagerSingleton<UIManager>.I().GetPanel<UI_HomebuddyDialog>(null).Init(ooblet.GetComponent<OobletBehaviour>());
    Quaternion sri = Quaternion.Euler(0, SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation, 0);
    ooblet.transform.ZKrotationTo(sri, 0.5f).setEaseType(EaseType.Linear).start();

  }

  public void PetOoblet(PlayerInteraction i)
  {
    StartCoroutine(PetOobletRoutine());
  }
  /// <summary>
  /// Stays paused for the whole petting routine plus two seconds, then resumes wandering by asking
  /// for a new target.
  /// </summary>
  IEnumerator PetOobletRoutine()
  {
    state = oobstate.paused;
    yield return StartCoroutine(ManagerSingleton<OobletManager>.I().PetOobletRoutine(OC()));
    yield return new WaitForSeconds(2f);
    state = oobstate.needTarget;
  }

  public bool CanBeInteractedWith()
  {
    return true;
  }

  void Update()
  {
    if (!didInit) return;
    if (state == oobstate.paused) return;
    if (state == oobstate.playerGoofedMe) { PlayerGoofedMe(); return; }
    Wander();
    CheckPlayer();
  }

  private void PlayerGoofedMe()
  {
    Vector3 diff = (transform.position - Player.instance.transform.position);
    Vector3 dir = diff.normalized;
    // Flees directly away from the player at 3 units per second until more than 5 units away.
    OC().NavAgent().velocity = dir * 2 * 1.5f;

    if (diff.magnitude > 5f)
    {
      state = oobstate.needTarget;
    }
  }
  private void CheckPlayer()
  {
    if (!Player.HasInstance) return;
    float dist = Vector3.Distance(Player.instance.transform.position, transform.position);
  }
  public static int homeBuddiesInScene;

  NavMeshHit hit;
  bool blocked;
  /// <summary>
  /// Only needTarget picks a new position; goIntoCoop switches to goingToCoop without moving the
  /// target object.
  /// </summary>
  private void Target()
  {
    if (wanderTarget == null) wanderTarget = new GameObject("oobletWanderTarget").transform;
    if (state == oobstate.needTarget)
    {
      wanderTarget.position = HelperMonkey.GetRandomPositionInsideRadii(srcHerd.triggerRadii);
      state = oobstate.goingToTarget;
    }

    if (state == oobstate.goIntoCoop)
    {
      state = oobstate.goingToCoop;
    }
  }
  private void TottleOverThere(Transform target, float speed)
  {
    NavMeshAgent agent = OC().NavAgent();
    if (!agent.enabled) return;
    if (!agent.isOnNavMesh) return;

    if (state != oobstate.goingToTarget && state != oobstate.goingToCoop) return;

    agent.speed = speed;
    CheckBlocked(target);

    if (!blocked)
    {
      agent.ResetPath();

      Vector3 d = target.position - transform.position;

      // Flattening y keeps the velocity horizontal. A squared magnitude above 1 means a scaled
      // distance over 1, i.e. more than 0.1 away, which gives full speed.
      d *= 10;
      d.y = 0;

      float mag = d.sqrMagnitude;
      if (mag > 1f)
      {
        d = d.normalized * speed;
      }
      else
      {
        // Below 1/16 squared means closer than 0.025. At speed 2, a 0.05 gap gives a velocity of
        // 1.
        if (mag < 1 / 16f)
        {
          ReachedTarget();
        }

        d *= speed;
      }

      agent.velocity = d;
    }
    else
    {
      agent.SetDestination(target.position);
    }
  }

  void ReachedTarget()
  {
    if (state == oobstate.goingToCoop) return;

    PlayAnAnimation();

    DelayNextTick(1, 6);

    // trigger some sort of chance for something to happen
    if (Stats().status == OobletStats.Status.following)
    {
      state = oobstate.needTarget;
    }
    else
    {
      // The chance argument is 20 at night and 90 by day, and a failed roll sends the ooblet
      // toward the coop. Inside the coop scene, it always wanders again.
      state = HelperMonkey.PercentBasedChance(ServiceSingleton<GameManager>.I().IsNight(false) ? 20 : 90, 100f) ? oobstate.needTarget : oobstate.goIntoCoop;

      if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.oobcoop) state = oobstate.needTarget;
    }
  }

  private void PlayAnAnimation()
  {
    OobletController oob = OC();
    oob.OverrideAnimation(OobletLibrary.Get().GetRandomClip(oob.RigType()), "Stubby_spin");
    oob.PlayOnceInitialized(1f);
  }

  void CheckBlocked(Transform dest)
  {
    // NavMesh.Raycast returns true when the straight line to the target crosses a navmesh edge, so
    // only then is pathfinding used.
    blocked = NavMesh.Raycast(transform.position, dest.position, out hit, NavMesh.AllAreas);
  }


}
