/*
 * Turns an object into a one-shot trigger pickup. On the first contact from an ArcadeWeavePlayer,
 * it swaps visuals, plays a sound, notifies every IArcadeWeavePickup beneath it and destroys
 * itself after a delay.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeavePickup : MonoBehaviour
    {
        [SerializeField]
        private float destroyDelay;
        
        [SerializeField]
        private GameObject[] disableOnPickup;
        [SerializeField]
        private GameObject[] enableOnPickup;

        [SerializeField]
        private AudioProperties pickupSound;

        private Collider[] mColliders;
        private IArcadeWeavePickup[] mPickups;
        private bool mActivated;

        void Awake()
        {
            mColliders = GetComponents<Collider>();
            // Every collider on this object becomes a trigger, so the player passes through and
            // OnTriggerEnter fires.
            for (int i = 0; i < mColliders.Length; ++i)
                mColliders[i].isTrigger = true;

            // Passing true includes inactive children, so effect components that stay hidden until
            // pickup are still notified.
            mPickups = GetComponentsInChildren<IArcadeWeavePickup>(true);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!mActivated && other.gameObject.GetComponent<ArcadeWeavePlayer>() != null)
                OnActivate();
        }

        void OnActivate()
        {
            // Set first so that further overlaps during the destroy delay are ignored.
            mActivated = true;
            for (int i = 0; i < disableOnPickup.Length; ++i)
                disableOnPickup[i].SetActive(false);

            for (int i = 0; i < enableOnPickup.Length; ++i)
                enableOnPickup[i].SetActive(true);
            
            ServiceSingleton<AudioManager>.I().Play2D(pickupSound, 1f, 1f);

            for (int i = 0; i < mPickups.Length; ++i)
                mPickups[i].OnPickup();

            Destroy(gameObject, destroyDelay);
        }
    }
}
