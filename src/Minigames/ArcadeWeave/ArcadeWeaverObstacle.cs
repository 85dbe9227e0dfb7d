/*
 * Empty marker component with no members or behaviour.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{


  public class ArcadeWeaverObstacle : MonoBehaviour
  {

  }
}
