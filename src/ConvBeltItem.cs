/*
 * Carries a mesh along a conveyor belt's chain of positions, then either destroys it at the end or
 * hands it over to physics. The static Go builds the mesh, scales it and parents it under a shared
 * holder. The instance Go then creates a separate "pather" transform and starts a coroutine that
 * tweens the pather linearly, one segment at a time. Each frame, Update copies the pather's pose
 * onto the item until the item becomes physical. The belt's numberOfPhysicals counter is shared by
 * all its items: it is raised when an item turns physical and lowered when a physical item removes
 * itself at the cap.
 */
using Prime31.ZestKit;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;


public class ConvBeltItem : MonoBehaviour {

    ConvBelt src;
    int index;
    Transform pather;

    static Transform holderForAll;
    public bool physFollow;
    public bool beltItem;

    Rigidbody rb;

    IEnumerator Go_Routine() {

        // A belt with n positions has n-1 segments. index records the current segment so that
        // Update can compare it with physicsPoint.
        for (int i = 0; i < src.beltPositions.Length - 1; i++) {
            index = i;
            yield return StartCoroutine(Go_Segment(i));
        }
        // An item that has turned physical is left alive when the route ends. Only items still
        // following the pather are destroyed here.
        if (physFollow == false) {
            EndMe();
        }

    }
    IEnumerator Go_Segment(int i) {
        Vector3 posA = src.beltPositions[i].position;
        Vector3 posB = src.beltPositions[i + 1].position;

        // Resetting the pather to the segment start and aiming it at the end gives it the travel
        // heading, which Update copies onto the item.
        pather.position = posA;
        pather.LookAt(posB);

        // Duration is distance divided by speed. For example, 4 units at speed 2 gives 2 seconds,
        // which also matches the wait below.
        float time = (Vector3.Distance(posA, posB)) * (1f / src.speed);


        var autoTween = pather.ZKpositionTo(posB, time).setEaseType(EaseType.Linear);
        autoTween.start();

        yield return new WaitForSeconds(time);

        autoTween.stop(true);

    }

    static GameObject poofPrefab_shake;
    static GameObject poofPrefab_noShake;
    /// <summary>
    /// Picks the MakeMesh overload according to whether a texture was supplied. src must be set
    /// before the instance Go, which reads beltPositions.
    /// </summary>
    public static void Go(ConvBelt src, Mesh msh, float scale, Texture2D textureIfApplicable) {


        GameObject m = (textureIfApplicable == null) ?
            HelperMonkey.MakeMesh(msh, null) :
            HelperMonkey.MakeMesh(msh, textureIfApplicable, null);

        ConvBeltItem conv = m.AddComponent<ConvBeltItem>();

        conv.transform.parent = ConvBeltItem.Holder();
        conv.transform.localScale = Vector3.one*scale;

        conv.src = src;

        conv.Go();




    }
    /// <summary>
    /// Lazily creates one parent object shared by every item and pather. It is created again if
    /// that object has been destroyed.
    /// </summary>
    public static Transform Holder() {
        if (holderForAll == null) {
            holderForAll = new GameObject("holderForBeltItems").transform;
        }
        return holderForAll;
    }
    public void Go() {

        pather = new GameObject("pather").transform;
        pather.parent = ConvBeltItem.Holder();
        pather.position = src.beltPositions[0].position;

        transform.position = src.beltPositions[0].position;

        StartCoroutine(Go_Routine());


        beltItem = true;

    }
    private void Update() {
        if (!beltItem) {
            return;
        }
        if (ended) {
            return;
        }

        // Once the belt counts 70 or more physical items, each physical item that updates lowers
        // the count and removes itself.
        if (src.numberOfPhysicals >= 70 && physFollow) {
            src.numberOfPhysicals--;
            EndMe();
        }

        if (physFollow) {
            return;
        }

        if (pather == null) {
            return;
        }

        transform.position = pather.position;
        // Local rotation can be copied directly because the item and the pather share the same
        // parent holder.
        transform.localRotation = pather.localRotation;

        if (src.allNewItemsUsePhysics) {
            if (index >= src.physicsPoint) {
                BecomePhys();
            }
        }
    }
    bool ended;
    /// <summary>
    /// Setting ended stops Update from acting again before Unity actually removes the objects.
    /// </summary>
    void EndMe() {
        Destroy(pather.gameObject);
        Destroy(gameObject);
        ended = true;
    }
    public void BecomePhys() {
        physFollow = true;
        var rb = gameObject.AddComponent<Rigidbody>();
        gameObject.AddComponent<BoxCollider>();
        rb.useGravity = true;
        rb.mass = 1;

        // A small random jitter is added to the forward direction and the sum is normalised, so
        // the impulse always has a magnitude of 30.
        Vector3 ff = new Vector3(UnityEngine.Random.Range(0.05f, -0.05f),
                                 UnityEngine.Random.Range(0, 0.1f),
                                 UnityEngine.Random.Range(0.05f, -0.05f));

        ff += transform.forward;
        rb.AddForce(ff.normalized * 30, ForceMode.Impulse);

        src.numberOfPhysicals++;
    }

    /// <summary>
    /// Uses prefabs[0] when the game is not in its normal state and prefabs[1] otherwise. Each
    /// choice is cached in its own static field.
    /// </summary>
    public static GameObject PoofPrefab() {
        if (ServiceSingleton<GameManager>.I().InNormalState() == false) {
            if (poofPrefab_shake == null) {
                poofPrefab_shake = EventLibrary.Get().factoryEvent.prefabs[0];
            }
            return poofPrefab_shake;
        }
        else {
            if (poofPrefab_noShake == null) {
                poofPrefab_noShake = EventLibrary.Get().factoryEvent.prefabs[1];
            }
            return poofPrefab_noShake;
        }
    }

    private void OnCollisionEnter(Collision collision) {

        // Only impacts with a relative speed of 10 or more produce the effect and sound. The sound
        // also needs a belt reference.
        if (collision.relativeVelocity.magnitude >= 10) {
            Instantiate(PoofPrefab(), transform.position, Quaternion.identity);
            if (src != null) {
                ServiceSingleton<AudioManager>.I().PlaySequence3D(src.audioHit, transform.position);
            }
        }
    }
}
