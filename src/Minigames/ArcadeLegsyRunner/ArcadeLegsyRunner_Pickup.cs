/*
 * Simple runner pickup. When the player touches it, it plays a 2D sound, changes score and lives,
 * can trigger a speed boost, and is destroyed after destroyDelay. Until it is collected it spins
 * at rotateOverTime degrees per second.
 */
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
   public class ArcadeLegsyRunner_Pickup : MonoBehaviour
   {
      [SerializeField]
      private float destroyDelay;
      [SerializeField]
      private AudioProperties pickupSound;
      [SerializeField]
      private int points;
      [SerializeField]
      private int lives;
      [SerializeField]
      private bool goFast;
      [SerializeField]
      private Vector3 rotateOverTime;
      
      private bool mIsDestroying;
      private Collider[] mColliders;
      
      private void Awake()
      {
         // Triggers let the player pass through while still receiving OnTriggerEnter.
         mColliders = GetComponents<Collider>();
         for (int i = 0; i < mColliders.Length; i++)
         {
            mColliders[i].isTrigger = true;
         }
      }
   
      private void OnTriggerEnter(Collider other)
      {
         // Its colliders stay on while it waits to be destroyed, so a second touch within
         // destroyDelay is ignored.
         if (!mIsDestroying && other.gameObject.GetComponent<ArcadeLegsyRunnerPlayerCollider>() != null)
         {
            ServiceSingleton<AudioManager>.I().Play2D(pickupSound, 1f, 1f);
            
            ArcadeLegsyRunnerManager.instance.ChangeScore(points, true);
            // The lives value is passed as it is, so zero still calls ChangeLives.
            ArcadeLegsyRunnerManager.instance.ChangeLives(lives);
            if (goFast)
            {
               ArcadeLegsyRunnerManager.instance.GoFast(3);
            }
            
            mIsDestroying = true;
            Destroy(gameObject, destroyDelay);
         }
      }
   
      private void Update()
      {
         // Spinning stops once the pickup is collected.
         if (mIsDestroying == false)
         {
            if (rotateOverTime.x != 0 || rotateOverTime.y != 0 || rotateOverTime.z != 0)
            {
               transform.Rotate(rotateOverTime * Time.deltaTime);
            }
         }
      }
   }
}
