/*
 * Walks an NPC's navigation agent around the child transforms of an interaction hook until the NPC
 * or its agent disappears. Go turns off the agent's rotation driving and starts an endless loop of
 * WanderBit legs. The first leg heads to the nearest point and later legs go through the children
 * in order. Each leg steers the agent's velocity until it is within 0.5 flat units, then may stop
 * for five seconds. If the NPC or its agent becomes null, the helper destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WanderHelper : MonoBehaviour
{
    InteractionHook hook;
    NPCController npc;

    public float speed = 3;

    /// <summary>
    /// Any value below -50 means no point has been visited yet, so the first leg goes to the
    /// closest point.
    /// </summary>
    public int lastWanderPoint = -100;

    public void Go(InteractionHook hk, NPCController n)
    {
        n.agentDriver.currentRotationMode = AgentDriver.DriveRotationMode.none;
        hook = hk;
        npc = n;
        StartCoroutine(Wander());
    }

    public void End()
    {
        Destroy(gameObject);
    }

    IEnumerator Wander()
    {
        while (true)
        {
            yield return StartCoroutine(WanderBit());
        }
    }

    NPCController Npc()
    {
        if (npc == null)
        {
            End();
        }
        return npc;
    }

    IEnumerator WanderBit()
    {
        int wanderPoint = GetNextWanderPoint(lastWanderPoint);
        Transform target = hook.transform.GetChild(wanderPoint);
        lastWanderPoint = wanderPoint;
        // Npc() calls End when the NPC is gone, and the loop then stops on the null result.
        while (Npc() != null && HelperMonkey.FlattenedDistance(target.position, Npc().transform.position) > 0.5f)
        {
            if (Agent()!=null)
            {
                // The velocity is set directly each frame toward the point, at a flat speed
                // without slowing on approach.
                Agent().velocity = (target.position - npc.transform.position).normalized * speed;
            }
            else
            {
                StopAllCoroutines();
                End();
                yield break;
            }
            
            yield return null;
        }

        
        // Without a hook the chance defaults to 33 percent; a hook chance of 0 makes DoWait false,
        // so the NPC never stops.
        if (DoWait() && HelperMonkey.PercentBasedChance(WaitChance(), 100))
        {
            if (Agent()==null)
            {
                End();
            }
            else
            {
                Agent().velocity = Vector3.zero;
                Agent().isStopped = true;
                // Scaled-time wait; the agent is checked again afterwards because it can vanish
                // during the pause.
                yield return new WaitForSeconds(5);
                if (Agent() != null)
                {
                    Agent().isStopped = false;
                }
            }
        }
        yield break;
    }

    bool DoWait()
    {
        return WaitChance() > 0;
    }

    float WaitChance()
    {
        
        return hook == null ? 33 : hook.wanderWaitChance;
    }

    UnityEngine.AI.NavMeshAgent Agent()
    {
        if (npc == null)
        {
            return null;
        }
        return npc.Agent();
    }

    int GetRandomWanderPoint(int exclude)
    {
        // With one child the exclude value is ignored and 0 is returned; otherwise the method
        // rerolls until it differs from exclude.
        if (hook.transform.childCount == 1) return 0;
        int c = Random.Range(0, hook.transform.childCount);
        while (c == exclude)
        {
            c = Random.Range(0, hook.transform.childCount);
        }
        return c;
    }

    int GetNextWanderPoint(int after)
    {
        if (after < -50)
        {
            return GetClosestWanderPoint();
        }

        // With 4 children, after 3 comes 0, so the points are visited in a repeating cycle.
        return (after + 1) % hook.transform.childCount;
    }

    public int GetClosestWanderPoint()
    {
        int closestIndex = -1;
        // Returns -1 if the hook has no children.
        float closestMagnitude = 9999999f;
        for (int n = 0; n < hook.transform.childCount; n++)
        {
            float c = Vector3.Distance(npc.transform.position, hook.transform.GetChild(n).position);
            if (c < closestMagnitude)
            {
                closestMagnitude = c;
                closestIndex = n;
            }
        }

        return closestIndex;
    }
}
