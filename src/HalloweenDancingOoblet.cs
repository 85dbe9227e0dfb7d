/*
 * Waits frame by frame until the object has at least one child. It then, once only, gives every
 * renderer beneath it (itself included) darkFigureMaterial, and resets the first child to unit
 * scale with a random yaw from 0 to 360 degrees.
 */
using UnityEngine;

public class HalloweenDancingOoblet : MonoBehaviour
{
    public Material darkFigureMaterial;
    bool configured;

    void Update()
    {
        if (!configured) {
            if (transform.childCount > 0) {
                var smr = transform.GetComponentsInChildren<Renderer>();

                foreach (var r in smr) {
                    r.material = darkFigureMaterial;
                }

                var child = transform.GetChild(0);
                child.localScale = Vector3.one;
                child.localRotation = Quaternion.Euler(0, Random.Range(0f, 360), 0);

                configured = true;
            }   
        }
    }
}
