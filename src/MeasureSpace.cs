/*
 * Drives a NavMeshAgent's height from a separate physics ball. Start spawns a bouncer prefab and
 * detaches its Rigidbody object. Each frame, baseOffset is set to the ball's height above the
 * bouncer surface, minus offset. The confirm button kicks the ball up, and FixedUpdate pushes it
 * down every physics step. When the agent is moving near a navmesh edge, it probes ahead for a
 * lower path point; a drop of more than half a unit warps the agent down and lowers the surface
 * with it. Debug lines show the distance to the edge.
 */
using UnityEngine;
using UnityEngine.AI;

public class MeasureSpace : MonoBehaviour
{
    Transform _transform;
    Rigidbody bouncer;
    GameObject bouncerSurface;
    public float offset = 1;
    public float forwardDistance = .5f;

    public float additionalGravity = 0f;
    // Start is called before the first frame update

    private void Awake() {
        _transform = transform;
    }
    void Start()
    {
        InstanceSphere();
    }

    void InstanceSphere() {
        bouncerSurface = Instantiate(DataLibrary.Get().bouncer);
        bouncer = bouncerSurface.GetComponentInChildren<Rigidbody>();
        // Detaching lets the ball move in world space independently of the surface object.
        bouncer.transform.parent = null;
    }

    void DrawCircle(Vector3 center, float radius, Color color) {
        const int segments = 30;
        const float maxAngle = Mathf.PI * 2.0f;
        // 30 segments around a full turn, 12 degrees each, drawn in the horizontal XZ plane.
        float segmentAngle = maxAngle / segments;    // angle between segments

        Vector3 previousPoint = center + new Vector3(radius, 0.0f, 0.0f);
        for (int i = 0; i < segments; i++) {
            float angle = (i + 1) * segmentAngle;
            Vector3 point = center + new Vector3(Mathf.Cos(angle) * radius, 0.0f, Mathf.Sin(angle) * radius);
            Debug.DrawLine(previousPoint, point, color);
            previousPoint = point;
        }
    }

    // Update is called once per frame
    void Update()
    {
        InputController i;
        Rewired.Player p;
        InputController.GetInputObjects(out i, out p);
        if (i.ConfirmButton(p)) {
            bouncer.AddForce(Vector3.up * DataLibrary.Get().bounceForce);
        }

        NavMeshAgent ag = AG();
        NavMeshHit hit;
        // An area mask of -1 includes every navmesh area. hit.distance is the distance to the
        // nearest edge, which is also the radius of the drawn circle.
        if (NavMesh.FindClosestEdge(_transform.position, out hit, -1)) {
            DrawCircle(_transform.position, hit.distance, Color.red);
            Debug.DrawRay(hit.position, Vector3.up, Color.red);

            // Hops are tried only within 0.1 of an edge, and only while moving faster than 0.1.
            if (hit.distance < .1f) {
                Debug.DrawRay(_transform.position + ag.velocity, Vector3.up, Color.green);
                if(ag.velocity.magnitude > .1f) {
                    // The probe point is downwardHop units ahead in the direction of travel.
                    Vector3 attempt = _transform.position + ag.velocity.normalized * DataLibrary.Get().downwardHop;
                    Vector3 res;
                    if (HelperMonkey.I().FindDownwardPositionOnPath(attempt, 100, out res)) {
                        if (res.y < _transform.position.y) {
                            float diff = Mathf.Abs(res.y - _transform.position.y);
                            // Example: agent at y 3 and path point at y 2.2 gives a diff of 0.8,
                            // which warps the agent and lowers the surface by 0.8. A 0.3 drop is
                            // ignored.
                            if (diff > .5f) {
                                ag.Warp(res);
                                ag.baseOffset = diff;
                                bouncerSurface.transform.position += Vector3.down * diff;
                            }
                        }
                    }
                }
            }
        }

        // Example: ball at y 2.5, surface at y 1.0, offset 1 gives baseOffset 0.5.
        ag.baseOffset = bouncer.transform.position.y - bouncerSurface.transform.position.y - offset;
    }

    NavMeshAgent ag;
    private void FixedUpdate() {
        // A constant downward force of 22 is added on every physics step.
        bouncer.AddForce(Vector3.down * 22);
    }
    /// <summary>
    /// Looks up the agent on first use and caches it.
    /// </summary>
    NavMeshAgent AG() {
        if(ag == null) {
            ag = GetComponent<NavMeshAgent>();
        }
        return ag;
    }
}
