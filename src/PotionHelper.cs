/*
 * Runs the flow for using a size-changing potion on an ooblet that follows the player. UsePotion_S
 * creates one PotionHelper component on first use and hands the potion to UsePotion, which checks
 * for followers, stores the potion and opens an ooblet picker. The picker's callback rejects an
 * ooblet already at the size limit, stores the choice and asks for confirmation. ConfirmPotion
 * then changes embiggened_state, consumes one potion and starts the cutscene coroutines.
 * LocalizeStrings has to run before any of this, because the TextObject fields stay null until
 * then.
 */
using System.Collections;
using UnityEngine;

public class PotionHelper : MonoBehaviour
{
    /// <summary>
    /// The chosen potion and ooblet are kept in static fields because each arrives in a separate UI
    /// callback; starting a second use before confirming overwrites them.
    /// </summary>
    private static InventoryCell potionBeingUsed;
    private static OobletStats oobletChosen;
    private static PotionHelper instance;
    private static TextObject noOobletsError;
    private static TextObject usePotionHeader;
    private static TextObject oobletCantEmbiggen;
    private static TextObject oobletCantEnsmallen;
    private static TextObject areYouSure;

    public static void UsePotion_S(InventoryCell potion)
    {
        // Created on first call and reused after that, so only the first call builds the
        // GameObject.
        if (instance == null) 
            instance = new GameObject("PotionHelper").AddComponent<PotionHelper>();
        instance.UsePotion(potion);
    }

    public static void LocalizeStrings()
	{
		noOobletsError = TextObject.QuickObj("You don't have any ooblets following you to use this on!", "UI_Misc", 20, "", "");
		usePotionHeader = TextObject.QuickObj("use potion", "UI_Misc", 20, "", "");
		oobletCantEmbiggen = TextObject.QuickObj("Ooblet can't be any bigger!", "UI_Misc", 20, "", "");
		oobletCantEnsmallen = TextObject.QuickObj("Ooblet can't be any smaller!", "UI_Misc", 20, "", "");
		areYouSure = TextObject.QuickObj("Are you sure you want to use {0} on {1}?", "UI_Misc", 20, "", "");
	}

    void UsePotion(InventoryCell potion)
    {
        if (!ManagerSingleton<OobletManager>.I().PlayerHasFollowBabies())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noOobletsError.ToString());
            return;
        }
        
        // Stored now because the picker callback receives only the ooblet's stats, not the potion.
        potionBeingUsed = potion;

        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericOobletList>().Init
        (usePotionHeader.ToString(),
            UsePotionOnOoblet,
            CancelUsePotionOnOoblet);

        UI_GenericOobletList.instance.ModalLayerMoveForward(2000);
    }

    IEnumerator UsePotion_Routine()
    {
        UI_Inventory.instance.CloseGrumboire();

        FollowBaby fb = oobletChosen.GetOobOfType<FollowBaby>();
        // The previous follow flag is saved so it can be restored as it was, rather than set to
        // true afterwards.
        bool origFollowState = false;
        if (fb != null)
        {
        origFollowState = fb.doFollow;
        fb.doFollow = false;
        }
        
        // Following is restored only after the whole cutscene has finished, so the ooblet doesn't
        // walk off during it.
        yield return StartCoroutine(ApplyPotionRoutine(oobletChosen.OC()));
        
        if (fb != null)
        {
        fb.doFollow = origFollowState;
        }
        
        ManagerSingleton<UIManager>.I().GetPanel<UI_GrumboireModal>().OpenLast();
        yield return null;
    }

    IEnumerator ApplyPotionRoutine(OobletController oc)
    {
        // The current camera setting and target are saved here and restored at the end of the
        // routine.
        CameraSetting oldSetting = CameraLerp.instance.cameraSetting;
        Transform oldTarget = CameraLerp.instance.cameraTarget;

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        ManagerSingleton<OobletManager>.I().GetPettingHooks(oc);
        // In the player house the petting helper is turned 180 degrees, and a different zoomed
        // camera state is used below.
        if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerHouse)
            ManagerSingleton<OobletManager>.I().PettingHelper_Oob().localEulerAngles += new Vector3(0, 180, 0);

        oc.NavAgent().isStopped = true;
        oc.NavAgent().velocity = Vector3.zero;
        oc.GoHere(ManagerSingleton<OobletManager>.I().PettingHelper_Oob());

        CameraLerp.instance.ChangeTarget(oc.transform);
        CameraLerp.instance.SwitchState("cutsceneZommedInCam4");
        if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerHouse)
            CameraLerp.instance.SwitchState("cutsceneZommedInCam6");
        CameraLerp.instance.InstantSnapToState();

        OobletManager.Timeout tm = new OobletManager.Timeout();

        // Waits until the ooblet reaches the petting spot, or for at most 6 seconds, so a blocked
        // path can't stall the cutscene.
        while (!oc.ReachedTarget() && !tm.TimedOut(6.0f))
        {

            yield return null;
        }
        yield return new WaitForSeconds(1.5f);

        oc.AnimateFaceAndThenRevert(oc.stats.oobletType.happyFace, 2.0f);

        oc.PotionEffect();
        // Runs after ConfirmPotion has already changed embiggened_state, so the scaling happens
        // with the new value.
        oobletChosen.OC().ScaleToAppropriateSize(1.0f, 1.0f); //immediate scale
        yield return new WaitForSeconds(2.5f);

        // A vehicle child, if there is one, is rescaled as well.
        Oobmobile ob = oc.gameObject.GetComponentInChildren<Oobmobile>();
        if (ob != null)
        {
        ob.SetScale();
        }

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        CameraLerp.instance.SwitchState(oldSetting);
        CameraLerp.instance.ChangeTarget(oldTarget);
    }

    void CancelUsePotionOnOoblet(OobletStats ooblet)
    {

    }

    void UsePotionOnOoblet(OobletStats ooblet)
    {
        // Size steps stop at 3 and -3. For example, at state 3 the raising potion shows an error
        // and nothing is consumed, while at state 2 it is allowed and confirming raises the state
        // to 3.
        if (ooblet.embiggened_state >= 3 && potionBeingUsed.template.referenceUUID == "d847688daf98b874eba0986319b51383")
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(oobletCantEmbiggen.ToString());
            return;
        }
        else if (ooblet.embiggened_state <= -3 && potionBeingUsed.template.referenceUUID == "a2d27dc1461e2164aba09e54bcd09cb4")
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(oobletCantEnsmallen.ToString());
            return;
        }
         
        oobletChosen = ooblet;

        string confirmStr = areYouSure.ToString(new string[] { oobletChosen.NickName, GraphicsLibrary.Highlight(potionBeingUsed.template.DisplayName()) });
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(confirmStr);

        // ConfirmPotion runs only when the player accepts the dialog.
        UI_ConfirmationDialog.instance.action += ConfirmPotion;

    }

    void ConfirmPotion()
    {
         //Apply to ooblet
        if(potionBeingUsed.template.referenceUUID == "a2d27dc1461e2164aba09e54bcd09cb4")
        {
            // This template lowers the size state by one and the other one raises it, matching the
            // limits checked in UsePotionOnOoblet.
            oobletChosen.embiggened_state--;
        }
        if (potionBeingUsed.template.referenceUUID == "d847688daf98b874eba0986319b51383")
        {
            oobletChosen.embiggened_state++;
        }

        //Decrement inventory
        potionBeingUsed.ConsumeOne();
        UI_GenericOobletList.instance.BeginClose();
        StartCoroutine(UsePotion_Routine());
    }
}
