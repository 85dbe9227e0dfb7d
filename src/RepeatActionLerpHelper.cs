/*
 * Moves timesTapped_lerp toward timesTapped by at most two units per second of scaled time.
 */
using UnityEngine;

public class RepeatActionLerpHelper
{
    public static void Lerp(IRepeatActionHelper i)
    {
        i.timesTapped_lerp = Mathf.MoveTowards(i.timesTapped_lerp, (float)i.timesTapped, Time.deltaTime * 2);
    }
}
