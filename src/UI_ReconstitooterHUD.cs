/*
 * Per-frame HUD for a reconstitooter. Init must supply the machine and its data before Update
 * runs, because Update reads both every frame. It pins the indicator to the machine's top in
 * canvas space, shows the slurry amount and fills the meter with the first queued item's progress.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ReconstitooterHUD : UI_Panel, IRecordInstance
{
    public static UI_ReconstitooterHUD instance;
    public Canvas cvs;
    NewReconstitooter rec;
    RegionData.ReconstitooterData recDat;
    public TMP_Text slurryNum;
    public UI_LinearMeter meter;
    public RectTransform indicator;

    public void RecordInstance()
    {
        instance = this;
    }

    public static bool ClosedOrClosing()
    {
        // A missing instance counts as closed.
        if (instance == null)
        {
            return true;
        }
        return instance.closing;
    }

    public void Init(NewReconstitooter r, RegionData.ReconstitooterData dat)
    {
        this.rec = r;
        this.recDat = dat;
    }

    void Update()
    {
        indicator.anchoredPosition = ManagerSingleton<UIManager>.I().ScreenPosition(rec.top.position, false, cvs);
        slurryNum.text = recDat.slurry.ToString();

        if (recDat.processingItems != null &&
            recDat.processingItems.Count > 0)
        {
            meter.SetValues(recDat.currentItem_progress, recDat.processingItems[0].slurryValue);
        }
        else
        {
            // With nothing processing, the meter shows 0 of 1.
            meter.SetValues(0,1);
        }
    }

}
