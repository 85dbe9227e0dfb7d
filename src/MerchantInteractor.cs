/*
 * Interactable that opens the current scene's merchant when the configured NPC is present.
 * Otherwise it shows an info dialog saying they are not around. The opening coroutine switches the
 * game to the cutscene state and assigns the merchant the "merchantHook" stand point. After a
 * short wait, it either has the merchant say there is nothing to buy (when the scene merchant has
 * no items) or opens the seller panel. In the seller case it waits for the panel to close, then
 * returns the game to the normal state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;


public class MerchantInteractor : MonoBehaviour, IInteractable {
    public NPCName merchant = NPCName.meed;

    /// <summary>
    /// A GameManager flag can disable every merchant interaction.
    /// </summary>
    public bool CanBeInteractedWith() {
        return !ServiceSingleton<GameManager>.I().specialFeature_disableMerchants;
    }

    static TextObject youDontHaveAnything, notAround;

    /// <summary>
    /// Must run before any interaction, because both dialog texts live in these static fields.
    /// </summary>
    public static void LocalizeStrings() {
        youDontHaveAnything = TextObject.Create("miscDialogue/youDontHaveAnything", "You don't have anything I want to buy..", "merchant");
        notAround = TextObject.Create("miscDialogue/notAround", "I'm not around right now, come back later - {0}", "merchant");
    }

    public void DetermineAction(PlayerInteraction i) {
        if (i.btnPress == 0) {
            i.completeAction += this.OpenMerchantPanel;
        }
    }

    public void OpenMerchantPanel(PlayerInteraction i) {
        // Presence means NPCController.Get finds a controller for this merchant.
        NPCController npc = NPCController.Get(merchant);
        if(npc != null) {
            StartCoroutine(OpenMerchantPanel());
            return;
        }
        string npcName = StaticNPCData.Get(merchant).npcName_obj;
        // The NPC's name fills the {0} slot of the not-around text.
        string text = notAround.ToString(npcName);
        ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(text, true, 700);
    }
    public string[] FetchHeaders() {
        return new string[] { };
    }

    public IEnumerator OpenMerchantPanel() {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

        Transform hook = HelperMonkey.I().FindTransform("merchantHook");

        NPCController npc = NPCController.Get(merchant);

        Standpoint(merchant, "merchantHook");

        yield return new WaitForSeconds(0.25f);
        // The current scene's merchant is looked up here, and again in the panel branch below.
        if (SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).merchant.GetItems().Count < 1) {
            DialogueHandler.I().JustSpeak_String(merchant, youDontHaveAnything.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        } else {
            ManagerSingleton<UIManager>.I().GetPanel<UI_Seller>().Init(SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).merchant);
            
            // Polls once per frame until the seller panel's static instance is cleared.
            while (UI_Seller.instance != null) {
                yield return null;
            }
            ServiceSingleton<GameManager>.I().GoToNormalState();
        }
    }

    /// <summary>
    /// Looks up the named stand point in the current scene and stores it on the NPC's status.
    /// </summary>
    public void Standpoint(NPCName npc, string hk) {
        SceneInfo.StandPoint sp = SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).GetStandPoint(hk);
        NPCStatus stat = NPCStatus.Get(npc);
        stat.standPoint = sp;
    }
}
