/*
 * Bobs an object along a sine wave around the position recorded in Start, in local or world space.
 * Each frame t = amplitude × sin(ySpeed × time), and each axis enabled by x, y or z moves by t
 * times its multiplier. For example, amplitude 1, ySpeed 1 and yMultiplier 0.5 gives a ±0.5
 * vertical swing with a period of about 6.28 s.
 */
using UnityEngine;

using UnityEngine.Serialization;

public class OceanFloat : MonoBehaviour {
    Vector3 originalPosition;
    public float amplitude = 1, ySpeed = 1;


    public float t;



    Transform _transform;

    private void Awake() {
        _transform = transform;
    }

    void Start() {
        // The space is chosen once here, so local must be set before Start; changing it later
        // applies offsets to a base recorded in the other space.
        originalPosition = local ? _transform.localPosition : _transform.position;
    }

    void Update() {
        t = amplitude * Mathf.Sin(ySpeed * Time.time);

        if (local) {
            _transform.localPosition = originalPosition + GetPosition();
        } else {
            _transform.position = originalPosition + GetPosition();
        }
    }

    public bool local;

    public float xMultiplier, yMultiplier, zMultiplier;

    private Vector3 GetPosition() {
        return new Vector3(x ? (t * xMultiplier) : 0,
                           y ? (t * yMultiplier) : 0,
                           z ? (t * zMultiplier) : 0);
    }

    public bool x, y, z;

}
