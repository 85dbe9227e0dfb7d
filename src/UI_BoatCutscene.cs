/*
 * Plays a scripted boat intro. Play retargets the camera to the boat and starts PlayRoutine, which
 * steps through four camera settings, fog overrides and four groups of text. Each group fades in
 * line by line, advancing on confirm, a click or a timeout, and then its parent fades out. At the
 * end it triggers the scene's NewBoatCutscene jump and, five seconds later, closes the animated
 * logo and ends that cutscene.
 */
using Prime31.ZestKit;

using System.Collections;
using UnityEngine;

public class UI_BoatCutscene : UI_Panel
{
    public CanvasGroup text1;
    public CanvasGroup text2;
    public CameraSetting cs1;
    public CameraSetting cs2;
    public CameraSetting cs3;
    public CameraSetting cs4;
    public CanvasGroup confirmBtn;
    public TMPro.TMP_Text[] textA;
    public TMPro.TMP_Text[] textB;
    public TMPro.TMP_Text[] textC;
    public TMPro.TMP_Text[] textD;

    public const bool showIcon = false;

    private void Awake()
    {
        // Both title groups start invisible so nothing shows before Play fades them in.
        text1.alpha = 0;
        text2.alpha = 0;
    }

    public void Play(Transform boat)
    {
        CameraLerp.instance.ChangeTarget(boat);
        // cs1's camera animation stays off until the first text group has been shown and the
        // titles have faded.
        cs1.cameraAnimation.enabled = false;
        Cam(cs1);
        text1.alpha = 0;
        text2.alpha = 0;
        StartCoroutine(PlayRoutine());
    }

    private void Cam(CameraSetting cs)
    {
        CameraLerp.instance.SwitchState(cs);
        // Snaps rather than lerping, so each camera change is an instant cut.
        CameraLerp.instance.InstantSnapToState();
    }

    private IEnumerator PlayRoutine()
    {
        OutwardFog();
        yield return new WaitForSeconds(1.5f);

        text1.ZKalphaTo(1f, 0.5f).setEaseType(EaseType.Linear).start();

        yield return StartCoroutine(WaitForConfirmOrTimeOut());

        text2.ZKalphaTo(1f, 0.5f).setEaseType(EaseType.Linear).start();
        yield return StartCoroutine(WaitForConfirmOrTimeOut());

        yield return StartCoroutine(ShowTextGroups(textA));

        text1.ZKalphaTo(0, 0.5f).setEaseType(EaseType.Linear).start();
        text2.ZKalphaTo(0, 0.5f).setEaseType(EaseType.Linear).start();

        yield return new WaitForSeconds(.5f);

        cs1.cameraAnimation.enabled = true;

        yield return new WaitForSeconds(1.5f);

        yield return StartCoroutine(ShowTextGroups(textB));

        yield return new WaitForSeconds(1f);

        Cam(cs2);

        DownwardFog();

        yield return StartCoroutine(ShowTextGroups(textC));

        yield return new WaitForSeconds(1f);

        Cam(cs3);

        OutwardFog();

        yield return StartCoroutine(ShowTextGroups(textD));

        yield return new WaitForSeconds(1f);

        BadgetownFog();

        // FindObjectOfType returns null when the scene has no NewBoatCutscene, and this call would
        // then throw.
        FindObjectOfType<NewBoatCutscene>().Jump();

        Cam(cs4);

        yield return new WaitForSeconds(5f);

        UI_AnimatedLogo.CloseIfInstanced();

        FindObjectOfType<NewBoatCutscene>().End();
    }

    private void DownwardFog()
    {

        LightingSystem.instance.FogOverride(true, 0, 400);
    }

    private void OutwardFog()
    {
        LightingSystem.instance.FogOverride(true, -50, 500);
    }

    private void BadgetownFog()
    {
        LightingSystem.instance.FogOverride(true,   30, 500);
    }

    IEnumerator ShowTextGroups(TMPro.TMP_Text[] texts)
    {
        yield return new WaitForSeconds(2f);
        int i = 0;
        while(i < texts.Length)
        {
            // The fade-in runs beside the wait, so confirming early moves on before it finishes.
            StartCoroutine(FadeInText(texts[i]));

            // Every line but the last waits up to 2 s; the last waits up to 8 s.
            if(i != texts.Length-1)
            {
                yield return StartCoroutine(WaitForConfirmOrTimeOut());
            }
            else
            {
                yield return StartCoroutine(WaitForConfirmOrTimeOut(8));
            }

            i++;
        }

        // The CanvasGroup on the first text's parent is faded out as the group's container; an
        // empty array would throw at texts[0].
        texts[0].transform.parent.GetComponent<CanvasGroup>().ZKalphaTo(0, 0.5f).setEaseType(EaseType.Linear).start();

    }

    IEnumerator FadeInText(TMPro.TMP_Text text)
    {
        // Each text needs its own CanvasGroup, reset to 0 before fading to 1.
        CanvasGroup group = text.GetComponent<CanvasGroup>();
        group.alpha = 0;

        var tween = group.ZKalphaTo(1f, 0.5f);
        tween.setEaseType(EaseType.Linear);
        tween.start();

        while(tween.isRunning())
        {
            yield return null;
        }
    }

    IEnumerator WaitForConfirmOrTimeOut(float time = 2)
    {
        // Input is ignored for the first 0.1 s, and that pause counts toward the timeout since
        // startTime is taken before it.
        float startTime = Time.time;
        yield return new WaitForSeconds(0.1f);
        InputController input; Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        while(Time.time < startTime + time)
        {
            // Either the confirm button or a left click ends the wait early; the timeout uses
            // Time.time, so it does not advance while time scale is zero.
            if (input.ConfirmButton(controller) || input.LeftClickDown())
            {
                break;
            }
            yield return null;
        }
    }
}
