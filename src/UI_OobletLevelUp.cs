/*
 * Level-up celebration for an ooblet. Init works out the levels gained, hides the default button
 * and starts FullCoroutine. After 0.4 scaled seconds, FullCoroutine shows kapow text, switches the
 * camera to the "levelUp" state, spawns effects at the ooblet's world position and plays its happy
 * animation and face. FadeInData then fades in the data and counts the level label up. The default
 * button comes back only after that count ends. Done unlocks the next move and closes the panel.
 * OnPanelIsClosing stops the level-up particles.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Prime31.ZestKit;

using UnityEngine;

using UnityEngine.UI;

public class UI_OobletLevelUp : UI_Panel, IRecordInstance
{
    public static UI_OobletLevelUp instance;

    OobletStats ooblet;

    public float spinSpeed;
    bool showingCreature;

    public float duration1;
    public float duration2;
    public float duration3;
    public float duration4;

    public EaseType ease1;
    public EaseType ease2;
    public EaseType ease3;

    public float wait1;
    public float wait2;
    public float wait3;
    public float wait4;

    public CanvasGroup creatureDataCanvasGroup;

    public TMP_Text maxHP;

    public UI_LinearMeter hpMeter;

    public TMP_Text creatureLevel;

    GameObject levelUpEffect;
    int timesLeveledUp;
    int originalLevel;

    public void RecordInstance()
    {
        instance = this;
    }

    public override void OnPanelIsClosing()
    {
        // The effect exists only once FullCoroutine has reached the line that spawns it, so a
        // panel closed earlier has nothing to stop.
        if (levelUpEffect != null)
            levelUpEffect.GetComponent<ParticleSystem>().Stop();
    }

    public IEnumerator FullCoroutine()
    {
        // This wait uses scaled time, while the count-up in FadeInData uses real time.
        yield return new WaitForSeconds(0.4f);

        UI_KapowText kabowow = ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>();

        kabowow.Go_ScreenPosition(UI_KapowText.levelUp.ToString(), GraphicsLibrary.Get().levelUpKapow, GraphicsLibrary.Get().levelUpKapowDeets);

        CameraLerp.instance.SwitchState("levelUp");

        Instantiate(GraphicsLibrary.Get().eatEffect, ooblet.oobletInWorld.transform.position, Quaternion.identity);

        levelUpEffect = Instantiate(GraphicsLibrary.Get().levelUpEffect, ooblet.oobletInWorld.transform.position, GraphicsLibrary.Get().levelUpEffect.transform.rotation);

        ooblet.OC().PlayHappy();
        ooblet.OC().AnimateFace(ooblet.oobletType.happyFace);

        yield return StartCoroutine(FadeInData());

        defaultButton.SetActive(true);
    }

    /// <summary>
    /// o is the level before the gain. For example, o = 4 and ms.level = 6 give timesLeveledUp = 2.
    /// The label then shows lvl 4, lvl 5 after 0.5 s and lvl 6 after 1 s. When the level equals o,
    /// the loop never runs and only the starting level is shown.
    /// </summary>
    public void Init(OobletStats ms, int o)
    {
        timesLeveledUp = ms.level - o;
        originalLevel = o;
        defaultButton.SetActive(false);
        ooblet = ms;

        StartCoroutine(FullCoroutine());

    }

    IEnumerator FadeInData()
    {
        var lvl = TextObject.Create("UI_misc/lvl", "lvl {0}");

        // The fade ignores the time scale, matching the real-time waits in the loop below.
        creatureDataCanvasGroup.ZKalphaTo(1, 0.3f).setIsTimeScaleIndependent().start();

        creatureLevel.text = lvl.ToString(originalLevel);

        for (int i = 0; i < timesLeveledUp; i++)
        {
            yield return new WaitForSecondsRealtime(0.5f);

            creatureLevel.text = lvl.ToString(originalLevel + i + 1);
        }

        yield return null;
    }

    /// <summary>
    /// Waits wait3 real seconds and plays the level-up sound. It then enables the first Animator
    /// under the panel at spinSpeed and sets showingCreature.
    /// </summary>
    IEnumerator DisplayCreature()
    {
        yield return new WaitForSecondsRealtime(wait3);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().levelUp);

        var rot = gameObject.GetComponentInChildren<Animator>();

        rot.enabled = true;

        rot.speed = spinSpeed;

        showingCreature = true;
    }

    void Update()
    {
    }

    public void Done()
    {
        // Asks for a move tied to the new level. A non-null result opens the battle-move panel
        // with a message naming the ooblet.
        BattleMove_New moveUnlocked = ooblet.UnlockNextMove(ooblet.level);

        if (moveUnlocked != null)
        {
            UI_JunkGet_BattleMove jgbm = ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_BattleMove>();

            jgbm.Go(new BattleMove_New[] { moveUnlocked }, BattlePlan.newMoveEarn.ToString(ooblet.NickName));
        }
        else
        {
            // With no move to show, clears the earn-XP flag here. Either way, the panel closes
            // next.
            UI_OobletEarnXP.earnRoutineInProgress = false;
        }
        BeginClose();

    }
}
