/*
 * Makes this object's facing trace a circle: at start it creates an empty pivot one unit in front
 * and a cube, then each frame it spins the pivot around its Z axis, puts the cube `tiltAmount`
 * along the pivot's right axis, and looks at the cube.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    Transform circularThing;
    public float euler;
    public float speed = 10;
    public float tiltAmount = 1;
    Transform point;
    void Start()
    {
        circularThing  = new GameObject().transform;
        // The pivot's position is set only here, so the circle stays where it was placed even if
        // this object moves.
        circularThing.position = transform.position + transform.forward;
        point = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: speed 10 adds 10 degrees per second, giving a full circle every 36 seconds.
        euler += Time.deltaTime * speed;
        circularThing.rotation = Quaternion.Euler(new Vector3(0,0,euler));
        point.position = circularThing.position + circularThing.right * tiltAmount;        
        transform.LookAt(point);
    }
}
