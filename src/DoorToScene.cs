/*
 * A door that takes the player to another scene and holds its doors open while the player or a
 * following ooblet stands inside its detector volume. FetchHeaders and CanBeInteractedWith decide
 * the prompt and whether the door can be used, including locks tied to game progress.
 * DetermineAction sends a press to a closed-hours notice, a special tower entry or the normal
 * opening run by a DoorOpener_Player added in Awake. Update checks the detectors every frame, and
 * each NPC journey through the door adds a new DoorOpener_NPC.
 */
using UnityEngine;
using UnityEngine.AI;
using TownProjects;

public class DoorToScene : DoorHelper, IInteractable
{
    /// <summary>
    /// Applied in Awake to the first NavMeshObstacle found on this object or its children.
    /// </summary>
    public bool setNavmeshToCarve = true;

    #region MAKE INSPECTOR NICE

    public Transform enterFromHere;

    public Transform goIntoHere;

    public Door[] doors;

    /// <summary>
    /// A single doorDetector, when set, replaces the doorDetectors array in Awake.
    /// </summary>
    public MeshRenderer doorDetector;
    public MeshRenderer[] doorDetectors;

    #endregion

    protected DoorOpener_Player playerOpener;


    #region IInteractable
    /// <summary>
    /// Returns no header when the target scene has no info or an empty door name. Otherwise it
    /// returns a simple header with that name.
    /// </summary>
    public virtual string[] FetchHeaders()
    {
        SceneInfo info = SceneInfo.Get(leadsToScene);
        string visualName = "";
        if (info != null)
        {
            visualName = info.sceneVisualName_forDoor;
        }

        if (visualName == "")
        {
            return new string[0];
        }
        return new string[] { "simple", visualName };
    }

    public virtual bool CanBeInteractedWith()
    {
        // In this scene, during the limited game state, only doors leading to the scenes listed in
        // GoingToFinaleScene can be used.
        if (GameManager.I().currentScene == SceneTag.newBadgetown_whitebox)
        {
            if (EventChain_AfterHq.InLimitedGameState())
            {
                if (!GoingToFinaleScene())
                {
                    return false;
                }
            }
        }

        // The wilds require the town hall project to be done, whatever the other locks say.
        if (leadsToScene == SceneTag.badgetownWilds)
        {
            return UnlockLibrary.Get().GetTownProject(TownProjectTag.openTownHall).IsDone();
        }

        if (EventChain_BungleFactory.DoorIsLocked(leadsToScene))
        {
            return false;
        }

        return true;
    }

    public bool GoingToFinaleScene()
    {
        return leadsToScene == SceneTag.newBadgetown_whitebox || leadsToScene == SceneTag.badgetownWilds || leadsToScene == SceneTag.bungleMine;
    }

    /// <summary>
    /// Checks run in priority order: closed hours first, then the tower room, then normal opening.
    /// Each one returns after queuing its handler, so only one handler runs.
    /// </summary>
    public virtual void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            if (DoorOpener_Player.OutsideOfOpeningHours(leadsToScene))
            {
                i.completeAction += playerOpener.NotOpen;
                return;
            }

            if (leadsToScene == SceneTag.pantsabearHillTowerRoom)
            {
                i.completeAction += EventChain_PantsabearHill.instance.EnterTower;
                return;
            }

            i.completeAction += playerOpener.OpenDoor;
        }
    }

    /// <summary>
    /// until is passed on to each Door.Open and defaults to 4.
    /// </summary>
    public void OpenDoors(float until = 4)
    {
        for (int i = 0; i < doors.Length; i++)
        {
            doors[i].Open(until);
        }
    }
    #endregion

    #region Keep Open

    /// <summary>
    /// The player is checked first, and ooblets only when the player is not inside. The flag is set
    /// on every door, and the doors are reopened each frame while it is true.
    /// </summary>
    private void Update()
    {
        bool shouldBeOpen = DetectPlayerBehindDoor();

        if (!shouldBeOpen)
        {
            shouldBeOpen = PlayerOobletBehindDoor();
        }

        for (int i = 0; i < doors.Length; i++)
        {
            doors[i].playerIsBehindDoor = shouldBeOpen;
        }

        if (shouldBeOpen)
        {
            OpenDoors();
        }
    }

    bool DetectPlayerBehindDoor()
    {
        // Outside the normal game state the player never counts as behind the door.
        if (!GameManager.I().InNormalState())
        {
            return false;
        }

        if (!Player.HasInstance)
        {
            return false;
        }

        return IsWithInDoorBounds(Player.instance.transform.position);
    }

    /// <summary>
    /// Unlike the player check, this runs in any game state. Null entries, babies without a
    /// FollowBaby and missing transforms are skipped.
    /// </summary>
    bool PlayerOobletBehindDoor()
    {
        if (!Player.HasInstance)
        {
            return false;
        }

        var babies = OobletManager.I().GetCurrentFollowBabies();

        if (babies == null || babies.Count == 0)
        {
            return false;
        }


        for (int i = 0; i < babies.Count; i++)
        {
            if (babies[i] == null)
            {
                continue;
            }

            if (babies[i].FollowBaby == null)
            {
                continue;
            }

            if (babies[i].FollowBaby.transform == null)
            {
                continue;
            }

            if (IsWithInDoorBounds(babies[i].FollowBaby.transform.position))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the point against each detector renderer's world bounds box. With no detectors, no one
    /// counts as behind the door.
    /// </summary>
    bool IsWithInDoorBounds(Vector3 position)
    {
        if (doorDetectors == null)
        {
            return false;
        }

        for (int i = 0; i < doorDetectors.Length; i++)
        {
            if (doorDetectors[i].bounds.Contains(position))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Without doors, the NPC's segment ends at once. Otherwise a new DoorOpener_NPC is added and
    /// runs the open routine with the journey.
    /// </summary>
    public override void EndJourneySegmentForNPC(NPCJourney journey, NPCController npc)
    {
        if (doors == null || doors.Length == 0)
        {
            journey.EndSegment(npc);
            return;
        }

        DoorOpener_NPC opener = gameObject.AddComponent<DoorOpener_NPC>();
        opener.StartCoroutine(opener.FullOpenRoutine_NPC(npc, journey));
    }

    public override void NPCIsExiting()
    {
        OpenDoors();
    }

    /// <summary>
    /// playerOpener must exist before DetermineAction can queue its methods.
    /// </summary>
    void Awake()
    {
        playerOpener = gameObject.AddComponent<DoorOpener_Player>();

        if (doorDetector != null)
        {
            doorDetectors = new MeshRenderer[1];
            doorDetectors[0] = doorDetector;
        }

        NavMeshObstacle navObs = gameObject.GetComponentInChildren<NavMeshObstacle>();
        if (navObs != null)
        {
            navObs.carving = setNavmeshToCarve;
        }
    }
}
