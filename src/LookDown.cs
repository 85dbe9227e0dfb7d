/*
 * Each frame points the object straight down, applies the Euler offset, then blends its local
 * rotation from identity toward that result.
 */
using UnityEngine;

public class LookDown : MonoBehaviour
{
    public Vector3 offset;
    public float factorFromZero;

    void Start()
    {

    }
    void Update()
    {
        transform.LookAt(transform.position + Vector3.down);
        transform.rotation = transform.rotation * Quaternion.Euler(offset);
        // factorFromZero 0 gives identity; 1 keeps the full turned rotation.
        transform.localRotation = Quaternion.Lerp(Quaternion.identity, transform.localRotation, factorFromZero);
    }
}
