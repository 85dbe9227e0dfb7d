using UnityEngine;

namespace Minigames
{
    /// <summary>
    /// Forwards collisions to another object that implements the IArcadeTrigger interface that CANNOT have a collider component
    /// Useful for tall objects, like the legsy jump game 
    ///
    /// ** NOTE: This object MUST be on the same layer as the specified trigger object!
    /// </summary>
    public class ArcadeTriggerForwarder : MonoBehaviour
    {
        /// <summary>
        /// Must implement IArcadeTrigger. Otherwise every event is silently dropped.
        /// </summary>
        [SerializeField] MonoBehaviour forwardTo;

        private void OnTriggerEnter(Collider other)
        {
            // The cast runs on every event, so forwardTo can be swapped while the game is running.
            IArcadeTrigger trig = forwardTo as IArcadeTrigger;
            if (trig != null)
                trig.CustomOnTriggerEnter(other);
        }

        private void OnTriggerExit(Collider other)
        {
            IArcadeTrigger trig = forwardTo as IArcadeTrigger;
            if (trig != null)
                trig.CustomOnTriggerExit(other);
        }

        private void OnTriggerStay(Collider other)
        {
            IArcadeTrigger trig = forwardTo as IArcadeTrigger;
            if (trig != null)
                trig.CustomOnTriggerStay(other);
        }
    }
}
