/*
 * Holds the shared battle data, reached at runtime through Get() via the data library, which other
 * battle code reads for prefabs, colours, kapow settings and move sets. Several arrays are indexed
 * by enum values cast to int, so their order in the asset has to match those enums. Static helpers
 * pick a wild move set for a scene and a localized tooltip string. The music methods choose a
 * track bank for a scene and step through it with a counter kept on WorldManager, so successive
 * battles rotate through tracks rather than picking at random.
 */
using static NumberLibrary;
using OobSave;
using System;
using System.Collections.Generic;
using System.Linq;
using static UI_KapowText;
using UnityEngine;
using Stats;
using Random = UnityEngine.Random;

public class BattleLibrary : ScriptableObject
{
    [Header("Prefabs")]

    public GameObject simplePrefab;
    public GameObject challengeLayoutPrefab;

    public ColourPairing[] oobletColors;
    public BattleMoveSet[] moveSets;

    public GameObject cardPrefab;

    public BattleMoveSet playerMoveSet; //player loads in their movesets

    public BattleMoveSet wildMoveSet; //when you encounter oobleadrid, else we should attempt to use the scene we're using
    public BattleMoveSet wildMoveSet_mamoonia;//based on the scene we're in

    public BattleMoveSet wildMoveSet_nullwhere;

    public BattleMoveSet wildMoveSet_portForward;

    public BattleMoveSet wildMoveSet_pantsabearhill;

    public BattleMoveSet wildMoveSet_tippytop;

    public BattleMoveSet wildMoveSet_miniOobletIslands;
    [HideInInspector]
    public BattleMove_New[] newBattleMoves;
    
    public GameObject linePrefab;

    public string[] moveLongerDescriptions;

    /// <summary>
    /// Indexed by the integer value of TargetType in GetUsageDescription, so entries must follow
    /// the enum's order.
    /// </summary>
    public string[] usageDescription;

    public string[] effectMiniDescriptions;
    public string[] effectLongerDescriptions;
    /// <summary>
    /// effectIcons and effectColorPairs are looked up directly by effect type index, with no bounds
    /// check.
    /// </summary>
    public Sprite[] effectIcons;
    public Sprite flipPointsIcon;
    public ColourPairing[] effectColorPairs;
    /// <summary>
    /// Indexed by BattleMoveDo in CreateEffectForEffectType; slot 0 also serves as the fallback
    /// effect.
    /// </summary>
    public GameObject[] effectEffects;
    public float[] effectOffsets;
    public Sprite egoIncIcon;
    public Color egoIncColor;
    public Sprite egoDecIcon;
    public Color egoDecColor;

    public Color[] ui_healColors;
    public Color[] ui_hurtColors;

    public Texture2D[] cardSwatches;
    public GameObject indicatorArrow;
    public Mesh[] battleRings;
    public Sprite[] usageIcons;
    public int[] fatigueDamage;
    public Color[] repeatUsageColors;
    public bool[] percentBasedEffect;

    public string richTextTagsForPower;

    public string richTextTagsForTurns;

    public GameObject selectionArrows;
    public Color criticalColor;

    public float[] battleTiming;

    public AnimationCurve battleLineOffset;

    public float[] baseMissChance;

    public float[] baseDodgeChance;

    public float[] baseCritChance;

    public bool directMode;

    public GameObject reactPoof;

    public int[] defaultHandSize_player;
    public int[] defaultHandSize_enemy;

    public int[] defaultActionPoints_player;

    public int[] defaultActionPoints_enemy;

    public GameObject necessaryBattleAssetsPrefab;
    public MinMax zoomA;

    public MinMax zoomB;

    public float oobyRotateSpeed = 200;
    public BattleParticles tutorial_particles;
    public BattleMoveAnimationQueue tutorial_animation;

    public Kapow missKapow;
    public KapowDeets missDeets;
    public KapowDeets moveNameDeets;

    public Kapow moveNameKapow;


    [Tooltip("the name of the move, which island he's from")]
    public Kapow performerKapow;

    public KapowDeets performerDeets;

    public Kapow criticalKapow;

    public KapowDeets criticalKapowDeets;


    [Tooltip("Info kapow for when an additional effects happens, does not include some statuses")]
    public Kapow infoKapow;
    public KapowDeets infoKapowDeets;


    [Tooltip("fatigue")]
    public Kapow fatigueKapow;
    public KapowDeets fatigueKapowDeets;


    [Tooltip("fluster, hype, beat change")]
    public Kapow alrtKapow;
    public KapowDeets alrtKapowDeets;
    public KapowDeets alrtKapowDeets2;
    public BattleMove_New[] allMoves;

    /// <summary>
    /// Paired with gradientTags by index: gradients[i] is returned when gradientTags[i] matches the
    /// tag GetGradient builds.
    /// </summary>
    public Gradient[] gradients;

    public string[] gradientTags;
    public float powerMultiplier;

    public string[] richTexts;

    public string richText;

    public Color[] hurtColors;

    public Color hurtColor;

    public Color poisonColor;

    public Color strengthColor;

    public Color fallbackColor;

    public Color turnsColor;

    public Color occupiesColor;

    public Color[] healColors;

    public Color healColor;

    public Sprite[] beatsBG;
    public Sprite cardBg_twoDee_foil;
    public Sprite cardBg_twoDee;

    public BattleMoveAnimationQueue[] battleMoveAnimations;
    public BattleParticles[] battleMoveParticles;

    [Serializable]
    public class CardTemplate
    {
        public Texture2D texture;
        public Texture2D back;
        public Color stripColor;
        public Color borderColor;
        public Color textColor;
        public bool shiny;
    }

    public CardTemplate[] cardTemplates;

    public BattleMove_New trepidationMove;

    /// <summary>
    /// Returns null outside play mode, so callers running in the editor get no library.
    /// </summary>
    public static BattleLibrary Get()
    {
        if (Application.isPlaying)
        {
            return DataLibrary.Get().battleLibrary;
        }
        return null;
    }

    /// <summary>
    /// Maps a tooltip kind to localized text built from a key plus default English; any kind not
    /// listed yields an empty string.
    /// </summary>
    internal static string Tooltip(BattleMove_New.BattleCardTooltip tooltip)
    {
        return tooltip switch
        {
            BattleMove_New.BattleCardTooltip.explainHype => TextObject.Create("Battles/tooltipExplain_hype", "<color=#ff9c27>Hype</color> increases the power of dance moves", ""),
            BattleMove_New.BattleCardTooltip.explainFluster => TextObject.Create("Battles/tooltipExplain_fluster", "<color=#3D9D3E>Fluster</color> reduces the power of dance moves", ""),
            BattleMove_New.BattleCardTooltip.explainBeats => TextObject.Create("Battles/tooltipExplain_beats", "<color=#9b4bff>Beats</color> are points you spend to perform dance moves", ""),
            BattleMove_New.BattleCardTooltip.onlyUsedOncePerDay => TextObject.Create("Battles/tooltipExplain_oncePerDay", "This move can only be used <color=#3D9D3E>once</color> per day", ""),
            BattleMove_New.BattleCardTooltip.onlyUsedFiveTimesPerDay => TextObject.Create("Battles/tooltipExplain_fiveTimesPerDay", "This move can only be used <color=#3D9D3E>five</color> times per day", ""),
            _ => "",
        };
    }

    /// <summary>
    /// The int overload of Random.Range excludes its upper bound, so the index stays within
    /// 0..Length-1; with an empty array Range returns 0 and the lookup throws.
    /// </summary>
    public BattleParticles RandomBattleParticles()
    {
        return battleMoveParticles[UnityEngine.Random.Range(0, battleMoveParticles.Length)];
    }


    /// <summary>
    /// Same selection rule as RandomBattleParticles, applied to battleMoveAnimations.
    /// </summary>
    public BattleMoveAnimationQueue RandomBattleAnimation()
    {
        return battleMoveAnimations[UnityEngine.Random.Range(0, battleMoveAnimations.Length)];
    }

    public GameObject CreateEffectForEffectType(BattleMove_New.BattleMoveDo t, BattleOoblet oob)
    {
        GameObject getEffect = HelperMonkey.SafeFetch((int)t, effectEffects);

        // A null result from SafeFetch falls back to the first effect prefab.
        if (getEffect == null)
        {
            getEffect = effectEffects[0];
        }

        // The prefab's own position is added as an offset to the spawn point and its rotation is
        // kept; with no ooblet, the player is the anchor.
        if (oob == null)
        {
            return GameObject.Instantiate(getEffect, Player.instance.transform.position + getEffect.transform.position, getEffect.transform.rotation);
        }

        return GameObject.Instantiate(getEffect, oob.transform.position + getEffect.transform.position, getEffect.transform.rotation);
    }

    /// <summary>
    /// Builds a lookup tag by joining a side label for each team, then scans gradientTags for an
    /// exact match. Team 0 gives "player" plus its index; any other team gives "enemy0" whatever
    /// its index. For example, (0, 1, 1, 2) gives "player1enemy0".
    /// </summary>
    public Gradient GetGradient(int teamA, int teamAIndex, int teamB, int teamBIndex)
    {
        string teamString =  teamA == 0 ? "playerindex" : "enemy0";
        teamString = teamString.Replace("index", teamAIndex.ToString());


        string teamString2 = teamB == 0 ? "playerindex" : "enemy0";
        teamString2 = teamString2.Replace("index", teamBIndex.ToString());

        string totalTagSearch = teamString + teamString2;

        for(int i =0; i < gradientTags.Length; i++)
        {
            if (gradientTags[i] == totalTagSearch)
            {
                return gradients[i];
            }
        }
        // With no match, a warning is logged and a new default Gradient is returned, so callers do
        // not receive null.
        Debug.LogWarning("couldn't find tag " + totalTagSearch);
        return new Gradient();
    }

    internal static BattleMoveSet GetWildMoveSet(SceneTag sceneTag)
    {
        // Sub-scenes are first folded into their region scene; notApplicable means there is no
        // region mapping, so the tag is used as is.
        var useThisScene = RegionLog.SubSceneToRegionScene(sceneTag);

        if (useThisScene == SceneTag.notApplicable)
        {
            useThisScene = sceneTag;
        }

        // All four mini island tags share one move set, and any scene not listed falls back to the
        // default wild set.
        return useThisScene switch
        {
            SceneTag.newBadgetown_whitebox => Get().wildMoveSet,
            SceneTag.mamoonia => Get().wildMoveSet_mamoonia,
            SceneTag.nullwhereTrail => Get().wildMoveSet_nullwhere,
            SceneTag.portForward => Get().wildMoveSet_portForward,
            SceneTag.pantsabearHill => Get().wildMoveSet_pantsabearhill,
            SceneTag.tippytop => Get().wildMoveSet_tippytop,
            SceneTag.miniOobletIsland1 or
            SceneTag.miniOobletIsland2 or
            SceneTag.miniOobletIsland3 or
            SceneTag.miniOobletIsland4 => Get().wildMoveSet_miniOobletIslands,
            _ => Get().wildMoveSet,
        };
    }

    public string GetUsageDescription(BattleMove_New.TargetType usage)
    {
        return usageDescription[(int)usage];
    }

    public Sprite GetIconForEffectType(int t)
    {
        return effectIcons[t];
    }

    /// <summary>
    /// AorB 0 picks colour A; any other value picks B.
    /// </summary>
    public Color GetColorForEffectType(int t, int AorB = 0)
    {
        if (AorB == 0)
        {
            return effectColorPairs[t].A;
        }
        else
        {
            return effectColorPairs[t].B;
        }
    }

    /// <summary>
    /// Fixed scenes return a one-track bank. The dance barn returns only tracks already heard, and
    /// bungleHQ gets its own track only for ochServer battles.
    /// </summary>
    public MusicTag[] PossibleBattleMusics(SceneTag scene)
    {
        if(scene == SceneTag.danceBarn)
        {
            return AnyBattleTrackAlreadyHeard();
        }
        if(scene == SceneTag.nullwhere_towerRoom)
        {
            return new MusicTag[] { MusicTag.tower };
        }
        if(scene == SceneTag.pantsabearHill)
        {
            return new MusicTag[] { MusicTag.battlePBH };
        }
        if(scene == SceneTag.bungleMine)
        {
            return new MusicTag[] { MusicTag.bbbcMineBattle };
        }
        if(scene == SceneTag.tippytop)
        {
            return new MusicTag[] { MusicTag.tippytopBattle };
        }
        if(scene == SceneTag.bungleHQ && SceneData.instance.GetBattleArea().battleType == BattlePlan.BattleType.ochServer)
        {
            return new MusicTag[] { MusicTag.bbbcServerBattle };
        }

        MusicTag[] possibleTrack =
        {
            MusicTag.battleE,
            MusicTag.battleF,
            MusicTag.battleG,
            MusicTag.battleH,
            MusicTag.battleB,
            MusicTag.battleC,
            MusicTag.battleD,
            MusicTag.wubbies,
            MusicTag.classy,
            MusicTag.coolDanceBarn
        };

        // Checks the scene the game is in now, not the scene argument, and narrows the default
        // bank to three tracks on the nullwhere trail.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.nullwhereTrail)
        {
            possibleTrack = new MusicTag[]
            {
            MusicTag.battleC,
            MusicTag.battleD,
            MusicTag.wubbies
            };
        }

        return possibleTrack;
    }

    /// <summary>
    /// Builds a candidate list of battle tracks and keeps those the statistics record as heard at
    /// least once. If none qualify, it falls back to coolDanceBarn.
    /// </summary>
    MusicTag[] AnyBattleTrackAlreadyHeard()
    {
        MusicTag[] possibleTrack = null;
        try
        {
            List<MusicTag> list = new List<MusicTag>();
            possibleTrack =
            HelperMonkey.ClearDuplicates(new MusicTag[]
            {
            MusicTag.battleE,
            MusicTag.battleF,
            MusicTag.battleG,
            MusicTag.battleH,
            MusicTag.battleB,
            MusicTag.battleC,
            MusicTag.battleD,
            MusicTag.wubbies,
            MusicTag.classy,
            MusicTag.coolDanceBarn,


            MusicTag.battleC,
            MusicTag.battleD,
            MusicTag.wubbies,

            MusicTag.bbbcServerBattle,
            MusicTag.tippytopBattle,
            MusicTag.bbbcMineBattle,

            MusicTag.battlePBH,
            MusicTag.tower
            }
            );
        
            foreach (MusicTag m in possibleTrack)
            {
                if(ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.heardMusic, (int)m, null) >= 1)
                {
                    list.Add(m);
                }
            }

            if(list.Count == 0)
            {
                list.Add(MusicTag.coolDanceBarn);
            }

            possibleTrack = list.ToArray();
        }
        catch
        {
            // Any exception while reading statistics or building the list leaves a one-track bank
            // of coolDanceBarn, so the caller still gets a non-empty bank.
            Debug.LogError("battle music get went wrong");
            possibleTrack = new MusicTag[]{ MusicTag.coolDanceBarn
            };
        }

        return possibleTrack;
    }

    /// <summary>
    /// Advances the shared lastBattleTrack counter, where -1 marks that no battle has happened yet,
    /// then indexes the bank by the counter modulo its length. For example, a counter of 4 with the
    /// three-track nullwhere trail bank becomes 5, and 5 % 3 = 2 picks wubbies. Because the counter
    /// is shared across scenes, where a new bank starts depends on earlier battles.
    /// </summary>
    public MusicTag GetBattleMusic(SceneTag scene)
    {
        if (ManagerSingleton<WorldManager>.I().lastBattleTrack == -1)
        {
            ManagerSingleton<WorldManager>.I().lastBattleTrack = 0;
        }
        else
        {
            ManagerSingleton<WorldManager>.I().lastBattleTrack++;
        }

        MusicTag[] bank = PossibleBattleMusics(scene);

        return bank[ManagerSingleton<WorldManager>.I().lastBattleTrack % bank.Length];
    }

    public MusicTag GetBattleMusicForCurrentScene()
    {
        return GetBattleMusic(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
    }
}
