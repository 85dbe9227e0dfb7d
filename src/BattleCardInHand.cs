/*
 * Drives one card in the battle hand. Init binds it to a MoveInBattle, clones a prefab as the
 * visible card root and renders the move into it, and in mouse mode wires pointer enter, exit and
 * click on the card's button. Each frame Update picks a placement transform from the card's state,
 * and TargetMatch copies that pose onto a private target object that the root eases toward.
 * SetState toggles raycasting, records the static selectedCard, demotes other selected cards,
 * notifies the battle handler and tooltip, and renames the object to the name CardSplayer filters
 * on. The mouse handlers act only while the battle is in playerChooseMove.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class BattleCardInHand : MonoBehaviour {
    public enum CardState {
        available,
        chosen,
        hidden,
        inactive,
        selected
    }
    public CardState state;
    public MoveInBattle move;
    public Transform target;
    public Transform discard;
    public Transform active;
    public Transform inactive;
    public Transform selected;
    public Transform root;
    public GameObject prefab;
    public UI_BattleMoveRenderer2 moveRenderer;
    /// <summary>
    /// Set by SetState whenever a card becomes chosen or selected; shared by every instance and not
    /// cleared when that card later leaves those states.
    /// </summary>
    public static BattleCardInHand selectedCard;
    public Transform keepThisUpright;

    public void Init(MoveInBattle m, Transform newParent) {
        move = m;
        m.card = this;
        this.state = CardState.available;

        // The clone is parented beside the prefab rather than under this object, so the root moves
        // on its own and Update eases it toward the target.
        this.root = GameObject.Instantiate(prefab, prefab.transform.parent).transform;
        this.root.gameObject.SetActive(true);
        moveRenderer = root.GetComponent<UI_BattleMoveRenderer2>();
        moveRenderer.Render(m.move, !m.CanBePerformed(), m, m.level);
        // Looked up once here; Update resets its world rotation every frame so the prompt button
        // stays level while the card tilts, and skips it if the lookup returned null.
        this.keepThisUpright = moveRenderer.transform.Find("confirmPrompt/aButton");

        if (ManagerSingleton<InputController>.I().UsingMouse()) {
            GameObject clickable = moveRenderer.transform.Find("cardButton").gameObject;
            AltButtonJuice2.AddUIEvent(MouseEntered, EventTriggerType.PointerEnter, clickable);
            AltButtonJuice2.AddUIEvent(MouseExited, EventTriggerType.PointerExit, clickable);
            AltButtonJuice2.AddUIEvent(Click, EventTriggerType.PointerClick, clickable);
        }
    }

    /// <summary>
    /// Hovering makes this card the selected one, and leaving sets it back to available whatever
    /// state it had.
    /// </summary>
    public void MouseEntered(BaseEventData eventData) {
        if (BattleHandler.StateIsNot(BattleHandler.BattleState.playerChooseMove))
            return;

        UI_BattleShowHand.instance.ThisCardWasSelected(this);
        SetState(CardState.selected);
    }

    private void MouseExited(BaseEventData eventData) {
        if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseMove)
            return;

        SetState(CardState.available);
    }

    private void Click(BaseEventData eventDat) {
        if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseMove)
            return;

        Debug.Log("CLICKED ON CARD");
        UI_BattleShowHand.instance.ThisCardWasClickedOn(this);
    }

    public void Refresh() {
        moveRenderer.Render(move.move, !move.CanBePerformed(), move, move.level);
    }

    public bool ThisBelongsToMe(GameObject obj) {
        return moveRenderer.gameObject == obj;
    }

    /// <summary>
    /// Only available or selected cards catch pointer raycasts, so hidden, chosen and inactive
    /// cards get no hover or click events.
    /// </summary>
    void MakeRaycastable(bool toggle) {
        root.Find("cardButton").GetComponent<Image>().raycastTarget = toggle;
    }

    public void UnselectOthers() {
        // Starts three parents up so that it reaches the other cards in the hand; this depends on
        // that exact hierarchy depth.
        BattleCardInHand[] cs = base.transform.parent.parent.parent.GetComponentsInChildren<BattleCardInHand>();
        foreach (BattleCardInHand c in cs) {
            if (c != this) {
                if (c.state == CardState.selected) {
                    c.SetState(CardState.available);
                }
            }
        }
    }

    public void SetState(CardState s) {
        MakeRaycastable(s == CardState.available || s == CardState.selected);

        state = s;
        // Both chosen and selected make this the card that the handler and the tooltip panel
        // report on.
        if (s == CardState.chosen || s == CardState.selected) {
            selectedCard = this;
            UnselectOthers();
            BattleHandler.I().ChosenCardChanged();

            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleCardTooltip>().Init(this);
        }
        // The name "ignore" makes CardSplayer.Refresh leave a hidden card out of the fan; every
        // other state gets "hook".
        if (s == CardState.hidden) {
            this.gameObject.name = "ignore";
        }
        else {
            this.gameObject.name = "hook";
        }
    }

    void Start() {
        // A bare scene object that only holds the pose the root eases toward; it is created in
        // Start, before Update uses it.
        target = new GameObject().transform;
    }

    void Update() {
        if (this.state == CardState.available) {
            TargetMatch(this.transform);
        }
        if (this.state == CardState.inactive) {
            TargetMatch(inactive);
        }
        if (this.state == CardState.chosen) {
            TargetMatch(active);
        }
        if (this.state == CardState.hidden) {
            TargetMatch(discard);
        }
        if (this.state == CardState.selected) {
            // A selected card takes the position and scale of the selected transform, but its
            // rotation is reset to identity so it stands upright.
            TargetMatch(selected, true);
        }

        if (keepThisUpright != null) {
            keepThisUpright.rotation = Quaternion.identity;
        }

        if (this.root == null || target == null)
            return;

            // With a factor of deltaTime*10 at 60 fps (about 0.17), the root covers roughly a
            // sixth of the remaining gap each frame; rotation uses 3 (about 0.05), so it turns
            // more slowly than it moves.
            root.position = Vector3.Lerp(root.position, target.position, Time.deltaTime * 10);
            root.rotation = Quaternion.Lerp(root.rotation, target.rotation, Time.deltaTime * 3);
            root.localScale = Vector3.Lerp(root.localScale, target.localScale, Time.deltaTime * 10);
        
    }

    /// <summary>
    /// Position and rotation are copied in world space, but scale is copied from the source's
    /// localScale, so scaling on the source's parents is not carried over.
    /// </summary>
    public void TargetMatch(Transform to, bool nullRot = false) {
        target.transform.position = to.transform.position;
        if (!nullRot) {
            target.transform.rotation = to.transform.rotation;
        }
        else {
            target.transform.rotation = Quaternion.identity;
        }
        target.transform.localScale = to.localScale;
    }
}
