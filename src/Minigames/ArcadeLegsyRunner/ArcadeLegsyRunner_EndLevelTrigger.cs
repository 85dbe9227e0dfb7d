/*
 * Ends the current level through the runner manager when an object carrying the player collider
 * component enters this box trigger.
 */
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
   [RequireComponent(typeof(BoxCollider))]
   public class ArcadeLegsyRunner_EndLevelTrigger : MonoBehaviour
   {
      private void OnTriggerEnter(Collider other)
      {
         if (other.gameObject.GetComponent<ArcadeLegsyRunnerPlayerCollider>() != null)
         {
            ArcadeLegsyRunnerManager.instance.EndLevel();
         }
      }
   }
}
