/*
 * A timed status effect placed on a battle ooblet. Most types count `turns` down on the holder's
 * own ticks and end at zero. A stun instead ends once the battle handler's current turn ID reaches
 * endOnTurnID. An effect with isCloneOf set reads and changes the source effect's counters, so its
 * holders share one countdown. Ending tells the holder and refreshes its effects.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BattleEffect
{
    public BattleMove_New.BattleMoveDo type;
    public int turns = 0;
    /// <summary>
    /// Used only by stun effects; a value of 0 means no end turn is set, and Tick_Ooblet then never
    /// ends the stun.
    /// </summary>
    public int endOnTurnID = 0;

    public float multiplier = 1f;

    public bool inDefinite;

    public MoveInBattle src;

    [System.NonSerialized]
    public BattleEffect isCloneOf;

    public List<BattleOoblet> additionalParticipants;


    private int startTurn;

    public BattleEffect()
    {
        if (ManagerSingleton<BattleHandler>.HasInstance)
        {
            // Without a BattleHandler instance, startTurn stays 0.
            startTurn = ManagerSingleton<BattleHandler>.instance.currentTurnID;
        }
    }




    public void RegisterVfx(GameObject fx, Transform target)
    {

    }


    public void End(BattleOoblet whoImOn)
    {
        whoImOn.EffectEnded(this);
        whoImOn.RefreshEffects();
    }

    public bool UseEndTurnID()
    {
        return type == BattleMove_New.BattleMoveDo.stun;
    }

    public int Turns()
    {
        if (isCloneOf != null)
        {
            return isCloneOf.turns;
        }

        return turns;
    }
    public int EndOfTurnID()
    {
        if (isCloneOf != null)
        {
            return isCloneOf.endOnTurnID;
        }

        return endOnTurnID;
    }

    //applicable with stuns
    //cause we dont track the stun per bp so have to calc instead
    public int GetDisplayTurn()
    {
        // Stuns with an even turn count show the remaining turn IDs halved and rounded up: an end
        // ID of 9 at turn 4 leaves 5, shown as 3. Odd counts show this effect's own `turns` field
        // rather than the source's.
        if (UseEndTurnID())
        {
            if (turns % 2 == 0)
            {
                int evenTurn = EndOfTurnID() - ManagerSingleton<BattleHandler>.instance.currentTurnID;
                if (evenTurn % 2 != 0)
                {
                    return (evenTurn + 1) / 2;
                }

                return evenTurn / 2;
            }

            return turns;
        }

        return Turns();
    }


    public bool DoesSomethingThisTick(bool ourTurn, bool early = false)
    {
        if (type == BattleMove_New.BattleMoveDo.busy)
        {
            // Only a busy effect on its holder's turn with one or fewer turns left counts as
            // acting.
            if (ourTurn && Turns() <= 1)
            {
                return true;
            }
        }
        return false;
    }

    public void Tick_Ooblet(BattleOoblet whoImOn, bool isOurTurn = true)
    {
        bool byTemporalTurn = UseEndTurnID();

        //decrement both by the ticks elapsed
        if (!inDefinite & !UseEndTurnID() && isOurTurn)
        {
            // Only non-stun effects that are not indefinite count down, and only on the holder's
            // own turn, so the other side's ticks cost nothing.
            OffsetTurns(-1);
        }


        if (byTemporalTurn)
        {
            int endCheckVal = EndOfTurnID();
            //end this if the turnID has been reach
            if (endCheckVal != 0)
            {
                if (ManagerSingleton<BattleHandler>.instance.currentTurnID >= endCheckVal)
                {
                    End(whoImOn);
                }
            }
        }
        else
        {
            // A non-stun effect ends once its shared count hits 0, including right after the
            // decrement above.
            if (Turns() <= 0)
            {
                End(whoImOn);
            }
        }

        whoImOn.RefreshEffects();
        // Every tick also makes all dead ooblets in the battle flee, not just this holder.
        ManagerSingleton<BattleHandler>.I().BD().FleeDeadOoblets();

    }


    public void OffsetTurns(int val)
    {
        if (isCloneOf != null)
        {
            isCloneOf.OffsetTurns(val);
            return;
        }

        // Clamped to 0..10000, so with 1 turn left an offset of -1 gives 0, and a further -1
        // leaves it at 0.
        turns = Mathf.Clamp(turns + val, 0, 10000);
    }
}
