/*
 * Shakes a placed item at random intervals until the player stops it. Awake arms a timer, and
 * Update polls it only while the item is still. When the timer finishes, a coroutine sets
 * isShaking and then loops until it is stopped. Interaction is offered only during that loop.
 * OnToggle stops the coroutine, clears the flag, plays the stop sound and rearms the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaceableHauntedFurniture : MonoBehaviour, IPlaceableItemToggle
{
   

    [ContextMenu("Test Shake")]
    void TestShake()
    {
        StartShake();
    }
    [SerializeField] private CustomShake[] shakers;
    [SerializeField] private float shakeAmt = 1;
    [SerializeField] private AudioSequence shakingAudioSequence;
    [SerializeField] private AudioSequence shakingStopAudioSequence;

    Timer shakeTimer = new Timer();
    private void Awake()
    {
        // The int overload of Random.Range excludes its maximum, so the first wait is 0 to 299 in
        // the timer's units.
        shakeTimer.StartTimer(Random.Range(0, 300));
    }
    public bool CanBeInteractedWith()
    {
        return isShaking;
    }
    public string ActionName(bool isActive)
    {
        return "Stop that";
    }
    public void OnToggle(bool isActive)
    {
        StopShaking();
    }
    
    bool isShaking = false;
    // Update is called once per frame
    void Update()
    {
        // Returning early while shaking means the timer is never checked mid-shake, so Update
        // cannot start a second loop.
        if(isShaking)
        {
            return;
        }
        
        if(shakeTimer.IsFinished(true))
        {
            StartShake();
        }
    }


    IEnumerator mIEShake;

    void StartShake()
    {
        mIEShake = Shake();       
        StartCoroutine(mIEShake);
    }
    
    IEnumerator Shake()
    {
        if(isShaking)
        {
            // A call that arrives while already shaking ends here instead of running a parallel
            // loop.
            yield break; ;
        }
        isShaking = true;
        while(true)
        {
            for (int i = 0; i < shakers.Length; i++)
            {
                shakers[i].MaintainShake(shakeAmt);
            }

            ServiceSingleton<AudioManager>.I().PlaySequence3D(shakingAudioSequence, transform.position);
            // Shakers and sound are retriggered every 0.3 seconds, so each MaintainShake call only
            // needs to cover that gap.
            yield return new WaitForSeconds(0.3f);
        }
       
    }

    void StopShaking()
    {
        if(mIEShake != null)
        {
            StopCoroutine(mIEShake);
        }


        mIEShake = null;
        isShaking = false;
        // After the player stops the shaking, the timer is rearmed for 120 to 299, so the quiet
        // period is never shorter than 120.
        shakeTimer.StartTimer(Random.Range(120, 300));
        ServiceSingleton<AudioManager>.I().PlaySequence3D(shakingStopAudioSequence, transform.position);
    }
}
