/*
 * Runs coroutines on their own throwaway GameObjects so callers can poll a done flag for each one.
 * Init only creates the helper, and Go (or InitArr with andStartNow) starts it. HandleRoutine then
 * sets done and destroys the object once the wrapped routine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LaundryBear;

public class CoroutineHelper : MonoBehaviour
{
    public static bool HelpersDone(CoroutineHelper[] helpers)
    {
        for(int i=0; i<helpers.Length; i++) {
            // Null entries are skipped, and a destroyed helper compares equal to null in Unity, so
            // an empty array or already-finished helpers count as done.
            if(helpers[i] == null) {
                continue;
            }

            if(!helpers[i].done) {
                return false;
            }
        }
        return true;
    }

    public bool done = false;

    IEnumerator routine;

    public string note;

    IEnumerator HandleRoutine()
    {
        yield return StartCoroutine(routine);
        done = true;
        Destroy(gameObject);
    }

    public static CoroutineHelper Init(IEnumerator ro) {
        CoroutineHelper c = (new GameObject("CoroutineHelper")).AddComponent<CoroutineHelper>();
        c.routine = ro;
        c.note = ro.ToString();
        return c;
    }

    public static CoroutineHelper[] InitArr(IEnumerator[] ro, bool andStartNow=false) {
        CoroutineHelper[] arr = new CoroutineHelper[ro.Length]; 
        for(int i=0; i<arr.Length; i++) {
            arr[i] = Init(ro[i]);
            if(andStartNow) {
                arr[i].Go();
            }
        }
        return arr;
    }

    public void Go() {
        StartCoroutine(HandleRoutine());
    }

    internal static bool HelpersDoneOrTimedOut(CoroutineHelper[] helpers, HotAirBalloonCaller.Timeout timeOutObject, int timeOutSeconds, bool cancelIfTimedOut)
    {
        if(HelpersDone(helpers)) {
            return true;
        }

        // Returns true both on completion and on timeout, so the caller cannot tell which
        // happened; stopped helpers keep done false and keep their GameObjects.
        if(timeOutObject.TimedOut(timeOutSeconds, null)) {
            if(cancelIfTimedOut) {
                for(int i=0; i<helpers.Length; i++) {
                    if(helpers[i] == null) {
                        continue;
                    }

                    if(helpers[i].gameObject == null) {
                        continue;
                    }

                    helpers[i].StopAllCoroutines();
                }
            }
            
            return true;
        }
        return false;
    }
}
