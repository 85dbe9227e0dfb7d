/*
 * Shows one realtime quest entry: its description, a countdown meter, a progress meter for
 * multi-step quests, and done and expired markers. Render caches the status and its template, and
 * it must run before Update, which reads the cached status every frame. Update ticks the timer and
 * switches groups when the quest expires or finishes. Submit grants the reward once for a finished
 * quest and refreshes the parent quests panel.
 */
using UnityEngine;
using TMPro;
using Patoots;

public class UI_IndividualRealtimeQuest : MonoBehaviour
{
    public TMP_Text description;
    public UI_LinearMeter timer;
    public TMP_Text timerText;
    public GameObject timerGrp;
    
    PatootManager.PatootQuestStatus questStatus;

    PatootQuest questTemplate;

    public GameObject progressGrp;
    public UI_LinearMeter progressMeter;
    public TMP_Text progressText;
    public GameObject done;
    public GameObject expiredGrp;

    public void Render (PatootManager.PatootQuestStatus stat){
        questTemplate = stat.GetQ ();
        questStatus = stat;

        description.text = questTemplate.GetDesc (true);
        RenderQuestTimerMeter (timer,timerText);

        // Progress is hidden for singular quests and for finished ones.
        bool showProgress = !questTemplate.IsSingular (stat) && !stat.fullyDone;

        progressGrp.SetActive (showProgress);

        if (showProgress) {
            RenderQuestProgressMeter (progressMeter, progressText, stat);
        }

        done.SetActive (stat.fullyDone);   
    }

    public void RenderQuestProgressMeter (UI_LinearMeter meter, TMP_Text t, PatootManager.PatootQuestStatus stat) {
        int firstNotOk = stat.indexOfFirstIncomplete;
        // An indexOfFirstIncomplete of -1 shows 0 as the numerator. The denominator always comes
        // from the first action's target, whichever action is still incomplete.
        t.text = string.Format("{0}/{1}", firstNotOk == -1 ? 0 : stat.progress[stat.indexOfFirstIncomplete],stat.GetQ().actions[0].targetNumber);
        meter.HardSet (stat.ProgressAsFactor (), 1f);
    }

    public void RenderQuestTimerMeter (UI_LinearMeter meter, TMP_Text t) {
        UI_RealtimeQuests.RenderTimerMeter(questStatus.TimeSpanRemaining (),meter,t,questStatus.TimeRemainingAsFactor ());
    }

    public void Submit () {
        if (questStatus.rewardClaimed) {
            return;
        }
        
        if (!questStatus.fullyDone) {
            return;
        }

        // The flag is set before the item is granted, so repeated Submit calls return early and
        // grant nothing more.
        questStatus.rewardClaimed = true;

        int amt = questTemplate.rewardQuantity;


        InventoryManager.PlayerInventoryGetItem (FullItemLibrary.Get().GetItemByUUID ("f20a8a2463c1ab54681aecbd03079ab1"), false, 0, amt);

        // Lifts the alert one order above the quests canvas so the reward popup draws in front of
        // it.
        UI_BetterLittleAlert.instance.OverrideSortOrder (UI_RealtimeQuests.instance.GetComponent<Canvas> ().sortingOrder + 1);

        UI_RealtimeQuests.instance.Refresh ();
    }

    private void Update() {
        bool wasExpired = questStatus.expired;
        bool isDone = questStatus.fullyDone;

        if (!wasExpired && !isDone) {
            RenderQuestTimerMeter (timer, timerText);
        }

        if (wasExpired) {
            progressGrp.SetActive (false);
            timerGrp.SetActive (false);
        }

        if (isDone) {
            progressGrp.SetActive (false);
            done.SetActive (true);
            timerGrp.SetActive (false);
        }

        // If the expired group was showing but the status is no longer expired, a full Render
        // restores the groups hidden earlier.
        if (expiredGrp.activeSelf && !questStatus.expired) {
            Render (questStatus);
        }
        expiredGrp.SetActive (questStatus.expired);
    }
}
