/*
 * Plays an ooblet's XP gain. EarnXP clamps the amount, then a coroutine zooms the camera onto the
 * ooblet, shows a message and fills the meter one level's worth at a time while applying the XP.
 * At the end it closes, or hands over to the level-up panel.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UI_OobletEarnXP : UI_Panel, IRecordInstance
{
    public static UI_OobletEarnXP instance;

    public UI_LinearMeter meter;
    public float fillRate;
    public TMP_Text[] xpText;
    public RectTransform xpGroup;
    public float duration1 = 1f;
    public float duration2 = 1f;
    public float yPosition1 = 54f;
    public float yPosition2 = -109f;
    public Prime31.ZestKit.EaseType ease1;
    public Prime31.ZestKit.EaseType ease2;
    private OobletStats ooblet;

    public float wait2;

    /// <summary>
    /// Set true by EarnXP and cleared only when no level was gained; after a level-up it is still
    /// set when UI_OobletLevelUp opens.
    /// </summary>
    public static bool earnRoutineInProgress;

    public void RecordInstance()
    {
        instance = this;
    }

    public void EarnXP(OobletStats o, int xp)
    {
        earnRoutineInProgress = true;
        ooblet = o;
        var xpToEarn = GetXPToEarn(o, xp);
        StartCoroutine(EarnXPRoutine(ooblet, xpToEarn));
    }

    public static int GetXPToEarn(OobletStats ooblet, int toEarn)
    {
        return ooblet.oobletType.ClampEarnableXP(ooblet.level, toEarn, ooblet.XP);
    }

    IEnumerator EarnXPRoutine(OobletStats ooblet, int xpEarned)
    {
        CameraLerp.instance.ChangeTarget(ooblet.oobletInWorld.transform);
        CameraLerp.instance.SwitchState("earnXP_Zoom");
        CameraLerp.instance.InstantSnapToState();
        // Both XP labels start from the current XP, before any of the earned amount is applied.
        xpText[0].text = ooblet.XP.ToString();
        xpText[1].text = ooblet.XP.ToString();

        yield return StartCoroutine(ShowMessage(xpEarned));

        ooblet.OC().PlayPetting();

        xpGroup.ZKanchoredPositionTo(
            new Vector2(
                x: 0f,
                y: this.yPosition1),
                duration: duration1)
                .setEaseType(ease1).start();

        int totalXPToSpend = xpEarned;

        int originalLevel = ooblet.level;

        // Each pass fills at most to the current level's cap. With XP 80, cap 100 and 50 to spend,
        // the first pass spends 20 and leaves 30, and the next pass reads its cap from
        // ooblet.level again.
        while (totalXPToSpend > 0)
        {
            int cap = ooblet.oobletType.XPTargetForNextMobletLevel(ooblet.level);
            meter.HardSet(ooblet.XP, cap);

            int toSpendNow = ClampInt(cap - ooblet.XP, totalXPToSpend);

            yield return StartCoroutine(MeterFill(ooblet.XP, toSpendNow, cap));

            ooblet.ApplyXPEarned(toSpendNow);
            totalXPToSpend -= toSpendNow;
        }

        //brief pause before the level up screen is shown
        yield return new WaitForSeconds(1.5f);

        // originalLevel was captured before the loop, so the level-up panel receives the level the
        // ooblet started at.
        if (ooblet.level > originalLevel)
        {
            yield return new WaitForSeconds(1f);
            BeginClose();
            UI_OobletLevelUp levelup = ManagerSingleton<UIManager>.I().GetPanel<UI_OobletLevelUp>();
            levelup.Init(ooblet, originalLevel);

        }
        else
        {
            BeginClose();
            earnRoutineInProgress = false;
        }
    }

    /// <summary>
    /// Returns the smaller of the two values.
    /// </summary>
    int ClampInt(int amt, int cap)
    {
        if (amt > cap) return cap;
        return amt;
    }

    IEnumerator ShowMessage(int xpEarned)
    {
        string mex = UI_KapowText.earnedXp.ToString(new string[]
        {
            ooblet.NickName,
            xpEarned.ToString()
        });

        ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>().Go_ScreenPosition(
            mex,
            BattleLibrary.Get().moveNameKapow,
            BattleLibrary.Get().moveNameDeets
            );


        yield return new WaitForSeconds(wait2);
    }

    /// <summary>
    /// fillRate is XP per second of scaled time, and the last step is clamped to the target. At a
    /// rate of 50, spending 20 takes about 0.4 seconds, followed by a 0.5-second hold.
    /// </summary>
    IEnumerator MeterFill(int startXP, int spend, int cap)
    {
        int fillTo = startXP + spend;
        float fill = startXP;

        ServiceSingleton<AudioManager>.I().PlaySequence(
            AudioLibrary.Get().XPFill
            );

        while (fill < fillTo)
        {
            fill += (Time.deltaTime * fillRate);

            if (fill > fillTo) fill = fillTo;

            meter.HardSet(fill, cap);
            xpText[0].text = Mathf.RoundToInt(fill).ToString();
            xpText[1].text = xpText[0].text;

            yield return null;
        }

        yield return new WaitForSeconds(0.5f);
    }
}
