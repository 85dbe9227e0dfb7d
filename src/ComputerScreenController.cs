/*
 * Runs the computer's power-on. It plays the start audio, shows the boot text after half a second,
 * shows the home background five seconds later, then fires the "Startup" animation trigger and
 * ticks a two-second timer. ForceHomeScreen skips straight to the idle home screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ComputerScreenController : MonoBehaviour
{
    private Timer timer = new Timer();

    public GameObject bootupTextSequence;
    public GameObject homeBackground;
    public AudioSequence computerStartSequence;
    public Animator startScreenAnim;

    public void Start()
    {
        // From the sawOobnetPetition state onward, the boot is skipped and the home screen shows at
        // once.
        if (EventChain_Oobnet.GetES() >= EventChain_Oobnet.EventState.sawOobnetPetition) ForceHomeScreen();
    }

    [ContextMenu("DebugStartUp")]
    public void StartBootupScreen()
    {
        StartCoroutine(BootUpRoutine());
    }

    public IEnumerator BootUpRoutine()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(computerStartSequence);

        // These waits use scaled time, unlike the realtime waits in the boot text itself.
        yield return new WaitForSeconds(0.5f);

        bootupTextSequence.SetActive(true);

        yield return new WaitForSeconds(5f);

        homeBackground.SetActive(true);

        yield return new WaitForSeconds(0.4f);

        startScreenAnim.SetTrigger("Startup");

        timer.StartTimer(2f, false);

        // The timer is ticked by hand once per frame until it reports finished. Nothing follows
        // the loop, so the coroutine then simply ends.
        while (!timer.IsFinished(false))
        {
            timer.OnTick();
            yield return null;
        }
    }

    public void ForceHomeScreen()
    {
        homeBackground.SetActive(true);
        startScreenAnim.SetTrigger("Idle");
    }
}
