/*
 * Base for ooblet components, giving access to the sibling OobletController and its stats.
 */
using UnityEngine;

public class OobletBehaviour : MonoBehaviour
{
  private bool hasOC;
  private OobletController oc;
  public OobletStats Stats()
  {
    return OC().stats;
  }
  public OobletSpeciesData MobType()
  {
    return Stats().oobletType;
  }

  public Vector3 PositionNearPlayer()
  {
    Vector3 diff = (transform.position - Player.instance.transform.position);
    diff.Normalize();
    return Player.instance.transform.position + (diff * 1.5f);
  }

  public OobletController OC()
  {
    // The cache is marked filled only when the component is found, so the lookup repeats until it
    // exists.
    if (!hasOC) hasOC = TryGetComponent<OobletController>(out oc);
    return oc;
  }

  // normalized in the direction away from the player instance at unit 1.5
}
