/*
 * Holds the switches that turn game systems on or off. GameManager keeps an instance,
 * StartingScenario hands it over at game start, and it is saved through SystemToggle_Save. Static
 * helpers alongside the stored flags derive further feature states from town project progress
 * instead of from saved values.
 */
using System;

[Serializable]
public class SystemToggle : SaveableClass
{
    public bool energyDeplete;
    public bool staminaDeplete;
    public bool weedsRocksAndJunk;
    public bool wildGrowth = false;
    public bool sleep = false;
    public bool sleepForDuration = false;

    public bool energyHUD;
    public bool pickupStuff;
    public bool grumboire;
    public bool wildOobletsChallenge;
    public bool danceBarn;
    public bool collectGarbage = false;

    public bool till;
    public bool noBadges = false;

    public static bool noSave_temporaryDeletionDisabled = false;
    /// <summary>
    /// This is not stored per instance. It follows the static flag, so it is true unless that flag
    /// is set, and a change applies to every toggle at once.
    /// </summary>
    public bool deleteItems { get
        {
            return !noSave_temporaryDeletionDisabled;
        }
    }

    public bool removeWeeds;

    public static SystemToggle Get()
    {
        return GameManager.I().systemToggle;
    }
    internal static bool RehomingEnabled()
    {
        return true;
    }
    public bool dubblesSign;

    public static bool CanDecorate()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.houseFixUp0).IsDone();
    }

    public static bool Friendship()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.printyPress).IsDone();
    }

    public static bool HankerbotIsRunning()
    {
        return TownProjects.TownProject.Get(TownProjects.TownProjectTag.hankerbot).IsDone();
    }

    /// <summary>
    /// Counts the finished clubhouse projects out of four, so the result is 0 to 4. For example,
    /// with only frunbuns and mimpins done it returns 2.
    /// </summary>
    public static int HowManyClubhousesAreOpen()
    {
        int v = 0;
        if (TownProjects.TownProject.Get(TownProjects.TownProjectTag.frunbuns).IsDone())
            v += 1;
        if (TownProjects.TownProject.Get(TownProjects.TownProjectTag.mimpins).IsDone())
            v += 1;
        if (TownProjects.TownProject.Get(TownProjects.TownProjectTag.mossprouts).IsDone())
            v += 1;
        if (TownProjects.TownProject.Get(TownProjects.TownProjectTag.peaksnubs).IsDone())
            v += 1;
        return v;
    }
    /// <summary>
    /// True for any status except hidden and locked.
    /// </summary>
    public static bool PlennysIsActive()
    {
        TownProjects.TownProjectStatus v = TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders).Status;
        return v != TownProjects.TownProjectStatus.hidden && v != TownProjects.TownProjectStatus.locked;
    }
    internal bool TinstleTasks()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).Status == TownProjects.TownProjectStatus.done;
    }

    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    /// <summary>
    /// Always true for this type.
    /// </summary>
    public bool isImportantInstance { get { return true; } }

    public void Save(OobSave.NewSaveManager saveManager)
    {
        new OobSave.SystemToggle_Save().Save(saveManager, this);
    }
}
