/*
 * Runs one side of a card-style battle: it builds a deck of move cards from each ooblet's unlocked
 * moves plus a shared move set and extra cards, deals randomized hands, and tracks the team's
 * beats, points and team-wide effects. Timed rules are stored as TurnModification entries keyed by
 * a turn ID or a move ID, and the deal, hand-size and point methods query them by the battle
 * handler's current IDs. Point changes run as coroutines on the battle handler and take turns
 * through its shared doingSomething flag. CreateDeck must run before any deal, since DealHand,
 * AddToHand and the cost methods all read deck.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Rewired;

[System.Serializable]
public class BattleTeam
{
    /// <summary>
    /// Each element must be non-null: LivingMembers reads Stats() on every entry without a null
    /// check.
    /// </summary>
    public BattleOoblet[] ooblets;
    public List<MoveInBattle> hand;
    public List<MoveInBattle> deck;
    public int beats;
    public int teamPoints;
    public List<BattleEffect> teamEffects;
    public string teamName;
    public bool amPlayerTeam;

    /// <summary>
    /// Created lazily by AddMod, so every reader treats null as "no modifications".
    /// </summary>
    public List<TurnModification> turnModifications;
    /// <summary>
    /// Static, so one request is shared by both teams; only the player team acts on it, and it is
    /// cleared once a dealt hand holds exactly one signature.
    /// </summary>
    public static bool forceOneSignature;

    public int movesPerformed;
    public int movesPerformedThisTurn;
    public int additionalBeatCost;
    public int additionalHandSize;
    public int additionalTurnCount;
    public int additionalBeats;

    public float lastTimePointsChanged;

    public bool instantWin;


    /// <summary>
    /// Team 0 maps to the player team; any other value maps to the enemy team. Returns null when no
    /// battle handler exists.
    /// </summary>
    public static BattleTeam Get(int team)
    {
        if (!ManagerSingleton<BattleHandler>.HasInstance) { return null; }
        if (team == 0) { return ManagerSingleton<BattleHandler>.I().playerTeam; }
        return ManagerSingleton<BattleHandler>.I().enemyTeam;
    }

    /// <summary>
    /// Dead ooblets are always dropped; stunned and busy ones only when the matching flag is set.
    /// Each call builds a new list.
    /// </summary>
    public List<BattleOoblet> LivingMembers(bool excludeStunned = false, bool excludeBusy = false)
    {
        List<BattleOoblet> ret = new List<BattleOoblet>();
        foreach (BattleOoblet l in ooblets)
        {
            if (l.Stats().dead) { continue; }
            if (l.IsStunned() && excludeStunned) { continue; }
            if (l.IsBusy() && excludeBusy) { continue; }
            ret.Add(l);
        }
        return ret;
    }

    public string TeamName() { return teamName; }


    [System.Serializable]
    public class TurnModification
    {
        public Modification modification;
        public int val;
        public int turnID;
        public int moveID;
    }

    public enum Modification { notApplicable, additionalCards, additionalBeats, movePlayedTwice, additionalPointsPerMovePlayed, handSizeOverride, flipPoints, };

    /// <summary>
    /// Adds the entry with only type and value set; the public callers fill in turnID and moveID,
    /// using -1 for the key that does not apply.
    /// </summary>
    private TurnModification AddMod(Modification mod, int val)
    {
        if (turnModifications == null) { turnModifications = new List<TurnModification>(); }

        TurnModification newMod = new TurnModification();
        newMod.modification = mod;
        newMod.val = val;
        turnModifications.Add(newMod);
        return newMod;
    }

    /// <summary>
    /// Bound to the current turn ID, so it counts for the rest of this turn in every turn-keyed
    /// query.
    /// </summary>
    public void AddModification_ThisTurn(Modification mod, int val)
    {
        TurnModification newMod = AddMod(mod, val);
        newMod.turnID = ManagerSingleton<BattleHandler>.I().currentTurnID;
        newMod.moveID = -1;
    }

    public void AddModification_NextTurn(Modification mod, int val, bool unfriendlyMove)
    {
        TurnModification newMod = AddMod(mod, val);
        newMod.moveID = -1;
        // With current turn ID 5, an unfriendly move lands on turn 6 and any other on turn 7.
        newMod.turnID = ManagerSingleton<BattleHandler>.I().currentTurnID + (unfriendlyMove ? 1 : 2);
    }

    public void AddModification_NextMove(Modification mod, int val)
    {
        TurnModification newMod = AddMod(mod, val);
        // turnID -1 keeps this entry out of every turn-keyed query; only GetModificationCount_Move
        // finds it, through moveID.
        newMod.turnID = -1;
        newMod.moveID = ManagerSingleton<BattleHandler>.I().currentMoveID + 1;
    }

    /// <summary>
    /// Returns the largest value among matching entries, or 0 when none match. With
    /// handSizeOverride values 3 and 6 on the turn, it returns 6.
    /// </summary>
    public int GetModificationMax_Turn(Modification modificationType, int turnID)
    {
        if (turnModifications == null) { return 0; }

        // -999 marks "nothing found"; values of -999 or lower never replace it, so they too end up
        // reported as 0.
        int retValue = -999;
        for (int i = 0; i < turnModifications.Count; i++)
        {
            if (turnModifications[i].turnID != turnID) { continue; }
            if (turnModifications[i].modification != modificationType) { continue; }
            if (turnModifications[i].val <= retValue) { continue; }

            retValue = turnModifications[i].val;
        }
        if (retValue != -999) { return retValue; }
        return 0;
    }

    /// <summary>
    /// Sums the values of matching entries rather than counting them: two additionalCards entries
    /// of 1 and 2 give 3.
    /// </summary>
    public int GetModificationCount_Turn(Modification modificationType, int turnID)
    {
        int count = 0;
        if (turnModifications == null) { return 0; }

        for (int i = 0; i < turnModifications.Count; i++)
        {
            if (turnModifications[i].turnID != turnID) { continue; }
            if (turnModifications[i].modification != modificationType) { continue; }

            count += turnModifications[i].val;
        }
        return count;
    }

    public int GetModificationCount_Move(Modification modificationType, int moveID)
    {
        int count = 0;
        if (turnModifications == null) { return 0; }

        for (int i = 0; i < turnModifications.Count; i++)
        {
            if (turnModifications[i].moveID != moveID) { continue; }
            if (turnModifications[i].modification != modificationType) { continue; }

            count += turnModifications[i].val;
        }
        return count;
    }

    /// <summary>
    /// Returns the first match in insertion order, or null.
    /// </summary>
    public TurnModification GetModificationOfType(Modification mod, int turnID)
    {
        if (turnModifications == null) { return null; }

        for (int i = 0; i < turnModifications.Count; i++)
        {
            if (turnModifications[i].turnID != turnID) { continue; }
            if (turnModifications[i].modification != mod) { continue; }
            else { return turnModifications[i]; }
        }
        return null;
    }

    /// <summary>
    /// Net count: each hype effect adds one and each fluster subtracts one, so three hype and one
    /// fluster give 2.
    /// </summary>
    public int GetHypeAmount()
    {
        int count = 0;
        if (teamEffects == null) { return 0; }
        foreach (BattleEffect e in teamEffects)
        {
            if (e.type == BattleMove_New.BattleMoveDo.hype) { count++; continue; }
            if (e.type == BattleMove_New.BattleMoveDo.fluster) { count--; continue; }
        }
        return count;
    }


    /// <summary>
    /// Rebuilds deck from scratch. Team 0 adds the player move set and inventory extras; team 1
    /// adds a wild move set for the scene, or the player move set when tournamentOrNPCOrChallenging
    /// is set, plus the NPC's extra moves.
    /// </summary>
    public void CreateDeck(int team, bool tournamentOrNPCOrChallenging, NPCName npcName)
    {
        //make a deck out of the current movesets for each ooblet, and the player / wild sets.

        deck = new List<MoveInBattle>();
        for (int i = 0; i < ooblets.Length; i++)
        {
            // Stamps the team on each ooblet here, since the cards made below are bound to it.
            ooblets[i].team = team;
            BattleMoveSet.SetMove[] thisOobletsMovesList = ooblets[i].Stats().moveSet.moves;
            for (int j = 0; j < thisOobletsMovesList.Length; j++)
            {
                BattleMoveSet.SetMove set = thisOobletsMovesList[j];
                if (set.hasBeenUnlocked == false) { continue; }
                MoveInBattle mb = new MoveInBattle(team, set.moveObj, ooblets[i], set.currentLevel);
                // Ooblet i's move j gets (i+1)*100 + j - 10000: ooblet 0 move 2 gives -9898 and
                // ooblet 2 move 0 gives -9700. These stay negative, below the shared set's indices
                // (0 upward) and the extras' values (1000 upward).
                mb.sortingHelper = (i + 1) * 100;
                mb.sortingHelper += j;
                mb.sortingHelper -= 10000;
                deck.Add(mb);
            }
        }

        BattleMoveSet moveSetToAdd = null;

        if (team == 0) { moveSetToAdd = BattleLibrary.Get().playerMoveSet; }

        if (team == 1)
        {
            moveSetToAdd = BattleLibrary.GetWildMoveSet(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
            // The wild set is still looked up first and is then replaced.
            if (tournamentOrNPCOrChallenging) { moveSetToAdd = BattleLibrary.Get().playerMoveSet; }
        }

        for (int i = 0; i < moveSetToAdd.moves.Length; i++)
        {
            BattleMoveSet.SetMove set = moveSetToAdd.moves[i];
            if (set.hasBeenUnlocked == false) { continue; }
            // Shared moves have no owning ooblet, so OobletDied never removes them.
            MoveInBattle mb = new MoveInBattle(team, set.moveObj, null, set.currentLevel);
            mb.sortingHelper = i;
            deck.Add(mb);
        }

        //add otugs
        if (team == 0)
        {
            AddPlayerOtugs();
        }

        if (team == 1)
        {
            AddOpponentAdditionals(npcName);
        }
    }

    /// <summary>
    /// Any exception while reading the NPC data is logged and swallowed; moves added before it stay
    /// in the deck.
    /// </summary>
    private void AddOpponentAdditionals(NPCName who)
    {
        // NPCName.nobody means a wild fight, which has no additional moves.
        if (who == NPCName.nobody) { return; }
        try
        {
            var data = StaticNPCData.Get(who);
            BattleMove_New[] otugs = data.additionalMovesIfApplicable;
            if (otugs == null) { return; }
            for (int i = 0; i < (otugs == null ? 0 : otugs.Length); i++)
            {
                // Extra cards are made at level 0 with no owner.
                MoveInBattle mb = new MoveInBattle(1, otugs[i], null, 0);
                mb.sortingHelper = (i + 1000);
                deck.Add(mb);
            }
        }

        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    private void AddPlayerOtugs()
    {
        // A null inventory list gives zero iterations.
        List<OtugItem> maybeOtugs = ManagerSingleton<InventoryManager>.I().otugs;
        for (int i = 0; i < (maybeOtugs == null ? 0 : maybeOtugs.Count); i++)
        {
            MoveInBattle mb = new MoveInBattle(0, maybeOtugs[i].move, null, 0);
            mb.sortingHelper = (i + 1000);
            deck.Add(mb);
        }
    }

    /// <summary>
    /// Null entries are skipped. True as soon as any card in the deck can be performed.
    /// </summary>
    public bool HasMoveToPerform()
    {
        if (deck == null) { return false; }
        for (int i = 0; i < deck.Count; i++)
        {
            if (deck[i] == null) { continue; }
            if (deck[i].CanBePerformed()) { return true; }
        }
        return false;
    }

    public bool HasMoveToPerformInHand()
    {
        if (hand == null) { return false; }
        for (int i = 0; i < hand.Count; i++)
        {
            if (hand[i] == null) { continue; }
            if (hand[i].CanBePerformed()) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Replaces deck with a filtered copy instead of removing in place. Cards already in hand are
    /// not touched.
    /// </summary>
    public void OobletDied()
    {
        List<MoveInBattle> newDeck = new List<MoveInBattle>();
        foreach (MoveInBattle b in deck)
        {
            // Entries with a null owner (shared or extra moves) are kept; only moves of dead
            // ooblets are dropped.
            if (b.owner != null && b.owner.Stats().dead) { continue; }
            newDeck.Add(b);
        }
        deck = newDeck;
    }

    /// <summary>
    /// Beats become the base plus this turn's additionalBeats modifications plus the persistent
    /// additionalBeats: 3 + 1 + 0 gives 4. The hand is the first cards of a freshly shuffled
    /// filtered deck, so it never holds the same card twice.
    /// </summary>
    public void DealHand(int _beats, int baseHand)
    {
        List<MoveInBattle> deckFiltered = GetFilteredDeck();


        //set beats
        int addlBeats = 0;
        addlBeats = GetModificationCount_Turn(Modification.additionalBeats, ManagerSingleton<BattleHandler>.I().currentTurnID);

        addlBeats += additionalBeats;
        beats = _beats + addlBeats;


        // hand is replaced, not cleared, so references to the old list keep the old cards.
        hand = new List<MoveInBattle>();
        HelperMonkey.RandomizeList(deckFiltered);

        // Capped at the filtered deck's size, so the loop below cannot index past it.
        int loopNumber = GetHandSize(baseHand, deckFiltered.Count);

        for (int i = 0; i < loopNumber; i++)
        {
            hand.Add(deckFiltered[i]);
        }

        if (amPlayerTeam)
        {
            if (forceOneSignature) { ForceOneSignature(_beats, loopNumber); }
        }
    }

    /// <summary>
    /// The base plus this turn's additionalCards total plus additionalHandSize, unless a nonzero
    /// handSizeOverride maximum replaces it. Base 5 with +2 gives 7; an override of 3 gives 3; the
    /// result is then capped at maxSize.
    /// </summary>
    private int GetHandSize(int handsize_base, int maxSize)
    {
        int addlCards = GetModificationCount_Turn(Modification.additionalCards, ManagerSingleton<BattleHandler>.I().currentTurnID);
        addlCards += additionalHandSize;
        int ret = handsize_base + addlCards;

        int max = GetModificationMax_Turn(Modification.handSizeOverride, ManagerSingleton<BattleHandler>.I().currentTurnID);
        if (max != 0) { ret = max; }

        if (ret > maxSize) { ret = maxSize; }
        return ret;
    }

    /// <summary>
    /// In signature-only mode, from the battle plan's play style or the debug flag, only signature
    /// cards are kept; otherwise the whole deck is copied in order.
    /// </summary>
    private List<MoveInBattle> GetFilteredDeck()
    {
        List<MoveInBattle> deckFiltered = new List<MoveInBattle>();
        for (int i = 0; i < deck.Count; i++)
        {
            bool plannedModeSignaturesOnly = ManagerSingleton<BattleHandler>.I().BD().plan.playStyle == Tournament.PlayStyle.signaturesOnly;
            bool debug_GetSignaturesOnly = BattleData.DebugSignatureMovesOnly;

            if (!debug_GetSignaturesOnly && !plannedModeSignaturesOnly) { deckFiltered.Add(deck[i]); continue; }  //get all moves normally
            if (deck[i].move.cardType == BattleMove_New.CardType.signature) { deckFiltered.Add(deck[i]); } //we get to not add these unless we are a signature
        }
        return deckFiltered;
    }

    /// <summary>
    /// Counts signatures in the hand just dealt and clears the static request when there is exactly
    /// one.
    /// </summary>
    private void ForceOneSignature(int _beats, int _handSize)
    {
        int sigCount = 0;
        for (int i = 0; i < hand.Count; i++)
        {
            if (!hand[i].move.IsSignature()) { continue; }
            sigCount++;
        }
        if (sigCount == 1) { forceOneSignature = false; return; }

        List<MoveInBattle> deckFiltered = GetFilteredDeck();
        int deckSigCount = 0;
        for (int i = 0; i < deckFiltered.Count; i++) { if (deckFiltered[i].move.IsSignature()) { deckSigCount++; } }
        int nextHandSize = GetHandSize(_handSize, deckFiltered.Count);
        // Gives up when the deck has no signatures, the next hand would be empty, or there are too
        // few non-signatures to fill the rest. A deck of 10 with 2 signatures and a hand of 5
        // passes, since 8 is at least 4.
        if (deckSigCount == 0 || nextHandSize == 0 || deckFiltered.Count - deckSigCount < nextHandSize - 1) { return; }

        // This redeals recursively until the hand has exactly one signature. It stops when the
        // next deal could not give that. The hand size passed back in becomes the new base, so turn
        // bonuses are added again on each retry.
        DealHand(_beats, _handSize);
    }

    public void AddToDeck(BattleMove_New moveToAdd)
    {
        // The team index comes from comparing this object with the player team by reference.
        int _team = this == BattleTeam.Get(0) ? 0 : 1;
        deck.Add(new MoveInBattle(_team, moveToAdd, null, 0));
    }

    /// <summary>
    /// Shuffles the hand and drops the first number cards, so a hand of 5 with number 2 keeps 3,
    /// and a number above the hand size empties it. The hand's order changes as a side effect.
    /// </summary>
    public void DiscardRandomCard(int number, bool isPlayerHand)
    {
        HelperMonkey.RandomizeList(hand);
        int max = number;
        if (max > hand.Count) { max = hand.Count; }
        List<MoveInBattle> newList = new List<MoveInBattle>();
        for (int i = 0; i < hand.Count; i++)
        {
            if (i < max) { continue; }
            newList.Add(hand[i]);
        }
        hand = newList;

        if (!isPlayerHand) { return; }
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>(null, 0, -1).RefreshHand(false);
    }

    /// <summary>
    /// Removes every trepidation card from both deck and hand. The result counts only deck
    /// removals, so a card held in hand and also still in the deck is counted once.
    /// </summary>
    public int ClearTrepidation(bool isPlayerDeck)
    {
        int trepidationCount = 0;
        List<MoveInBattle> newDeck = new List<MoveInBattle>();
        for (int i = 0; i < deck.Count; i++)
        {
            BattleMove_New move = deck[i].move;
            // Compared by reference against the library's single trepidation move asset.
            if (move == BattleLibrary.Get().trepidationMove) { trepidationCount++; continue; }
            newDeck.Add(deck[i]);
        }
        deck = newDeck;

        List<MoveInBattle> newHand = new List<MoveInBattle>();

        for (int i = 0; i < hand.Count; i++)
        {
            BattleMove_New move = hand[i].move;
            if (move == BattleLibrary.Get().trepidationMove) { continue; }
            newHand.Add(hand[i]);
        }
        hand = newHand;
        if (isPlayerDeck) { ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>(null, 0, -1).RefreshHand(false); }

        RefreshEffects();
        return trepidationCount;
    }

    /// <summary>
    /// Overwrites the beat total, unlike AddBeatNow, and tells the selector UI which side changed.
    /// </summary>
    public void SetBeatsNow(int number)
    {
        beats = number;
        int currentSide = (this == BattleTeam.Get(0)) ? 0 : 1;
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>(null, 0, -1).ActionPointsAdded(currentSide);
    }

    public void AddBeatNow(int number)
    {
        beats += number;

        int currentSide = (this == BattleTeam.Get(0)) ? 0 : 1;
        ManagerSingleton<UIManager>.I().GetPanel<UI_BattleOobletSelector>(null, 0, -1).ActionPointsAdded(currentSide);

        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().addBeats);
    }

    /// <summary>
    /// While a flipPoints modification is active this turn, a gain becomes a loss. allowFlip false
    /// on the redirected call stops it from flipping back.
    /// </summary>
    public void AddPointNow(int number, bool allowFlip = true)
    {
        if (GetModificationCount_Turn(Modification.flipPoints, ManagerSingleton<BattleHandler>.I().currentTurnID) >= 1 && allowFlip) { DepletePointsNow(number, false); return; }

        // Run on the battle handler, because BattleTeam is a plain class and cannot start
        // coroutines itself.
        ManagerSingleton<BattleHandler>.I().StartCoroutine(AddPointsWhenReady(number));
    }

    IEnumerator AddPointsWhenReady(int num)
    {
        // Waits for the shared doingSomething flag and then holds it for half a real-time second,
        // so point changes from both teams run one at a time.
        while (ManagerSingleton<BattleHandler>.I().doingSomething) { yield return null; }
        ManagerSingleton<BattleHandler>.I().doingSomething = true;
        teamPoints += num;
        lastTimePointsChanged = Time.time;

        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().changePoints);
        // Gains of 1 or 2 play the small sound and gains of 3 or more the larger one; zero or
        // negative amounts play only the change sound.
        if (num > 0) { if (num < 3) { ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().earnPoints2_small); } else { ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().earnPoints2); } };
        yield return new WaitForSecondsRealtime(0.5f);
        ManagerSingleton<BattleHandler>.I().doingSomething = false;
    }

    IEnumerator DepletePointsWhenReady(int num)
    {
        while (ManagerSingleton<BattleHandler>.I().doingSomething) { yield return null; }
        ManagerSingleton<BattleHandler>.I().doingSomething = true;
        // Clamped again when it runs, because points may have changed while it waited: with 4
        // points, a loss of 6 removes 4.
        num = Mathf.Clamp(num, 0, teamPoints);
        teamPoints -= num;
        lastTimePointsChanged = Time.time;

        if (num > 0)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().changePoints);
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().losePoints2);
        }
        yield return new WaitForSecondsRealtime(0.5f);
        ManagerSingleton<BattleHandler>.I().doingSomething = false;
    }

    public bool RecentlyChangedPoints()
    {
        // True within one second of the last change, measured in scaled game time.
        return (Time.time - lastTimePointsChanged < 1f);
    }

    /// <summary>
    /// Mirror of AddPointNow: flipPoints turns a loss into a gain, and the amount is clamped to
    /// current points before it is queued.
    /// </summary>
    public void DepletePointsNow(int number, bool allowFlip = true)
    {
        if (GetModificationCount_Turn(Modification.flipPoints, ManagerSingleton<BattleHandler>.I().currentTurnID) >= 1 && allowFlip) { AddPointNow(number, false); return; }

        int actualNumber = Mathf.Clamp(number, 0, teamPoints);
        ManagerSingleton<BattleHandler>.I().StartCoroutine(DepletePointsWhenReady(actualNumber));
    }

    /// <summary>
    /// Picks a random signature card from a shuffled copy of the opponent's deck and puts a copy at
    /// the same level into this hand, owned by forWhom. It is not added to this deck. Nothing
    /// happens when the opponent has no signature.
    /// </summary>
    public void StealSignatureMove(BattleTeam opponentTeam, BattleOoblet forWhom)
    {
        MoveInBattle[] randomOppOpts = opponentTeam.deck.ToArray();
        HelperMonkey.RandomizeBuiltinArray<MoveInBattle>(randomOppOpts);

        MoveInBattle signatureMove = null;
        for (int i = 0; i < randomOppOpts.Length; i++)
        {
            if (!randomOppOpts[i].move.IsSignature()) { continue; }
            signatureMove = randomOppOpts[i];
            break;
        }

        if (signatureMove == null) { return; }

        MoveInBattle clone = new MoveInBattle(this == BattleTeam.Get(0) ? 0 : 1, signatureMove.move, forWhom, signatureMove.level);
        // Takes its modifiers from this team's first deck card, so the deck must not be empty.
        clone.CopyModifiers(deck[0]);
        hand.Add(clone);
        if (clone.team == 0)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>(null, 0, -1).CardAdded(clone);
        }
    }

    public BattleEffect GetEffectOfType(BattleMove_New.BattleMoveDo type)
    {
        if (teamEffects == null) { return null; }
        foreach (BattleEffect e in teamEffects)
        {
            if (e.type != type) { continue; }
            return e;
        }
        return null;
    }

    /// <summary>
    /// participantsNumber - 1 selects the default beats and hand size for the battle's participant
    /// count. biggerHand sets the player's base hand to 8, and the player's hand panel is closed
    /// and rebuilt to show the new deal.
    /// </summary>
    public void ReDealHand(bool biggerHand)
    {
        int index = (ManagerSingleton<BattleHandler>.I().participantsNumber - 1);

        if (amPlayerTeam)
        {
            DealHand(BattleLibrary.Get().defaultActionPoints_player[index], biggerHand ? 8 : BattleLibrary.Get().defaultHandSize_player[index]);
            UI_BattleShowHand.CloseIfInstanced(true);
            ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>(null, 0, -1).Init();
        }
        else
        {
            DealHand(BattleLibrary.Get().defaultActionPoints_enemy[index], BattleLibrary.Get().defaultHandSize_enemy[index]);
        }
    }

    /// <summary>
    /// Draws up to num random cards not already in hand, compared by reference, so a card is never
    /// held twice.
    /// </summary>
    public void AddToHand(int num, bool costsZeroThisTurn)
    {
        List<MoveInBattle> deckCopy = new List<MoveInBattle>();

        foreach (MoveInBattle move in deck)
        {
            // Only cards not already in hand can be drawn. Asking for more than remain draws only
            // what remains.
            if (hand.Contains(move)) { continue; }
            deckCopy.Add(move);
        }

        HelperMonkey.RandomizeList(deckCopy);

        for (int i = 0; i < num && i < deckCopy.Count; i++)
        {
            //calculate what type of move it would have been had it been in your hand
            MoveInBattle localMove = deckCopy[i];
            // Copies the first hand card's modifiers so the drawn card matches the cost rules
            // already on the hand; with an empty hand it keeps its own.
            if (hand.Count > 0) { localMove.CopyModifiers(hand[0]); }

            hand.Add(localMove);
            if (costsZeroThisTurn) { localMove.CostZeroThisTurn(); }
            if (localMove.team == 0) { ManagerSingleton<UIManager>.I().GetPanel<UI_BattleShowHand>(null, 0, -1).CardAdded(localMove); }
        }
    }

    /// <summary>
    /// Ordinary cards leave the hand but stay in the deck for later deals; one-time-use cards also
    /// leave the deck and, for the player, are consumed from the inventory.
    /// </summary>
    public void ConsumeMove(MoveInBattle move)
    {
        hand.Remove(move);
        if (move.move.cardType == BattleMove_New.CardType.oneTimeUseGeneric)
        {
            deck.Remove(move);
            if (amPlayerTeam) { ManagerSingleton<InventoryManager>.I().ConsumeOtug(move.move); }
        }
        Stats.Statistics.BattleMoveUsed(move.move);
    }

    /// <summary>
    /// Shuffles the current costs among the deck's cards for this turn, so the set of costs stays
    /// the same: costs 1, 2, 3 might become 3, 1, 2.
    /// </summary>
    public void RandomizeMoveCosts()
    {
        List<int> myCosts = new List<int>();
        foreach (MoveInBattle move in deck) { myCosts.Add(move.GetBeatsCost()); }
        HelperMonkey.RandomizeList(myCosts);

        for (int i = 0; i < deck.Count; i++)
        {
            deck[i].CostXThisTurn(myCosts[i]);
        }
    }

    public void AllMovesCostMaxXThisTurn(int x)
    {
        for (int i = 0; i < deck.Count; i++)
        {
            deck[i].CostMaxXThisTurn(x);
        }
    }

    public void AllMovesCostAdditionalXNextTurn(int x)
    {
        for (int i = 0; i < deck.Count; i++)
        {
            // Reads each card's cost for the next turn ID and adds x, so an existing next-turn
            // cost of 2 with x 1 becomes 3.
            int baseCost = deck[i].GetBeatsCost(ManagerSingleton<BattleHandler>.I().currentTurnID + 1);
            deck[i].CostXNextTurn(baseCost + x);
        }
    }

    public void AllMovesCostAdditionalXThisTurn(int x)
    {
        for (int i = 0; i < deck.Count; i++)
        {
            int baseCost = deck[i].GetBeatsCost();
            deck[i].CostXThisTurn(baseCost + x);
        }
    }


    public void DepleteActionPoints(int num)
    {
        beats -= num;
    }

    public int CountEffectsOfType(BattleMove_New.BattleMoveDo effect)
    {
        if (teamEffects == null) { return 0; }
        int count = 0;
        for (int i = 0; i < teamEffects.Count; i++)
        {
            if (teamEffects[i].type != effect) { continue; }
            count++;
        }
        return count;
    }

    /// <summary>
    /// Removes up to maxAmountToRemove matching effects in list order; the default of 10000 clears
    /// them all. Returns how many were removed and refreshes the members' effects.
    /// </summary>
    public int RemoveEffectsOfType(BattleMove_New.BattleMoveDo effect, int maxAmountToRemove = 10000)
    {
        if (teamEffects == null) { return 0; }

        int count = 0;
        List<BattleEffect> newList = new List<BattleEffect>();
        for (int i = 0; i < teamEffects.Count; i++)
        {
            if (count < maxAmountToRemove && teamEffects[i].type == effect) { count++; }
            else { newList.Add(teamEffects[i]); }
        }

        teamEffects = newList;
        RefreshEffects();
        return count;
    }

    public BattleEffect AddEffect(int turns, BattleMove_New.BattleMoveDo type)
    {
        if (teamEffects == null) { teamEffects = new List<BattleEffect>(); }

        BattleEffect newEffect = new BattleEffect();
        newEffect.type = type;
        // Effects that use an end turn ID store an absolute turn: at turn 4 with turns 2 it ends
        // on turn 6. Others store the count in turns.
        if (newEffect.UseEndTurnID()) { newEffect.endOnTurnID = (ManagerSingleton<BattleHandler>.instance.currentTurnID + turns); }
        else { newEffect.turns = turns; }

        teamEffects.Add(newEffect);
        RefreshEffects();
        return newEffect;
    }

    public void RefreshEffects()
    {
        // LivingMembers builds a new list on every call, here twice per iteration.
        for (int i = 0; i < LivingMembers().Count; i++)
        {
            LivingMembers()[i].RefreshEffects();
        }
        UI_BattleOobletSelector.instance.RefreshEffects(this == BattleTeam.Get(0) ? 0 : 1);
    }


    /// <summary>
    /// Null entries in the library array are removed before the list is returned.
    /// </summary>
    public static List<CollectableItem> RandomItemsAppropriateForBattle()
    {
        return HelperMonkey.ClearNulls(HelperMonkey.ArrayToList<CollectableItem>(ItemLibrary.Get().appropriateForBunglebeeMove));
    }

    /// <summary>
    /// Rolls the chance against a base of 100 and then picks an item for the move type.
    /// Random.Range with integers excludes its upper bound, so Range(0, 3) chooses among the three
    /// options.
    /// </summary>
    public void ItemGet(BattleOoblet owner, BattleMove_New.BattleMoveDo moveAction, float chance)
    {
        bool success = HelperMonkey.PercentBasedChance(chance, 100f);
        if (!success) { return; }
        CollectableItem getThis = null;

        switch (moveAction)
        {

            case BattleMove_New.BattleMoveDo.itemGet_basicItem:
                OobletsItem[] itemOptions = new OobletsItem[3] { ItemLibrary.Get().planklet, ItemLibrary.Get().nurny, ItemLibrary.Get().gummy };
                getThis = itemOptions[UnityEngine.Random.Range(0, 3)] as CollectableItem;
                break;

            case BattleMove_New.BattleMoveDo.itemGet_cropSeed:
                WorldItemManager.CropTag[] stuffArr = new WorldItemManager.CropTag[4] { WorldItemManager.CropTag.sweetiebeetie, WorldItemManager.CropTag.caroot, WorldItemManager.CropTag.muz, WorldItemManager.CropTag.clothplant };
                getThis = FullItemLibrary.Get().GetSeedItem(stuffArr[UnityEngine.Random.Range(0, 4)]);
                break;

            case BattleMove_New.BattleMoveDo.itemGet_betterCropSeed:
                WorldItemManager.CropTag[] stuffArr2 = new WorldItemManager.CropTag[4] { WorldItemManager.CropTag.pompadoot, WorldItemManager.CropTag.flooti, WorldItemManager.CropTag.lopauliflower, WorldItemManager.CropTag.springbean };
                getThis = FullItemLibrary.Get().GetSeedItem(stuffArr2[UnityEngine.Random.Range(0, 4)]);
                break;

            case BattleMove_New.BattleMoveDo.itemGet_gember:
                getThis = ItemLibrary.Get().gember;
                break;

            case BattleMove_New.BattleMoveDo.itemGet_rockyThing:
                OobletsItem[] itemOptions2 = new OobletsItem[3] { ItemLibrary.Get().gember, ItemLibrary.Get().oobsidian, ItemLibrary.Get().droostral };
                getThis = itemOptions2[UnityEngine.Random.Range(0, 3)] as CollectableItem;
                break;

            case BattleMove_New.BattleMoveDo.itemGet_random:
                List<CollectableItem> items = RandomItemsAppropriateForBattle();
                getThis = items[UnityEngine.Random.Range(0, items.Count)];
                break;
        }

        // The pickup is shown on the ooblet for either team, but only team 0 receives it.
        HelperMonkey.I().NewItemGet_Ooblet(getThis, owner.OC());
        if (owner.team != 0) { return; }
        // A gummy is turned into one unit of money instead of an inventory item.
        if (getThis == ItemLibrary.Get().gummy) { ManagerSingleton<InventoryManager>.I().money += 1; } else { InventoryManager.PlayerInv().Add(getThis, 1, false); }
    }
}
