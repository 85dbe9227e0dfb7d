/*
 * Marks an object as harmful: it makes every collider on the object a trigger, plays a sound and
 * takes one health from the manager when asked.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{
  public class ArcadeWeave_HurtPlayer : MonoBehaviour
  {
    [SerializeField] private AudioSequence hurtPlayerSound = default;

    private Collider[] mColliders = null;

    private void Awake()
    {
      mColliders = GetComponents<Collider>();
      foreach (Collider col in mColliders)
      {
        // The player reacts in OnTriggerEnter, so these colliders must be triggers.
        col.isTrigger = true;
      }
    }

    public void HurtPlayer()
    {
      ServiceSingleton<AudioManager>.I().PlaySequence(hurtPlayerSound);
      ArcadeWeaveManager.instance.ModifyHealth( -1 );
    }
  }
}
