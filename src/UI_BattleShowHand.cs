/*
 * Displays the player team's battle hand as cards and handles choosing one of them. On its first
 * call, Init builds one card per move by cloning the hidden template srcCard; later calls only
 * refresh. RefreshHand drops cards whose move has left the hand or whose owner is dead, sorts the
 * rest by sortingHelper and restores the selection index. Update reads left, right and confirm
 * input only in playerChooseMove with no modal open. ChoseMove stores the move on BattleHandler
 * and moves the battle to playerConfirmTarget. selectedCard is always an index into the current
 * filtered and sorted cards list, which every method shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_BattleShowHand : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Set by RecordInstance; the static CloseIfInstanced works through it.
	/// </summary>
	public static UI_BattleShowHand instance;

	/// <summary>
	/// Points at playerTeam.hand and is re-read on every RefreshHand, so membership checks follow
	/// the battle's current hand.
	/// </summary>
	List<MoveInBattle> hand;
	public GameObject srcCard;
	/// <summary>
	/// After RefreshHand this holds only selectable cards; hidden cards stay in the scene but leave
	/// this list.
	/// </summary>
	List<BattleCardInHand> cards;

	/// <summary>
	/// Horizontal offset used while the battle is in one of the four player-turn states; all other
	/// states use 10.
	/// </summary>
	public float splay = 200;

	bool init;

	CardSplayer cardSplayer;

	/// <summary>
	/// Index into cards, or -1 after an interactable refresh that leaves no cards.
	/// </summary>
	int selectedCard;

	public GameObject performBtn;

	public void RecordInstance()
    {
		instance = this;
	}

	public void Init()
    {
		srcCard.SetActive(false);

		// Cards are built only once; repeat calls reuse the existing cards and just refresh them.
		if (init)
        {
			RefreshHand();
		}
		else
        {
			init = true;

			hand = ManagerSingleton<BattleHandler>.I().playerTeam.hand;

			cards = new List<BattleCardInHand>();

			foreach (MoveInBattle e in hand)
			{
				CreateCard(e);
			}
			
			GetComponentInChildren<CardSplayer>().Refresh();

			selectedCard = 0;
			cards[selectedCard].SetState(BattleCardInHand.CardState.selected);

			RefreshHand();
			// Moved to the last sibling so it draws above the cards.
			performBtn.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Clones the template, initialises it with the move and the "panel" child, and parents it
	/// beside the template without keeping world position. The card goes to the end of cards until
	/// OrderHand sorts it.
	/// </summary>
	BattleCardInHand CreateCard(MoveInBattle move)
    {
		GameObject g = Instantiate(srcCard);
		BattleCardInHand card = g.GetComponent<BattleCardInHand>();
		card.gameObject.SetActive(true);
		card.Init(move, transform.Find("panel"));

		card.transform.SetParent(srcCard.transform.parent, false);

		cards.Add(card);

		return card;
	}
	public static void CloseIfInstanced(bool instant = false)
	{
		if (instance == null) return;
		// An alert already closing is left alone, so a close is never started twice.
		if (instance.closing) return;

		if (instant)
		{
			instance.BeginInstantClose();
		}
		else
        {
			instance.BeginClose();
		}
	}

    /// <summary>
    /// Selectable only while the move is still in hand and its owner, if it has one, is not dead; a
    /// null owner counts as alive.
    /// </summary>
    bool CanSelectCard(BattleCardInHand card)
    {
		if (!hand.Contains(card.move)) return false;

		if (card.move.owner != null && card.move.owner.Stats().dead) return false;

		return true;
    }

	/// <summary>
	/// dir 1 takes the first selectable index above selectedCard, and any other value takes the
	/// nearest one below; there is no wrap. Example: selected 1 and card 2 dead gives 3 for dir 1.
	/// When nothing is found, the selection and sound stay unchanged.
	/// </summary>
	void SelectNextCard(int dir)
    {
		int n = -1;
		if (dir == 1)
        {
			for (int i = 0; i < cards.Count; i++)
			{
				if (i > selectedCard && CanSelectCard(cards[i]))
				{
					n = i;
					break;
				}
			}
		}
		else
        {
			for (int i = cards.Count - 1; i >= 0; i--)
			{
				if (i < selectedCard && CanSelectCard(cards[i]))
				{
					n = i;
					break;
				}
			}
		}
		

		if (n == -1) return;
		if (HelperMonkey.OutOfRange(n, cards.Count)) return;
		AudioLibrary.Get().cards_handScroll.PlayRandom();
		cards[selectedCard].SetState(BattleCardInHand.CardState.available);
		selectedCard = n;
		cards[n].SetState(BattleCardInHand.CardState.selected);
	}

	public void Update()
    {
		if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerConfirmTarget)
        {
			performBtn.SetActive(false);
		}

		// Runs before the early returns so the fan width follows the battle state even while a
		// modal is open.
		Splay();

		if (ManagerSingleton<UIManager>.I().highestModal != null) return;

		if (ManagerSingleton<BattleHandler>.I().battleState_new!= BattleHandler.BattleState.playerChooseMove)
		{
			return;
		}

		if (RepeatInput.I().right.now) SelectNextCard(1);
		if (RepeatInput.I().left.now) SelectNextCard(-1);

		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);
		if (input.ConfirmButton(player, false))
		{
			ChooseSelectedMove();
		}
	}

	/// <summary>
	/// The sound and perform button follow any in-range index; ChoseMove then makes its own checks.
	/// </summary>
	void ChooseSelectedMove()
    {
		if (!HelperMonkey.OutOfRange(selectedCard, cards.Count))
        {
			AudioLibrary.Get().cards_selectCard.Play();
			ChoseMove(cards[selectedCard]);

			performBtn.SetActive(true);
		}
	}

	/// <summary>
	/// A click first moves the selection to the card, then tries to choose it.
	/// </summary>
	public void ThisCardWasClickedOn(BattleCardInHand card)
    {
		if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseMove) return;
		ThisCardWasSelected(card);
		ChooseSelectedMove();
	}

	/// <summary>
	/// Finds the card's index by reference and plays the scroll sound only when the index actually
	/// changes.
	/// </summary>
	public void ThisCardWasSelected(BattleCardInHand card)
    {
		if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseMove) return;
		int i = 0;
		foreach (BattleCardInHand ca in cards)
		{
			if (ca == card)
            {
				if (selectedCard != i) AudioLibrary.Get().cards_handScroll.PlayRandom();
				selectedCard = i;
				return;
            }
			i++;

		}
		Debug.LogWarning("HURMM WHA HAPPA??");
	}

    BattleCardInHand GetSelectedCard()
    {
		return HelperMonkey.SafeFetch_List(selectedCard, cards);
    }
	
	void Splay()
    {
		if (cardSplayer == null)
        {
			cardSplayer = GetComponentInChildren<CardSplayer>();
        }
		float f = splay;

		// Outside the four player-turn states, the offset drops to 10, which narrows the fan.
		if (ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseTarget &&
			ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerChooseMove &&
			ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerConfirmTarget &&
			ManagerSingleton<BattleHandler>.I().battleState_new != BattleHandler.BattleState.playerConfirmMove)
        {
			f = 10;
        }

		cardSplayer.horizontalOffset = f;
	}

	/// <summary>
	/// The refresh is non-interactable, so selectable cards become inactive and no card is marked
	/// selected.
	/// </summary>
	public void CardAdded(MoveInBattle card)
    {
		CreateCard(card);
		RefreshHand(false);
    }

	public void RefreshHand(bool interactable = true)
    {
		hand = ManagerSingleton<BattleHandler>.I().playerTeam.hand;
		List<BattleCardInHand> revised = new List<BattleCardInHand>();
 		foreach(BattleCardInHand card in cards)
        {
			card.Refresh();

			if (CanSelectCard(card))
            {
				card.SetState((interactable) ? BattleCardInHand.CardState.available : BattleCardInHand.CardState.inactive);
				revised.Add(card);
            }
			else
            {
				card.SetState(BattleCardInHand.CardState.hidden);
            }
        }

		// Cards replaced here can no longer be reached through selectedCard.
		cards = revised;

		OrderHand();

		if (interactable)
        {
			if (cards.Count == 0)
			{
				selectedCard = -1;
			}
			else
            {
				// Keeps the index if it is still in range, else resets to 0. Example: selected 4,
				// refresh leaves 3 cards, 4 is out of range, so 0.
				selectedCard = (HelperMonkey.OutOfRange(selectedCard, cards.Count)) ? 0 : selectedCard;
				cards[selectedCard].SetState(BattleCardInHand.CardState.selected);
			}
        }

		GetComponentInChildren<CardSplayer>().Refresh();
		performBtn.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Sorts ascending by sortingHelper, then sends each card's transform and root to the end of
	/// its siblings in that order, so later cards draw on top.
	/// </summary>
	public void OrderHand()
    {
		BattleCardInHand[] sorted = cards.ToArray();
		Array.Sort(sorted, delegate (BattleCardInHand x, BattleCardInHand y)
		{
			return x.move.sortingHelper.CompareTo(y.move.sortingHelper);
		});
		cards = HelperMonkey.ArrayToList(sorted);
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].transform.SetAsLastSibling();
			cards[i].root.SetAsLastSibling();
		}
	}

	public void CardWasDiscarded(MoveInBattle move)
    {

    }

	public void MoveClickedOn(GameObject move)
    {
        foreach (BattleCardInHand c in cards)
        {
			if (c.ThisBelongsToMe(move))
			{
				ChoseMove(c);
				return;
			}
        }
    }

	public BattleCardInHand MoveRendererToCard(GameObject move)
    {
		foreach (BattleCardInHand c in cards)
		{
			if (c.ThisBelongsToMe(move))
			{
				return c;
			}
		}
		return null;
	}

	public void ChoseMove(BattleCardInHand card)
	{
		// Checks run in order: battle state, CanBePerformed (shows an error tip with the reason),
		// then hand membership.
		if (BattleHandler.StateIsNot(BattleHandler.BattleState.playerChooseMove)) return;
		if (!card.move.CanBePerformed())
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).
				Init(card.move.cantBePerformed_reason);
			return;
		}

		MoveInBattle move = card.move;

		if (!hand.Contains(move)) return;

		ManagerSingleton<BattleHandler>.I().chosenMove_new = move;

		// HideHand runs first so its inactive state on the chosen card is then overwritten with
		// chosen.
		HideHand();
		card.SetState(BattleCardInHand.CardState.chosen);
		GetComponentInChildren<CardSplayer>().Refresh();

		ManagerSingleton<BattleHandler>.I().TransitionState(BattleHandler.BattleState.playerConfirmTarget);
	}
	public void ClickPerform()
	{
		ManagerSingleton<BattleHandler>.I().ConfirmOobletSelected();
	}

	/// <summary>
	/// Cards whose move is still in hand go inactive, the rest hidden; the card tooltip is also
	/// closed.
	/// </summary>
	public void HideHand()
    {
        foreach (BattleCardInHand c in cards)
		{
			c.SetState(hand.Contains(c.move)
				? BattleCardInHand.CardState.inactive 
				: BattleCardInHand.CardState.hidden);
        }
		
		UI_BattleCardTooltip.instance.BeginClose();
	}
}
