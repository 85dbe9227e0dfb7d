/*
 * Carries no data and only marks a serialized field as a Unity PropertyAttribute.
 */
using UnityEngine;

public class InspectorReadOnlyAttribute : PropertyAttribute
{
    public InspectorReadOnlyAttribute()
    {

    }
}
