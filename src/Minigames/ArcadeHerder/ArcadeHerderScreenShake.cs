/*
 * Acts as a single shake rig. Calls push its position away from the origin, and every frame Update
 * eases it back toward the origin.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderScreenShake : MonoBehaviour
    {
        [SerializeField] private float lerpRate = 15;

        public static ArcadeHerderScreenShake instance;

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        private void Update()
        {
            // Each frame closes lerpRate * deltaTime of the gap. At 15 and 60 fps, that is about
            // 25% per frame.
            transform.position = Vector3.Lerp(transform.position, Vector3.zero, lerpRate * Time.deltaTime);
        }

        public void ShakeOnce(Vector3 direction, float power)
        {
            // The direction is normalised, so power alone sets the push distance. For example, 0.2
            // for a new wall and 0.5 for an aborted one.
            transform.position += direction.normalized * power;
        }

        public void ShakeOnceRandom()
        {
            Vector3 dir = Vector3.zero;
            // Both offsets are in 0 to 1, so this shake only moves toward positive x and z.
            dir.x = UnityEngine.Random.Range(0, 1f);
            dir.z = UnityEngine.Random.Range(0, 1f);
            transform.position += dir;
        }
    }
}
