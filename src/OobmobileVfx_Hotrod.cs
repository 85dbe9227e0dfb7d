/*
 * Spawns short-lived fire effects at each spawn point of the Oobmobile on the same object, on
 * every horn toot and in every frame it accelerates. Flame starts a burst only when none is
 * running: five rounds 0.1 s apart, each placing a fresh fire copy with random yaw under every
 * spawn point and destroying it after 0.1 s. A new burst can start only after the coroutine clears
 * mIEFlame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OobmobileVfx_Hotrod : MonoBehaviour
{
    private Oobmobile mobile;
    public GameObject fireObj;
    public Transform[] spawnPoints;
    private float flameTime = .1f;
    private void Awake() {
        TryGetComponent(out mobile);
        mobile.OnHorn += Flame;
    }

    private void OnDestroy()
    {
        mobile.OnHorn -= Flame;
    }

    private void Update() {
        if(mobile.Accelerating)
        {
            Flame();
        }
    }

    private IEnumerator mIEFlame;
    private void Flame()
    {
        if(mIEFlame != null) return;
        mIEFlame = _FlameOn();
        StartCoroutine(mIEFlame);
    }

    private IEnumerator _FlameOn()
    {
        int xTimes = 5;
        while (xTimes > 0)
        {
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                var go = Instantiate(fireObj);
                var tr = go.transform;
                fireObj.SetActive(true);
                tr.parent = spawnPoints[i];
                tr.localPosition = Vector3.zero;
                tr.localRotation = Quaternion.Euler(0f,UnityEngine.Random.Range(0, 359),0f);
                Destroy(go, flameTime);
            }
            xTimes--;
            yield return new WaitForSeconds(flameTime);
        }
        mIEFlame = null;
    }

}
