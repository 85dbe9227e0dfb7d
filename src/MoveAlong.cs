/*
 * Moves an object along a polyline of points at a constant speed, tracking the distance travelled
 * as value. Go must be called first: it caches each segment's length and the total length, then
 * sets going so Update starts advancing. Each frame Update asks GetValues which segment value
 * falls in and places the object on it, facing that segment's end point. Past the end it stops any
 * child particle system, and it either restarts from zero when loop is set or waits out a further
 * 100 units of distance before destroying itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class MoveAlong : MonoBehaviour
{

    /// <summary>
    /// Stays false until Go is called, so Update does nothing before then.
    /// </summary>
    bool going = false;
    public float speed = 20;
    public bool changerot = false;
    float[] cachedDistances;
    float totalDistance;
    public float value = 0;
    Vector3[] positions;
    /// <summary>
    /// Only filled when changerot is set during Go; Update uses it only in that case.
    /// </summary>
    ParticleSystem.MainModule mm;
    ParticleSystem ps;
    public bool loop = false;
    Transform _transform;
    private void Awake()
    {
        _transform = transform;
    }
    public void Go(Vector3[] pos)
    {
        value = 0;
        // pos needs at least one point; with exactly one point there are no segments and the total
        // length is zero.
        _transform.position = pos[0];
        positions = pos;
        cachedDistances = new float[positions.Length - 1];
        totalDistance = 0;

        for (int i = 0; i < cachedDistances.Length; i++)
        {
            cachedDistances[i] = Vector3.Distance(positions[i], positions[i + 1]);
            totalDistance += cachedDistances[i];
        }

        if (changerot)
        {
            ps = GetComponentInChildren<ParticleSystem>();
            mm = ps.main;
        }
        going = true;
    }

    void Update()
    {
        if (!going) return;
        // Converts the object's yaw plus 90 degrees to radians, because startRotationY takes
        // radians.
        if (changerot) mm.startRotationY = (90 + _transform.localEulerAngles.y) * Mathf.Deg2Rad;
        value += Time.deltaTime * speed;
        // Keeps the object alive for 100 more units of distance past the end, which is 5 seconds
        // at the default speed of 20.
        if (value > totalDistance + 100)
        {
            Destroy(gameObject);
            return;
        }
        if (value > totalDistance)
        {
            if (ps != null) ps.Stop();
            // With loop set, value goes back to zero before it can pass the destroy threshold.
            if (loop) value = 0;
            return;
        }
        GetValues(value);
        // Starts at the segment's end point and steps back toward its start by the distance still
        // left on that segment.
        _transform.position = Vector3.MoveTowards(positions[index + 1], positions[index], remainingDistance);
        _transform.LookAt(positions[index + 1]);
    }

    //Get the current path position.
    int index;
    float remainingDistance;
    /// <summary>
    /// Walks the cumulative segment lengths until they pass the requested distance. Example: with
    /// segments 3 and 4 and a distance of 5, the running sum 7 is the first to pass 5, so index is
    /// 1 and remainingDistance is 2. If the distance reaches the total, index falls back to the
    /// last segment and remainingDistance keeps its previous value.
    /// </summary>
    void GetValues(float desiredDistanceAlongPath)
    {
        float distance = 0;
        for (int i = 0; i < positions.Length - 1; i++)
        {
            distance += cachedDistances[i];
            if (distance > desiredDistanceAlongPath)
            {
                remainingDistance = distance - desiredDistanceAlongPath;
                index = i;
                return;
            }
        }
        index = positions.Length - 2;
    }

}
