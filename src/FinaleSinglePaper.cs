/*
 * Swaps a newspaper for a balloon and moves the balloon vertically over fallTime seconds of
 * unscaled time, then swaps back. The offset is Lerp(fallHeight, 0, curve(t/fallTime)), so a curve
 * value of 0 keeps the balloon fallHeight above its start and a value of 1 puts it at the start.
 * With the default flat curve the balloon stays at fallHeight the whole time. Because it uses
 * unscaled time, the motion continues even with Time.timeScale at 0.
 */
using UnityEngine;
using System.Collections;

public class FinaleSinglePaper : MonoBehaviour
{
    public float fallHeight;
    public GameObject newspaper;
    public GameObject balloon;
    public AnimationCurve fallSpeedCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

    public void StartFall(float fallTime)
    {
        newspaper.SetActive(false);
        balloon.SetActive(true);
        StartCoroutine(MoveBalloonDown(fallTime));
    }

    IEnumerator MoveBalloonDown(float fallTime)
    {
        Vector3 startPos = balloon.transform.localPosition;
        float timer = 0;

        while (timer < fallTime)
        {
            timer += Time.unscaledDeltaTime;
            balloon.transform.localPosition = new Vector3(startPos.x, startPos.y + Mathf.Lerp(fallHeight, 0f, fallSpeedCurve.Evaluate(timer / fallTime)), startPos.z);
            yield return null;
        }
        newspaper.SetActive(true);
        balloon.SetActive(false);
    }
}
