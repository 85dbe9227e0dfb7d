/*
 * Serializable pair of an integer probability and a Unity object.
 */
using UnityEngine;

[System.Serializable]
public class ProbabilityObject
{
    public int probability;
    public Object obj;

}
