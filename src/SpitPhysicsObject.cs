/*
 * Spawns physics copies of a mesh at a steady rate. Every 1/rate seconds it builds a textured or
 * untextured mesh object, scatters it within radius on the local right and forward plane, gives it
 * a rigidbody and box collider, throws it mostly along forward, and destroys it after life
 * seconds.
 */
using System.Collections;
using UnityEngine;

public class SpitPhysicsObject : MonoBehaviour
{
    public Mesh mesh;
    public Texture2D tex;

    private float spit;

    public float rate = 1f;
    public float life = 10f;

    public float radius;

    public float forceMultiplier = 1f;
    
    void Update()
    {
        spit += Time.deltaTime;
        // Example: rate 2 spits every 0.5 s; resetting to 0 discards any overshoot, and at most
        // one object spawns per frame.
        if(spit >= 1/rate)
        {
            spit = 0;
            Spit();
        }
    }

    void Spit()
    {
        var b = tex == null ?
            HelperMonkey.MakeMesh(mesh, null) :
            HelperMonkey.MakeMesh(mesh, tex, null);

        b.transform.rotation = Random.rotation;
        b.AddComponent<ConvBeltItem>();

        b.transform.position = transform.position;
        // Each axis is offset independently within ±radius, so spawn points fill a square rather
        // than a circle.
        b.transform.position += transform.right * Random.Range(-1f, 1f) * radius;
        b.transform.position += transform.forward * Random.Range(-1f, 1f) * radius;
        b.transform.parent = ConvBeltItem.Holder();

        var r = b.AddComponent<Rigidbody>();
        var hc = b.AddComponent<BoxCollider>();
        r.useGravity = true;
        r.mass = 1;

        // A small random tilt is added to forward and the result normalized, so every impulse has
        // magnitude 30 × forceMultiplier.
        Vector3 force = new Vector3(Random.Range(.05f, -.05f), Random.Range(0f, .1f), Random.Range(.05f, -.05f));
        force += transform.forward;
        r.AddForce(force.normalized * 30 *forceMultiplier, ForceMode.Impulse);

        StartCoroutine(Die(b));
    }

    IEnumerator Die(GameObject obj)
    {
        yield return new WaitForSeconds(life);
        Destroy(obj);
    }
}
