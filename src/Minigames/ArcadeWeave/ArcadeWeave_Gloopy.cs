/*
 * Animates a springy creature that rises and falls on a repeating cycle. Its body follows an
 * animation curve, and copies of a leg object are stacked below it as it goes up and removed as it
 * comes down. One coroutine, started in Awake, runs the whole cycle. Each cycle rises over
 * animTime seconds, then pauses for waitTime. A random start delay of up to three seconds keeps
 * several creatures from moving in sync.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeWeave
{


  public class ArcadeWeave_Gloopy : MonoBehaviour
  {
    [SerializeField] private float heightFactor = 3;
    [SerializeField] private float heightFactorMax = 6;
    [SerializeField] private float animTime = 1;
    [SerializeField] private float waitTime = 1;
    [SerializeField] private float legOffset = 0.5f;
    [SerializeField] private GameObject bodyObj = default;
    [SerializeField] private GameObject legObj = default;
    [SerializeField] private AnimationCurve animCurve = default;
    [SerializeField] private AudioSequence upSound = default;
    private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
    private WaitForSeconds mWaitSecs = null;
    private List<GameObject> legs = new List<GameObject>();

    private void Awake()
    {
      // Built here, after serialization has supplied waitTime, and reused every cycle.
      mWaitSecs = new WaitForSeconds(waitTime);
      StartCoroutine(_Animate());
    }

    private System.Collections.IEnumerator _Animate()
    {
      float bodyStartY = bodyObj.transform.localPosition.y;
      yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 3f));

      while (true)
      {
        float p = 0;
        float startTime = Time.time;
        // lastH is the height of the newest leg. It starts half a leg-step below the template leg,
        // so the first copy is placed once the body clears that mark.
        float lastH = legObj.transform.localPosition.y - (legOffset / 2);
        ServiceSingleton<AudioManager>.I().PlaySequence3D(upSound, transform.position);
        while (p < 1)
        {
          // p is the fraction of animTime that has passed. With animTime 1 and 0.25 s elapsed, p
          // is 0.25. The loop ends on the first frame where p reaches 1.
          float remaining = animTime - (Time.time - startTime);
          p = (animTime - remaining) / animTime;
          float curveP = animCurve.Evaluate(p) * heightFactor;
          Vector3 bodyPos = bodyObj.transform.localPosition;
          bodyPos.y = bodyStartY + curveP;
          bodyObj.transform.localPosition = bodyPos;
          // Rising: each time the body climbs more than legOffset above the last leg, a copy of
          // the template leg is placed at the body's local height under the template's parent.
          if ((bodyPos.y - lastH) > legOffset)
          {
            GameObject newLeg = Instantiate(legObj);
            newLeg.transform.parent = legObj.transform.parent;
            newLeg.transform.localPosition = bodyPos;
            legs.Add(newLeg);
            lastH = bodyPos.y;
          }
          else if ((lastH - bodyPos.y) > legOffset)
          {
            GameObject top = HelperMonkey.SafeFetch_List<GameObject>(legs.Count - 1, legs);
            if (top != null)
            {
              Destroy(top);
              legs.Remove(top);
            }
            lastH = bodyPos.y + (legOffset / 2);
          }
          yield return mWait;
        }

        // At the end of the cycle, one more top leg is removed before the pause.
        GameObject top2 = HelperMonkey.SafeFetch_List<GameObject>(legs.Count - 1, legs);
        if (top2 != null)
        {
          Destroy(top2);
          legs.Remove(top2);
        }

        yield return mWaitSecs;
      }
    }
  }


}
