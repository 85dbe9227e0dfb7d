/*
 * Runs an endless coroutine that, during night hours, waits a random time on Timer and then plays
 * a short on/off sequence of the dark and meed objects. Each sequence ends as Awake left them,
 * with dark shown and meed hidden. The night check happens only at the top of each cycle, so a
 * wait or flicker already under way finishes even if night ends.
 */
using System.Collections;
using UnityEngine;

public class HalloweenWindowFlicker : MonoBehaviour
{
    Timer timer = new Timer();

    public GameObject dark;
    public GameObject meed;

    void Awake()
    {
        timer.StartTimer(Random.Range(0,120));
        dark.SetActive(true);
        meed.SetActive(false);
    }

    bool IsNight()
    {
        // Night wraps past the end of the tick range, so either condition counts: 1300 or 60 is
        // night, 600 is not.
        return GameManager.I().timeOfDayInTicks > 1284 || GameManager.I().timeOfDayInTicks < 120;
    }

    IEnumerator Start()
    {
        while (true)
        {
            if (!IsNight())
            {
                yield return null;
                continue;
            }
            // The integer overload excludes the upper bound, so the wait is 60 to 119 in whatever
            // unit Timer counts; this replaces the value started in Awake.
            timer.StartTimer(Random.Range(60, 120));

            while (!timer.IsFinished(false))
            {
                timer.OnTick();
                yield return null;
            }

            // The sequence waits 1.1 seconds of scaled game time in total, and shows meed only
            // during the 0.3 second step while dark is off.
            dark.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            dark.SetActive(false);
            yield return new WaitForSeconds(0.1f);
            dark.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            dark.SetActive(false);
            meed.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            dark.SetActive(true);
            meed.SetActive(false);
            dark.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            dark.SetActive(false);
            yield return new WaitForSeconds(0.1f);
            dark.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            
        }
    }


}
