/*
 * Asset holding the driving settings that Oobmobile uses for follow babies and for wandering
 * ooblets.
 */
using UnityEngine;

[CreateAssetMenu]
public class OobmobileData : ScriptableObject
{
    public OobmobileSettings followbabySettings;
    public OobmobileSettings wanderOobSettings;
}
