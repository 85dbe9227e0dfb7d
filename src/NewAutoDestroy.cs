/*
 * Destroys a GameObject once its particle systems have finished. The static Particles helpers add
 * this component to the target and start a coroutine that waits, stops emission, polls IsAlive
 * each frame, then destroys the object holding the component. With auto set, Awake skips the wait
 * and stop and only waits for the children to die.
 */
using System.Collections;
using UnityEngine;

public class NewAutoDestroy : MonoBehaviour
{
    public bool auto;
    float beginWait;
    public static void Particles(ParticleSystem ps, float wait)
    {
        ps.gameObject.AddComponent<NewAutoDestroy>().StopParticles(ps, wait);
    }
    public static void Particles(GameObject root, float wait)
    {
        // The component goes on root, so root and all its children are destroyed together.
        root.gameObject.AddComponent<NewAutoDestroy>().StopParticles_Multi(root, wait);
    }
    void Awake()
    {
        if (auto)
        {
            DestroyParticles_Multi(gameObject);
        }
    }
    public void StopParticles(ParticleSystem p, float wait)
    {
        StartCoroutine(StopParticlesThenDestroy(p, wait));
    }
    public void StopParticles_Multi(GameObject root, float wait)
    {
        ParticleSystem[] p = root.GetComponentsInChildren<ParticleSystem>();
        StartCoroutine(StopParticlesThenDestroy_Mutli(p, wait));
    }
    public void DestroyParticles_Multi(GameObject root)
    {
        ParticleSystem[] p = root.GetComponentsInChildren<ParticleSystem>();
        StartCoroutine( Destroy_Mutli(p));
    }
    IEnumerator StopParticlesThenDestroy_Mutli(ParticleSystem[] p, float wait)
    {
        // Scaled time here, while the single-system path uses WaitForSecondsRealtime, so only this
        // wait stalls when timeScale is 0.
        yield return new WaitForSeconds(wait);
        for (int i = 0; i < p.Length; i++)
        {
            p[i].Stop();
        }
        beginWait = Time.time;
        while (Alive(p))
        {
            yield return null;
        }
        Destroy(gameObject);
    }
    IEnumerator Destroy_Mutli(ParticleSystem[] p)
    {
        beginWait = Time.time;
        while (Alive(p))
        {
            yield return null;
        }
        Destroy(gameObject);
    }

    bool Alive(ParticleSystem[] p)
    {
        // Past 20 s this logs on every call, i.e. every frame, but waiting continues.
        if (Time.time > beginWait + 20f)
        {
            Debug.LogError("this particle system has been trying to destroy for 20 seconds, is something wrong..?   " + gameObject.name);
        }
        for (int i = 0; i < p.Length; i++)
        {
            // Destroyed systems are skipped, so once all are gone, or the array is empty, the
            // object is destroyed.
            if (p[i] == null)
                continue;
            if (p[i].IsAlive())
                return true;
        }
        return false;
    }

    IEnumerator StopParticlesThenDestroy(ParticleSystem p, float wait)
    {
        yield return new WaitForSecondsRealtime(wait);
        p.Stop();
        while (p.IsAlive())
        {
            yield return null;
        }
        Destroy(gameObject);
    }
}
