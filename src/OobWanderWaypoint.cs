/*
 * Marker component that OobWander collects from its children as wander destinations.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class OobWanderWaypoint : MonoBehaviour
{
    private OobWander wander;
}
