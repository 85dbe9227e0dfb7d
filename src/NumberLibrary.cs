/*
 * Holds tuning values such as speeds, forces, prices, curves and nav agent settings in one
 * ScriptableObject, reached through the static Get via DataLibrary, along with small serializable
 * helpers for ranges, transforms and area tests. PlayerCharacterProperties reads the inventory
 * manager's live instance when there is one and otherwise this asset's fallbackpcp. It derives
 * hotbar, inventory and energy sizes from base values plus modifiers. Static helpers scale the
 * energy cap for sleepiness and format floats and has/needs fractions. OobletsTime stores a day
 * plus a tick within a 1440-tick day, carries overflow into the day, and compares moments through
 * one flat tick count.
 */
using UnityEngine;
using UnityEngine.AI;
using OobSave;

public class NumberLibrary : ScriptableObject
{
    public float scrollspeed = 200;

    public const int priceOfHairColour = 20;

    public float forceA = 200;
    public float forceB = 300;
    public float forceC = 50;

    public float cursorSpeed = .5f;
    public float degreesAroundPlayer = 180;

    public float herdingOobletVelocity = 100;

    public const float playerRun_Keyboard_smoothingRate = 15;
    public const float playerRun_Keyboard_smoothingClamp = .7f;

    /// <summary>
    /// Used only by JourneyLengthToNumberOfTicks, where it is multiplied by the distance and
    /// divided by npc_journeySpeed.
    /// </summary>
    public float journey_approximateNumberOfTicksToCoverOneMeterAtSpeedOne = 1.534f;

    public AnimationCurve testCurveA;
    public AnimationCurve spitCurve;
    public float offset = 90;
    public float pickupSuctionForce = 500;
    public float postbattlemovewait = 3;
    public float precisionFollowSpeed = 6;
    public float precisionLerpFactor = 10;
    public float slowSpeed = 1;
    public int priceOfGotsapon = 100;
    public int priceOfHairdo = 200;
    public Vector3[] sytheRelativePositions;
    public int testOffset = -1;
    public float baseOffsetMultiplier = 4;

    public const int pointsPerSticker = 80;

    public const int friendshipEarn_dailyo = 10;
    public const int friendshipEarn_gift = 30;
    public const int friendshipEarn_quest = 40;
    public const int friendshipEarn_question = 10;

    /// <summary>
    /// EnergyCap multiplies base energy by this and rounds, so a base energy of 60 gives a cap of
    /// 100.
    /// </summary>
    public const float doubleEnergyMultiplier = 1.666667f;

    public int[] xpCaps;

    public AnimationCurve battle_baseOffset;

    public float wildOobletHudDistance;

    public float npcFollow_distance = 3;
    public float npcFollow_speed = 5;

    public const float chanceOfSpontaneousWeeds = .02f;
    public const float chanceOfSpreadWeeds = .4f;

    public float testbattlething = 1;

    public const float energyPerHourSleep = 25;

    public int maximumSadOoblets = 6;

    public float followBaby_Distance1;
    public float followBaby_Distance2;
    public float maxVelFollowBaby;
    public float spaceBetweenFollowBabies;

    public const float findOobQuestRunRadius = 12;

    public float npc_joggingThreshold;
    public float npc_journeySpeed;
    public float oobletMaxMovingVelocity;
    public float playerCameraOffsetLerpSpeed;
    public float playerCameraVelocityOffset;
    public float playerCamSpeed;
    public float playerCamReturnSpeed;

    public const float gleamySeedChance_fromNonShiny = 10;
    public const float gleamySeedChance_fromShiny = 100;
    public Vector3 upwardOffset;

    public float staminaDepletionRate;
    public float staminaRepletionRate;

    public float testForce;

    public float headItemScale;

    public float[] repeatInputIntervals;
    public int[] rewardsForRugnoliasOoblets;

    [System.Serializable]
    public struct IntVector3
    {
        private int x, y, z;

        public IntVector3(int xx, int yy, int zz)
        {
            x = xx;
            y = yy;
            z = zz;
        }
    }

    #region structs

    [System.Serializable]
    public class MinMax
    {
        public float min = 1, max = 1;

        public MinMax(float _min, float _max)
        {
            min = _min;
            max = _max;
        }

        public MinMax()
        {
            // The parameterless constructor sets both ends to 0, so it overrides the field
            // initialisers of 1.
            min = 0;
            max = 0;
        }

        public float Get()
        {
            // Unity's float Random.Range treats both ends as inclusive, so any value from min to
            // max can come back.
            return Random.Range(min, max);
        }

        public float Lerped(float t)
        {
            // Mathf.Lerp clamps t to 0..1, so t outside that range returns min or max.
            return Mathf.Lerp(min, max, t);
        }
    }

    public MinMax npc_agentPriority_standing;

    public MinMax npc_agentPriority_walking;

    public MinMax ooblet_agentPriority;

    [System.Serializable]
    public class NavAgentProps
    {
        public float speed = 1;
        public float acceleration = 1;
        public float angularSpeed = 300;
        public bool autoBraking = true;
        public float stoppingDistance = .2f;

        public void Apply(NavMeshAgent agent)
        {
            agent.speed = speed;
            agent.acceleration = acceleration;
            agent.autoBraking = autoBraking;
            agent.angularSpeed = angularSpeed;
            agent.stoppingDistance = stoppingDistance;
        }
    }

    public MinMax tillDistance;

    [System.Serializable]
    public class ColourPairing
    {
        public Color A, B, C;
    }

    [System.Serializable]
    public class MinMaxInt
    {
        public int min = 1, max = 1;

        public MinMaxInt(int mn, int mx)
        {
            min = mn;
            max = mx;
        }

        public int Get()
        {
            // Unity's int Random.Range excludes its upper bound, and the +1 makes max reachable:
            // (2,4) yields 2, 3 or 4.
            return Random.Range(min, max + 1);
        }

        public bool DoesContain(int n)
        {
            // Both bounds are inclusive, which matches the range Get can return.
            if (n >= min && n <= max)
                return true;

            return false;
        }

        public override string ToString()
        {
            return "(" + min + "-" + max + ")";
        }
    }

    [System.Serializable]
    public class TransformData
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;

        public void ApplyLocal(Transform to)
        {
            to.localPosition = position;
            // Rotation is stored as Euler angles in degrees and converted here.
            to.localRotation = Quaternion.Euler(rotation);
            to.localScale = scale;
        }
    }

    [System.Serializable]
    public class Radius
    {
        public Vector3 position;
        public float radius = 1;
        public float bufferIfApplicable;

        public bool isSquare;
        public Rect rect;

        /// <summary>
        /// Switches the test to an axis-aligned rectangle on the XZ plane; position and radius are
        /// then ignored, and the y of center is dropped.
        /// </summary>
        public void Square(Vector3 center, Vector2 size)
        {
            isSquare = true;
            rect = new Rect();
            rect.size = size;
            rect.center = new Vector2(center.x, center.z);
        }

        public bool PositionIsContained(Vector3 pos)
        {
            if (isSquare)
            {
                // Only x and z are tested, so height never affects containment in square mode.
                return rect.Contains(new Vector2(pos.x, pos.z));
            }

            // Circle mode uses full 3D distance including y, and the test is strict, so a point
            // exactly at radius is outside.
            return Vector3.Distance(position, pos) < radius;
        }
    }
    #endregion
    public Vector2 dialogueStandVector;

    public NavAgentProps navAgentProps_battle;
    public NavAgentProps navAgentProps_followBabyFollow;
    public NavAgentProps navAgentProps_followBabyPlay;
    public NavAgentProps navAgentProps_workerOoblet;

    [System.Serializable]
    public class PlayerCharacterProperties : SaveableClass
    {
        public int invSize;
        public int hotbarSize;
        public int energy;

        public int hotbarSizeModifier;
        public int invSizeModifier;

        public bool walkSpeedModifier1;
        public bool walkSpeedModifier2;

        public float WalkSpeedModifier
        {
            get
            {
                // Each flag adds 0.2, so the result is 0, 0.2 or 0.4.
                return (walkSpeedModifier1 ? .2f : 0) + (walkSpeedModifier2 ? .2f : 0);
            }
        }

        public static PlayerCharacterProperties Get()
        {
            // Prefers the manager's live properties and falls back to the asset's fallbackpcp when
            // no manager exists or its properties are null.
            if(ManagerSingleton<InventoryManager>.HasInstance && ManagerSingleton<InventoryManager>.I().playerCharacterProperties != null)
                return ManagerSingleton<InventoryManager>.I().playerCharacterProperties;

            return NumberLibrary.Get().fallbackpcp;
        }

        public static int HotbarSize()
        {
            return Get().hotbarSize + Get().hotbarSizeModifier;
        }

        public static int InventorySize()
        {
            // Inventory size includes the hotbar slots: invSize 20, modifier 4, hotbar 8 with
            // modifier 2 gives 34.
            return Get().invSize + Get().invSizeModifier + HotbarSize();
        }

        public static int EnergyCap()
        {
            return Mathf.RoundToInt(Get().energy * doubleEnergyMultiplier);
        }

        /// <summary>
        /// Only the base sizes and energy are copied; the modifiers and walk-speed flags keep their
        /// defaults of zero and false.
        /// </summary>
        public PlayerCharacterProperties Copy()
        {
            return new PlayerCharacterProperties()
            {
                hotbarSize = hotbarSize,
                energy = energy,
                invSize = invSize
            };
        }

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance => true;

        public void Save(NewSaveManager saveManager)
        {
            new NumberLibraryPlayerCharacterProperties_Save().Save(saveManager, this);
        }
    };
    /// <summary>
    /// Space only adds a gap in the inspector above the fallback properties.
    /// </summary>
    [Space(200)]
    public PlayerCharacterProperties fallbackpcp;

    public const string redColor = "#ff4343";
    public const string greenColor = "#38c19f";

    /// <summary>
    /// Green and red match greenColor and redColor; FractionStr fills in the [has] and [needs]
    /// placeholders.
    /// </summary>
    private const string hasItemsText = "<color=#38c19f>[has] </color>/ [needs]";
    private const string doesntHasItemsText = "<color=#ff4343>[has] </color>/ [needs]";
    private const string noRichText = "[has] / [needs]";

    public static NumberLibrary Get()
    {
        return DataLibrary.Get().numberlibrary;
    }

    /// <summary>
    /// Rounds to quarters up to 1, to halves up to 2, and to whole numbers above that: 0.6 gives
    /// "0.5", 1.3 gives "1.5" and 2.6 gives "3". With zeroMustMeanZero, a positive value below 0.25
    /// shows "0.25" rather than rounding to "0", so 0.1 gives "0.25" and not "0".
    /// </summary>
    public static string PrettyFloat(float val, bool zeroMustMeanZero)
    {
        if (val <= 1)
        {
            if (val > 0 && val < .25f && zeroMustMeanZero)
                return "0.25";

            return (Mathf.RoundToInt(val * 4) / 4f).ToString();
        }
        else if (val <= 2)
            return (Mathf.RoundToInt(val * 2) / 2f).ToString();
        else
            return (Mathf.RoundToInt(val)).ToString();
    }

    /// <summary>
    /// Thresholds are one, two and three days of 1440 ticks without sleep, giving multipliers of 1,
    /// 0.5, 0.25 and 0.125.
    /// </summary>
    public static float TimeSinceSleptMultiplier()
    {
        float ret = 1f;
        int ticks = InventoryManager.I().timeSinceSlept;

        if (ticks >= 1440)
            ret *= .5f;

        if (ticks >= 2880)
            ret *= .5f;

        if (ticks >= 4320)
            ret *= .5f;

        return ret;
    }

    public static int PlayerEnergySize(bool withSleepinessAccountedFor = true)
    {
        float tse = TimeSinceSleptMultiplier();
        // Rounds up, so a cap of 101 halved by sleepiness gives 51; passing false ignores
        // sleepiness entirely.
        return Mathf.CeilToInt(PlayerCharacterProperties.EnergyCap() * (withSleepinessAccountedFor ? tse : 1));
    }

    public int JourneyLengthToNumberOfTicks(float distanceInMeters)
    {
        // With 10 meters and a journey speed of 2, 1.534 * 10 / 2 = 7.67, which rounds to 8 ticks.
        return Mathf.RoundToInt(journey_approximateNumberOfTicksToCoverOneMeterAtSpeedOne * distanceInMeters / npc_journeySpeed);
    }

    public static string FractionStr(int q, int outof, bool richText = true)
    {
        // The count is green once q reaches outof; FractionStr(3, 5) gives the red
        // "<color=#ff4343>3 </color>/ 5".
        bool replete = q >= outof;
        return (richText ? replete ? hasItemsText : doesntHasItemsText : noRichText).Replace("[has]", q + "").Replace("[needs]", outof + "");
    }
}

[System.Serializable]
public class OobletsTime : SaveableClass
{
    /// <summary>
    /// time is a tick within the day, kept in 0..1439 by OffsetBy.
    /// </summary>
    public int day, time;

    public OobletsTime() { }

    public OobletsTime(int _day, int _time)
    {
        day = _day;
        time = _time;
    }

    /// <summary>
    /// Mutates this instance and returns it for chaining. The loop handles offsets of several days:
    /// time 10 offset by -3000 passes through -2990, -1550 and -110 to 1330, with day reduced by 3.
    /// </summary>
    public OobletsTime OffsetBy(int ticks)
    {
        time += ticks;

        while (time < 0 || time >= 1440)
        {
            if (time < 0)
            {
                time += 1440;
                day--;
            }

            if (time >= 1440)
            {
                time -= 1440;
                day++;
            }
        }

        return this;
    }

    /// <summary>
    /// Steps one tick at a time through OffsetBy, so a target earlier than the current time is
    /// reached on the following day.
    /// </summary>
    public void FastForwardUntilTime(int timeInTicks)
    {
        while(time != timeInTicks)
        {
            OffsetBy(1);
        }
    }

    public static OobletsTime Now()
    {
        return new OobletsTime(GameManager.I().day, GameManager.I().timeOfDayInTicks);
    }

    public static OobletsTime OffsetFromNow(int ticks)
    {
        // Now builds a fresh instance, so offsetting it leaves the GameManager clock unchanged.
        OobletsTime n = Now();
        n.OffsetBy(ticks);
        return n;
    }

    public bool IsAfter(OobletsTime other)
    {
        return AsTicks() > other.AsTicks();
    }

    public int AsTicks()
    {
        // Flattens the moment for the comparisons: day 2, time 30 gives 2910.
        return day * 1440 + time;
    }

    public bool DateIsSame(OobletsTime date)
    {
        // Compares both day and time, so it matches only the exact same tick and not merely the
        // same date.
        return date.day == day && date.time == time;
    }

    public bool IsBefore(OobletsTime other)
    {
        return AsTicks() < other.AsTicks();
    }

    public static bool OnTheHour()
    {
        // True when the tick of the day is a multiple of 60, for example 540.
        return GameManager.I().timeOfDayInTicks % 60 == 0;
    }

    public bool HasPassed()
    {
        // Strictly earlier than now; HasPassedOrNow adds the exact-match case.
        return IsBefore(Now());
    }

    internal static OobletsTime XDaysAgo(int v)
    {
        // XDaysAgo(2) offsets by -2880 ticks, giving the same time of day two days earlier.
        return OffsetFromNow(1440 * -v);
    }

    public bool HasPassedOrNow()
    {
        return HasPassed() || DateIsSame(Now());
    }

    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance => true;

    public void Save(NewSaveManager saveManager)
    {
        new OobletsTime_Save().Save(saveManager, this);
    }
}
