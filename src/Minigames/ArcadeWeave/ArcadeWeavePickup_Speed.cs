/*
 * On pickup, asks the manager for a three-second target speed of the current speed times
 * speedFactor, so a speed of 6 becomes about 7.98.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeavePickup_Speed : MonoBehaviour, IArcadeWeavePickup
    {
        [SerializeField]
        private float speedFactor = 1.33f;

        public void OnPickup()
        {
            var currentMoveSpeed = ArcadeWeaveManager.instance.GetMoveSpeed();
            ArcadeWeaveManager.instance.SetTargetSpeed(currentMoveSpeed * speedFactor, 3f);
        }
    }
}
