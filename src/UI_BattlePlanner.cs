/*
 * Runs the pre-battle panel where the player picks which follow-ooblets will fight. Init makes one
 * empty slot per planned opponent, hooks the list delegates and chooses the challenge line.
 * Clicking an ooblet puts it into the first empty slot or takes it out, and the begin button stays
 * disabled while any slot is empty. Update runs only while this is the top modal: it draws ooblets
 * on the buttons and the opponents on their hooks, and handles cancel for battles that can be
 * fled. BeginBattle turns the filled slots into the plan's players and asks BattleHandler to
 * start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;
using TMPro;

public class UI_BattlePlanner : UI_Panel, IRecordInstance
{

    public static UI_BattlePlanner instance;

    BattlePlan bp;
    SimpleHerder wildOobletChallenger;

    public ListBehaviourHandler playerOobletsList;
	public Sprite selected, unselected;
	bool ready;

    /// <summary>
    /// Set by LocalizeStrings; Init reads them, so LocalizeStrings has to run before any Init.
    /// </summary>
    public static TextObject firewallChallengeMessage;
    public static TextObject singularChallengeMessage;
    public static TextObject pluralChallengeMessage;
    public static TextObject oobletGroupChallengeMessage;

    public TMP_Text challengeText;
    public TMP_Text quantText;

    /// <summary>
    /// One entry per opponent, with null meaning empty; slot order becomes the order of
    /// plannedPlayers in BeginBattle.
    /// </summary>
    [System.NonSerialized]
    List<PlayerOoblet> slots;
	List<PlayerOoblet> playerOoblets;

    public int idle0;
    public int idle1;
    public Transform opponentHks_root;
    public Transform[] opponentHks;
	public Color selectedColor, unselectedColor;
    public AltButtonJuice2 beginBattleButton;

    public void RecordInstance() {instance=this;}

    public delegate void DoThis();
    /// <summary>
    /// Raised on cancel only when there is no wild-ooblet challenger.
    /// </summary>
    public event DoThis cancelAction;

    public static void LocalizeStrings() {
        firewallChallengeMessage = TextObject.Create("UI_BattlePlanner/firewallChallengeMessage", "The Firewall challenges you to a dance battle!");
        singularChallengeMessage = TextObject.Create("UI_BattlePlanner/singularChallengeMessage", "{0} challenges you to a dance battle!");
        pluralChallengeMessage = TextObject.Create("UI_BattlePlanner/pluralChallengeMessage", "{0} challenge you to a dance battle!");
        oobletGroupChallengeMessage = TextObject.Create("UI_BattlePlanner/oobletGroupChallengeMessage", "{0} & friends challenge you to a dance battle!");
        chooseTooltip = TextObject.Create("UI_BattlePlanner/chooseTooltip", "choose");
        viewMovesTooltip = TextObject.Create("UI_BattlePlanner/viewMovesTooltip", "view moves");
        teamNameGeneric = TextObject.Create("UI_BattlePlanner/teamNameGeneric", "Team {0}");
    }

    public static bool ClosingOrClosed() {
        // Also true when no instance has been recorded.
        return instance == null || instance.closing;
    }

	public void Init(BattlePlan p, NPCController challenger) {
        Init(p);
    }
    public void Init(BattlePlan p, SimpleHerder srcChallenger) {
        this.wildOobletChallenger = srcChallenger;
        Init(p);
    }
    public void Init_Attack(BattlePlan p) {
        Init(p);
    }
    void Awake() {
        UI_GenericModal m = ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 1, -1);

    }

    public override void OnPanelIsClosing() {
        // Takes any generic modal down with the panel.
        UI_GenericModal.CloseIfInstanced();
    }

    public void Init(BattlePlan p) {
        OobletManager.I().playerCancelledBattle = false;

        this.bp = p;
        playerOoblets = OobletManager.I().GetCurrentFollowBabies();
        slots = new List<PlayerOoblet>();
        RenderOpponents_CollectHks(bp.plannedOpponents);

        // The team size equals the opponent count, so 2 opponents mean 2 slots that must be filled
        // before the battle can begin.
        for (int i = 0; i < bp.plannedOpponents.Length; i++) {
            slots.Add(null);
        }

        playerOobletsList.submitDelegate += List_PlayerOobletClick;
        playerOobletsList.rightClickDelegate += AltSubmitFollowBaby;
        playerOobletsList.xButtonDelegate += AltSubmitFollowBaby;
		playerOobletsList.renderDelegate += List_RenderPlayerOoblet;
		playerOobletsList.FillList(playerOoblets.Count);
		ready = true;

        // One opponent gets the singular line and more get the group line. Static NPC data
        // overrides this with the singular line, or the plural one for pantsHill_eoieen, and uses
        // the team name. Without NPC data, ochServer battles get the firewall line.
        TextObject message = bp.plannedOpponents.Length == 1 ? singularChallengeMessage : oobletGroupChallengeMessage;
        string challengerName = bp.plannedOpponents[0].oob.oobletType.visualName_obj;
        StaticNPCData npcData = StaticNPCData.Get(bp.npcName);
        if (npcData != null) {
            if (bp.npcName == NPCName.pantsHill_eoieen) {
                message = pluralChallengeMessage;
            }
            else {
                message = singularChallengeMessage;
            }
            challengerName = npcData.GetTeamName();
        }
        else if (bp.battleType == BattlePlan.BattleType.ochServer) {
            message = firewallChallengeMessage;
        }

        challengeText.text = message.ToString(GraphicsLibrary.Get().HighlightRichText_Yellow(challengerName));
        
    }
    void AltSubmitFollowBaby(int index, Transform root) {
        ManagerSingleton<UIManager>.I().GetPanel<UI_MovesViewer>().Init(playerOoblets[index].stats);
    }

    void RenderOpponents_CollectHks(BattleableOoblet[] opponents) {

        // Picks the child named after the opponent count, such as "2", and looks under it for
        // hooks "opp_0", "opp_1" and so on.
        opponentHks_root = opponentHks_root.transform.Find(opponents.Length.ToString());

        opponentHks = new Transform[opponents.Length];
        for (int i = 0; i < opponentHks.Length; i++) {
            try {
                opponentHks[i] = opponentHks_root.Find("opp_" + i.ToString());
                // The first opponent uses the idle0 dance idle and every later opponent uses
                // idle1.
                opponents[i].oob.UIOoblet(0, true).OverrideIdle(OobletLibrary.Get().danceIdles[i == 0 ? idle0 : idle1], 1f);
            }
            catch (Exception e) {
                Debug.LogError(e);
            }
        }

    }
    void RenderOpponents_Update(BattleableOoblet[] ooblets) {
        for (int i = 0; i < ooblets.Length; i++) {
            ooblets[i].oob.UIOoblet(0, true).BeDrawn(opponentHks[i]);
        }
    }
    public void DrawOobletOnButton(int oobletIndex, int buttonIndex) {
        if (oobletIndex == -1 || buttonIndex == -1)
            return;

        Transform t = playerOobletsList.uiList.items[buttonIndex].transform.Find("btn/hook");
        playerOoblets[oobletIndex].stats.UIOoblet(0, true).BeDrawn(t);
    }

	bool CanFlee() {
        if (bp.battleType == BattlePlan.BattleType.aggressiveWild)
            return false;
		if (bp.battleType == BattlePlan.BattleType.specialWild)
			return false;

        return true;

    }
    public void Update() {

        // Nothing runs unless this panel is the highest modal, so input and drawing pause while
        // another modal, such as the moves viewer, is on top.
        if(UIManager.I().highestModal != this) return;

        // Disabled while closing or while any slot is still empty.
        if (this.closing || GetAvailableSlot() != -1) {
            beginBattleButton.Disable(true);
        }
        else {
            beginBattleButton.UnDisable(true);
        }

        if (this.closing) return;

        if (ready) {
            for (int i = 0; i < playerOoblets.Count; i++) {
                DrawOobletOnButton(i, i);
            }
            RenderOpponents_Update(bp.plannedOpponents);
        }

        // Aggressive and special wild battles cannot be cancelled; every other battle type can.
        if (CanFlee()) {
            InputController cont;
            Rewired.Player RW;
            InputController.GetInputObjects(out cont, out RW);

            if (cont.CancelBtn(RW)) {
                // A wild challenger cancels and the game returns to its normal state; otherwise
                // subscribers to cancelAction handle it, and both paths set playerCancelledBattle.
                if (wildOobletChallenger != null) {
                    wildOobletChallenger.CancelBattle();
                    ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
                }
                else if (cancelAction != null)
                    cancelAction();

                OobletManager.I().playerCancelledBattle = true;
                BeginClose();
            }
        }
    }

    /// <summary>
    /// Returns the first empty slot index, or -1 when every slot is filled.
    /// </summary>
    int GetAvailableSlot() {
        for (int i = 0; i < slots.Count; i++) {
            if (slots[i] == null) {
                return i;
            }
        }
        return -1;
    }

    public void PlayerOobletToggleOn(int index, int availableSlot) {
        // When the team is full, the click does nothing.
        if (availableSlot == -1) return;

        slots[availableSlot] = playerOoblets[index];
    }

    public void PlayerOobletToggleOff(int oobletIndex) {
        int slotIndex = GetSlotForThis(playerOoblets[oobletIndex]);

        if (OobletIsSelected(playerOoblets[oobletIndex])) {
            slots[slotIndex] = null;
        }
    }
    
    public void Refresh() {
        playerOobletsList.Refresh();
    }

    public void List_RenderPlayerOoblet(int index, Transform root) {
        PlayerOoblet oob            = playerOoblets[index];
        OobletInfoRenderer r       = root.GetComponentInChildren<OobletInfoRenderer>();
        int slot                    = GetSlotForThis(oob);
        bool selected               = OobletIsSelected(oob);
		r.Render(oob.stats);

		// The level badge and the button switch between two fixed colours depending on selection.
		r.oobletLevel.transform.parent.GetComponent<Image>().color = selected ? HelperMonkey.HexToColor(0xff6565) : HelperMonkey.HexToColor(0x6557ba);
		root.Find("btn").GetComponent<Image>().color = selected ? selectedColor : unselectedColor;
		root.GetComponentInChildren<ToolTippableUI>().aButton = UI_BattlePlanner.chooseTooltip.ToString();
		root.GetComponentInChildren<ToolTippableUI>().xButton = UI_BattlePlanner.viewMovesTooltip.ToString();

		Vector3 scaleTo = selected ? Vector3.one : Vector3.one*0.85f;
		// A ZestKit tween over 0.25 s, independent of time scale; selected ooblets are full size
		// and the others 85%.
		root.ZKlocalScaleTo(scaleTo, 0.25f).setIsTimeScaleIndependent().start();

		root.GetComponentInChildren<AltButtonJuice2>().UnDisable(true);
	}
	public void List_PlayerOobletClick(int index, Transform root) {

        int availableSlot = GetAvailableSlot();

		// Example: with slots [A, null], clicking B gives [A, B]; clicking A then gives [null, B],
		// and the next pick fills slot 0.
		if (!OobletIsSelected(playerOoblets[index])) {
			PlayerOobletToggleOn(index, availableSlot);
		} else {
			PlayerOobletToggleOff(index);
		}
        // Re-renders the list so colours and scale match the new selection.
        Refresh();
    }
    public void List_PlayerOobletDeSelect(int index, Transform root) {

    }

    public bool OobletIsSelected(PlayerOoblet oob) {
        return GetSlotForThis(oob) != -1;
    }
    public int GetSlotForThis(PlayerOoblet oob) {
        return slots.IndexOf(oob);
    }
    public static TextObject chooseTooltip;
    public static TextObject viewMovesTooltip;
    public static TextObject teamNameGeneric;

    public void BeginBattle() {
        // The button is disabled while closing or while a slot is empty, so this guard also keeps
        // a second call from starting another battle.
        if (beginBattleButton.IsDisabled()) return;
        
        BeginClose();

        // Create the player Ooblets to battle
        bp.plannedPlayers = new BattleableOoblet[slots.Count];

        for (int i = 0; i < bp.plannedPlayers.Length; i++) {
            // Safe to read slots[i].stats here because the guard above only passes when no slot is
            // null.
            bp.plannedPlayers[i] = new BattleableOoblet(slots[i].stats, 0, BattleableOoblet.BattleOobletType.playerOoblet);
        }

        ManagerSingleton<BattleHandler>.I().AttemptToInitiateBattle(BattleData.Create(bp), 0);

        // Wild battles call Consume on the favourite foods of the first opponent's type.
        if (IsWild()) {
            bp.plannedOpponents[0].oob.oobletType.FavouriteFoods().Consume();
        }
    }

    /// <summary>
    /// voluntaryWild counts as wild here, even though CanFlee allows fleeing from it.
    /// </summary>
    bool IsWild() {
        return bp.battleType == BattlePlan.BattleType.aggressiveWild ||
            bp.battleType == BattlePlan.BattleType.specialWild ||
            bp.battleType == BattlePlan.BattleType.voluntaryWild;
    }

}
