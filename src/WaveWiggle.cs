/*
 * Rocks the object around its local X axis by sampling the curve on a looping phase; the phase
 * advances by deltaTime plus the absolute local height, so objects set higher sweep faster, and
 * eval mod speed keeps the curve input within 0 to 1.
 */
using UnityEngine;

public class WaveWiggle : MonoBehaviour
{
    public AnimationCurve curve;
    public Vector3 rotOffset;

    public float speed = 100f, scale = 10f;

    float eval;

    void Update()
    {
        eval += Time.deltaTime + Mathf.Abs(transform.localPosition.y);
        eval %= speed;

        transform.localRotation = Quaternion.Euler(Vector3.right * curve.Evaluate(eval / speed) * scale) * Quaternion.Euler(rotOffset);
    }
}
