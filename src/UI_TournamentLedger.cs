/*
 * Shows the tournament ledger: a strip for today and the four following days with each day's play
 * style and grand prize, plus today's three battles marked won, lost, pending or next. A message
 * shows whether the player lost, the tournament ended, or a next opponent is waiting. LetsGo
 * checks that the player has not lost and has enough following ooblets, then raises goAction and
 * closes. The cancel button raises cancelAction and closes. LocalizeStrings fills the static text
 * objects that Init, LetsGo and the draw methods read, so it has to run before them.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_TournamentLedger : UI_Panel, IRecordInstance
{
    //
    // Fields
    //
    public static UI_TournamentLedger instance;
    public Material darkenShader;
    public ListBehaviourHandler schedule;
    public ListBehaviourHandler battlesInTodaysTournament;
    public AltButtonJuice2 letsGoBtn;
    public TMP_Text msg;
    /// <summary>
    /// Indexed by the Tournament.PlayStyle value, in the same order as the play style titles and
    /// descriptions.
    /// </summary>
    public Color[] playStyleColors;
    public static TextObject today_to;
    public static TextObject tomorrow_to;
    public static TextObject defeatedMsg;
    public static TextObject tournamentEndedMsg;
    public static TextObject joinMsg;
    public static TextObject battleModePrefix;
    public static TextObject atLeast1Ooblet;
    public static TextObject atLeastXOoblets;
    public static TextObjectArray playStyleDesc;
    public static TextObjectArray playStyleTitles;
    public Image prizeSprite;
    public TMP_Text prizeText;
    public Color redColor;
    public Color purpleColor;
    //
    // Events
    //
    public event DoThis goAction;
    public event DoThis cancelAction;
    //
    // Methods
    //
    public void RecordInstance()
    {
        instance = this;
    }
    public static void LocalizeStrings()
    {
        string unitName = "UI_TournamentLedger";
        today_to = TextObject.QuickObj("Today", unitName, 20, "", "");
        tomorrow_to = TextObject.QuickObj("Tomorrow", unitName, 20, "", "");
        defeatedMsg = TextObject.QuickObj("You were defeated in this tournament.", unitName, 20, "", "");
        tournamentEndedMsg = TextObject.QuickObj("This tournament has ended!", unitName, 20, "", "");
        joinMsg = TextObject.QuickObj("Join today's tournament and begin battle against {0}?", unitName, 20, "", "");
        // The three entries here and in the titles below line up with Tournament.PlayStyle values
        // through the int cast in DrawDay_C.
        playStyleDesc = TextObject.CreateArray("UI_TournamentLedger/playStyleDesc", new string[]
        {
            "Vanilla dance battles.",
            "Both teams can only play signature moves.",
            "All moves cost 0 beats."
        }, null);
        playStyleTitles = TextObject.CreateArray("UI_TournamentLedger/playStyleTitle", new string[]
        {
            "normal",
            "signatures only",
            "freebie"
        }, null);
        battleModePrefix = TextObject.QuickObj("battle mode: {0}", unitName, 20, "", "");
        atLeast1Ooblet = TextObject.QuickObj("You need at least 1 ooblet!", unitName, 20, "", "");
        atLeastXOoblets = TextObject.QuickObj("You need at least {0} ooblets!", unitName, 20, "", "");
    }
    public void Init()
    {
        schedule.renderDelegate += DrawDay;
        // Four rows for the days after today; DrawDay shifts each index by one, and today is drawn
        // separately below.
        schedule.FillList(4);
        battlesInTodaysTournament.renderDelegate += DrawBattle;
        // Three battle rows are drawn, one per index into the tournament's battle state.
        battlesInTodaysTournament.FillList(3);
        Tournament.Get().NextBattle();
        DrawDay_B(0, base.transform.Find("panel/today_root/today"));
        DrawPrize_Big();
        // NextBattle returns -1 once no battle is left to play.
        bool finished = Tournament.Get().NextBattle() == -1;
        // A lost battle is checked before the finished case, so the defeat message wins when both
        // hold.
        if (Tournament.Get().lostABattle)
        {
            letsGoBtn.gameObject.SetActive(false);
            msg.text = UI_TournamentLedger.defeatedMsg.ToString();
            return;
        }
        if (finished)
        {
            letsGoBtn.gameObject.SetActive(false);
            msg.text = UI_TournamentLedger.tournamentEndedMsg.ToString();
            return;
        }
        // Otherwise the message names the opponent of the next battle.
        string text = StaticNPCData.Get(Tournament.Get().battleWhom[Tournament.Get().NextBattle()]).npcName_obj;
        msg.text = UI_TournamentLedger.joinMsg.ToString(text);
    }
    private void DrawDay(int index, Transform root)
    {
        // Row 0 shows day offset 1, which DayText labels as tomorrow.
        int day = index + 1;
        ContainedText dayText = root.Find("dayText_bg").GetComponent<ContainedText>();
        TMP_Text modeText = root.Find("day/mode").GetComponent<TMP_Text>();
        TMP_Text descText = root.Find("day/desc").GetComponent<TMP_Text>();
        DrawDay_C(dayText, modeText, descText, day);
        OobletsItem oobletsItem = Tournament.GrandPrize(day);
        root.Find("prize/prizeSprite").GetComponent<Image>().sprite = oobletsItem.sprite;
        root.Find("prize/text").GetComponent<TMP_Text>().text = oobletsItem.DisplayName(false);
    }
    private void DrawPrize_Big()
    {
        OobletsItem oobletsItem = Tournament.GrandPrize(0);
        prizeSprite.sprite = oobletsItem.sprite;
        string str = Tournament.GrandPrize(0).DisplayName(false);
        prizeText.text =   str;
    }
    private string DayText(int day)
    {
        // The offset is added to the current game day. Offsets 0 and 1 are replaced by the
        // localized Today and Tomorrow, so the long day name is kept only from offset 2 on, for
        // example game day plus 3 for offset 3.
        string text = HelperMonkey.DayToString_Long(ServiceSingleton<GameManager>.I().day + day);
        if (day == 0)
        {
            text = UI_TournamentLedger.today_to.ToString();
        }
        if (day == 1)
        {
            text = UI_TournamentLedger.tomorrow_to.ToString();
        }
        return text;
    }
    private void DrawDay_B(int day, Transform root)
    {
        ContainedText dayT = root.GetComponentInChildren<ContainedText>();
        TMP_Text modeTitle = root.Find("mode").GetComponent<TMP_Text>();
        TMP_Text desc = root.Find("desc").GetComponent<TMP_Text>();
        DrawDay_C(dayT, modeTitle, desc, day);
    }
    private void DrawDay_C(ContainedText dayT, TMP_Text modeTitle, TMP_Text desc, int day)
    {
        // The schedule is indexed by day offset, and the play style's enum value indexes the
        // description, title and colour arrays.
        Tournament.PlayStyle playStyle = Tournament.GetSchedule()[day];
        string text = DayText(day);
        dayT.SetText(text);
        desc.text = UI_TournamentLedger.playStyleDesc.ToStrings()[(int)playStyle];
        modeTitle.text = UI_TournamentLedger.playStyleTitles.ToStrings()[(int)playStyle];
        modeTitle.color = playStyleColors[(int)playStyle];
    }
    private void Update()
    {
        // Input is read only while this panel is the top modal.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }
        InputController inputController;
        Rewired.Player player;
        // If nothing is selected, the go button takes focus so gamepad navigation has a target.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            Button component = letsGoBtn.GetComponent<Button>();
            if (component != null)
            {
                component.Select();
            }
        }
        InputController.GetInputObjects(out inputController, out player);
        if (inputController.CancelBtn(player))
        {
            // cancelAction fires before the panel starts closing.
            if (cancelAction != null)
            {
                cancelAction();
            }
            BeginClose();
        }
    }
    private void DrawBattle(int index, Transform root)
    {
        bool isNext = Tournament.Get().NextBattle() == index;
        // Battle state per index: 0 lost, 1 won, -1 not yet played; the lost and won badges and
        // the battle values follow it.
        bool lost = Tournament.Get().state[index] == 0;
        bool won = Tournament.Get().state[index] == 1;
        bool pending = Tournament.Get().state[index] == -1;
        root.Find("lost").gameObject.SetActive(lost);
        root.Find("won").gameObject.SetActive(won);
        root.Find("battleVals").gameObject.SetActive(pending);
        NPCName opponent = Tournament.Get().battleWhom[index];
        Image portrait = root.Find("portrait").GetComponent<Image>();
        portrait.sprite = StaticNPCData.Get(opponent).portrait;
        portrait.SetNativeSize();
        // Battle numbers double as team sizes: index 1 yields 2 v 2, matching the ooblet count
        // LetsGo requires.
        string text = "[n] <voffset=0.1em><size=90%><color=#FFFFFF75>v</color><size=100%><voffset=0em> [n]";
        text = text.Replace("[n]", (index + 1).ToString());
        UI_Panel.SetText("nvnText", root, text);
        UI_Panel.SetText("numText", root, (index + 1).ToString());
        // The next battle is marked red with an arrow; all others are purple.
        root.Find("num").GetComponent<Image>().color = (isNext ? redColor : purpleColor);
        root.Find("battleVals").GetComponent<Image>().color = (isNext ? redColor : purpleColor);
        root.Find("arrow").gameObject.SetActive(isNext);
        // Unplayed battles that are not next get the darkening material and tint.
        if (Tournament.Get().state[index] == -1 && !isNext)
        {
            portrait.material = darkenShader;
            portrait.color = HelperMonkey.HexToColor(3638138U);
        }
    }
    public void LetsGo()
    {
        if (Tournament.Get().lostABattle)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(UI_TournamentLedger.defeatedMsg.ToString(), -1, false, true, true);
            return;
        }
        // Battle index n needs n + 1 following ooblets: the third battle, index 2, needs 3.
        int needed = Tournament.Get().NextBattle() + 1;
        if (ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(true) < needed)
        {
            string text = UI_TournamentLedger.atLeastXOoblets.ToString(needed.ToString());
            // A singular message replaces the formatted one when only one ooblet is needed.
            if (needed == 1)
            {
                text = UI_TournamentLedger.atLeast1Ooblet.ToString();
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(text, -1, false, true, true);
            return;
        }
        // The panel closes only when a goAction handler is attached; otherwise the button does
        // nothing further.
        if (goAction != null)
        {
            goAction();
            BeginClose();
        }
    }
    //
    // Nested Types
    //
    public delegate void DoThis();
}
