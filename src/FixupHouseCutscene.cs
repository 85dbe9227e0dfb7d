/*
 * Plays the house fixup cutscene. Goooo first gives the player hammers, then steps through this
 * object's children in order. At each step it teleports the player there, plays animations[i],
 * cuts to cameras[i] and waits wait[i], so each array needs at least childCount entries. Every
 * step except the last also spawns puffs and starts a house bounce. Afterwards it runs
 * ChangeHouse, which swaps the player house's outer walls for the upgraded set with a scale punch,
 * and finally removes the hammers. The context menu entries spawn a fresh cutscene prefab and run
 * parts of it.
 */
using Prime31.ZestKit;
using System.Collections;
using UnityEngine;

public class FixupHouseCutscene : MonoBehaviour
{
    public GameObject[] puffs;
    public CameraSetting[] cameras;
    public Vector3 puffOffset;
    public float[] wait;
    public string animationToUse = "ringingUpTill";

    public Mesh hammerMesh;

    public static bool hammersExist = false;


    public GameObject hammer_left;
    public GameObject hammer_right;

    public GameObject bigPuff;
    public GameObject[] bigPuffs;

    public string[] animations;

    public Vector3 houseSize;
    public EaseType ease;
    public Vector3 houseSize2;
    public float punchTime;

    public int bounceQ = 3;
    public float bounceBounceBounceRate = 0.2f;
    public float bounceBounceBounceTime = 0.15f;
    public CameraSetting punchCs;
    public CameraSetting punchCs2;

    public float wait2;

    GameObject hammer1;
    GameObject hammer2;

    public AudioSequence bompbompbomp;
    public AudioSequence bomp2;

    public IEnumerator Goooo(bool partialDebug = false)
    {
        MakeHammers();

        // Only partial runs switch the game into cutscene state and back to normal themselves; a
        // full run leaves the game state to its caller.
        if (partialDebug)
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

            yield return new WaitForSeconds(1f);
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            Player.instance.Teleport(transform.GetChild(i));
            Player.instance.PA().PlayClip(animations[i]);
            // The last child is the final pose, so it gets no puffs or bounce before the house
            // change.
            if (i != transform.childCount - 1)
            {
                for (int j = 0; j < puffs.Length; j++)
                {
                    Instantiate(puffs[j], Player.instance.transform.position + puffOffset, Quaternion.identity);
                }
                StartCoroutine(BounceBounceBounce(false));
            }
            CameraLerp.InstantSwitch(Player.instance.transform, cameras[i]);
            yield return new WaitForSeconds(wait[i]);
        }


        // Yielding on the started coroutine makes Goooo wait until ChangeHouse has finished.
        yield return StartCoroutine(ChangeHouse());

        if (partialDebug)
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
            CameraLerp.InstantDefault();
        }

        // The hammers are removed only when the routine runs to this point.
        if (hammer1 != null)
        {
            Destroy(hammer1);
        }
        if (hammer2 != null)
        {
            Destroy(hammer2);
        }
    }

    /// <summary>
    /// Starts bounceQ scale tweens on the house hook, each toward houseSize2 and lasting
    /// bounceBounceBounceTime, spaced bounceBounceBounceRate apart. With the defaults, that is
    /// three tweens of 0.15 s each, started 0.2 s apart.
    /// </summary>
    IEnumerator BounceBounceBounce(bool debug)
    {
        if (debug)
        {
            yield return new WaitForSeconds(0.5f);
        }

        ServiceSingleton<AudioManager>.I().PlaySequence3D(bompbompbomp, Player.instance.transform.position);

        // The house hook is found by name on every call, and the call throws if no such object
        // exists.
        Transform phHook = GameObject.Find("playerHouseHook").transform;
        for (int i = 0; i < bounceQ; i++)
        {
            phHook.ZKlocalScaleTo(houseSize2, bounceBounceBounceTime).setEaseType(ease).start();
            yield return new WaitForSeconds(bounceBounceBounceRate);
        }
    }

    /// <summary>
    /// Cuts the camera to punchCs, waits one second, tweens the house to houseSize over punchTime,
    /// spawns the big puffs, and cuts to punchCs2. Then it sets the upgraded outer walls and
    /// re-renders the house. With debug set, the walls are cleared again one second later.
    /// </summary>
    public IEnumerator ChangeHouse(bool debug = false)
    {
        Transform phHook = GameObject.Find("playerHouseHook").transform;
        CameraLerp.InstantSwitch(phHook, punchCs);

        yield return new WaitForSeconds(1f);

        phHook.ZKlocalScaleTo(houseSize, punchTime).setEaseType(ease).start();

        for (int i = 0; i < bigPuffs.Length; i++)
        {
            Instantiate(bigPuffs[i], phHook.position, Quaternion.identity);
        }

        ServiceSingleton<AudioManager>.I().PlaySequence(bomp2);

        CameraLerp.InstantSwitch(phHook, punchCs2);

        ManagerSingleton<WorldItemManager>.I().playerHouse.outerWalls_base = PlayerBuildingLibrary.Get().upgrade0_outerWalls;
        ManagerSingleton<WorldItemManager>.I().RenderPlayerHouse();

        yield return new WaitForSeconds(1f);

        if (debug)
        {
            ManagerSingleton<WorldItemManager>.I().playerHouse.outerWalls_base = null;
            ManagerSingleton<WorldItemManager>.I().RenderPlayerHouse();
        }
    }

    void MakeHammers()
    {
        // The hammers are parented to the hand bones so they follow the player's animations.
        hammer1 = Instantiate(hammer_left, PlayerCreator.worldInstance.GetBone("LeftHand"));
        hammer2 = Instantiate(hammer_right, PlayerCreator.worldInstance.GetBone("RightHand"));
    }
    [ContextMenu("Full Routine")]
    public void DebugInit()
    {
        // Runs the whole sequence through the town projects event chain.
        FindObjectOfType<EventChain_TownProjects>().HouseFixupDone();
    }
    [ContextMenu("Partial Routine")]
    public void DebugInit2()
    {
        FixupHouseCutscene thing = Instantiate(CutsceneLibrary.Get().fixupHousePlayerAnim).GetComponent<FixupHouseCutscene>();
        thing.StartCoroutine(thing.Goooo(true));
    }
    [ContextMenu("Just pop part")]
    public void DebugInit3()
    {
        FixupHouseCutscene thing = Instantiate(CutsceneLibrary.Get().fixupHousePlayerAnim).GetComponent<FixupHouseCutscene>();
        thing.StartCoroutine(thing.ChangeHouse());
    }
    [ContextMenu("Just bounce")]
    public void DebugInit4()
    {
        FixupHouseCutscene thing = Instantiate(CutsceneLibrary.Get().fixupHousePlayerAnim).GetComponent<FixupHouseCutscene>();
        thing.StartCoroutine(thing.BounceBounceBounce(true));
    }
}
