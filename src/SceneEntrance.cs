using UnityEngine;

/// <summary>
/// Super simple. If you enter a scene from a train or go to one, this script tells us where to enter it
/// </summary>
public class SceneEntrance : MonoBehaviour
{
    public DoorHelper door;
    public SceneTag connectedScene;
    public float playerWalkDistance = 3f;
    /// <summary>
    /// Looks up the door in Awake so it is ready before other scripts ask for it.
    /// </summary>
    private void Awake()
    {
        Door();
    }
    public DoorHelper Door()
    {
        if(door == null)
        {
            door = Door(connectedScene);
        }
        return door;
    }
    /// <summary>
    /// Returns the first door in the scene leading to the given scene, or null if none does. With
    /// duplicates, which one you get depends on search order.
    /// </summary>
    public static DoorHelper Door(SceneTag scene)
    {
        DoorHelper[] doors = FindObjectsOfType<DoorHelper>();
        for (int i = 0; i < doors.Length; i++)
        {
            if (doors[i].leadsToScene == scene)
            {
                return doors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// These return null if the child named "player" or "npc" is missing.
    /// </summary>
    public Transform Player()
    {
        return transform.Find("player");
    }
    public Transform NPC()
    {
        return transform.Find("npc");
    }
}
