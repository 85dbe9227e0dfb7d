/*
 * Destroys its GameObject two seconds after the GameManager reports a normal state, checking again
 * each frame until it does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleSeedDestroyer : MonoBehaviour
{
    public void BattleSeedDestroy()
    {
        StartCoroutine(BattleSeedDestroy_R());
    }

    IEnumerator BattleSeedDestroy_R()
    {
        while(!ServiceSingleton<GameManager>.I().InNormalState())
        {
            yield return null;
        }
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
