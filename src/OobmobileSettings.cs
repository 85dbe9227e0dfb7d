/*
 * Driving tuning for one mode. Configure copies mass, stopRate as drag and angularDrag onto the
 * rider's rigidbody, and stoppingDist becomes the nav agent's stopping distance.
 */
using UnityEngine;

[System.Serializable]
public class OobmobileSettings
{
    public float mass = 1f;
    public float speed = 10f;
    public float stopRate = 2f;
    public float turnRate = 6f;
    public float angularDrag = 3f;
    public float stoppingDist = 1f;
    [Tooltip("How often the AI updates steering")]
    public float decisionRate = 1f;
    public float stunnedTimeFactor = 1f;   
}
