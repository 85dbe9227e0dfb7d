/*
 * Opens and closes a door by tweening either its local Y rotation or its local position, driven by
 * a deadline and two occupancy flags. Open extends the deadline. Update recomputes the wanted
 * state every frame, and on each change it starts a coroutine. That coroutine waits for any
 * running animation, plays a door sound in 3D and then runs the tween. The animating flag lines
 * these coroutines up, so a close requested mid-open plays after the open finishes.
 */
using UnityEngine;
using UnityEngine.AI;
using Prime31.ZestKit;
using System.Collections;

public class Door : MonoBehaviour
{
    public enum Mode { rotateOpen, slideOpen }
    public Mode mode;

    public bool animating;
    public AudioSequence doorOpenOverrideSequence;
    public AudioSequence doorCloseOverrideSequence;
    public float targetEuler;
    public Vector3 offset_forSlide;
    Vector3 startPosition_forSlide;

    float openUntil;
    public bool isOpen;
    public bool npcIsUsing;
    [System.NonSerialized] public bool playerIsBehindDoor;
    public NavMeshObstacle obstacle;

    /// <summary>
    /// Open only pushes the deadline later. Open(4) at time 10 sets it to 14, and a later Open(1)
    /// at time 11 leaves it at 14 rather than 12.
    /// </summary>
    public void Open(float until = 4f)
    {
        float before = openUntil;
        openUntil = Time.time + until;
        if (before > openUntil)
        {
            openUntil = before;
        }
    }

    void Update()
    {
        // Any one of these conditions keeps the door open: a future deadline, an NPC using it, or
        // the player flagged behind it.
        bool b = Time.time < openUntil || npcIsUsing || playerIsBehindDoor;

        if (b != isOpen)
        {
            isOpen = b;
            // In rotate mode the door tweens to targetEuler when opening and to 0 when closing.
            StartCoroutine(TryToOpen(isOpen ? targetEuler : 0f, isOpen));
        }
    }

    void Awake()
    {
        obstacle = GetComponent<NavMeshObstacle>();
        // Captured once, so every slide measures its offset from the door's original local
        // position.
        startPosition_forSlide = transform.localPosition;
        if (obstacle != null)
        {
            obstacle.enabled = true;
        }
    }

    IEnumerator TryToOpen(float rotation, bool closingDoor = false)
    {
        while (animating)
        {
            yield return null;
        }

        AudioSequence seq = AudioLibrary.Get().doorOpen;
        if (doorOpenOverrideSequence != null && closingDoor)
        {
            seq = doorOpenOverrideSequence;
        }

        if (doorCloseOverrideSequence != null && !closingDoor)
        {
            seq = doorCloseOverrideSequence;
        }

        ServiceSingleton<AudioManager>.I().PlaySequence3D(seq, transform.position);


        animating = true;
        // OpenDoor reads isOpen when the tween actually starts, after any waiting above, so a
        // slide goes to whatever state is current at that moment.
        var tween = OpenDoor(rotation);
        while (tween.isRunning())
        {
            yield return null;
        }
        animating = false;
    }

    ITween<Vector3> OpenDoor(float rotation)
    {
        ITween<Vector3> tween = null;

        if (mode == Mode.rotateOpen)
        {
            // Rotation takes 0.25 seconds, while the slide below takes 0.5 seconds.
            tween = transform.ZKlocalEulersTo(new Vector3(0, rotation, 0), 0.25f).setEaseType(GraphicsLibrary.Get().doorEase);
        }
        else
        {
            // Slide mode ignores rotation and tweens to the offset position when open, or back to
            // startPosition_forSlide (captured in Awake) when closed.
            tween = transform.ZKlocalPositionTo(isOpen ? startPosition_forSlide + offset_forSlide : startPosition_forSlide, 0.5f).setEaseType(GraphicsLibrary.Get().doorSlideEase);
        }
        tween.start();

        return tween;
    }
}
