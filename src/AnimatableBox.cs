/*
 * Plays a delivery-box cutscene: the box drops into place with a prefab's simplified model scaled
 * to fit inside, optionally waits for the player to acknowledge, and then swings its six faces
 * open. GoRout is the entry coroutine and calls RenderPrefabInside and OpenFlaps in that order.
 * RenderPrefabInside stores the spawned model in obj and its merged bounds in size.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class AnimatableBox : MonoBehaviour
{
    public Transform face1;
    public Transform face2;
    public Transform face3;
    public Transform face4;
    public Transform face5;
    public Transform face6;
    public EaseType et;
    public EaseType et2;
    public float[] times;
    public CameraSetting cs;
    public GameObject dust;
    public GameObject[] openSparkles;

    public AudioSequence boxLand;

    public const float additionalDel = 0.7f;

    public AudioSequence boxOpen;

    public IEnumerator GoRout(GameObject prefabInside, bool requirePlayerAcknowledge)
    {
        // Only the normal state is switched to cutscene, so a box opened during any other state
        // leaves that state unchanged.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

        CameraLerp.InstantSwitch(HelperMonkey.CopyTransform(transform, true, true, true), cs, true);

        ServiceSingleton<AudioManager>.I().PlaySequence(boxLand);

        RenderPrefabInside(prefabInside);

        Instantiate(dust, transform.position, Quaternion.identity);
        // The box is raised 3 units and tweened back down over 0.3 s, so it appears to fall onto
        // the spot where the dust spawned.
        transform.position += Vector3.up * 3;
        transform.ZKpositionTo(transform.position - Vector3.up * 3, 0.3f).setEaseType(et2).start();

        if (requirePlayerAcknowledge)
        {
            yield return new WaitForSeconds(0.5f);

            ManagerSingleton<UIManager>.I().GetPanel<UI_GenericPlayerAcknowledge>(null, 0, 112);

            // Waits frame by frame until the acknowledge panel clears its static instance.
            while (UI_GenericPlayerAcknowledge.instance != null)
            {
                yield return null;
            }
        }

        OpenFlaps();

        // Holds the coroutine for 3 s so that callers yielding on it wait out the flap tweens,
        // whose delays reach 1.2 s.
        yield return new WaitForSeconds(3f);
    }

    void OpenFlaps()
    {
        for (int a = 0; a < openSparkles.Length; a++)
        {
            Instantiate(openSparkles[a], base.transform.position, openSparkles[a].transform.rotation);
        }

        ServiceSingleton<AudioManager>.I().PlaySequence(boxOpen);
        CameraLerp.instance.Zoom(-3f, true);

        // Each face turns 88 degrees about its own axis, with delays stepping from 0.7 s to 1.2 s;
        // times must hold at least six durations, indexed by face number minus one.
        face5.ZKlocalEulersTo(new Vector3(-88, 0, 0), times[4]).setDelay(additionalDel).setEaseType(et).start();

        face6.ZKlocalEulersTo(new Vector3(88, 0, 0), times[5]).setDelay(0.8f).setEaseType(et).start();

        face1.ZKlocalEulersTo(new Vector3(-88, 0, 0), times[0]).setDelay(0.9f).setEaseType(et).start();

        face2.ZKlocalEulersTo(new Vector3(0, 0, 88), times[1]).setDelay(1f).setEaseType(et).start();

        face3.ZKlocalEulersTo(new Vector3(88, 0, 0), times[2]).setDelay(1.1f).setEaseType(et).start();

        face4.ZKlocalEulersTo(new Vector3(0, 0, -88), times[3]).setDelay(1.2f).setEaseType(et).start();
    }

    public Vector3 maxDims;

    public Mesh msh;

    public GameObject obj;

    public void RenderPrefabInside(GameObject prefab)
    {
        obj = Instantiate(prefab);
        obj = Oobmobile_SimplifyInstanceForSimpleRender(obj);
        obj.transform.position = transform.position;
        size = CalculateMergedBounds(obj);

        float dimensionsX = size.extents.x;
        float dimensionsY = size.extents.y;
        float dimensionsZ = size.extents.z;

        // Extents are half sizes, so maxDims act as half dimensions: extents (1, 2, 0.5) against
        // maxDims (1, 1, 1) give ratios 1, 0.5 and 2.
        float scaleX = maxDims.x / dimensionsX;
        float scaleY = maxDims.y / dimensionsY;
        float scaleZ = maxDims.z / dimensionsZ;

        float minScaleThing = HelperMonkey.SmallestNumber(new float[] { scaleX, scaleY, scaleZ }, true);

        // The chosen ratio is cut by 0.98 to leave a small margin, so 0.5 becomes 0.49.
        obj.transform.localScale = Vector3.one * minScaleThing * 0.98f;

        // Assigning parent keeps the world scale, so the fit computed above survives parenting.
        obj.transform.parent = transform;
    }

    public static GameObject Oobmobile_SimplifyInstanceForSimpleRender(GameObject obj)
    {
        return OobletAccessory.Oobmobile_SimplifyInstanceForSimpleRender(obj);
    }


    public Bounds size;

    static Bounds CalculateMergedBounds(GameObject obj)
    {
        return HelperMonkey.CalculateMergedBounds(obj);
    }
}
