/*
 * Wraps one playable move for a team, tying a BattleMove_New to its owner, level and team index,
 * with per-turn cost modifiers layered on top. The Cost methods record modifiers keyed by turn
 * number and type, and GetBeatsCost reads them back to price the move. CanBePerformed_Reason runs
 * ordered checks ending with that price against the team's beats. CanBePerformed turns the result
 * into text, and ApplyMove runs the move and bumps the team's counters.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MoveInBattle
{
    /// <summary>
    /// CanBePerformed maps each member to a message by its integer position, so the messages array
    /// must keep this exact order.
    /// </summary>
    public enum CantPerformReason
    {
        none, 
        oobletIsStunned,
        oobletHasRetired,
        nobodyToTarget,
        notEnoughBeats,
        oobletIsBusy,
        nobodyCanPerformThisCard,
        trepdiation,
        cantBePerformedByAI,
        cantBePerformedByAIAgainThisBattle,
        alreadyPerformedToday,
    }

    public enum MoveModifierType
    {
        costsZero,
        costsX,
        costsMaxX
    }

    public BattleMove_New move;
    public BattleOoblet owner;
    public BattleCardInHand card;
    public BattleOoblet     finalTarget;
    public List< BattleOoblet > appropriateTargets;
    public List< BattleOoblet > participants ;
    public int level;
    public int team;
    public int sortingHelper;
    public bool performedThisBattle = false;

    [System.Serializable]
    public class MoveModifier
    {
        public MoveModifier( int t, MoveModifierType m)
        {
            turnID = t;
            modifierType = m;
        }
        public int     turnID;
        public int     moveID;
        public int val;
        public MoveModifierType modifierType;
    }

    /// <summary>
    /// The list is null until the first AddModification. Entries are never removed here, so stale
    /// ones just stop matching by turnID.
    /// </summary>
    List< MoveModifier > modifications;


    public BattleTeam GetBattleTeam(bool opposing = false)
    {
        // With opposing false, team 0 gets the player team and any other value the enemy team.
        // With opposing true this flips, so team 1 gets the player team.
        if( team == (opposing ? 1 : 0))
            return ManagerSingleton< BattleHandler >.I().playerTeam;
        else return ManagerSingleton< BattleHandler >.I().enemyTeam;
    }
    public MoveInBattle( int _team, BattleMove_New m, BattleOoblet _owner, int _level )
    {
        owner = _owner;
        move = m;
        level = _level;
        team = _team;
    }
    public int GetBeatsCost()
    {
        return GetBeatsCost( ManagerSingleton< BattleHandler >.I().currentTurnID );
    }
    public int GetBeatsCost( int turnID  )
    {
        // The price is chosen in priority order: costsX values summed plus overcharge, else
        // overcharge alone in the all-moves-free style, else the level's ap plus overcharge. For
        // example, costsX values 2 and 3 with overcharge 1 give 6.
        int overchargedCost = GetBattleTeam().additionalBeatCost;
        int cost = 0;
        MoveModifier[] modifiers = GetAllModificationOfType( MoveModifierType.costsX, turnID );
        if( modifiers != null &&
            modifiers.Length > 0 )
        {
            for( int j=0; j< modifiers.Length; j++)
            {
                cost += modifiers[j].val;
            }
            cost += overchargedCost;
  
        }
        else if ( ManagerSingleton< BattleHandler >.I().BD().plan.playStyle == Tournament.PlayStyle.allMovesFree )
            cost = overchargedCost;
        else cost = move.GetLvl( level ).ap + overchargedCost;
        cost = Mathf.Max( cost, 0 );
        MoveModifier[] modifiersMax = GetAllModificationOfType( MoveModifierType.costsMaxX, ManagerSingleton< BattleHandler >.I().currentTurnID );
        int costMax = 9999;
        if( modifiersMax != null &&
            modifiersMax.Length > 0 )
        {
            // The cap is the largest costsMaxX value, so caps 4 and 2 turn that 6 into 4.
            costMax = 0;
            for( int j=0; j< modifiersMax.Length; j++)
            {
                if( modifiersMax[j].val > costMax )
                    costMax = modifiersMax[j].val;
                    
            }
        }
        // A costsZero modifier only applies when no costsX or costsMaxX modifier matched, because
        // this branch returns first.
        if( ( modifiers != null && modifiers.Length > 0 ) ||
            ( modifiersMax != null && modifiersMax.Length > 0 ) )
        {
            return Mathf.Min( cost, costMax );
        }
        else if( HasModificationOfType( MoveModifierType.costsZero, ManagerSingleton< BattleHandler >.I().currentTurnID ) )
        {
            return 0;
        }
        return cost;
    }

    public BattleMove_New.TargetType  GetUsage()
    {
        if( owner == null )
            return BattleMove_New.TargetType.legacy_notApplicable;
        return move.targetType;
    }
    public void ApplyMove()
    {
        int count = 1;
        // A movePlayedTwice team modifier for this turn applies the move twice, and each pass
        // counts on the team's move counters.
        BattleTeam.TurnModification multiUseTeamMod = (team == 0 ? ManagerSingleton<BattleHandler>.I().playerTeam : ManagerSingleton<BattleHandler>.I().enemyTeam).GetModificationOfType(BattleTeam.Modification.movePlayedTwice, ManagerSingleton<BattleHandler>.I().currentTurnID);
        if( multiUseTeamMod != null )
            count = 2;
        for( int i=0; i< count; i++)
        {
            move.ApplyMove( this );
            BattleTeam t = team == 0 ? ManagerSingleton< BattleHandler >.instance.playerTeam : ManagerSingleton< BattleHandler >.instance.enemyTeam;
            t.movesPerformed ++;
            t.movesPerformedThisTurn ++;
            performedThisBattle = true;

        }
        // Moving the modifier to turn -1 spends it after this one move.
        if( multiUseTeamMod != null )
            multiUseTeamMod.turnID = -1;
    }
    public void CostZeroThisTurn()
    {
        AddModification( MoveModifierType.costsZero, ManagerSingleton< BattleHandler >.I().currentTurnID );
    }
    public void CostXThisTurn( int x )
    {
        AddModification( MoveModifierType.costsX, ManagerSingleton< BattleHandler >.I().currentTurnID ).val = x;
    }
    public void CostXNextTurn( int x )
    {
       // These cover the two following turns, not the current one.
       AddModification( MoveModifierType.costsX, ManagerSingleton< BattleHandler >.I().currentTurnID + 1 ).val = x;
       AddModification( MoveModifierType.costsX, ManagerSingleton< BattleHandler >.I().currentTurnID + 2 ).val = x;
    }
    public void CostMaxXThisTurn( int x )
    {
        AddModification( MoveModifierType.costsMaxX, ManagerSingleton< BattleHandler >.I().currentTurnID ).val = x;
    }
    /// <summary>
    /// The new modifier is returned so callers can set val inline. Duplicates for the same turn and
    /// type are all kept, and GetBeatsCost sums costsX ones.
    /// </summary>
    public MoveModifier AddModification( MoveModifierType mod, int turnID )
    {
        if( modifications == null )
            modifications = new List< MoveModifier >();
        var m = new MoveModifier( turnID, mod );
        modifications.Add( m );
        return m;
    }
    public MoveModifier[] GetModifiers()
    {
        if( modifications != null )
            return modifications.ToArray();
        else return null;
    }
    public void CopyModifiers(MoveInBattle source)
    {
        var sourceMods = source.GetModifiers();
        if(sourceMods != null)
        {
            for(int i = 0; i < sourceMods.Length; i++)
            {
                // Each source entry becomes a new entry here with the same turn, type and value,
                // appended after existing ones.
                AddModification(sourceMods[i].modifierType, sourceMods[i].turnID).val = sourceMods[i].val;
            }
        }
            
    }
    public bool HasModificationOfType( MoveModifierType mod, int turnID )
    {
        return GetModificationOfType(mod, turnID) != null;
    }
    public MoveModifier GetModificationOfType( MoveModifierType mod, int turnID )
    {
        if( modifications == null )
            return null;
        for( int i=0; i< modifications.Count; i++)
        {
            if( modifications[i].turnID == turnID &&
                 modifications[i].modifierType == mod )
            {
                return modifications[i];
            }
        }
        return null;
    }

    public MoveModifier[] GetAllModificationOfType( MoveModifierType mod, int turnID )
    {
        // This returns null when nothing was ever added, but an empty array when entries exist and
        // none match. GetBeatsCost checks both cases.
        if( modifications == null )
            return null;
        List< MoveModifier > list = new List< MoveModifier >();
        for( int i=0; i< modifications.Count; i++)
        {
            if( modifications[i].turnID == turnID &&
                 modifications[i].modifierType == mod )
            {
                list.Add( modifications[i] );
            }
        }
        return list.ToArray();
    }


    public string cantBePerformed_reason;
    public bool CanBePerformed()
    {
        CantPerformReason reason = CanBePerformed_Reason();

        string[] messages = new string[11]
    {
            "",
            "ooblet is stunned",
            "ooblet has retired",
            "nobody to target",
            "not enough beats",
            "ooblet is busy",
            "nobody can perform this card",
            "trepidation cards can't be used",
            "enemy cant play(msg never seen)",
            "enemy cant play again this battle",
            "already performed today"
    };

        TextObject[] text = new TextObject[11];
        for (int i = 0; i < messages.Length; i++)
        {
            CantPerformReason r = (CantPerformReason)i;
            // The text key is built from the enum member's name, paired with the English message
            // at the same index.
            text[i] = TextObject.Create("Battles/cantPerformReason_" + r.ToString(), messages[i], "");
        }

        // The field is set on every call, including success, which uses the empty message.
        cantBePerformed_reason = text[(int)reason].ToString();

        return reason == CantPerformReason.none;
    }

    public CantPerformReason CanBePerformed_Reason()
    {
        // The first failing check wins, so a stunned signature move reports oobletIsStunned even
        // when beats are also short.
        if( move.name == "trepidation" )
            return CantPerformReason.trepdiation;
        if( move.IsSignature() )
        {
            if( owner.IsStunned() )
                return CantPerformReason.oobletIsStunned;
            if( owner.Stats().dead )
                return CantPerformReason.oobletHasRetired;
            if( owner.IsBusy() )
                return CantPerformReason.oobletIsBusy;
        }

        if( move.UsageLimitPerDay() >= 1 &&
        Stats.Statistics.UsedThisMoveToday( move, move.UsageLimitPerDay() ) == true )
        {
            return CantPerformReason.alreadyPerformedToday;
        }

        // These AI limits only apply to team 1.
        if( move.AIShouldntChoose && ( team == 1))
            return CantPerformReason.cantBePerformedByAI;

        if( move.AIOnlyUseOncePerBattle && performedThisBattle && (team == 1))
            return CantPerformReason.cantBePerformedByAIAgainThisBattle;

        var participants = ManagerSingleton< BattleHandler >.I().GetPerformingParticipants( move, team, owner );
        var appropriate = ManagerSingleton< BattleHandler >.I().GetAppropriateTargets(move, team, owner );

        if( participants == null
        || participants.Count <= 0 )
            return CantPerformReason.nobodyCanPerformThisCard;
        // Moves without a target (moot) stay playable with no valid target.
        if(( appropriate == null
        || appropriate.Count <= 0 ) && move.targetType != BattleMove_New.TargetType.moot)
            return CantPerformReason.nobodyToTarget;
        BattleTeam t = BattleTeam.Get(team); 
        // Beats are compared against the current turn's full cost, modifiers and overcharge
        // included.
        if( t.beats < GetBeatsCost() )
            return CantPerformReason.notEnoughBeats;
        return CantPerformReason.none;
    }

}
