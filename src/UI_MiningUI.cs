/*
 * Mining panel that, each frame while it is open, requests the energy HUD panel whenever no HUD
 * instance exists, and offers a static close helper that skips panels already closing.
 */
using UnityEngine;

public class UI_MiningUI : UI_Panel, IRecordInstance
{
    public static UI_MiningUI instance;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Update()
    {
        if (UI_EnergyHUD.instance == null)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_EnergyHUD>();
        }
    }

    public static void CloseIfInstanced()
    {
        if (instance == null)
        {
            return;
        }

        if (instance.closing == false)
        {
            instance.BeginClose();
        }
    }
}
