/*
 * Grumboire header card for one patoot group. Render stores the group, rebuilds the sprite list,
 * shows the locked or unlocked background with name and owned count, and updates the timers, which
 * Update then refreshes every frame once a group is set. BuyPatootPod asks for confirmation only
 * when the player holds at least 3 patoot tokens. On confirmation it spends them, opens the pod
 * reveal and runs the optional callback; otherwise it shows an error tip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Patoots;

/// <summary>
/// Diplayed in the "grumboire" along the top.
/// </summary>
public class UI_PatootGroup : MonoBehaviour
{
    public ListBehaviourHandler lbh;
    PatootLibrary.PatootGroup grp;
    public GameObject enabledBg;
    public GameObject disabledBg;
    public GameObject packLocked;

    public GameObject timer1;
    public GameObject timer2;

    public ContainedText packName;
    public ContainedText packGottenNum;
    public Image gradient;

    public UI_LinearMeter timerMeter;
    public TMP_Text timerText;
    public TMP_Text timer2Text;

    public Material solidShader;

    internal void Render(PatootLibrary.PatootGroup grp)
    {
        this.grp = grp;
        // Delegates are cleared before the handler is added, so repeated Render calls do not stack
        // render handlers.
        lbh.ResetDelegates();

        lbh.renderDelegate += RenderPatootSprite;
        lbh.FillList(grp.patoots.Length);

        bool unlocked = grp.IsUnlocked();

        enabledBg.SetActive(unlocked);
        disabledBg.SetActive(!unlocked);

        packName.text = grp.grpName;
        if (unlocked)
        {
            // The count shows as owned over total, such as "3/10", and only for unlocked groups.
            packGottenNum.text = string.Format("{0}/{1}", grp.numberIOwn, grp.patoots.Length);
            gradient.sprite = grp.color;
        }
        
        packGottenNum.gameObject.SetActive(unlocked);

        packLocked.SetActive(!unlocked);

        TimerUpdate();

    }

    // Update is called once per frame
    void Update()
    {
        if (grp == null)
        {
            return;
        }

        TimerUpdate();
    }

    public static CollectableItem patootToken
    {
        get
        {
            return FullItemLibrary.Get().GetItemByUUID("f20a8a2463c1ab54681aecbd03079ab1");
        }
    }

    public void Submit()
    {
        BuyPatootPod(grp, null);
    }

    public static void BuyPatootPod(PatootLibrary.PatootGroup grp, System.Action successAction)
    {
        if (InventoryManager.PlayerInv().HasItem(patootToken, 3))
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("buy one of these for 3 tokens?", 0f, false);
            // The tokens are checked when the dialog opens but consumed only when its action
            // fires.
            UI_ConfirmationDialog.instance.action += delegate ()
            {
                InventoryManager.PlayerInv().ConsumeThis(patootToken, 3);
                ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_PatootPod>(null, 0, -1).Go(grp.pod);
                if (successAction != null)
                {
                    successAction();
                }
            };
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("can't afford", -1, false, true, true);
    }

    public void TimerUpdate()
    {
        TimerUpdate_S(grp, timer1, timerMeter, timerText, timer2, timer2Text);
    }

    public static void TimerUpdate_S(PatootLibrary.PatootGroup grp, GameObject timer1, UI_LinearMeter timerMeter, TMP_Text timerText, GameObject timer2, TMP_Text timer2Text)
    {
        // The countdown meter shows only for a timed group that is already unlocked. The "begins"
        // line shows only for a timed group that is not yet unlocked and begins soon, so the two
        // timers never show together.
        bool timerNotNot = grp.IsUnlocked() && grp.unlockType == PatootLibrary.PatootGroup.UnlockType.timed;
        timer1.SetActive(timerNotNot);
        if (timerNotNot)
        {
            UI_RealtimeQuests.RenderTimerMeter(grp.TimeSpanRemaining(), timerMeter, timerText, grp.TimeRemainingAsFactor());
        }

        bool begingSoon = false;
        if (!timerNotNot && grp.unlockType == PatootLibrary.PatootGroup.UnlockType.timed && grp.BeginsSoon())
        {
            begingSoon = true;
        }

        timer2.SetActive(begingSoon);
        if (begingSoon)
        {
            TimeSpan begin = grp.TimeUntilBegins();
            TMP_Text result = timer2Text;
            // Up to two hours away, the exact time is shown: 1 hour 5 minutes 3 seconds reads
            // "begins in 1h 5m 3s". Later starts use GetTimeSpan's wording.
            if (begin.TotalHours <= 2)
            {
                result.text = string.Format("begins in {0}", begin.ToString(@"h\h\ m\m\ s\s"));
                return;
            }
            result.text = string.Format("begins {0}", UI_NewMainMenu.GetTimeSpan(begin));
        }
    }

    void RenderPatootSprite(int revIndex, Transform root)
    {
        // Tilt each sprite a little for fun :)
        float[] amtsToRotate = new float[]
        {
            -5, 0, 5, -10, 10, -20, 20
        };

        // The tilt repeats every 7 rows; revIndex 8 gives 8 % 7 = 1, which is 0 degrees.
        root.localEulerAngles = new Vector3(0, 0, amtsToRotate[revIndex % 7]);

        // Rows are filled in reverse order: with 5 patoots, revIndex 0 draws patoots[4] and
        // revIndex 4 draws patoots[0].
        int index = (grp.patoots.Length - (revIndex + 1));
        PatootLibrary.PatootTemplate pt = PatootLibrary.PatootTemplate.Get(grp.patoots[index]);
        UI_PatootGroupScreen.RenderPatootSprite(root.Find("fg").GetComponent<Image>(), root.Find("bg").GetComponent<Image>(), solidShader, pt, 0.5f, false);
    }
}
