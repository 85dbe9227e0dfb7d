/*
 * At start, removes this prop unless its day matches the islands quest's manual number modulo 3; a
 * day of 0 or less keeps the prop always.
 */
using UnityEngine;

public class MiniOobletIslandProp : MonoBehaviour
{
    public int day = -1;
    const int MAX_MOD = 3;

    void Start()
    {
        if (day <= 0) return;
        if (EventChain_OobletIslands.instance == null) return;
        var questIns = EventChain_OobletIslands.GetQuestInstance();
        int val = -1;
        if (questIns != null)
            val = questIns.subquestStatuses[0].manualNum;
        // manualNum 7 gives 7 % 3 = 1, so only day 1 stays; with no quest the value -1 % 3 is -1,
        // and the prop is removed.
        if (val % MAX_MOD != day)
            Destroy(gameObject);
    }

}
