/*
 * Fires an animator trigger and plays an audio sequence matched to a ticket count, then returns
 * the animator to idle after three unscaled seconds. Play is a coroutine, so the caller must start
 * it.
 */
using System.Collections;
using UnityEngine;

public class ArcadeTicketFeed : MonoBehaviour
{
    [SerializeField] private AudioSequence soundTicketNone;
    [SerializeField] private AudioSequence soundTicketSingle;
    [SerializeField] private AudioSequence soundTicketFew;
    [SerializeField] private AudioSequence soundTicketLots;

    private Animator mAnim;

    private void Awake()
    {
        // Requires an Animator on the same GameObject; Play uses it without a null check.
        mAnim = GetComponent<Animator>();
    }

    public IEnumerator Play(int tickets)
    {
        // For example, 30 tickets takes this branch, while both 25 and 2 fall to "few".
        if (tickets > 25)
        {
            mAnim.SetTrigger("lots");
            ServiceSingleton<AudioManager>.I().PlaySequence(soundTicketLots);
        }
        else if (tickets > 1)
        {
            mAnim.SetTrigger("few");
            ServiceSingleton<AudioManager>.I().PlaySequence(soundTicketFew);
        }
        else if (tickets == 1)
        {
            mAnim.SetTrigger("single");
            ServiceSingleton<AudioManager>.I().PlaySequence(soundTicketSingle);
        }
        else
        {
            // Zero and negative counts both land here.
            mAnim.SetTrigger("none");
            ServiceSingleton<AudioManager>.I().PlaySequence(soundTicketNone);
        }

        // Realtime wait, so idle still fires when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(3f);
        mAnim.SetTrigger("idle");
    }
}
