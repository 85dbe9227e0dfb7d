/*
 * Detail panel for one ooblet in the grumboire. Render stores the stats, snaps the menu offscreen,
 * gives the UI model a random dance idle and calls Refresh, which redraws the XP, names, level and
 * accessory panels and sets which buttons are enabled. Update draws the model at oobletHook while
 * an ooblet is set. A state machine with the states unfocus, focus, accessories and rename decides
 * which sections slide or fade in. The button handlers check the disabled flags set by
 * RefreshButtonEnables, act through OobletManager or UI_OobCoopUI, and then refresh and return to
 * unfocus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The modal panel that you see when you click an ooblet in the grumboire.
/// </summary>
public class UI_OobletInfoNew : MonoBehaviour
{
    OobletStats ooblet;
    public Transform oobletHook;

    public TMP_Text xpText;
    public ContainedText oobletLevel; // lvl x.
    public UI_LinearMeter xpMeter;

    public ContainedText oobletNickname;
    public ContainedText oobletSpecies;

    public UI_GenericOobletListModule oobletList;
    public Transform menu;

    public Transform offscreen_right;
    public Transform onScreen;

    public ListBehaviourHandler generalInfoList;

    public AltButtonJuice2 sendHomeBtn;
    public AltButtonJuice2 accessoriesBtn;
    public AltButtonJuice2 petBtn;
    public AltButtonJuice2 renameBtn;
    public AltButtonJuice2 retrieveBtn;

    public State state;

    public GameObject increasingIcon; // When in an oobcoop.

    public static TextObject speciesHeader_to;
    public static TextObject oobletLevel_to;

    public static TextObject alreadyFollowing_to;
    public static TextObject oobletNotNearby_to;
    public static TextObject thereIsntSpace_to;




    public Accessories_Worn accessories;
    public OobletInfo_AccessoriesInInventory accessoriesInInventory;

    public void Render (OobletStats o)
    {
        this.gameObject.SetActive(true);
        // The menu starts instantly offscreen and slides in only when the panel enters the focus
        // state.
        UIManager.I().SlideSection_Instant(menu, offscreen_right, false);
        ooblet = o;
        // The int overload of Random.Range excludes its upper bound, so the index covers every
        // danceIdles entry from 0 to Length - 1.
        OobletAnimationGroup rando_gp = OobletLibrary.Get().danceIdles[UnityEngine.Random.Range(0, OobletLibrary.Get().danceIdles.Length)];
        
        ooblet.UIOoblet().OverrideIdle(rando_gp, 1);
        Refresh();
    }

    public void RenameClosing()
    {
        EnterState(State.focus);
    }

    public static void RefreshI()
    {
        // The panel is found by searching the scene, so static callers need no stored reference.
        UI_OobletInfoNew i = FindObjectOfType<UI_OobletInfoNew>();
        i.Refresh();
    }

    public static void LocalizeStrings ()
    {
        speciesHeader_to = TextObject.Create("UI_General/speciesHeader", "species: <color=#b767a3>{0}</color>", "");
        oobletLevel_to = TextObject.Create("UI_Misc/lvl", "lvl {0}", "");
        alreadyFollowing_to = TextObject.QuickObj_Legacy("Already following.", "UI_Misc", 20);
        oobletNotNearby_to = TextObject.QuickObj_Legacy("Ooblet isn't nearby", "UI_Misc", 20);
        thereIsntSpace_to = TextObject.QuickObj_Legacy("There isn't space.", "UI_Misc", 20);
    }

    public void Refresh (bool incList = false)
    {
        // The static text objects are rebuilt on every refresh, so they are set before the lines
        // below use them.
        LocalizeStrings();
        RefreshButtonEnables();
        // Lvl
        int next = ooblet.oobletType.XPTargetForNextMobletLevel(ooblet.level);
        xpText.text = ooblet.XP.ToString() + "/" + next.ToString();
        xpMeter.SetValues(ooblet.XP, next);

        oobletNickname.SetText(ooblet.NickName);
        oobletSpecies.SetText(speciesHeader_to.ToString(ooblet.oobletType.visualName_obj));

        oobletLevel.text = oobletLevel_to.ToString(ooblet.level.ToString());

        // General info

        if (!ooblet.hasDrivingPermit)
        {
            // The loop walks backwards so that RemoveAt does not shift items that are still to be
            // checked. For an ooblet without a driving permit, every car accessory goes back into
            // the player inventory.
            for (int i = ooblet.accessories.Count - 1; i >= 0; i--)
            {
                OobletAccessory a = ooblet.accessories[i];
                if (a.type == OobletAccessory.AccessoryType.car)
                {
                    ooblet.accessories.RemoveAt(i);
                    ManagerSingleton<InventoryManager>.I().playerInventory.Add(a);
                }
            }
        }

        accessories.Refresh();
        accessoriesInInventory.Refresh();

        // The icon shows only for the oobcoop status; oobcoop_new does not count here.
        increasingIcon.SetActive(ooblet.status == OobletStats.Status.oobcoop);

        // The shared ooblet list is rebuilt only on request, as after a rename, because the
        // nickname also appears there.
        if (incList)
        {
            oobletList.RefreshLists();
        }
    }

    /// <summary>
    /// Returns a code: 0 means the ooblet can be retrieved, 1 that it is already following, 2 that
    /// the player is not on the farm, and 3 that it has no object in the world. The checks run in
    /// this order, so a following ooblet reports 1 in any scene.
    /// </summary>
    int CanRetrieveBool()
    {
        if (ooblet.status == OobletStats.Status.following)
        {
            return 1;
        }
        // Now for that NotNearby aka HOME
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
        {
            return 2;
        }
        if (ooblet.oobletInWorld == null)
        {
            return 3;
        }

        return 0;
    }

    void RefreshButtonEnables()
    {
        // Pet, accessorize should only be enabled if following.
        bool followMe = ooblet.status == OobletStats.Status.following;
        bool retrieveMe = CanRetrieveBool() == 0;

        // Pet, accessories and send home all follow the same rule and are enabled only while the
        // ooblet follows the player.
        if (!followMe)
        {
            accessoriesBtn.Disable(true);
            petBtn.Disable(true);
            sendHomeBtn.Disable(true);
        }
        else
        {
            accessoriesBtn.UnDisable(true);
            petBtn.UnDisable(true);
            sendHomeBtn.UnDisable(true);
        }

        if (retrieveMe)
        {
            retrieveBtn.UnDisable(true);
        }
        else
        {
            retrieveBtn.Disable(true);
        }
 
    }

    public void RenderGeneralInfo(int index, Transform root)
    {
        UI_G_Almanac_OobletInfo.RenderGeneralInfo(ooblet.oobletType, index, root);
    }

    public void BackState ()
    {
        // The rename state has no case, so back does nothing while the keyboard is open; unfocus
        // is already the outermost state.
        switch (state)
        {
            case State.unfocus:
                {
                    break;
                }
            case State.focus:
                {
                    EnterState(State.unfocus);
                    break;
                }
            case State.accessories:
                {
                    EnterState(State.focus);
                    break;
                }
        }
    }

    public bool IsFocussed ()
    {
        return state != State.unfocus;
    }

    public void Hide ()
    {
        // While focused, the panel stays open and keeps its ooblet.
        if (IsFocussed()) return;
        
        gameObject.SetActive(false);
        ooblet = null;
    }

    private void Update()
    {
        // Once Hide clears the ooblet, the model is no longer drawn.
        if (ooblet == null) return;

        ooblet.UIOoblet().BeDrawn(oobletHook);
    }

    public void ToggleFocus(bool b)
    {
        if (b)
        {
            EnterState(State.focus);
        }
        else
        {
            EnterState(State.unfocus);
        }
    }

    public void PetBtn ()
    {
        if (petBtn.IsDisabled()) return;

        PlayerOoblet po = OobletManager.I().GetPlayerOobletByStats(ooblet);
        OobletManager.I().PetFromGrumboire(po);
    }

    public void ViewMovesBtn ()
    {
        UI_MovesViewer mv = UIManager.I().GetPanel<UI_MovesViewer>();
        mv.Init(ooblet);
    }

    public void SendHomeBtn ()
    {
        if (sendHomeBtn.IsDisabled()) return;
        
        OobletManager.I().OobletGoToHomeLocation(ooblet, OobletStats.Status.atHome);
        Refresh();
        if (UI_GrumboireNewOoblets.instance != null) UI_GrumboireNewOoblets.instance.Refresh();
        EnterState(State.unfocus);
    }

    public void RetrieveBtn ()
    {
        if (retrieveBtn.IsDisabled())
        {
            
            // A disabled button still receives the press, so the reason is worked out again to
            // choose the tip. Codes 2 and 3 share the "not nearby" message, and any other code
            // shows the generic error text.
            int err = CanRetrieveBool();
            switch (err)
            {
                case 1:
                    // Already in entourage.
                    UI_ErrorTip tip = UIManager.I().GetPanel<UI_ErrorTip>();
                    tip.Init(alreadyFollowing_to.ToString());
                    break;
                case 2:
                case 3:
                    // Ooblet isn't in present location
                    UI_ErrorTip tip2 = UIManager.I().GetPanel<UI_ErrorTip>();
                    tip2.Init(oobletNotNearby_to.ToString());
                    break;
                default:
                    UI_ErrorTip tip3 = UIManager.I().GetPanel<UI_ErrorTip>();
                    tip3.Init(TextObject.error);
                    break;
            }
            
            return;
        }


        // We have the space?
        if (!OobletManager.I().Followbabies_SpaceInEntourage())
        {
            // Entourage space is checked only after the retrieve conditions pass.
            UI_ErrorTip popup = UIManager.I().GetPanel<UI_ErrorTip>();
            popup.Init(thereIsntSpace_to.ToString());
            return;
        }

        // Any status without a case below leaves the ooblet where it is, but the panel still
        // refreshes and unfocuses.
        switch (ooblet.status)
        {
            case OobletStats.Status.atHome:
                UI_HomebuddyDialog.JoinEntourage(ooblet);
                break;
            case OobletStats.Status.workingAtProcessor:
                // Processor workers are taken out with slot index 0.
                UI_OobCoopUI.TakeOobletOutOfCoopOrProcessor(0, ItemTag.processor, ooblet.MyCoop());
                break;
            case (OobletStats.Status.oobcoop):
            case (OobletStats.Status.oobcoop_new):
                try
                {
                    // The ooblet's slot is its position in the coop's assigned array. If it is not
                    // found, nothing is removed, and any exception from the lookup or the removal
                    // is shown as the generic error tip.
                    List<OobletStats> monkey = HelperMonkey.ArrayToList(ooblet.MyCoop().oobcoop_assignedOoblets);
                    int index = monkey.IndexOf(ooblet);
                    if (index != -1)
                    {
                        UI_OobCoopUI.TakeOobletOutOfCoopOrProcessor(index, ItemTag.oobcoop, ooblet.MyCoop());
                    }
                }
                catch
                {
                    UI_ErrorTip popup = UIManager.I().GetPanel<UI_ErrorTip>();
                    popup.Init(TextObject.error);
                }
                break;
        }
        // Both panels are redrawn so that the new status shows in the buttons and in the grumboire
        // list.
        Refresh();
        if (UI_GrumboireNewOoblets.instance != null) UI_GrumboireNewOoblets.instance.Refresh();
        EnterState(State.unfocus);
    }

    public void RenameBtn ()
    {
        EnterState(State.rename);
    }

    public void AccessoriesBtn ()
    {
        if (accessoriesBtn.IsDisabled()) return;

        EnterState(State.accessories);
    }

    public void ForceMenu ()
    {
        UIManager.I().SlideSection_Instant(menu, onScreen, true);
    }

    public void EnterState (State s, bool instant = false)
    {
        Debug.Log("attempting to enter state " + s);

        // show menu, the sub menu, etc
        if (s == state) return;

        // Because re-entering the current state returns early, the transitions below never run
        // twice for one state.
        State leaving = state;
        state = s;

        // The entering transition runs first and the leaving one second. For example, going from
        // focus to accessories fades in the worn accessories and slides the inventory in, then
        // makes the ooblet list interactable again and slides the menu out.
        switch (state)
        {
            case State.focus:
                {
                    UIManager.I().SlideSection(menu, offscreen_right, onScreen, true);
                    oobletList.MakeInteractable(false);
                    break;
                }
            case State.unfocus:
                {
                    oobletList.MakeInteractable(true);
                    // Returning to unfocus scrolls the grumboire list to this ooblet.
                    UI_GrumboireNewOoblets.instance.ScrollToOoblet(ooblet);
                    break;
                }

            case State.accessories:
                {
                    UIManager.I().FadeSection(accessories.GetComponent<CanvasGroup>(), true);
                    accessories.Init(ooblet);

                    UIManager.I().SlideSection(accessoriesInInventory.transform, offscreen_right, onScreen, true);
                    accessoriesInInventory.Init(ooblet);
                    break;
                }

            case State.rename:
                {
                    // The keyboard's action and cancel events lead to ChangeOobletName and
                    // CancelOobletName, and both of those return to focus.
                    UI_NewOnScreenKeyboard n = ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>();
                    n.Init(ooblet.NickName, true);
                    UI_NewOnScreenKeyboard.instance.action += ChangeOobletName;
                    UI_NewOnScreenKeyboard.instance.cancel += CancelOobletName;
                    break;
                }
        }

        // unslide whatever.
        switch (leaving)
        {
            case State.focus:
                {
                    oobletList.MakeInteractable(true);
                    // With instant set, the menu is left where it is instead of sliding out.
                    if (!instant)
                    {
                        UIManager.I().SlideSection(menu, onScreen, offscreen_right, false);
                    }
                    break;
                }

            case State.accessories:
                {
                    UIManager.I().FadeSection(accessories.GetComponent<CanvasGroup>(), false);
                    UIManager.I().SlideSection(accessoriesInInventory.transform, onScreen, offscreen_right, false);
                    break;
                }
        }
    }

    public void ChangeOobletName (string name)
    {
        ooblet.NickName = name;
        EnterState(State.focus);
        Refresh(true);
        // The rename is reported to the patoot system with the new nickname.
        ManagerSingleton<Patoots.PatootManager>.I().ActionOcurred(Patoots.PatootAction.renameOoblet_specific, 1, -1, ooblet.NickName);
    }

    /// <summary>
    /// The string argument is not used; cancelling just returns to focus and redraws.
    /// </summary>
    public void CancelOobletName (string empty)
    {
        EnterState(State.focus);
        Refresh();
    }

    public enum State
    {
        unfocus,
        focus,
        unused,
        unused2,
        accessories ,
        rename
    }
}
