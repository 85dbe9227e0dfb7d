/*
 * Renders one battle team's status strip: action points, a points meter against the battle's
 * target, and a list of effect icons. RefreshEffects flattens the team's effects into FxContext
 * entries that the ListBehaviourHandler draws row by row through RenderEffect, so the lookup is
 * rebuilt before FillList runs. Init has to come first, since it stores the team index and hooks
 * the render callback. Update polls the team every frame for action points and points and eases
 * the meter's shake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Prime31.ZestKit;

public class UI_BattleTeamInfo : MonoBehaviour
{
    /// <summary>
    /// Team index passed to BattleTeam.Get; set only in Init.
    /// </summary>
    int team;

    public ListBehaviourHandler teamEffects;

    public TMP_Text actionPointsText;
    public Image actionPointsBG;

    /// <summary>
    /// Effects of one type are grouped into icons holding this many each.
    /// </summary>
    const int FX_STACKED_AMT = 5;

    List<FxContext> mFxAmtLookup = new List<FxContext>();

    /// <summary>
    /// Last drawn beat count; ShowActionPoints redraws only on change, so the -1000 start forces a
    /// first draw unless beats is exactly -1000.
    /// </summary>
    int lastBeat = -1000;

    public UI_LinearMeter meter;
    public TMP_Text meterText;

    public TMP_Text targetPoints;

    public TMP_Text teamName;

    public GameObject beatAdded;

    public void Init(int t)
    {
        team = t;
        teamEffects.renderDelegate += RenderEffect;
        RefreshEffects();

        targetPoints.text = ManagerSingleton<BattleHandler>.I().PointsTarget().ToString();

        teamName.text = BattleTeam.Get(team).TeamName();
    }

    int EffectsCount(int team)
    {
        return RenderableTeamEffects(team).Count;
    }

    List<BattleEffect> RenderableTeamEffects(int team)
    {
        // filter!!!
        List<BattleEffect> teamEffects = new List<BattleEffect>();
        List<BattleEffect> allEffects = BattleTeam.Get(team).teamEffects;
        // With ?. the comparison is false for a null list, so a team without an effect list yields
        // an empty result.
        for (int i = 0; i < allEffects?.Count; i++)
        {
            // Shield effects of the three listed kinds are left out of the icons.
            if (allEffects[i].type != BattleMove_New.BattleMoveDo.shieldFromFluster &&
                allEffects[i].type != BattleMove_New.BattleMoveDo.shieldFromHype &&
                allEffects[i].type != BattleMove_New.BattleMoveDo.shieldFromStun)
            {
                teamEffects.Add(allEffects[i]);
            }
        }
        return teamEffects;
    }

    public void RenderEffect(int index, Transform root)
    {
        // index comes from the list handler and maps directly into mFxAmtLookup as RefreshEffects
        // built it.
        FxContext ctx = mFxAmtLookup[index];
        var type = ctx.moveType;
        var modificationType = ctx.modificationType;
        // notApplicable entries set no effect icon; the flip-points entry sets its own below.
        if (type != BattleMove_New.BattleMoveDo.notApplicable)
        {
            root.Find("icon").GetComponent<Image>().sprite = BattleLibrary.Get().effectIcons[(int)type];
        }
        if(modificationType == BattleTeam.Modification.flipPoints)
        {
            root.Find("icon").GetComponent<Image>().sprite = BattleLibrary.Get().flipPointsIcon;
        }

        // The count badge shows only for entries with text: the trepidation count and stacks of
        // five.
        root.Find("txtGrp").gameObject.SetActive(!string.IsNullOrEmpty(ctx.text));
        root.Find("txtGrp/img/txt").GetComponent<TMP_Text>().text  = ctx.text;
    }

    public const float offset1 = -30f;
    public const float offset2 = 10f;
    public const float offset3 = 10f;

    public void RefreshEffects()
    {
        // Returns early when no list handler is assigned.
        if (teamEffects == null) { return; }

        List<BattleEffect> renderableEffects = RenderableTeamEffects(team);


        Dictionary<BattleMove_New.BattleMoveDo, int> effectTypes = new Dictionary<BattleMove_New.BattleMoveDo, int>();


        for (int i = 0; i < renderableEffects.Count; i++)
        {
            var effect = renderableEffects[i];
            if (!effectTypes.ContainsKey(effect.type)) { effectTypes.Add(effect.type, 0); }
            effectTypes[effect.type] += 1;
        }

        mFxAmtLookup.Clear();

        #region Count bonus move
        // Trepidation cards in the deck are counted and shown as one entry carrying the count,
        // placed first in the list.
        int trepidations = 0;
        List<MoveInBattle> moves = BattleTeam.Get(team).deck;
        for (int i = 0; i < moves.Count; i++)
        {
            if (moves[i].move == BattleLibrary.Get().trepidationMove)
            {
                trepidations++;
            }
        }
        if (trepidations > 0)
        {
            mFxAmtLookup.Add(new FxContext()
            {
                index = 0,
                moveType = BattleMove_New.BattleMoveDo.addTrepidation,
                text = trepidations.ToString()
            });
        }
        #endregion 

        foreach (var kvp in effectTypes)
        {
            // For example, 12 effects of one type give floor(12 / 5) = 2 entries labelled 5 and 12
            // % 5 = 2 unlabelled entries, four icons in all.
            int stackedAmt = Mathf.FloorToInt(kvp.Value / (float)FX_STACKED_AMT);     // 5-stacks

            int singlesAmt = kvp.Value % FX_STACKED_AMT;                            // the rest
            for (int i = 0; i < stackedAmt; i++)
            {
                // index holds the entry's 1-based position at insertion.
                mFxAmtLookup.Add(new FxContext() { index = mFxAmtLookup.Count + 1, moveType = kvp.Key, text = FX_STACKED_AMT.ToString() });
            }
            for (int i = 0; i < singlesAmt; i++)
            {
                mFxAmtLookup.Add(new FxContext() { index = mFxAmtLookup.Count + 1, moveType = kvp.Key });
            }

        }
        // The flip-points entry, when present, is always last.
        AddFlipPointsIcon(mFxAmtLookup, BattleTeam.Get(team));
        teamEffects.transform.parent.GetComponent<Image>().enabled = mFxAmtLookup.Count >= 1; // so the list's bg image doesn't display when there's no effects


        teamEffects.FillList(mFxAmtLookup.Count);
    }

    private void AddFlipPointsIcon(List<FxContext> mFxAmtLookup, BattleTeam team)
    {
        // Added only when the team has at least one flip-points modification in the current turn.
        if(team.GetModificationCount_Turn(BattleTeam.Modification.flipPoints, ManagerSingleton<BattleHandler>.I().currentTurnID) < 1)
        {
            return;
        }
        FxContext ctx = new FxContext();
        ctx.modificationType = BattleTeam.Modification.flipPoints;
        ctx.moveType = BattleMove_New.BattleMoveDo.notApplicable;
        ctx.index = mFxAmtLookup.Count + 1;
        mFxAmtLookup.Add(ctx);
    }

    /// <summary>
    /// One rendered icon: the move type picks the sprite, text is the optional count, and
    /// modificationType marks the flip-points entry.
    /// </summary>
    struct FxContext
    {
        public int index;
        public BattleMove_New.BattleMoveDo moveType;
        public string text;
        public BattleTeam.Modification modificationType;
    }

    public void ShowActionPoints()
    {
        int curTotal = BattleTeam.Get(team).beats;

        if (lastBeat == curTotal) { return; }
        lastBeat = curTotal;

        actionPointsText.text = curTotal.ToString();

        bool actionPointsAreGreen = curTotal >= 1;
        // beatsBG[0] for one or more beats, beatsBG[1] for zero or fewer.
        actionPointsBG.sprite = actionPointsAreGreen ? BattleLibrary.Get().beatsBG[0] : BattleLibrary.Get().beatsBG[1];
    }
    public void ActionPointsDepleted()
    {
    }
    public void ActionPointsAdded()
    {
        ParticleEffect(beatAdded, actionPointsBG.transform);
    }

    public void ParticleEffect(GameObject effect, Transform hk)
    {
        var go = Instantiate(effect, hk.position, hk.rotation);
        Transform[] children = go.GetComponentsInChildren<Transform>();
        // Layer 5 is Unity's built-in UI layer; the spawned effect and all its children are moved
        // onto it.
        go.layer = 5;
        Array.ForEach(children, t => t.gameObject.layer = 5);
    }

    void MeterMoo() {
        MeterMoo(
            meter, meterText,
            BattleTeam.Get(team).teamPoints,
            BattleTeam.Get(team).RecentlyChangedPoints());
    }

    void Update()
    {
        ShowActionPoints();
        MeterMoo();
    }

    void MeterMoo(UI_LinearMeter mtr, TMP_Text txt, int points, bool shake)
    {
        int target = ManagerSingleton<BattleHandler>.I().PointsTarget();
        mtr.SetValues(points, target);
        // The label is derived from the meter's fraction rather than from points directly: 0.5 of
        // a target of 30 shows 15.
        txt.text = Mathf.Round(mtr.valueAsDecimal * target).ToString();
        SinScaleAnimate ssa = mtr.transform.parent.GetComponent<SinScaleAnimate>();
        // Amplitude eases toward 1 while points recently changed and back toward 0 otherwise,
        // closing about 15 × deltaTime of the gap each frame.
        ssa.amplitude = Mathf.Lerp(ssa.amplitude, shake ? 1f : 0f, Time.deltaTime*15f);
    }
}
