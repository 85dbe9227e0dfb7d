/*
 * Defines a battle move asset for a card-based dance battle: serialized data for up to two levels
 * of actions, presentation fields, and the logic that turns a played move into effects on teams
 * and individual ooblets. ApplyMove reads the level chosen on the MoveInBattle and picks actions
 * by actionMode. It sends each action through ApplyMoveDoToTargets, which resolves applyTo into
 * either a whole team (ApplyMoveDo_Team) or individual ooblets (ApplyMoveDo_Ooblet). Both paths
 * check the action's condition and compute power via BattleMoveAction.GetPower, which adds hype
 * and scales by the multiplier of the multi-turn effect held in a static field that every
 * ApplyMoveDoToTargets call sets first. Effects go through the TryToAddEffect helpers, which
 * honour shield effects, and GetDescription renders card text by filling placeholders in the
 * localized description with colored power, condition and duration values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-play state such as the chosen level, owner, final target and participants comes from the
/// MoveInBattle that every apply method receives, not from fields of this class.
/// </summary>
public class BattleMove_New : ReferenceableObject
{
	/// <summary>
	/// Pairs a message with an integer ego value; note the constructor takes them in (message, ego)
	/// order.
	/// </summary>
	public class MoveEndValue
	{
		public string msg;
		public int ego;
		public MoveEndValue(string m, int p)
		{
			this.ego = p;
			this.msg = m;
		}
	}
	/// <summary>
	/// One level of a move: the actions applied when the level is played, an ap value, and a
	/// description template whose placeholders GetDescription fills in. A description that
	/// localizes to the literal text "inherit from level 1" makes the level reuse lvl1's
	/// description.
	/// </summary>
	[Serializable]
	public class BattleMoveLevel
	{
		public BattleMoveAction[] actions;
		public int ap;
		public string description;
	}
	/// <summary>
	/// Ordered list of animation clips, each carrying its own playback speed.
	/// </summary>
	[Serializable]
	public class AnimationQueue
	{
		[Serializable]
		public class AnimationQueueClip
		{
			public AnimationClip clip;
			public float speed;
		}
		public AnimationQueueClip[] clips;
	}
	public enum CardType
	{
		generic,
		signature,
		oneTimeUseGeneric
	}
	/// <summary>
	/// limitUsagePerDay switches limitedUse on; UsageLimitPerDay reports 0 whenever the switch is
	/// off, whatever limitedUse holds.
	/// </summary>
	public bool limitUsagePerDay;
	public int limitedUse;
	public bool AIShouldntChoose;
	public bool AIOnlyUseOncePerBattle;
	public string visualName;
	public Texture2D graphic;
	/// <summary>
	/// color picks the palette entry returned by GetMoveColor; customColor is read only when color
	/// is custom.
	/// </summary>
	public ColorType color;
	public Color customColor;
	public CardType cardType;
	public int template;
	/// <summary>
	/// IsTargeting compares targetType by enum order, so every value after moot counts as
	/// targeting.
	/// </summary>
	public TargetType targetType;
	public ParticipantType participantType;
	public BattleMoveActionMode actionMode;
	/// <summary>
	/// RequiresStandNear treats every value after none as needing the performer to move into
	/// position.
	/// </summary>
	public StandNearType standNearType;
	public float standNearDistance;
	/// <summary>
	/// Base number of turns the performer stays busy. OccupiesOobletForTurns returns 0 for a base
	/// of 0 even when the team has additionalTurnCount, so the team bonus only lengthens moves that
	/// already occupy the ooblet.
	/// </summary>
	public int occupiesOobletForTurns;
	/// <summary>
	/// GetLvl maps index 0 to lvl1 and index 1 to lvl2. RichTextForAction always takes its colors
	/// and templates from lvl1's actions, even when rendering level 2.
	/// </summary>
	public BattleMoveLevel lvl1;
	public BattleMoveLevel lvl2;
	public enum BattleCardTooltip
	{
		none,
		explainHype,
		explainFluster,
		explainBeats,
		explainOTUG,
		onlyUsedOncePerDay,
		onlyUsedFiveTimesPerDay,
		other3,
	}
	public BattleCardTooltip tooltip;
	public BattleMoveAnimationQueue performerAnimation;
	public BattleParticles performer_particles;
	public TargetAnimationOn targetAnimationOn;
	public BattleMoveAnimationQueue targetAnimation;
	public BattleParticles target_particles;
	public int bounceIndex;
	public AudioSequence audio;
	public bool hasBeenSkinned;
	/// <summary>
	/// Builds a text object keyed "BattleMoves/&lt;referenceUUID&gt;_cardName" with visualName as
	/// its source text and the asset name as the third argument, and returns its string form;
	/// RichTextMoveName uses this rather than visualName directly.
	/// </summary>
	public string visualName_obj
	{
		get
		{
			return TextObject.Create("BattleMoves/" + this.referenceUUID + "_cardName", visualName, base.name).ToString();
		}
	}
	public bool Friendly()
	{
		Debug.LogError("figure this out");
		return false;
	}
	/// <summary>
	/// Registers the fixed tooltip strings, then has every relevant move set register its own
	/// texts: each species' ideal move set, then the player and wild move sets from BattleLibrary.
	/// </summary>
	internal static void LocalizeEverything()
	{
		TextObject.Create("Battles/tooltipExplain_hype", "<color=#ff9c27>Hype</color> increases the power of dance moves", "");
		TextObject.Create("Battles/tooltipExplain_fluster", "<color=#3D9D3E>Fluster</color> reduces the power of dance moves", "");
		TextObject.Create("Battles/tooltipExplain_beats", "<color=#9b4bff>Beats</color> are points you spend to perform dance moves", "");
		TextObject.Create("Battles/tooltipExplain_oncePerDay", "This move can only be used <color=#3D9D3E>once</color> per day", "");
		TextObject.Create("Battles/tooltipExplain_fiveTimesPerDay", "This move can only be used <color=#3D9D3E>five</color> times per day", "");
		// Species entries are skipped when null, when they have no ideal move set, or when the
		// species name contains "legacy".
		foreach (OobletSpeciesData oobletSpeciesData in OobletLibrary.Get().allCreatures)
		{
			if (!(oobletSpeciesData == null) && !(oobletSpeciesData.idealMoveSet == null) && !oobletSpeciesData.species.ToString().Contains("legacy"))
			{
				oobletSpeciesData.idealMoveSet.LocalizeEverything();
			}
		}
		BattleLibrary.Get().playerMoveSet.LocalizeEverything();
		BattleLibrary.Get().wildMoveSet.LocalizeEverything();
	}
	/// <summary>
	/// Level descriptions use keys "_lvl1_description" and "_lvl2_description" under the move's
	/// referenceUUID, with the raw level description as source text.
	/// </summary>
	public string lvl1Description
	{
		get
		{
			return TextObject.Create("BattleMoves/" + this.referenceUUID + "_lvl1_description", this.lvl1.description, base.name).ToString();
		}
	}
	public string lvl2Description
	{
		get
		{
			return TextObject.Create("BattleMoves/" + this.referenceUUID + "_lvl2_description", this.lvl2.description, base.name).ToString();
		}
	}
	public BattleMoveAnimationQueue TargetAnimation()
	{
		return this.targetAnimation;
	}
	internal int UsageLimitPerDay()
	{
		if (!this.limitUsagePerDay)
		{
			return 0;
		}
		return this.limitedUse;
	}
	/// <summary>
	/// Convenience overload: resolves the level index through GetLvl, so an index other than 0 or 1
	/// passes null on to the other overload.
	/// </summary>
	public int PepAmount(int moveLevel = 0)
	{
		return this.PepAmount(this.GetLvl(moveLevel));
	}
	/// <summary>
	/// Sums value over earnPoints actions only, without hype. Example: actions earnPoints 3, hype
	/// 1, earnPoints 2 give 3 + 2 = 5.
	/// </summary>
	public int PepAmount(BattleMoveLevel lvl)
	{
		int total = 0;
		for (int i = 0; i < lvl.actions.Length; i++)
		{
			if (lvl.actions[i].moveAction == BattleMoveDo.earnPoints)
			{
				total += lvl.actions[i].value;
			}
		}
		return total;
	}
	/// <summary>
	/// Only indices 0 and 1 are valid; anything else returns null, which callers such as
	/// ReplaceValues turn into "err".
	/// </summary>
	public BattleMoveLevel GetLvl(int lvl)
	{
		if (lvl == 0)
		{
			return this.lvl1;
		}
		if (lvl != 1)
		{
			return null;
		}
		return this.lvl2;
	}
	public bool IsTargeting()
	{
		return this.targetType > TargetType.moot;
	}
	public bool IsMultiTarget()
	{
		return false;
	}
	/// <summary>
	/// Produces the card text for a level, with power values taken from the performer's team when a
	/// MoveInBattle is given.
	/// </summary>
	public string GetDescription(MoveInBattle moveInBattle, int level)
	{
		string text = "null";
		BattleMoveLevel lvl = this.GetLvl(level);
		// Level 1 reads lvl2Description; any level other than 0 or 1 leaves text as the literal
		// "null" and lvl as null.
		if (level != 0)
		{
			if (level == 1)
			{
				text = this.lvl2Description;
			}
		}
		else
		{
			text = this.lvl1Description;
		}
		// The sentinel is compared against the localized text, and the replacement is lvl1's raw
		// description rather than its localized form.
		if (text == "inherit from level 1")
		{
			text = this.lvl1.description;
		}
		// Values are filled first, then per-action turn counts, then the busy duration. With a
		// null moveInBattle the team is null, so GetMoveActionPower adds no hype bonus and the
		// card shows base values.
		text = this.ReplaceValues(text, moveInBattle == null ? null : moveInBattle.GetBattleTeam(false), lvl);
		text = this.ReplaceTurns(text, lvl);
		return this.ReplaceDuration(text, moveInBattle);
	}
	/// <summary>
	/// Replaces "*i*" with the turns template in which "!" becomes action i's duration. Example:
	/// action 1 with duration 3 turns "*1*" into the colored template showing 3.
	/// </summary>
	public string ReplaceTurns(string src, BattleMoveLevel lvl)
	{
		string text = src;
		for (int i = 0; i < lvl.actions.Length; i++)
		{
			Color turnsColor = BattleLibrary.Get().turnsColor;
			string turnsText = this.GetRichTextForTurns(turnsColor);
			turnsText = turnsText.Replace("!", lvl.actions[i].duration.ToString());
			text = text.Replace(string.Concat(new object[]
			{
				"*",
				i,
				"*"
			}), turnsText);
		}
		return text;
	}
	/// <summary>
	/// Fills the bracket placeholders for each action index i: "[i]" plain power, "[+i]" and "[-i]"
	/// with a sign, "[i%]" with a percent sign, and "[conVal_i]" with the condition value, each
	/// wrapped in that action's colored template.
	/// </summary>
	public string ReplaceValues(string src, BattleTeam team, BattleMoveLevel lvl)
	{
		string text = src;
		// A null level yields the literal "err" and discards src entirely.
		if (lvl == null)
		{
			return "err";
		}
		for (int i = 0; i < lvl.actions.Length; i++)
		{
			// Example: action 0 with power 4 turns "[+0]" into the template with "!" replaced by
			// "+4", and "[0%]" into one showing "4%".
			int power = lvl.actions[i].GetPower(team);
			string plainText = power.ToString();
			string plusText = "+" + power.ToString();
			string minusText = "-" + power.ToString();
			string percentText = power.ToString() + "%";
			plainText = this.RichTextForAction(i).Replace("!", plainText);
			plusText = this.RichTextForAction(i).Replace("!", plusText);
			minusText = this.RichTextForAction(i).Replace("!", minusText);
			percentText = this.RichTextForAction(i).Replace("!", percentText);
			text = text.Replace("[" + i.ToString() + "]", plainText);
			text = text.Replace("[-" + i.ToString() + "]", minusText);
			text = text.Replace("[+" + i.ToString() + "]", plusText);
			text = text.Replace("[" + i.ToString() + "%]", percentText);
			// conVal shows the raw conditionValue, so hype never changes it.
			string conditionText = lvl.actions[i].conditionValue.ToString();
			conditionText = this.RichTextForAction(i).Replace("!", conditionText);
			text = text.Replace("[conVal_" + i.ToString() + "]", conditionText);
		}
		return text;
	}
	public bool IsSignature()
	{
		return this.cardType == CardType.signature;
	}
	/// <summary>
	/// Busy turns for the performer: base turns plus the performer team's additionalTurnCount.
	/// Example: base 2 with additionalTurnCount 1 gives 3; base 0 gives 0 regardless.
	/// </summary>
	public int OccupiesOobletForTurns(MoveInBattle mv)
	{
		if (this.occupiesOobletForTurns == 0)
		{
			return 0;
		}
		return this.occupiesOobletForTurns + ((mv == null) ? 0 : mv.GetBattleTeam(false).additionalTurnCount);
	}
	/// <summary>
	/// Replaces every "**" with the colored busy-turn count from OccupiesOobletForTurns.
	/// </summary>
	public string ReplaceDuration(string src, MoveInBattle mv)
	{
		string text = src;
		int busyTurns = this.OccupiesOobletForTurns(mv);
		string durationText = busyTurns.ToString();
		Color occupiesColor = BattleLibrary.Get().occupiesColor;
		durationText = this.RichTextForDuration(occupiesColor).Replace("!", durationText);
		return text.Replace("**", durationText);
	}
	/// <summary>
	/// richTexts is indexed by the numeric value of the action's BattleMoveDo, so that list has to
	/// follow the enum's order. "CULLER" is swapped for the hex of the action's color, and callers
	/// swap "!" for the value.
	/// </summary>
	public string RichTextForAction(int index)
	{
		Color color = this.lvl1.actions[index].GetColor();
		BattleMoveDo moveAction = this.lvl1.actions[index].moveAction;
		return BattleLibrary.Get().richTexts[(int)moveAction].Replace("CULLER", RainbowText.ColorToHex(color));
	}
	/// <summary>
	/// GetRichTextForTurns and RichTextForDuration share the single richText template and differ
	/// only in the color their callers pass.
	/// </summary>
	public string GetRichTextForTurns(Color c)
	{
		return BattleLibrary.Get().richText.Replace("CULLER", RainbowText.ColorToHex(c));
	}
	public string RichTextForDuration(Color c)
	{
		return BattleLibrary.Get().richText.Replace("CULLER", RainbowText.ColorToHex(c));
	}
	public bool RequiresStandNear()
	{
		return this.standNearType > StandNearType.none;
	}
	/// <summary>
	/// Maps color to a palette entry from BattleLibrary; every named ColorType has a branch, so
	/// grey is returned only for a value outside those five.
	/// </summary>
	public Color GetMoveColor()
	{
		if (this.color == ColorType.custom)
		{
			return this.customColor;
		}
		if (this.color == ColorType.damage)
		{
			return BattleLibrary.Get().hurtColor;
		}
		if (this.color == ColorType.heal)
		{
			return BattleLibrary.Get().healColor;
		}
		if (this.color == ColorType.poison)
		{
			return BattleLibrary.Get().poisonColor;
		}
		if (this.color == ColorType.strength)
		{
			return BattleLibrary.Get().strengthColor;
		}
		return Color.grey;
	}
	/// <summary>
	/// Wraps the localized card name in a color tag holding the hex of GetMoveColor.
	/// </summary>
	public string RichTextMoveName()
	{
		return "<color=[color]>[movename]</color>".Replace("[color]", RainbowText.ColorToHex(this.GetMoveColor())).Replace("[movename]", this.visualName_obj);
	}
	/// <summary>
	/// Plays the move once: applies the level's actions according to actionMode, then grants any
	/// per-move bonus points the performer's team holds for the current turn.
	/// </summary>
	public void ApplyMove(MoveInBattle src)
	{
		// Read before any action runs, so a points-per-move bonus that this very move grants does
		// not count for this play.
		int additionalPointsForPerformingMoves = src.GetBattleTeam(false).GetModificationCount_Turn(BattleTeam.Modification.additionalPointsPerMovePlayed, ManagerSingleton<BattleHandler>.I().currentTurnID);
		// The level comes from src.move and src.level, not from this instance.
		BattleMoveLevel lvl = src.move.GetLvl(src.level);
		// The three mode checks are separate ifs; since actionMode holds one value, at most one
		// branch runs.
		if (this.actionMode == BattleMoveActionMode.doAllActions)
		{
			for (int i = 0; i < lvl.actions.Length; i++)
			{
				BattleMove_New.ApplyMoveDoToTargets(lvl.actions[i], src, null);
			}
		}
		if (this.actionMode == BattleMoveActionMode.fiftyfifty)
		{
			// A successful 50-in-100 roll picks action 0, otherwise action 1, so a fiftyfifty
			// level needs at least two actions.
			int actionIndex = HelperMonkey.PercentBasedChance(50f, 100f) ? 0 : 1;
			BattleMove_New.ApplyMoveDoToTargets(lvl.actions[actionIndex], src, null);
		}
		// doActionsAfter applies none of the level's actions here; it only builds a busy action on
		// the performer.
		if (this.actionMode == BattleMoveActionMode.doActionsAfter)
		{
			BattleMoveAction battleMoveAction = new BattleMoveAction
			{
				applyTo = BattleMoveAction.ApplyTo.justPerformer,
				moveAction = BattleMoveDo.busy
			};
			// Example: occupiesOobletForTurns 2 and additionalTurnCount 1 give a busy duration of
			// 3. The busy case in ApplyMoveDo_Ooblet adds no extra turn because the performer is
			// on src's own team.
			int busyTurns = src.move.occupiesOobletForTurns + src.GetBattleTeam(false).additionalTurnCount;
			battleMoveAction.duration = busyTurns;
			BattleMove_New.ApplyMoveDoToTargets(battleMoveAction, src, null);
		}
		// Bonus points are added once per ApplyMove call, after all actions have run.
		if (additionalPointsForPerformingMoves >= 1)
		{
			src.GetBattleTeam(false).AddPointNow(additionalPointsForPerformingMoves, true);
		}
	}
	/// <summary>
	/// Routes one action to its targets by applyTo. comingFromMultiturnMove is the effect whose
	/// multiplier should scale hype-boosted power; direct plays pass null.
	/// </summary>
	public static void ApplyMoveDoToTargets(BattleMoveAction action, MoveInBattle src, BattleEffect comingFromMultiturnMove = null)
	{
		// Has to be set before any power is computed, because GetMoveActionPower reads this
		// static. Every call overwrites it, so a call passing null clears an earlier multi-turn
		// multiplier.
		BattleMove_New.currentMultiTurnMoveBeingApplied = comingFromMultiturnMove;
		List<BattleOoblet> list = null;
		switch (action.applyTo)
		{
		// Whole-team targets go to ApplyMoveDo_Team; GetBattleTeam(false) is the team the own-team
		// cases use and GetBattleTeam(true) the one the opponent cases use.
		case BattleMoveAction.ApplyTo.ownTeam:
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(false), src, null);
			return;
		case BattleMoveAction.ApplyTo.opponentTeam:
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(true), src, null);
			return;
		// The "Using" variants affect one team but pass the other team as teamToUseForStats, so
		// power uses that team's hype.
		case BattleMoveAction.ApplyTo.ownTeamUsingTheirEffects:
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(false), src, src.GetBattleTeam(true));
			return;
		case BattleMoveAction.ApplyTo.opponentTeamUsingOurEffects:
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(true), src, src.GetBattleTeam(false));
			return;
		// Single-ooblet and per-ooblet targets go through ApplyMoveDo_Ooblet, which tests the
		// condition against each target separately.
		case BattleMoveAction.ApplyTo.finalTarget:
			BattleMove_New.ApplyMoveDo_Ooblet(action, src.finalTarget, src);
			return;
		case BattleMoveAction.ApplyTo.alliesIndividually:
			list = src.GetBattleTeam(false).LivingMembers(false, false);
			using (List<BattleOoblet>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BattleOoblet target = enumerator.Current;
					BattleMove_New.ApplyMoveDo_Ooblet(action, target, src);
				}
				return;
			}
		case BattleMoveAction.ApplyTo.justPerformer:
			BattleMove_New.ApplyMoveDo_Ooblet(action, src.owner, src);
			return;
		case BattleMoveAction.ApplyTo.opponentsIndividually:
			list = src.GetBattleTeam(true).LivingMembers(false, false);
			using (List<BattleOoblet>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BattleOoblet target = enumerator.Current;
					BattleMove_New.ApplyMoveDo_Ooblet(action, target, src);
				}
				return;
			}
		// randomIndividual draws from the living ooblets of both teams; Random.Range with integer
		// bounds excludes the upper bound, so each listed ooblet is equally likely.
		case BattleMoveAction.ApplyTo.randomIndividual:
			list = ManagerSingleton<BattleHandler>.I().AllLivingOoblets();
			BattleMove_New.ApplyMoveDo_Ooblet(action, list[UnityEngine.Random.Range(0, list.Count)], src);
			return;
		case BattleMoveAction.ApplyTo.randomAlly:
			list = src.GetBattleTeam(false).LivingMembers(false, false);
			BattleMove_New.ApplyMoveDo_Ooblet(action, list[UnityEngine.Random.Range(0, list.Count)], src);
			return;
		case BattleMoveAction.ApplyTo.randomOpponent:
			list = src.GetBattleTeam(true).LivingMembers(false, false);
			BattleMove_New.ApplyMoveDo_Ooblet(action, list[UnityEngine.Random.Range(0, list.Count)], src);
			return;
		// Shuffles the living opponents and takes the first two entries; each fetched entry that
		// is not null receives the action.
		case BattleMoveAction.ApplyTo.twoRandomOpponents:
		{
			list = src.GetBattleTeam(true).LivingMembers(false, false);
			HelperMonkey.RandomizeList<BattleOoblet>(list);
			BattleOoblet firstTarget = HelperMonkey.SafeFetch_List<BattleOoblet>(0, list);
			BattleOoblet secondTarget = HelperMonkey.SafeFetch_List<BattleOoblet>(1, list);
			if (firstTarget != null)
			{
				BattleMove_New.ApplyMoveDo_Ooblet(action, firstTarget, src);
			}
			if (secondTarget != null)
			{
				BattleMove_New.ApplyMoveDo_Ooblet(action, secondTarget, src);
				return;
			}
			return;
		}
		// Applies to the performer's team first, then the opposing team, both with power from the
		// performer's team.
		case BattleMoveAction.ApplyTo.bothTeams:
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(false), src, null);
			BattleMove_New.ApplyMoveDo_Team(action, src.GetBattleTeam(true), src, null);
			break;
		// Legacy ApplyTo values reach this default and do nothing.
		default:
			return;
		}
	}
	/// <summary>
	/// Evaluates an action's condition for a given ooblet; team actions pass the performer and
	/// individual actions pass the target.
	/// </summary>
	private static bool ConditionIsMet(BattleMoveAction.Condition condition, int conditionValue, BattleOoblet target)
	{
		switch (condition)
		{
		case BattleMoveAction.Condition.targetIsHyped:
			return target.IsHyped();
		case BattleMoveAction.Condition.itIsRaining:
			return ServiceSingleton<GameManager>.I().IsRaining(true);
		case BattleMoveAction.Condition.itIsSnowing:
			return ServiceSingleton<GameManager>.I().IsSnowing();
		case BattleMoveAction.Condition.playedAtLeastThisManyMovesThisTurn:
			// Example: conditionValue 2 passes once the target's team has performed two or more
			// moves this turn.
			return BattleTeam.Get(target.team).movesPerformedThisTurn >= conditionValue;
		}
		// none, and any condition without a case, always passes.
		return true;
	}
	/// <summary>
	/// Applies one action to a whole team. Returns false when a condition fails, when any effect
	/// add is blocked by a shield, or when no accessory exists to clone; otherwise true.
	/// </summary>
	private static bool ApplyMoveDo_Team(BattleMoveAction action, BattleTeam team, MoveInBattle move, BattleTeam teamToUseForStats = null)
	{
		// The condition is tested against the performer, not against the affected team.
		if (!BattleMove_New.ConditionIsMet(action.condition, action.conditionValue, move.owner))
		{
			return false;
		}
		// Power comes from teamToUseForStats when given, else from the performer's team, even when
		// the affected team is the opponent.
		BattleTeam statsTeam = (teamToUseForStats != null) ? teamToUseForStats : move.GetBattleTeam(false);
		int power = action.GetPower(statsTeam);
		int amount = 0;
		bool result = true;
		// True when the affected team is not the performer's; the next-turn modification calls
		// receive it.
		bool onOtherTeam = move.GetBattleTeam(false) != team;
		if (team == BattleTeam.Get(0))
		{
			BattleTeam.Get(1);
		}
		else
		{
			BattleTeam.Get(0);
		}
		// otherTeam is always the team opposite the one being affected, not necessarily the
		// performer's opponent.
		BattleTeam otherTeam = (team == BattleTeam.Get(0)) ? BattleTeam.Get(1) : BattleTeam.Get(0);
		switch (action.moveAction)
		{
		case BattleMoveDo.winMatchInstantly:
			team.instantWin = true;
			break;
		case BattleMoveDo.earnPoints:
			team.AddPointNow(power, true);
			break;
		case BattleMoveDo.resetPointsToZero:
			// Depletes exactly the current points, leaving the team at zero.
			amount = team.teamPoints;
			team.DepletePointsNow(amount, true);
			break;
		case BattleMoveDo.doublePoints:
			// Adds the current total again, doubling it; power and hype play no part.
			amount = team.teamPoints;
			team.AddPointNow(amount, true);
			break;
		case BattleMoveDo.losePoints:
			team.DepletePointsNow(power, true);
			break;
		case BattleMoveDo.stealPoints:
		{
			// Cannot take more than the other team has. Example: power 5 against 3 points steals
			// 3; against 0 points nothing moves.
			int stolen = Mathf.Clamp(power, 0, otherTeam.teamPoints);
			team.AddPointNow(stolen, true);
			otherTeam.DepletePointsNow(stolen, true);
			break;
		}
		case BattleMoveDo.earnPointsPerParticipant:
			// Adds power once per participant. Example: 3 participants with power 2 give three
			// additions of 2.
			for (int i = 0; i < move.participants.Count; i++)
			{
				team.AddPointNow(power, true);
			}
			break;
		case BattleMoveDo.earnPointsPerMoveInHand:
			// Counts the hand plus one. Example: a hand of 4 with power 2 gives 5 additions of 2,
			// 10 points in all.
			amount = team.hand.Count + 1;
			for (int j = 0; j < amount; j++)
			{
				team.AddPointNow(power, true);
			}
			break;
		case BattleMoveDo.earnPointsPerStunnedParticipant:
		{
			// Counts stunned ooblets across both teams, then adds power once for each.
			amount = 0;
			List<BattleOoblet> list = ManagerSingleton<BattleHandler>.I().AllLivingOoblets();
			for (int k = 0; k < list.Count; k++)
			{
				if (list[k].IsStunned())
				{
					amount++;
				}
			}
			for (int l = 0; l < amount; l++)
			{
				team.AddPointNow(power, true);
			}
			break;
		}
		case BattleMoveDo.shieldFromFluster:
		case BattleMoveDo.shieldFromStun:
		case BattleMoveDo.shieldFromHype:
			// Shield effects are added as team effects lasting duration turns;
			// TryToAddEffect_ToTeam checks them later when hype, fluster or stun is added.
			BattleMove_New.TryToAddEffect_ToTeam(action.duration, action.moveAction, team, move);
			break;
		case BattleMoveDo.makeOobletBigger:
			BattleMove_New.MakeOobletBigger(team);
			break;
		case BattleMoveDo.makeOobletSmaller:
			BattleMove_New.MakeOobletSmaller(team);
			break;
		case BattleMoveDo.hype:
		case BattleMoveDo.fluster:
			// Adds action.value separate effects (the raw value, not power), each lasting duration
			// turns; one blocked add is enough to make the result false.
			for (int m = 0; m < action.value; m++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, action.moveAction, team, move))
				{
					result = false;
				}
			}
			break;
		case BattleMoveDo.removeFluster:
			// Removes at most power fluster effects from the affected team.
			team.RemoveEffectsOfType(BattleMoveDo.fluster, power);
			break;
		case BattleMoveDo.transferFluster:
		{
			// Takes the affected team's fluster, with a cap of 10000, and re-adds one fluster to
			// the other team per removed effect, each lasting duration turns.
			amount = team.RemoveEffectsOfType(BattleMoveDo.fluster, 10000);
			for (int n = 0; n < amount; n++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.fluster, otherTeam, move))
				{
					result = false;
				}
			}
			break;
		}
		case BattleMoveDo.transferFluster_bothWays:
		{
			// Both counts are taken before anything is re-added, so each side's effects cross
			// exactly once instead of bouncing back.
			int teamFluster = team.RemoveEffectsOfType(BattleMoveDo.fluster, 10000);
			int otherFluster = otherTeam.RemoveEffectsOfType(BattleMoveDo.fluster, 10000);
			for (int i = 0; i < teamFluster; i++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.fluster, otherTeam, move))
				{
					result = false;
				}
			}
			for (int i = 0; i < otherFluster; i++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.fluster, team, move))
				{
					result = false;
				}
			}
			break;
		}
		case BattleMoveDo.transferHype_bothWays:
		{
			int teamHype = team.RemoveEffectsOfType(BattleMoveDo.hype, 10000);
			int otherHype = otherTeam.RemoveEffectsOfType(BattleMoveDo.hype, 10000);
			for (int i = 0; i < teamHype; i++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.hype, otherTeam, move))
				{
					result = false;
				}
			}
			for (int i = 0; i < otherHype; i++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.hype, team, move))
				{
					result = false;
				}
			}
			break;
		}
		case BattleMoveDo.transferHype:
		{
			// Moves at most power hype effects. Example: 5 hype with power 3 moves 3; 2 hype with
			// power 3 moves 2.
			amount = team.CountEffectsOfType(BattleMoveDo.hype);
			Debug.Log(amount);
			if (amount >= power)
			{
				amount = power;
			}
			Debug.Log(amount);
			Debug.Log(team.RemoveEffectsOfType(BattleMoveDo.hype, amount));
			Debug.Log(team.CountEffectsOfType(BattleMoveDo.hype));
			for (int i = 0; i < amount; i++)
			{
				if (!BattleMove_New.TryToAddEffect_ToTeam(action.duration, BattleMoveDo.hype, otherTeam, move))
				{
					result = false;
				}
			}
			break;
		}
		case BattleMoveDo.convertOpponentFlusterToPoints:
		{
			// One point per removed opposing effect; power is not applied here.
			amount = otherTeam.RemoveEffectsOfType(BattleMoveDo.fluster, 10000);
			team.AddPointNow(amount, true);
			break;
		}
		case BattleMoveDo.convertOpponentHypeToPoints:
		{
			amount = otherTeam.RemoveEffectsOfType(BattleMoveDo.hype, 10000);
			team.AddPointNow(amount, true);
			break;
		}
		case BattleMoveDo.convertFlusterToPoints:
			// Points equal removed effects times power. Example: 4 fluster with power 2 gives 8
			// points.
			amount = team.RemoveEffectsOfType(BattleMoveDo.fluster, 10000);
			team.AddPointNow(amount * power, true);
			break;
		case BattleMoveDo.convertTrepidationToPoints:
			// ClearTrepidation's return value is the count that multiplies power.
			amount = team.ClearTrepidation(team.amPlayerTeam);
			team.AddPointNow(amount * power, true);
			break;
		case BattleMoveDo.convertHypeToPoints:
			amount = team.RemoveEffectsOfType(BattleMoveDo.hype, 10000);
			team.AddPointNow(amount * power, true);
			break;
		case BattleMoveDo.removeHype:
			team.RemoveEffectsOfType(BattleMoveDo.hype, 10000);
			break;
		case BattleMoveDo.removeStun:
			// Stun lives on individual ooblets, so this team case only logs an error.
			Debug.LogError("stun is not applied to team, it is applied to the individual. If you are trying to remove stun from every individual in the team you should use 'allies individually' instead of 'own team' as target");
			break;
		case BattleMoveDo.gainBeats:
			team.AddBeatNow(power);
			break;
		case BattleMoveDo.randomizeBeats:
			// The integer Range excludes its upper bound, so adding 1 lets the result be any value
			// from 0 to power inclusive.
			team.SetBeatsNow(UnityEngine.Random.Range(0, power + 1));
			break;
		case BattleMoveDo.addToHand:
			team.AddToHand(power, false);
			break;
		case BattleMoveDo.replaceAllCardsInHand:
			amount = team.hand.Count;
			// Discards as many cards as the hand holds, then adds the same count back. Team 0 maps
			// to index 0 and any other team to 1.
			ManagerSingleton<BattleHandler>.I().DiscardRandomCard((team == BattleTeam.Get(0)) ? 0 : 1, amount);
			team.AddToHand(amount, false);
			break;
		case BattleMoveDo.stealSignatureMove:
			team.StealSignatureMove(otherTeam, move.owner);
			break;
		case BattleMoveDo.extraPointPerMovePlayed:
			// ApplyMove reads this modification for the current turn and adds the extra points
			// after each later move.
			team.AddModification_ThisTurn(BattleTeam.Modification.additionalPointsPerMovePlayed, power);
			break;
		case BattleMoveDo.flipPointsNextTurn:
			team.AddModification_NextTurn(BattleTeam.Modification.flipPoints, 1, onOtherTeam);
			break;
		case BattleMoveDo.nextMovePlayedTwice:
			team.AddModification_NextMove(BattleTeam.Modification.movePlayedTwice, power);
			break;
		case BattleMoveDo.increaseBeatCost_permanent:
			// The permanent cases adjust team counters directly; the decrease cases subtract
			// power, so a larger power pushes the counter further down.
			team.additionalBeatCost += power;
			break;
		case BattleMoveDo.decreaseBeatCost_permanent:
			team.additionalBeatCost -= power;
			break;
		case BattleMoveDo.decreaseBeatCost_thisTurn:
			team.AllMovesCostAdditionalXThisTurn(-power);
			break;
		case BattleMoveDo.increaseBeatCost_nextTurn:
			team.AllMovesCostAdditionalXNextTurn(power);
			break;
		case BattleMoveDo.allMovesCostMaxXThisTurn:
			team.AllMovesCostMaxXThisTurn(power);
			break;
		case BattleMoveDo.addTrepidation:
			for (int i = 0; i < power; i++)
			{
				// Adds one trepidation card to the deck per point of power, then refreshes the
				// team's effects once.
				team.AddToDeck(BattleLibrary.Get().trepidationMove);
			}
			team.RefreshEffects();
			break;
		case BattleMoveDo.removeTrepidation:
			team.ClearTrepidation(team.amPlayerTeam);
			break;
		case BattleMoveDo.transferTrepidation:
		{
			// Moves the cleared trepidation count onto the other team's deck as fresh cards.
			amount = team.ClearTrepidation(team.amPlayerTeam);
			for (int i = 0; i < amount; i++)
			{
				otherTeam.AddToDeck(BattleLibrary.Get().trepidationMove);
			}
			otherTeam.RefreshEffects();
			break;
		}
		case BattleMoveDo.discardRandomMove:
			ManagerSingleton<BattleHandler>.I().DiscardRandomCard((team == BattleTeam.Get(0)) ? 0 : 1, power);
			break;
		case BattleMoveDo.getExtraBeatsNextTurn:
			// The fewer-cards and fewer-beats cases pass negative power to the same next-turn
			// modifications that the extra cases use.
			team.AddModification_NextTurn(BattleTeam.Modification.additionalBeats, power, onOtherTeam);
			break;
		case BattleMoveDo.getFewerCardsNextTurn:
			team.AddModification_NextTurn(BattleTeam.Modification.additionalCards, -power, onOtherTeam);
			break;
		case BattleMoveDo.setHandSizeNextTurn:
			team.AddModification_NextTurn(BattleTeam.Modification.handSizeOverride, power, onOtherTeam);
			break;
		case BattleMoveDo.discardAllMovesAndGetEqualNumberOfExtraBeatsNextTurn:
		{
			amount = team.hand.Count;
			// Discards the whole hand and records the discarded count as extra beats for next
			// turn.
			ManagerSingleton<BattleHandler>.I().DiscardRandomCard((team == BattleTeam.Get(0)) ? 0 : 1, amount);
			team.AddModification_NextTurn(BattleTeam.Modification.additionalBeats, amount, onOtherTeam);
			break;
		}
		case BattleMoveDo.getFewerBeatsNextTurn:
			team.AddModification_NextTurn(BattleTeam.Modification.additionalBeats, -power, onOtherTeam);
			break;
		case BattleMoveDo.decreaseHandSize_permanently:
			team.additionalHandSize -= power;
			break;
		case BattleMoveDo.increaseHandSize_permanent:
			team.additionalHandSize += power;
			break;
		case BattleMoveDo.fewerBeats_permanent:
			team.additionalBeats -= power;
			break;
		case BattleMoveDo.extraBeats_permanent:
			team.additionalBeats += power;
			break;
		case BattleMoveDo.decreaseTurnCount_permanently:
			team.additionalTurnCount -= power;
			break;
		case BattleMoveDo.increaseTurnCount_permanently:
			team.additionalTurnCount += power;
			break;
		case BattleMoveDo.itemGet_basicItem:
		case BattleMoveDo.itemGet_cropSeed:
		case BattleMoveDo.itemGet_betterCropSeed:
		case BattleMoveDo.itemGet_rockyThing:
		case BattleMoveDo.itemGet_random:
			// These item actions pass 100 as the third argument; itemGet_gember passes power there
			// instead.
			team.ItemGet(move.owner, action.moveAction, 100f);
			break;
		case BattleMoveDo.itemGet_gember:
			team.ItemGet(move.owner, action.moveAction, (float)power);
			break;
		case BattleMoveDo.attractGleamyOobletToCurrentRegion:
			// Region actions catch any exception and only log it, so a failure does not stop the
			// rest of the move.
			try
			{
				RegionLog.AddANewGleamyHerd_Region(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
			}
			catch
			{
				Debug.LogError("could not attract ooblet to region");
			}
			break;
		case BattleMoveDo.regrowRegionForagables:
			try
			{
				SceneTag sceneTag = RegionLog.SubSceneToRegionScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
				RegionLog.Get(sceneTag).Foragables_Grow(SceneInfo.Get(sceneTag), false, true);
			}
			catch
			{
				Debug.LogError("could not regrow region foragables");
			}
			break;
		case BattleMoveDo.completeGrowthOnRandomFarmCrop:
		{
			// Picks a random tile that passes FindTileForGrowFunctionFilter and finishes its
			// growth; if the lookup throws or finds nothing, nothing happens.
			TileStuff.TileData tileData = null;
			try
			{
				tileData = ManagerSingleton<TileStuff.TileManager>.I().FindTile_Random(new TileStuff.TileManager.TileFilter(BattleMove_New.FindTileForGrowFunctionFilter));
			}
			catch
			{
				tileData = null;
			}
			if (tileData != null)
			{
				tileData.FarmData(true).FinishGrowth();
			}
			break;
		}
		case BattleMoveDo.cloneRandomOpponentAccessory:
		{
			// Pools every accessory from all ooblets of the team opposite the affected one, then
			// picks one at random.
			List<OobletAccessory> otherAccessories = new List<OobletAccessory>();
			for (int i = 0; i < otherTeam.ooblets.Length; i++)
			{
				List<OobletAccessory> accessories = otherTeam.ooblets[i].Stats().accessories;
				for (int j = 0; j < accessories.Count; j++)
				{
					otherAccessories.Add(accessories[j]);
				}
			}
			if (otherAccessories.Count > 0)
			{
				OobletAccessory oobletAccessory = otherAccessories[UnityEngine.Random.Range(0, otherAccessories.Count)];
				// When the affected team is team 0, the accessory is shown as an item gain and
				// added to the player's inventory; otherwise it goes onto the performer's stats
				// and its accessory visuals are refreshed.
				if (team == BattleTeam.Get(0))
				{
					HelperMonkey.I().NewItemGet_OobletBattle(oobletAccessory, move.owner.OC());
					ManagerSingleton<InventoryManager>.I().playerInventory.Add(oobletAccessory);
				}
				else
				{
					OobletStats oobletStats = move.owner.Stats();
					if (oobletStats.accessories == null)
					{
						oobletStats.accessories = new List<OobletAccessory>();
					}
					oobletStats.accessories.Add(oobletAccessory);
					oobletStats.RefreshAccessoryVisuals();
				}
			}
			else
			{
				result = false;
			}
			break;
		}
		case BattleMoveDo.stun:
			// Stuns every ooblet in the team's array, not just the living ones, for twice the
			// action's duration, subject to the team's stun shield.
			for (int i = 0; i < team.ooblets.Length; i++)
			{
				BattleOoblet battleOoblet = team.ooblets[i];
				BattleMove_New.TryToAddEffect(action.duration * 2, action.moveAction, battleOoblet, move);
			}
			break;
		case BattleMoveDo.headSwell:
		{
			// Swells the head of the affected side's character and snaps the camera to it; for a
			// non-player team this happens only in npc or tournament battles, and both the NPC and
			// its duplicate are swelled when present.
			Transform target = null;
			if (!team.amPlayerTeam)
			{
				if (ManagerSingleton<BattleHandler>.instance.BD().plan.battleType == BattlePlan.BattleType.npc || ManagerSingleton<BattleHandler>.instance.BD().plan.battleType == BattlePlan.BattleType.tournament)
				{
					NPCController npcController = NPCStatus.Get(ManagerSingleton<BattleHandler>.instance.BD().enemyNPC_whom).npcInScene;
					if (npcController != null)
					{
						npcController.ChangeHeadSwell(1.5f, true, 0.5f);
						target = npcController.transform;
					}
					npcController = NPCStatus.Get(ManagerSingleton<BattleHandler>.instance.BD().enemyNPC_whom).duplicateNpcInScene;
					if (npcController != null)
					{
						npcController.ChangeHeadSwell(1.5f, true, 0.5f);
						target = npcController.transform;
					}
				}
			}
			else
			{
				Player.instance.ChangeHeadSwell(1.5f, true, 0.5f);
				target = Player.instance.transform;
			}
			CameraLerp.instance.ChangeTarget(target, false);
			CameraLerp.instance.SwitchState("Battle_LookAtTarget");
			CameraLerp.instance.InstantSnapToState();
			break;
		}
		case BattleMoveDo.headShrink:
		{
			// action.value is the percent chance the shrink happens at all.
			if (HelperMonkey.PercentBasedChance(action.value, 100f))
			{
				Transform target = null;
				if (!team.amPlayerTeam)
				{
					if (ManagerSingleton<BattleHandler>.instance.BD().plan.battleType == BattlePlan.BattleType.npc || ManagerSingleton<BattleHandler>.instance.BD().plan.battleType == BattlePlan.BattleType.tournament)
					{
						NPCController npcController = NPCStatus.Get(ManagerSingleton<BattleHandler>.instance.BD().enemyNPC_whom).npcInScene;
						if (npcController != null)
						{
							npcController.ChangeHeadSwell(0.5f, true, 0.5f);
							target = npcController.transform;
						}
						npcController = NPCStatus.Get(ManagerSingleton<BattleHandler>.instance.BD().enemyNPC_whom).duplicateNpcInScene;
						if (npcController != null)
						{
							npcController.ChangeHeadSwell(0.5f, true, 0.5f);
						}
					}
				}
				else
				{
					Player.instance.ChangeHeadSwell(0.5f, true, 0.5f);
					target = Player.instance.transform;
				}
				CameraLerp.instance.ChangeTarget(target, false);
				CameraLerp.instance.SwitchState("Battle_LookAtTarget");
				CameraLerp.instance.InstantSnapToState();
			}
			break;
		}
		case BattleMoveDo.sillyArms:
			// sillyArms and babbify only do something when the affected team is the player's.
			if (team.amPlayerTeam)
			{
				ManagerSingleton<InventoryManager>.I().GoSilly(1440);
			}
			break;
		case BattleMoveDo.babbify:
			if (team.amPlayerTeam)
			{
				ManagerSingleton<InventoryManager>.I().babbify = true;
				ManagerSingleton<InventoryManager>.I().babbifyUntil = OobletsTime.OffsetFromNow(1440);
				PlayerCharacterClothingAction.RefreshJointModifiers();
			}
			break;
		case BattleMoveDo.changeMusic:
			// With at most one battle music possible for the current scene, the music of a fixed
			// scene tag is used; otherwise the current scene's battle music is picked.
			if (BattleLibrary.Get().PossibleBattleMusics(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).Length <= 1)
			{
				ManagerSingleton<MusicManager>.I().TransitionToThisMusic(BattleLibrary.Get().GetBattleMusic(SceneTag.newBadgetown_whitebox), 0.5f, 1f, 0f);
			}
			else
			{
				ManagerSingleton<MusicManager>.I().TransitionToThisMusic(BattleLibrary.Get().GetBattleMusicForCurrentScene(), 0.5f, 1f, 0f);
			}
			break;
		}
		return result;
	}
	/// <summary>
	/// Accepts a tile that is planted, has no job assigned, and holds a crop that is not yet grown.
	/// </summary>
	private static bool FindTileForGrowFunctionFilter(TileStuff.TileData tile)
	{
		return OobletJobHandler.TileIsPlanted(tile) && OobletJobHandler.TileIsNullJob(tile) && !tile.FarmData(true).CropIsGrown();
	}
	/// <summary>
	/// LivingMembers is queried on every iteration; each living member is scaled by 2, and by 0.5
	/// in MakeOobletSmaller.
	/// </summary>
	private static void MakeOobletBigger(BattleTeam team)
	{
		for (int i = 0; i < team.LivingMembers(false, false).Count; i++)
		{
			team.LivingMembers(false, false)[i].ScaleToAppropriateSize(2f);
		}
	}
	private static void MakeOobletSmaller(BattleTeam team)
	{
		for (int i = 0; i < team.LivingMembers(false, false).Count; i++)
		{
			team.LivingMembers(false, false)[i].ScaleToAppropriateSize(0.5f);
		}
	}
	/// <summary>
	/// Applies one action to a single ooblet. Only stun, busy and the busy-related actions have
	/// cases here; any other action does nothing for an individual.
	/// </summary>
	private static void ApplyMoveDo_Ooblet(BattleMoveAction moveAction, BattleOoblet target, MoveInBattle src)
	{
		// Unlike team actions, the condition is tested against the target itself.
		if (!BattleMove_New.ConditionIsMet(moveAction.condition, moveAction.conditionValue, target))
		{
			return;
		}
		BattleTeam.Get(target.team);
		// Power always uses the performer's team, whichever side the target is on.
		int power = moveAction.GetPower(src.GetBattleTeam(false));
		BattleMoveDo moveDo = moveAction.moveAction;
		switch (moveDo)
		{
		case BattleMoveDo.stun:
			// Stun lasts twice the action's duration. Example: duration 1 gives a 2-turn stun.
			BattleMove_New.TryToAddEffect(moveAction.duration * 2, moveDo, target, src);
			return;
		case BattleMoveDo.busy:
			// Busy on the performer's own side lasts duration turns; on an opposing ooblet it
			// lasts one turn longer.
			if (target.team == src.team)
			{
				BattleMove_New.TryToAddEffect(moveAction.duration, moveDo, target, src);
				return;
			}
			BattleMove_New.TryToAddEffect(moveAction.duration + 1, moveDo, target, src);
			return;
		case BattleMoveDo.removeStun:
			BattleMove_New.RemoveEffectsOfType(target, BattleMoveDo.stun);
			return;
		case BattleMoveDo.joinBusy:
			// Makes the performer join the target's current busy effect as a linked clone.
			BattleMove_New.AddEffect_AsClone(target.GetEffectOfType(BattleMoveDo.busy), src.owner);
			return;
		case BattleMoveDo.multiplyBusy:
		{
			// Converts a percentage bonus into a factor. Example: power 50 gives (50 + 100) / 100
			// = 1.5, which GetMoveActionPower later applies to hype-boosted power.
			float multiplier = (float)(power * 1);
			multiplier += 100f;
			multiplier /= 100f;
			target.GetEffectOfType(BattleMoveDo.busy).multiplier = multiplier;
			return;
		}
		case BattleMoveDo.speedBusy:
			// Shortens (speedBusy) or lengthens (slowBusy) the target's busy effect by power
			// turns, then refreshes both target and performer so each shows the change.
			target.GetEffectOfType(BattleMoveDo.busy).OffsetTurns(-power);
			target.RefreshEffects();
			src.owner.RefreshEffects();
			return;
		case BattleMoveDo.slowBusy:
			target.GetEffectOfType(BattleMoveDo.busy).OffsetTurns(power);
			target.RefreshEffects();
			src.owner.RefreshEffects();
			return;
		case BattleMoveDo.cancelMultiturnMove:
			// Ending the busy effect cancels the target's multi-turn move.
			BattleMove_New.RemoveEffectsOfType(target, BattleMoveDo.busy);
			return;
		}
	}
	/// <summary>
	/// Moves effects of one type between ooblets: each match is re-added to the receiver with its
	/// remaining Turns through TryToAddEffect, so the receiver's team stun shield applies, then
	/// ended on the giver. Same ooblet on both sides is a no-op.
	/// </summary>
	public void TransferEffectsOfType(BattleOoblet from, BattleOoblet to, BattleMoveDo effect)
	{
		if (from == to)
		{
			return;
		}
		using (List<BattleEffect>.Enumerator enumerator = HelperMonkey.ArrayToList<BattleEffect>(from.effects).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BattleEffect battleEffect = enumerator.Current;
				if (battleEffect.type == effect)
				{
					BattleMove_New.TryToAddEffect(battleEffect.Turns(), battleEffect.type, to, null);
					battleEffect.End(from);
				}
			}
		}
	}
	/// <summary>
	/// No-op for a null or empty effect array; otherwise ends every effect of the given type on the
	/// target.
	/// </summary>
	private static void RemoveEffectsOfType(BattleOoblet target, BattleMoveDo effect)
	{
		if (target.effects == null || target.effects.Length == 0)
		{
			return;
		}
		using (List<BattleEffect>.Enumerator enumerator = HelperMonkey.ArrayToList<BattleEffect>(target.effects).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BattleEffect battleEffect = enumerator.Current;
				if (battleEffect.type == effect)
				{
					battleEffect.End(target);
				}
			}
		}
	}
	/// <summary>
	/// Adds a team effect unless blocked: fluster is blocked by an active shieldFromFluster and
	/// hype by shieldFromHype. Returns false when blocked, so callers can flag the action as partly
	/// failed.
	/// </summary>
	public static bool TryToAddEffect_ToTeam(int turns, BattleMoveDo type, BattleTeam team, MoveInBattle src)
	{
		bool shielded = false;
		if (type == BattleMoveDo.fluster && team.GetEffectOfType(BattleMoveDo.shieldFromFluster) != null)
		{
			shielded = true;
		}
		if (type == BattleMoveDo.hype && team.GetEffectOfType(BattleMoveDo.shieldFromHype) != null)
		{
			shielded = true;
		}
		if (shielded)
		{
			return false;
		}
		BattleEffect battleEffect = team.AddEffect(turns, type);
		battleEffect.src = src;
		return true;
	}
	/// <summary>
	/// Adds an effect to one ooblet; stun is blocked when the target's team holds shieldFromStun.
	/// </summary>
	public static void TryToAddEffect(int turns, BattleMoveDo type, BattleOoblet target, MoveInBattle src)
	{
		bool shielded = false;
		if (type == BattleMoveDo.stun && BattleTeam.Get(target.team).GetEffectOfType(BattleMoveDo.shieldFromStun) != null)
		{
			shielded = true;
		}
		if (shielded)
		{
			return;
		}
		BattleEffect battleEffect = BattleMove_New.AddEffect(turns, type, target);
		battleEffect.src = src;
		// A stun ends any busy effect on the target, cancelling its multi-turn move.
		if (type == BattleMoveDo.stun)
		{
			BattleMove_New.RemoveEffectsOfType(target, BattleMoveDo.busy);
		}
	}
	/// <summary>
	/// Links an ooblet into an existing effect: the original effect records the new participant,
	/// and the ooblet gets a copy whose isCloneOf points at the original.
	/// </summary>
	public static void AddEffect_AsClone(BattleEffect effect, BattleOoblet to)
	{
		if (to.effects == null)
		{
			to.effects = new BattleEffect[0];
		}
		if (effect == null)
		{
			Debug.LogError("no effect to join...");
			return;
		}
		// Cloning a clone walks up to the effect it was cloned from, so participants are always
		// recorded on an effect with no isCloneOf.
		if (effect.isCloneOf != null)
		{
			BattleMove_New.AddEffect_AsClone(effect.isCloneOf, to);
			return;
		}
		if (effect.additionalParticipants == null)
		{
			effect.additionalParticipants = new List<BattleOoblet>();
		}
		effect.additionalParticipants.Add(to);
		// A JsonUtility round trip copies the effect's serialized fields; isCloneOf is set
		// afterwards so the copy links back to its source.
		BattleEffect battleEffect = JsonUtility.FromJson<BattleEffect>(JsonUtility.ToJson(effect));
		battleEffect.isCloneOf = effect;
		to.effects = HelperMonkey.NewPushToArray<BattleEffect>(to.effects, battleEffect);
		to.RefreshEffects();
	}
	/// <summary>
	/// Appends a new effect to the target's array and refreshes it. When the effect uses an end
	/// turn ID, that is the current turn ID plus turns; example: turn 4 with 2 turns ends on turn
	/// 6.
	/// </summary>
	public static BattleEffect AddEffect(int turns, BattleMoveDo type, BattleOoblet target)
	{
		if (target.effects == null)
		{
			target.effects = new BattleEffect[0];
		}
		BattleEffect battleEffect = new BattleEffect();
		battleEffect.type = type;
		battleEffect.turns = turns;
		if (battleEffect.UseEndTurnID())
		{
			battleEffect.endOnTurnID = ManagerSingleton<BattleHandler>.instance.currentTurnID + turns;
		}
		target.effects = HelperMonkey.NewPushToArray<BattleEffect>(target.effects, battleEffect);
		target.RefreshEffects();
		return battleEffect;
	}
	/// <summary>
	/// One step of a move: what it does, a base value that GetPower turns into power, a duration in
	/// turns, who receives it, and an optional condition with its threshold.
	/// </summary>
	[Serializable]
	public class BattleMoveAction
	{
		public enum ApplyTo
		{
			ownTeam,
			opponentTeam,
			finalTarget,
			alliesIndividually,
			randomIndividual,
			randomAlly,
			justPerformer,
			randomOpponent,
			legacy_everyoneInMatch,
			legacy_allAlliesOfPerformer,
			opponentsIndividually,
			twoRandomOpponents,
			ownTeamUsingTheirEffects,
			opponentTeamUsingOurEffects,
			bothTeams
		}
		public enum Condition
		{
			none,
			targetIsHyped,
			itIsRaining,
			playedAtLeastThisManyMovesThisTurn,
			itIsSnowing
		}
		public BattleMoveDo moveAction;
		public int value;
		public int duration;
		public ApplyTo applyTo;
		public Condition condition;
		public int conditionValue;
		/// <summary>
		/// Hype actions are drawn in the strength color; every other action uses the fallback
		/// color.
		/// </summary>
		public Color GetColor()
		{
			if (this.moveAction == BattleMoveDo.hype)
			{
				return BattleLibrary.Get().strengthColor;
			}
			return BattleLibrary.Get().fallbackColor;
		}
		public int GetPower(BattleTeam fromTeam)
		{
			// otherTeam is the team opposite fromTeam. toTeam decides whose hype shield is
			// checked; targets that can land on either side get no shield check.
			BattleTeam otherTeam = (fromTeam == BattleTeam.Get(0)) ? BattleTeam.Get(1) : BattleTeam.Get(0);
			BattleTeam toTeam = null;
			switch (this.applyTo)
			{
			case ApplyTo.finalTarget:
			case ApplyTo.randomIndividual:
			case ApplyTo.bothTeams:
				toTeam = null;
				break;
			case ApplyTo.opponentTeam:
			case ApplyTo.randomOpponent:
			case ApplyTo.opponentsIndividually:
			case ApplyTo.twoRandomOpponents:
			case ApplyTo.opponentTeamUsingOurEffects:
				toTeam = otherTeam;
				break;
			default:
				toTeam = fromTeam;
				break;
			}
			return BattleMove_New.BattleMoveAction.GetMoveActionPower(this.moveAction, this.applyTo, fromTeam, this.value, toTeam);
		}
		/// <summary>
		/// Computes effective power. Point-gaining actions, and losePoints when aimed at opponents
		/// or the final target, add the acting team's hype (floored at 0) and are then scaled by
		/// the current multi-turn multiplier. All other actions return baseVal unchanged.
		/// </summary>
		public static int GetMoveActionPower(BattleMoveDo action, ApplyTo applyTo, BattleTeam team, int baseVal, BattleTeam toTeam)
		{
			bool boostedByHype = false;
			// A hype action aimed at a team holding shieldFromHype reports 0 power.
			if (action == BattleMoveDo.hype && toTeam != null && toTeam.GetEffectOfType(BattleMoveDo.shieldFromHype) != null)
			{
				return 0;
			}
			switch (action)
			{
			case BattleMoveDo.earnPoints:
			case BattleMoveDo.earnPointsPerParticipant:
			case BattleMoveDo.stealPoints:
			case BattleMoveDo.earnPointsPerMoveInHand:
			case BattleMoveDo.earnPointsPerStunnedParticipant:
				boostedByHype = true;
				break;
			case BattleMoveDo.losePoints:
				if (applyTo != ApplyTo.finalTarget && applyTo != ApplyTo.opponentsIndividually && applyTo != ApplyTo.opponentTeam && applyTo != ApplyTo.opponentTeamUsingOurEffects && applyTo != ApplyTo.randomOpponent && applyTo != ApplyTo.twoRandomOpponents)
				{
					break;
				}
				boostedByHype = true;
				break;
			}
			// Actions that hype does not boost, or a null team, return baseVal unchanged.
			if (!boostedByHype || team == null)
			{
				return baseVal;
			}
			int hypeAmount = team.GetHypeAmount();
			// Example: base 3 with hype 2 gives 5; base 1 with hype -3 would be -2, so it becomes
			// 0.
			int hypedValue = (baseVal + hypeAmount < 0) ? 0 : (baseVal + hypeAmount);
			if (BattleMove_New.currentMultiTurnMoveBeingApplied == null || BattleMove_New.currentMultiTurnMoveBeingApplied.multiplier == 1f)
			{
				return hypedValue;
			}
			// Example: hyped value 4 under a multiplier of 1.5 gives 6.
			return Mathf.RoundToInt((float)hypedValue * BattleMove_New.currentMultiTurnMoveBeingApplied.multiplier);
		}
	}
	/// <summary>
	/// How ApplyMove uses a level: run every action, run one of the first two at random, or only
	/// mark the performer busy.
	/// </summary>
	public enum BattleMoveActionMode
	{
		doAllActions,
		fiftyfifty,
		doActionsAfter
	}
	/// <summary>
	/// The numeric values index BattleLibrary.richTexts, and Unity serializes enum fields by value,
	/// so inserting or reordering entries changes what saved moves and that list mean.
	/// </summary>
	public enum BattleMoveDo
	{
		decreaseTurnCount_permanently,
		earnPoints,
		hype,
		joinBusy,
		earnPointsPerParticipant,
		removeAllBuffs,
		randomizeMoveCostsThisTurn,
		addTrepidation,
		stun,
		addToHand,
		addToHandCostsZero,
		shieldFromFluster,
		slowBusy,
		makeOobletBigger,
		notApplicable,
		stealPoints,
		rerollMoves_currentlyBroken,
		getExtraBeatsNextTurn,
		increaseHandSize_permanent,
		removeTrepidation,
		fluster,
		chanceToStun,
		removeStun,
		gainBeats,
		discardRandomMove,
		shieldFromStun,
		increaseTurnCount_permanently,
		cancelMultiturnMove,
		removeHype,
		removeFluster,
		speedBusy,
		convertFlusterToPoints,
		transferFluster,
		legacyNothing,
		transferStun,
		legacyNothing2,
		replaceAllCardsInHand,
		nextMovePlayedTwice,
		busy,
		stealSignatureMove,
		extraPointPerMovePlayed,
		increaseBeatCost_permanent,
		allMovesCostMaxXThisTurn,
		itemGet_basicItem,
		increaseBeatCost_nextTurn,
		decreaseHandSize_permanently,
		multiplyBusy,
		itemGet_cropSeed,
		itemGet_betterCropSeed,
		decreaseBeatCost_thisTurn,
		losePoints,
		fewerBeats_permanent,
		getFewerBeatsNextTurn,
		itemGet_gember,
		discardAllMovesAndGetEqualNumberOfExtraBeatsNextTurn,
		attractGleamyOobletToCurrentRegion,
		getFewerCardsNextTurn,
		earnPointsPerMoveInHand,
		winMatchInstantly,
		transferHype,
		makeOobletSmaller,
		randomizeBeats,
		earnPointsPerStunnedParticipant,
		regrowRegionForagables,
		completeGrowthOnRandomFarmCrop,
		cloneRandomOpponentAccessory,
		itemGet_rockyThing,
		itemGet_random,
		headSwell,
		extraBeats_permanent,
		resetPointsToZero,
		convertOpponentFlusterToPoints,
		setHandSizeNextTurn,
		sillyArms,
		convertTrepidationToPoints,
		convertHypeToPoints,
		flipPointsNextTurn,
		transferFluster_bothWays,
		transferHype_bothWays,
		babbify,
		changeMusic,
		convertOpponentHypeToPoints,
		decreaseBeatCost_permanent,
		shieldFromHype,
		transferTrepidation,
		doublePoints,
		headShrink
	}
	/// <summary>
	/// Serialized tracking flags for the move asset; nothing in this class reads them.
	/// </summary>
	[Serializable]
	public class MoveDevelopmentState
	{
		public bool cardImageIsDone;
		public bool doesSeemToBeUsed;
	}
	public enum ColorType
	{
		damage,
		heal,
		poison,
		strength,
		custom
	}
	public enum ParticipantType
	{
		solo,
		group
	}
	public enum StandNearType
	{
		none,
		near,
		infront,
		centerOfRing,
		justForward
	}
	public enum TargetAnimationOn
	{
		target,
		enemyTeam,
		ownTeam
	}
	/// <summary>
	/// Order matters: IsTargeting counts every value after moot as targeting.
	/// </summary>
	public enum TargetType
	{
		moot,
		anyOpponent,
		anyAlly,
		anyAlly_notOwner,
		anyAlly_stunned,
		anyBusyAlly,
		anyBusyOpponent,
		emptyd,
		emptye,
		legacy_entireAlliedTeam,
		legacy_self,
		legacy_notApplicable,
		empty2,
		legacy_entireEnemyTeam,
		empty
	}
	public int levels = 1;
	public float moveDuration = 0.1f;
	/// <summary>
	/// Set by ApplyMoveDoToTargets and read by GetMoveActionPower; it holds whatever effect the
	/// most recent call passed, or null.
	/// </summary>
	private static BattleEffect currentMultiTurnMoveBeingApplied;
	public string todoozieNotes;
	public string todoozieNotes_art;
	public BattleMove_New.MoveDevelopmentState devState;
}
