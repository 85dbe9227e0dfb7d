/*
 * Scrolls a chunk of level to the left at the manager's speed and hands it back to the manager
 * once it is off screen.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{

  public class ArcadeWeave_LevelSection : MonoBehaviour
  {
    private const float X_SCREEN_OFFSET = -20f;

    [SerializeField] public float width = default;

    public float GetHalfWidth()
    {
      return (width * 0.5f);
    }

    /// <summary>
    /// Assumes the pivot is centred: x 10 with width 8 ends at 14.
    /// </summary>
    public float GetEndXPos()
    {
      return transform.position.x + GetHalfWidth();
    }

    private void Update()
    {
      transform.Translate(Vector3.left * ArcadeWeaveManager.instance.GetMoveSpeed() * Time.deltaTime);
      // Removal waits until x plus the full width is below -20, so the section is already well
      // past the left edge.
      if ((transform.position.x + width) < X_SCREEN_OFFSET)
      {
        ArcadeWeaveManager.instance.RemoveLevelSection(this);
      }
    }
  }
}
