/*
 * Wraps an ooblet's saved stats with the player-side state and actions around it: a cached lookup
 * of its in-scene follow component, a daily pet flag, spawning it as a follower or home buddy,
 * per-tick work and saving. The nested OobletJob holds one job's type, target location, state and
 * timing. Its static helpers turn a job type into localized work comments. Those helpers index
 * workCommentStrings, so LocalizeStrings must run before either GetWorkComment overload is called.
 */
using UnityEngine;
using System;

[System.Serializable]
public class PlayerOoblet : SaveableClass
{
    // its save data
    public OobletStats stats;
    // its in-scene behavior
    private FollowBaby mFollowBaby = null; 

    /// <summary>
    /// Looks up the component from stats.oobletInWorld on first access and caches it. If there is
    /// no world object, the cache stays null and the lookup is retried on the next access. If the
    /// lookup throws, for example when stats is null, it logs an error and returns null.
    /// </summary>
    public FollowBaby FollowBaby
    {
        get
        {
            // Once a component is cached, a later change to stats.oobletInWorld is not noticed
            // unless the setter first assigns null.
            if (mFollowBaby == null)
            {
                try
                {
                    if (stats.oobletInWorld != null)
                    {
                        mFollowBaby = stats.oobletInWorld.GetComponent<FollowBaby>();
                    }
                }
                catch (Exception)
                {
                    Debug.LogError("can't fetch follow baby");
                    return null;
                }
            }

            return mFollowBaby;
        }

        set { mFollowBaby = value; }
    }

    /// <summary>
    /// The field initializer gives -1, and both constructors that take stats assign -1 again.
    /// </summary>
    public int slot = -1;

    public bool petToday;
    public static bool doWorkTick;

    // CONSTRUCTORS

    public PlayerOoblet()
    {

    }
    public PlayerOoblet(OobletStats s)
    {
        slot = -1;
        stats= s;
    }

    public PlayerOoblet(FollowBaby fb, OobletStats s)
    {
        slot = -1;
        stats = s;
        // Assigning through the property fills the cache, so the getter returns fb and skips the
        // world lookup.
        FollowBaby = fb;
    }

    /// <summary>
    /// When animate is true, uiOoblet is dereferenced, so it must be non-null. It then plays the
    /// eat animations and effect.
    /// </summary>
    public void BePet(bool animate = false, UIOoblet uiOoblet=null)
    {
        petToday = true;
        if (animate)
        {
            uiOoblet.PlayAnimation(OobletLibrary.Get().eatAnimations_perRig);
            uiOoblet.ParticleEffect(GraphicsLibrary.Get().eatEffect);
        }
    }


    public FollowBaby InstanceAsFollowBaby(Transform hook)
    {
        // The status is set before the manager call, so stats already carries the new status when
        // it is passed in.
        stats.status = OobletStats.Status.following;
        return ManagerSingleton<OobletManager>.I().InstanceFollowBaby(stats, hook );
    }
    public HomeBuddy InstanceAsHomeBuddy(Transform hook)
    {
        stats.status = OobletStats.Status.atHome;
        return ManagerSingleton<OobletManager>.I().InstanceHomeBuddy(stats, hook );
    }

    /// <summary>
    /// Unlike the FollowBaby getter, this has no guard: it throws if stats or stats.oobletInWorld
    /// is null.
    /// </summary>
    public OobletController OC()
    {
        return stats.oobletInWorld.GetComponent<OobletController>();
    }

    public void Tick(int tickNum, int index)
    {
        OobletJobHandler.TickWork(stats);

        // On every tick spent outside the player farm, the shared static home-buddy count is reset
        // to zero.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
        {
            HomeBuddy.homeBuddiesInScene = 0;
        }
    }

    // SaveableClass interface stuff
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    /// <summary>
    /// Always true for this class.
    /// </summary>
    public bool isImportantInstance { get { return true; } }
    public void Save(OobSave.NewSaveManager saveManager)
    {
        // A new save helper is built on each call and given this instance to serialize.
        OobSave.PlayerOoblet_Save save = new OobSave.PlayerOoblet_Save();
        save.Save(saveManager, this);
    }
   

    public bool AtHome()
    {
        // An ooblet counts as home when it is at home or assigned to a coop or processor.
        return stats.AtHome() || stats.AssignedToCoopOrProcessor();
    }

    [Serializable]
    public class OobletJob
    {
        public OobletJobType jobType;
        public OobletStats belongsTo;
        public TileStuff.TileData jobLocation_tile;
        public SceneTag jobLocation_scene;
        public Vector3 jobLocation_position;
        public OobletJobState jobState;
        public OobletsTime journeyEndMin;

        internal OobletsTime workEndMin;

        public int offsetHelper = -1;

        // PUBLIC METHODS
        public static bool IsNull(PlayerOoblet.OobletJob job)
        {
            // A job whose type is none is treated the same as a missing job.
            return job == null || job.jobType == OobletJobType.none;
        }

        public static void LocalizeStrings()
        {
            // The array order is relied on by index: entries 0 to 5 are general idle lines, 6 to 8
            // are idle lines tied to coop jobs, and 9 to 12 are one line for each active job.
            String table = "UI_Oobcoop";
            string pre = "workComment_";
            workCommentStrings = new TextObject[]
            {
                TextObject.QuickObj("nothing to do...", table, -1, pre, ""),
                TextObject.QuickObj("just looking around", table, -1, pre, ""),
                TextObject.QuickObj("looking for a rock to smash", table, -1, pre, ""),
                TextObject.QuickObj("looking for a weed to clear", table, -1, pre, ""),
                TextObject.QuickObj("just dancin'", table, -1, pre, ""),
                TextObject.QuickObj("thinking about clouds", table, -1, pre, ""),
                TextObject.QuickObj("there are no seeds to plant...", table, -1, pre, ""),
                TextObject.QuickObj("looking for some ground to dig", table, -1, pre, ""),
                TextObject.QuickObj("looking for a plant to water", table, -1, pre, ""),
                TextObject.QuickObj("smashing a rock", table, -1, pre, ""),
                TextObject.QuickObj("planting something", table, -1, pre, ""),
                TextObject.QuickObj("removing a weed", table, -1, pre, ""),
                TextObject.QuickObj("harvesting a plant", table, -1, pre, "")
            };
        }
        public static TextObject[] workCommentStrings;
        public static TextObject[] GetWorkComment(OobletStats ooblet, PlayerOoblet.OobletJob job)
        {
            bool coopHasSeeds = false;
            OobletJobType jobTypeWanted = OobletJobType.none;
            System.Collections.Generic.List<OobletJobType> jobTypesAvailable = new System.Collections.Generic.List<OobletJobType>();
            // With no ooblet or no coop, the list stays empty and seeds stay false, so an idle
            // ooblet gets only comments 0 to 5.
            if (ooblet != null && ooblet.MyCoop() !=null)
            {
                coopHasSeeds = ooblet.MyCoop().HasSeeds();
                jobTypesAvailable = ooblet.MyCoop().PossibleJobs();
            }
            if (job != null && !OobletJob.IsNull(job))
            {
                jobTypeWanted = job.jobType;
            }

            return GetWorkComment(jobTypeWanted, jobTypesAvailable, coopHasSeeds);
        }

        public static TextObject[] GetWorkComment(OobletJobType job, System.Collections.Generic.List<OobletJobType> possibleJobs, bool coopHasSeeds)
        {
            switch (job)
            {
                case OobletJobType.none:
                case OobletJobType.wander:
                    System.Collections.Generic.List<TextObject> allComments = new System.Collections.Generic.List<TextObject>();
                    allComments.Add(workCommentStrings[0]);
                    allComments.Add(workCommentStrings[1]);
                    allComments.Add(workCommentStrings[2]);
                    allComments.Add(workCommentStrings[3]);
                    allComments.Add(workCommentStrings[4]);
                    allComments.Add(workCommentStrings[5]);
                    // Example: the coop allows plant and water and has no seeds. That adds entries
                    // 6 and 8 to the six base lines, giving 8 comments. With seeds, entry 6 is
                    // skipped and there are 7.
                    if (possibleJobs.Contains(OobletJobType.plant) && !coopHasSeeds)
                        allComments.Add(workCommentStrings[6]);
                    if (possibleJobs.Contains(OobletJobType.till))
                        allComments.Add(workCommentStrings[7]);
                    if (possibleJobs.Contains(OobletJobType.water))
                        allComments.Add(workCommentStrings[8]);             
                    return allComments.ToArray();

                case OobletJobType.smash:
                    return new TextObject[] { workCommentStrings[9] };

                case OobletJobType.plant:
                    return new TextObject[] { workCommentStrings[10] };

                case OobletJobType.weed:
                    return new TextObject[] { workCommentStrings[11] };

                case OobletJobType.harvest:
                    return new TextObject[] { workCommentStrings[12] };

                // Any job type without a case, including till and water, gets a single fallback
                // text object from the UI_Misc table.
                default:
                    return new TextObject[] { TextObject.QuickObj("", "UI_Misc", 20, "", "") };
            }
        }


        // Constructor
        public OobletJob()
        {
        }
    }
    public enum OobletJobState
    {
        choose,             // deciding on action
        chosen,             // (if necessary) un-reserve old action, reserve new action
        moving,             // on the move to location of job
        at,                 // (again, if cross-container), un-reserve trip to job destination
        doing,              // doing job
        done,               // (if necessary) un-reserve job
        cancel              // CANCEL!
    }
}
