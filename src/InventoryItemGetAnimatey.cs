/*
 * Plays a bounce on a mesh shown under this object, one item at a time. Each request waits in its
 * own coroutine until amAnimating is false and then starts AnimateItem. The bounce runs on a
 * separate animated instance, and its local transform is copied onto the displayed mesh every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class InventoryItemGetAnimatey : MonoBehaviour
{
    
    Transform animatedItem;
    MeshFilter meshFilter;
    
    private bool amAnimating;
    
    public void QueueAnimateItem(Mesh m, float speed = 1, AudioSequence plop = null)
    {
        StartCoroutine(QueueAnimateItemRoutine(m, speed, plop));
    }

    IEnumerator QueueAnimateItemRoutine(Mesh m, float speed, AudioSequence plop)
    {
        // AnimateItem sets amAnimating before its first yield, so the first waiter to start it
        // blocks the others.
        while (amAnimating)
        {
            yield return null;
        }
        
        StartCoroutine(AnimateItem(m, speed, plop));
    }
    
    Animation bouncer;
    IEnumerator AnimateItem(Mesh m, float speed, AudioSequence plop)
    {
        if (plop != null)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(plop);
        }
        
        amAnimating = true;

        if (meshFilter == null)
        {
            // The display object is made once; later requests only swap its mesh.
            meshFilter = HelperMonkey.MakeMesh_OldSwatch(m).GetComponent<MeshFilter>();
            meshFilter.transform.SetParent(transform, false);
            animatedItem = meshFilter.transform;
        }
        else
        {
            meshFilter.sharedMesh = m;
        }
        
        if (bouncer == null)
        {
            bouncer = Instantiate(OobletLibrary.Get().rootBouncer).GetComponent<Animation>();
        }
        // Clip 4 from the library is played on the bouncer at the requested speed, and the loop
        // copies the bouncer's local scale, rotation and position onto the item until the clip
        // stops.
        bouncer.clip = OobletLibrary.Get().clips[4];
        bouncer[bouncer.clip.name].speed = speed;
        bouncer.Play();

        while (bouncer.isPlaying)
        {
            animatedItem.localScale = bouncer.transform.localScale;
            animatedItem.localRotation = bouncer.transform.localRotation;
            animatedItem.localPosition = bouncer.transform.localPosition;
            yield return null;
        }
        
        amAnimating = false;
    }
}
