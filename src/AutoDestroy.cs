/*
 * Stops particle emitters and then destroys their GameObject, with timed coroutines. Each static
 * helper adds a new AutoDestroy to the target object, sets `time`, collects emitters and starts
 * StopParticlesThenDestroy. That coroutine waits ten seconds, stops the collected systems, waits
 * `time` more and destroys the whole object. Test only stops one system after ten seconds and
 * leaves the object in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AutoDestroy : MonoBehaviour
{
    /// <summary>
    /// Seconds between stopping the emitters and destroying the object in StopParticlesThenDestroy;
    /// the static helpers overwrite it with 0 or 5.
    /// </summary>
    public float time = 10f;

    // destroyafter time, none, stopparticlesthendestroy
    public string behaviour = "destroyAfterTime";
    void Start()
    {
    }

    /// <summary>
    /// Destroys the whole GameObject, not just this component, once `time` seconds have passed.
    /// </summary>
    IEnumerator DestroyAfterTime()
    {
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }

    public static void Test(ParticleSystem p)
    {
        // The component is added to the particle system's own object, so the coroutine runs there
        // and ends if that object is destroyed.
        p.gameObject.AddComponent<AutoDestroy>().StopTest(p);
    }

    public void StopTest(ParticleSystem p)
    {
        StartCoroutine(StopTest_Routine(p));
    }
    IEnumerator StopTest_Routine(ParticleSystem p)
    {
        yield return new WaitForSeconds(10);
        p.Stop();
    }


    /// <summary>
    /// Filled by the fromStatic_ methods; StopEmitters and EmitterIsAlive read it, so it must be
    /// set before the coroutine reaches them.
    /// </summary>
    private ParticleSystem[] emittersToStop;
    public static void EndThisParticleEmitter(ParticleSystem ps)
    {
        AutoDestroy ad = ps.gameObject.AddComponent<AutoDestroy>();
        // With time 0 the object is destroyed right after the emitter is stopped: 10 s in total.
        ad.time = 0f;
        ad.behaviour = "n";
        ad.StopAllCoroutines();
        ad.fromStatic_StopEmitter();
    }
    public static void EndAllParticleEmittersInGameObject(GameObject go)
    {
        AutoDestroy ad = go.AddComponent<AutoDestroy>();
        // Stop at 10 s, destroy 5 s later: 15 s after the call.
        ad.time = 5f;
        ad.behaviour = "n";
        ad.StopAllCoroutines();
        ad.fromStatic_StopEmitters();
    }
    public void fromStatic_StopEmitter() 
    {
        // GetComponent looks only on this object, so particle systems on child objects are not
        // collected here.
        emittersToStop = new ParticleSystem[] { GetComponent<ParticleSystem>() };
        StartCoroutine(StopParticlesThenDestroy());
    }
    public void fromStatic_StopEmitters() 
    {
        // This includes the system on this object itself; by default GetComponentsInChildren skips
        // inactive children.
        emittersToStop = GetComponentsInChildren<ParticleSystem>();
        StartCoroutine(StopParticlesThenDestroy());
    }

    void StopEmitters()
    {
        foreach(ParticleSystem ps in emittersToStop)
        {
            //Subemitters are exempt from the parent Stop() module, so stop subEmitters manually
            ps.Stop();
        }
    }


    bool EmitterIsAlive()
    {
        foreach (ParticleSystem ps in emittersToStop)
        {
            // IsAlive(false) checks only this system and not its children, and the first live one
            // ends the search.
            if (ps.IsAlive(false))
            {
                Debug.Log("is alive" + gameObject.name);
                return true;
            }
        }



        return false;
    }

    IEnumerator StopParticlesThenDestroy()
    {
        yield return new WaitForSeconds(10);

        StopEmitters();

        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }
}
