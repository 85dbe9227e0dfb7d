/*
 * A single marker that sinks while the game is playing, moving down at the manager's game speed in
 * units per second; the camera follows it. A duplicate instance destroys its own GameObject.
 */
namespace Minigames.ArcadeBittleBurrow
{
    using UnityEngine;
    public class ArcadeBittleBurrowKillPlane : MonoBehaviour
    {
        public static ArcadeBittleBurrowKillPlane instance;

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        private void FixedUpdate()
        {
            if (ArcadeBittleBurrowManager.instance.IsPlaying == false)
            {
                return;
            }

            Vector3 newPos = transform.position;
            newPos.y -= ArcadeBittleBurrowManager.instance.GetGameSpeed() * Time.deltaTime;
            transform.position = newPos;
        }
    }
}
