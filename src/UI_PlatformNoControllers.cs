/*
 * Keeps a no-controllers notice open until the accept action is pressed; while it is the top
 * modal, each frame refreshes controller bindings and then closes on that button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class UI_PlatformNoControllers : UI_Panel, IRecordInstance {
    public static UI_PlatformNoControllers instance;
    [SerializeField] Button m_continue;
    bool m_signingIn;

    const int ACCEPT_ACTION_ID = 72;

    public void RecordInstance(){
        instance = this;
    }

    void Update() {
        if (ManagerSingleton<UIManager>.I().highestModal != this) return;

        ServiceManager serviceManager;
        LaundryBear.ServiceLocator.TryGetService(out serviceManager);
        serviceManager.UpdateControllerBindings();

        if(!serviceManager.GetRewiredPlayer().GetButtonDown(ACCEPT_ACTION_ID)){ return; }

        BeginClose();
    }
}
