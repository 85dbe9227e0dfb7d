/*
 * Plays a drum or maraca sound in a loop: first after soundDelay seconds, then every soundInterval
 * seconds. For a drum, Awake also builds a drum mesh and attaches it to the spine bone of
 * PlayerCreator.worldInstance. OnDestroy removes that mesh and stops the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicalInstrument : MonoBehaviour
{
    public float soundInterval = 1.0f;
    public InstrumentType instrumentType;
    public enum InstrumentType
    {
        Drum,
        Maraca,
    }
    public float soundDelay;

    [Header("Instrument Specific")]
    public Mesh drumMesh;
    GameObject drum;

    NewNewTest stickBooper;

    void Awake()
    {
        stickBooper = GetComponent<NewNewTest>();
        if (instrumentType == InstrumentType.Drum)
        {
            Transform spine = PlayerCreator.worldInstance.GetBone("Spine");
            drum = HelperMonkey.MakeMesh_CustomMaterial(drumMesh, GraphicsLibrary.Get().biggerSwatch);
            // worldPositionStays is false, so the scale and position set below are relative to the
            // spine bone.
            drum.transform.SetParent(spine,false);
            drum.transform.localScale = Vector3.one * 50;
            drum.transform.localPosition = new Vector3(0, -0.17f, 0.49f);
        }
        StartCoroutine(BoopLoop());
    }

    IEnumerator BoopLoop()
    {
        yield return new WaitForSeconds(soundDelay);
        // Endless loop; it stops only when the object's coroutines stop, as in OnDestroy.
        for (; ; )
        {
            Boop();

            yield return new WaitForSeconds(soundInterval);
        }
    }

    private void Boop()
    {
        switch (instrumentType)
        {
            case InstrumentType.Drum:
                AudioLibrary.Get().drum.Play();
                break;
            case InstrumentType.Maraca:
                AudioLibrary.Get().maraca.Play();
                break;
        }
    }
    void OnDestroy()
    {
        if(drum != null)
        {
            Destroy(drum);
        }
        StopAllCoroutines();
    }
}
