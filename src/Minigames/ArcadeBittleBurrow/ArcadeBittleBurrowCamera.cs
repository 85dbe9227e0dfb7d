/*
 * Keeps a single camera that eases toward a point cameraYOffset below the kill plane, with x held
 * at 0, on each physics step once both the player and the kill plane exist. The shake methods
 * shift the position directly, and the next FixedUpdate eases it back.
 */
namespace Minigames.ArcadeBittleBurrow
{
    using UnityEngine;
    public class ArcadeBittleBurrowCamera : MonoBehaviour
    {
        public static ArcadeBittleBurrowCamera instance;

        [SerializeField] private float lerpRate = 15.0f;
        [SerializeField] private float cameraYOffset = 10.0f;

        private void Awake()
        {
            // A second camera destroys its own GameObject, so instance keeps the first one.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        private void FixedUpdate()
        {
            if (ArcadeBittleBurrowPlayer.instance != null &&
                ArcadeBittleBurrowKillPlane.instance != null)
            {
                Vector3 targetPos = ArcadeBittleBurrowKillPlane.instance.transform.position;
                targetPos.x = 0;
                targetPos.y -= cameraYOffset;
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so with a 0.02 s step
                // and lerpRate 15 the camera covers 30% of the remaining gap each step.
                transform.position = Vector3.Lerp(transform.position, targetPos, lerpRate * Time.deltaTime);
            }
        }

        public void ShakeOnce(Vector3 direction, float power)
        {
            transform.position += direction.normalized * power;
        }
        public void ShakeOnceRandom()
        {
            Vector3 direction = Vector3.zero;
            direction.x = Random.Range(0f, 1f);
            direction.z = Random.Range(0f, 1f);
            transform.position += direction;
        }
    }
}
