/*
 * Rotates a tile at Awake by a random quarter turn about Y, on top of a fixed offset.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderRandomTileRotate : MonoBehaviour
    {
        public Vector3 offset;
        private void Awake()
        {
            // The value is 0 to 3. With 3 and an offset.y of 0, the Y angle is 270.
            var randomRot = UnityEngine.Random.Range(0, 4);
            transform.localRotation = Quaternion.Euler(new Vector3(0 + offset.x, 90f * randomRot + offset.y, 0 + offset.z));
        }
    }
}
