/*
 * Fires the bridge animator's idle and then extend triggers when the scene-load hook runs, and
 * plays the extend sound as a 2D clip three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DrigibleBridge : MonoBehaviour
{
    [SerializeField] AudioProperties extendSound;
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }
    public void OnEndLoadScene_Balloon()
    {
        StartCoroutine(Animate());
    }
    IEnumerator Animate()
    {
        animator.SetTrigger("idle");
        animator.SetTrigger("extend");
        // Waits 2.67 + 0.33 = 3 seconds before playing the extend sound.
        yield return new WaitForSeconds((2.67f) + 0.33f);
        ServiceSingleton<AudioManager>.I().Play2D(extendSound, 1, 1);
    }
}
