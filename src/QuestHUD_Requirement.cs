/*
 * Shows one sub-quest requirement of a quest in the HUD, sliding it in while it is the quest's
 * first incomplete sub-quest and out otherwise. Init stores the quest and index and fills the
 * description texts, and Update then tracks activation and rewrites the progress numbers every
 * frame. The static flag, shared by all instances, makes a show or hide wait one second once any
 * requirement has been shown.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestHUD_Requirement : MonoBehaviour
{
    public TMP_Text[] desc;
    public TMP_Text[] num;
    int reqIndex;
    QuestStatus quest;
    bool isShown;
    public static bool aRequirementIsShown;
    public float time1;
    public float time2;
    public float offset;
    public EaseType ease1;
    public EaseType ease2;
    public void Init(QuestStatus q, int index)
    {
        reqIndex = index;
        quest = q;
        for (int i = 0; i < desc.Length; i++)
        {
            string s = Req().SubQuestDescription(q, quest.subquestStatuses[reqIndex], false);
            // Every text except index 2 has its rich-text tags stripped; index 2 keeps them.
            if (i != 2)
            {
                s = HelperMonkey.DiscardRichText(s);
            }
            desc[i].text = s;
        }
    }

    private void Update()
    {
        bool shouldBeActive = ShouldBeActive();
        // A coroutine starts only when the wanted state changes, so each transition fires once.
        if(isShown != shouldBeActive)
        {
            if (!shouldBeActive)
            {
                StartCoroutine(HideReq());
            }
            else
            {
                StartCoroutine(ShowReq());
            }
            isShown = shouldBeActive;
        }
        for (int i = 0; i < num.Length; i++)
        {
            // A count appears only when more than one is wanted, for example 2 of 5; a target of 1
            // shows an empty string. Index 2 passes a different format flag.
            num[i].text = Req().desiredNumber > 1 ? NumberLibrary.FractionStr(Req().FulfilledAmt(quest.subquestStatuses[reqIndex]), Req().desiredNumber, i == 2) : "";
        }
    }

    SubQuest Req()
    {
        return quest.SubQuests()[reqIndex];
    }

    bool ShouldBeActive()
    {
        return quest.IndexOfFirstIncompleteSubQuest() == reqIndex;
    }

    IEnumerator ShowReq()
    {
        if (aRequirementIsShown)
        {
            yield return new WaitForSeconds(1.0f);
        }
        (transform as RectTransform).ZKanchoredPositionTo(Vector3.zero - Vector3.up * offset, time1).setIsTimeScaleIndependent().setEaseType(ease1).setDelay(0.45f).start();
        // Never cleared in this class, so after the first show, every later show and hide waits
        // the extra second.
        aRequirementIsShown = true;
    }

    IEnumerator HideReq()
    {
        if (aRequirementIsShown)
        {
            yield return new WaitForSeconds(1.0f);
        }
        (transform as RectTransform).ZKanchoredPositionTo(Vector3.zero, time2).setIsTimeScaleIndependent().setEaseType(ease2).start();
    }
}
