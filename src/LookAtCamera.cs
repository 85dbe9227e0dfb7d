/*
 * Turns this object to face the main camera every frame. Any locked Euler axis is held at the
 * value it had in Awake.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour {
    public bool lockX, lockY, lockZ;
    public Vector3 offsetRot;
    Vector3 originRot;
    Camera cam;

    void Awake() {
        cam = Camera.main;
        originRot = transform.rotation.eulerAngles;
    }

    void Update() {
        transform.LookAt(cam.transform, Vector3.up);
        
        Vector3 v = transform.eulerAngles;
        if(lockX) {
            v.x = originRot.x;
        }
        if (lockY) {
            v.y = originRot.y;
        }
        if (lockZ) {
            v.z = originRot.z;
        }
        
        transform.rotation = Quaternion.Euler(v);
    }
}
