/*
 * A headset that can be used only when EventChain_BungleHQ allows battling the server. Using it
 * switches to the cutscene state, fades to black, starts a TV-style fade back in, and opens the
 * security server intro panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadsetInteractable : MonoBehaviour, IInteractable
{
    public bool CanBeInteractedWith()
    {
        return EventChain_BungleHQ.CanBattleServer();
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button index 0 registers the action; UseHeadset runs when the interaction
        // completes.
        if(i.btnPress == 0)
        { 
            i.completeAction += UseHeadset;
        }
    }

    public void UseHeadset(PlayerInteraction i)
    {
        StartCoroutine(FadeToTerminal());
    }

    IEnumerator FadeToTerminal()
    {
        GameManager.I().TransitionState(GameManager.GameState.cutscene);

        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(1.0f, 0));

        // This fade is not awaited: it runs while the panel opens 0.4 unscaled seconds later.
        StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(1.5f, 0.5f, FadeInFadeOut.fademode.tv));

        yield return new WaitForSecondsRealtime(0.4f);

        UI_SecurityServer ui_SecurityServer = UIManager.I().GetPanel<UI_SecurityServer>();
        ui_SecurityServer.Init(UI_SecurityServer.DisplayTypes.intro, 1.5f);
    }
}
