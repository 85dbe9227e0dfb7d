/*
 * Runs the world map panel, from which the player chooses a destination for the balloon trip. Init
 * captures the current music and switches tracks, hides map markers whose gates fail, and keeps at
 * most one ooblet-island marker, picked by a day-seeded random. It then fills the selectable list
 * and starts the fade-in and fog setup in parallel. Submitting a marker runs the travel checks; if
 * they pass, _Travel steers pathRoot along a wobbly path while _LineRenderer traces it, reveals
 * fog on a first visit, and then shows the travel button. SetSail hands the target to
 * LanderBalloon and closes; closing without it makes the balloon caller unload everyone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_WorldMap : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance to the panel that most recently ran it.
    /// </summary>
    public static UI_WorldMap instance;

    #region Localized Strings
    private static TextObject alreadyHere;
    private static TextObject finishEventFirst;
    private static TextObject meetTinstleFirst;
    private static TextObject meetTinstleFirstBt;
    private static TextObject badgetownTowerReq;
    private static TextObject mamooniaNotActiveReq;
    private static TextObject nullwhereNotActiveReq;
    private static TextObject portforwardNotActiveReq;
    private static TextObject noBalloonUpgrade;
    private static TextObject dirigibleNotActiveReq;
    private static TextObject pantsabearNotActiveReq;
    private static TextObject noPantsabearRelic;
    private static TextObject storyFinaleCantTravel;
    private static TextObject storyFinaleOnlyGotoDirigible;
    private static TextObject newLocationDiscovered;
    private static TextObject travelButton;

    /// <summary>
    /// Every refusal message and the discovery kapow read these statics, so this must run before
    /// NoGo or FadeFog, or ToString is called on null.
    /// </summary>
    public static void LocalizeStrings()
    {
        alreadyHere = TextObject.Create("UI_WorldMap/alreadyHere", "You're already here, ya goof!", "");
        finishEventFirst = TextObject.Create("UI_WorldMap/finishEventFirst", "You should finish your current big task before flying anywhere", "");
        meetTinstleFirst = TextObject.Create("UI_WorldMap/meetTinstleFirst", "You should probably head back to Badgetown to update Tinstle first", "");
        meetTinstleFirstBt = TextObject.Create("UI_WorldMap/meetTinstleFirstBt", "You should meet Tinstle first", "");
        badgetownTowerReq = TextObject.Create("UI_WorldMap/badgetownTowerReq", "I think Tinstle wanted you to do something at the old oobnet tower before we head off", "");
        mamooniaNotActiveReq = TextObject.Create("UI_WorldMap/mamooniaNotActiveReq", "I don't think you're quite ready for Mamoonia just yet", "");
        nullwhereNotActiveReq = TextObject.Create("UI_WorldMap/nullwhereNotActiveReq", "I don't think you're quite ready for Nullwhere just yet", "");
        portforwardNotActiveReq = TextObject.Create("UI_WorldMap/portforwardNotActiveReq", "I don't think you're quite ready for Port Forward just yet", "");
        noBalloonUpgrade = TextObject.Create("UI_WorldMap/noBalloonUpgrade", "Once we upgrade Burpy's range, we'll be able to get to Port Forward", "");
        dirigibleNotActiveReq = TextObject.Create("UI_WorldMap/dirigibleNotActiveReq", "I don't think you're quite ready for the dirigible just yet", "");
        pantsabearNotActiveReq = TextObject.Create("UI_WorldMap/pantsabearNotActiveReq", "I don't think you're quite ready for Pantsabear Hill just yet", "");
        noPantsabearRelic = TextObject.Create("UI_WorldMap/noPantsabearRelic", "Once we find the lost relic, we'll be able to get to Pantsabear Hill", "");
        storyFinaleOnlyGotoDirigible = TextObject.Create("UI_WorldMap/storyFinaleOnlyGotoDirigible", "You've got to head to the Daily Oob dirigible!", "");
        storyFinaleCantTravel = TextObject.Create("UI_WorldMap/storyFinaleCantTravel", "You've got more important stuff to do right now!", "");
        newLocationDiscovered = TextObject.Create("UI_WorldMap/newLocationDiscovered", "New location discovered!", "");
        travelButton = TextObject.Create("UI_WorldMap/travelButton", "Set sail!", "");
    }
    #endregion

    #region Inspector Injection
    [SerializeField]
    GameObject btnTravel;

    [SerializeField]
    CanvasGroup rootGrp;

    [SerializeField]
    CanvasGroup mapGrp;

    [SerializeField]
    LineRenderer lineRenderer;

    [SerializeField]
    RectTransform pathRoot;

    [SerializeField]
    RectTransform balloonRoot;

    [SerializeField]
    Image balloonUpgrade0;

    [SerializeField]
    Image balloonUpgrade1;

    [SerializeField]
    ListBehaviourHandler staticLocationsList;

    /// <summary>
    /// Holds the two sets of canvas groups for one map region. ToggleFogVisuals and FadeFog always
    /// set them to opposite alphas: the disable groups are opaque while the region is locked or
    /// unvisited, and the fogGrp groups are opaque once it is revealed.
    /// </summary>
    [System.Serializable]
    public class RegionContext
    {
        public CanvasGroup[] disable;
        public CanvasGroup[] fogGrp;
    }

    [SerializeField]
    RegionContext badgetownFog;
    [SerializeField]
    RegionContext mamooniaFog;
    [SerializeField]
    RegionContext nullwhereFog;
    [SerializeField]
    RegionContext dirigibleFog;
    [SerializeField]
    RegionContext portforwardFog;
    [SerializeField]
    RegionContext pantsabearHillFog;
    [SerializeField]
    RegionContext tippyTopFog;

    enum FogState
    {
        badgetown = 0,
        mamoonia = 1,
        nullwhere = 2,
        dirigible = 3,
        portforward = 4,
        pbh = 5,
        tippytop = 6

    }

    [SerializeField]
    UI_KapowText.Kapow newlocKapow;

    [SerializeField]
    UI_KapowText.KapowDeets performerDeets;

    [SerializeField]
    AudioProperties travelSound;

    [SerializeField]
    AudioSequence newLocSound;

    /// <summary>
    /// Target speed of the path point, and also the upper limit passed to SmoothDamp.
    /// </summary>
    [Header("Balloon")]
    [SerializeField]
    float pathSpeed = 4;

    /// <summary>
    /// Rate at which the heading turns toward the current waypoint, scaled by the unscaled frame
    /// time. Lerp clamps t to 1, so with 100 and a 0.016 s frame (t = 1.6) the heading snaps
    /// straight to the waypoint.
    /// </summary>
    [SerializeField]
    float pathEase = 100f;

    /// <summary>
    /// pathRngMin and pathRngMax bound the sideways offset applied to each waypoint.
    /// </summary>
    [SerializeField]
    float pathRngMin = 0.5f;

    [SerializeField]
    float pathRngMax = 1f;

    /// <summary>
    /// Waypoints per unit of straight-line distance; a 10-unit trip at 3 gives 30 waypoints.
    /// </summary>
    [SerializeField]
    float pathScribblyness = 3;

    [SerializeField]
    AudioProperties openSound;

    [SerializeField]
    AudioProperties submitSound;

    [SerializeField]
    AudioProperties closeSound;
    #endregion

    #region Vars
    /// <summary>
    /// One instance, yielded each frame by the fade loops instead of allocating a new one every
    /// time.
    /// </summary>
    WaitForEndOfFrame mWait = new WaitForEndOfFrame();
    UI_WorldMapLocation targetLocation;
    GameObject curTargetHover;

    /// <summary>
    /// Current speed of the path point, reset at the start of each trip; bVel is the velocity
    /// reference that SmoothDamp keeps between frames.
    /// </summary>
    float balloonVel = 0;
    float bVel = 0;
    Vector3 finalBalloonDir;

    /// <summary>
    /// Both _Open and IEReveal wait this long, so the fog state is applied as the panels start to
    /// fade in.
    /// </summary>
    const float OPEN_WAIT_TIME = 0.45f;
    System.Collections.IEnumerator mIEOpening;

    /// <summary>
    /// Shared by the opening fades and FadeFog.
    /// </summary>
    Timer mFadeTimer = new Timer();

    System.Collections.IEnumerator mIETravel;

    /// <summary>
    /// Set only by SetSail; OnPanelIsClosing reads it to decide whether to unload the balloon.
    /// </summary>
    bool userConfirmedTravel = false;
    UI_KapowText kapowUI;

    const MusicTag music = MusicTag.sunsetsStreamsCampfires;
    /// <summary>
    /// Restored on both closing and destruction.
    /// </summary>
    MusicTag oldMusic;

    /// <summary>
    /// Sets the 0.05 s spacing between points added to the traced path.
    /// </summary>
    Timer lineRendererSegTimer = new Timer();
    #endregion

    /// <summary>
    /// Init runs from here, not from Awake, so the list and music setup happens when the instance
    /// is recorded.
    /// </summary>
    public void RecordInstance()
    {
        instance = this;
        Init();
    }

    void Awake()
    {
        btnTravel.GetComponentInChildren<Button>().onClick.AddListener(SetSail);
        btnTravel.GetComponent<Animator>().playbackTime = 1;

        // Shows exactly one of the two balloon images: balloonUpgrade0 until the upgrade project
        // is done, and balloonUpgrade1 afterward. A null project state counts as not upgraded.
        TownProjectState balloonUpgrade = TownProjectState.Get(TownProjects.TownProjectTag.balloonUpgrade, true);
        bool balloonUpgraded = false;
        if (balloonUpgrade != null && balloonUpgrade.IsDone())
        {
            balloonUpgraded = true;
        }
        balloonUpgrade0.enabled = !balloonUpgraded;
        balloonUpgrade1.enabled = balloonUpgraded;
    }

    public void Init()
    {
        // Captured before switching tracks so the close and destroy paths can return to it.
        oldMusic = ManagerSingleton<MusicManager>.I().currentMusic;
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music, 0.5f, 1f);
        AudioManager.Play2DClip(openSound);

        // GetComponentsInChildren without includeInactive only returns markers that are active at
        // this point.
        List<UI_WorldMapLocation> locs = new List<UI_WorldMapLocation>(GetComponentsInChildren<UI_WorldMapLocation>());

        List<UI_WorldMapLocation> oobletIslands = new List<UI_WorldMapLocation>();

        SceneTag curScene = ServiceSingleton<GameManager>.I().currentScene;
        // Walks backward so RemoveAt never shifts an entry that has not yet been visited. Island
        // markers are set aside before the gate check because their scene tag is rewritten below.
        for (int i = locs.Count - 1; i >= 0; i--)
        {
             
            if (EventChain_OobletIslands.IsOobletIslandScene(locs[i].location))
            {
                oobletIslands.Add(locs[i]);
                continue;
            }

            // react is false, so locked markers are hidden silently. Only the six gated scenes in
            // CantGoToScene can fail here.
            if (CantGoToScene(locs[i].location, false))
            {
                locs[i].gameObject.SetActive(false);
                locs.RemoveAt(i);
                continue;
            }

            // Starts the path point and balloon at the marker for the scene the player is in.
            if (curScene == locs[i].location)
            {
                UpdatePositionsByCurLocation(locs[i]);
            }
        }

        bool oobletExists = EventChain_OobletIslands.IslandActive();

         

        // Seeding with the island's availability day makes Range return the same index for that
        // value, so reopening the map keeps the same island marker. This reseeds the global
        // generator that the path offsets in _BalloonTravel also draw from.
        UnityEngine.Random.InitState(ManagerSingleton<WorldManager>.I().oobletIslandAvailableTillDay);
        // With 3 island markers the index is 0, 1 or 2. With none it is -1, which matches no
        // index, so the loop below only hides markers.
        int selectedIndex = oobletIslands.Count > 0 ? UnityEngine.Random.Range(0, oobletIslands.Count) : -1;
        for (int i = oobletIslands.Count - 1; i >= 0; i--)
        {

            // When no island is active, every island marker is hidden and removed.
            if (oobletExists && i == selectedIndex)
            {
                // The chosen marker takes on the active island's scene tag, so RenderLocation,
                // Submit and _Travel all treat it as that scene.
                oobletIslands[i].location = EventChain_OobletIslands.instance.GetActiveIslandSceneTag();
                locs.Add(oobletIslands[i]);
                if (curScene == oobletIslands[i].location)
                {
                    UpdatePositionsByCurLocation(oobletIslands[i]);
                }
            }
            else
            {
                oobletIslands[i].gameObject.SetActive(false);
                oobletIslands.RemoveAt(i);
            }
        }
         
        // The static markers keep their child order, because removal does not reorder them, and
        // the kept island marker is appended last. The list items and FillList count come from
        // this same list.
        staticLocationsList.GetComponent<UI_List>().items = locs.Select(o => o.gameObject).ToArray();

        staticLocationsList.renderDelegate += RenderLocation;
        staticLocationsList.submitDelegate += Submit;
        staticLocationsList.selectDelegate += Select;
        staticLocationsList.deselectDelegate += Deselect;

        staticLocationsList.FillList(locs.Count);
        mIEOpening = _Open();
        StartCoroutine(mIEOpening);
        // The fade-in and the fog setup run side by side; both wait OPEN_WAIT_TIME first.
        StartCoroutine(IEReveal());
    }

    /// <summary>
    /// pathRoot becomes the start of the next traced path; the balloon graphic sits offset by (50,
    /// 50) from the marker's balloon point.
    /// </summary>
    void UpdatePositionsByCurLocation(UI_WorldMapLocation loc)
    {
        pathRoot.position = loc.balloonLocation.position;
        balloonRoot.position = loc.balloonLocation.position + new Vector3(50, 50, 0);
    }

    #region List override
    /// <summary>
    /// Checks run in order: already here, region gate, pending event, story finale. With react
    /// true, each one that fails shows its message and stops the rest. Submitting the current
    /// target again does nothing, so the trip in progress keeps running.
    /// </summary>
    void Submit(int index, Transform root)
    {
        if (root == null)
        {
            return;
        }
        UI_WorldMapLocation location = root.GetComponent<UI_WorldMapLocation>();

        SceneTag newLoc = location.location;

        if (newLoc == ServiceSingleton<GameManager>.I().currentScene)
        {
            NoGo(alreadyHere);
            return;
        }

        if (CantGoToScene(newLoc, true))
        {
            return;
        }

        if (NeedTinstleFirst(newLoc, true))
        {
            return;
        }

        if (BlockedByStoryFinaleActive(newLoc, true))
        {
            return;
        }

        // Get rid of last target
        if (targetLocation != null)
        {
            if (targetLocation.location == newLoc)
            {
                return;
            }
            else
            {
                // Drops the highlight of the previous target before a new one takes over.
                targetLocation.hover.SetActive(false);
            }
        }

        //GO!!
        if (mIETravel != null)
        {
            // Stopping here leaves pathRoot wherever it was, and the new trip starts from that
            // point because _BalloonTravel reads pathRoot.position as its start. The new _Travel
            // stops the old line and balloon coroutines itself.
            StopCoroutine(mIETravel);
        }

        targetLocation = location;
        curTargetHover = location.hover;
        AudioManager.Play2DClip(submitSound);
        Animator locAnim = root.GetComponent<Animator>();
        if (locAnim != null)
        {
            locAnim.SetTrigger("Submit");
        }
        mIETravel = _Travel();
        StartCoroutine(mIETravel);
    }

    void Select(int index, Transform root)
    {
        if (root == null)
        {
            return;
        }

        // Every list item needs a child named "hover"; Find returns null otherwise and .gameObject
        // throws.
        GameObject hover = root.Find("hover").gameObject;
        hover.gameObject.SetActive(true);
        // Only one highlight shows at a time: hovering another item hides the target's highlight,
        // and Deselect brings it back.
        if (targetLocation != null && targetLocation.hover == hover)
        {
            curTargetHover = hover;
        }
        else
        {
            if (curTargetHover != null)
            {
                curTargetHover.SetActive(false);
            }
        }

        RenderLocation(index, root);
    }

    /// <summary>
    /// Restores the target's highlight when focus leaves another item, and hides the leaving item's
    /// highlight unless it belongs to the target.
    /// </summary>
    void Deselect(int index, Transform root)
    {
        if (root == null)
        {
            return;
        }

        GameObject hover = root.Find("hover").gameObject;

        if (curTargetHover != null && curTargetHover != hover)
        {
            curTargetHover.SetActive(true);
        }

        if (targetLocation == null || targetLocation.hover != hover)
        {
            hover.SetActive(false);
        }
    }

    void RenderLocation(int index, Transform root)
    {
        if (root == null)
        {
            return;
        }

        // The label comes from SceneInfo for the marker's tag, so an island marker shows the
        // island scene chosen in Init.
        var info = SceneInfo.Get(root.GetComponent<UI_WorldMapLocation>().location);
        root.GetComponentInChildren<ContainedText>(true).SetText(info.sceneVisualName_obj);
    }
    #endregion

    /// <summary>
    /// Reached only from the travel button, which _Travel shows after a target exists. The flag is
    /// set before BeginClose so OnPanelIsClosing skips unloading the balloon.
    /// </summary>
    void SetSail()
    {
        userConfirmedTravel = true;
        FindObjectOfType<LanderBalloon>().DepartViaBalloon(targetLocation.location);
        BeginClose();
    }

    #region Internals

    IEnumerator IELineRenderer;
    IEnumerator IEBallonTravel;

    /// <summary>
    /// Adds a point at the line renderer's transform every 0.05 s and stops after 1000 points,
    /// about 50 seconds of drawing. positionCount is only ever increased here, so points from
    /// earlier trips remain.
    /// </summary>
    IEnumerator _LineRenderer()
    {
        Transform mTr = lineRenderer.transform;
        while (true)
        {
            if (lineRenderer.positionCount > 1000)
            {
                yield break;
            }

            lineRendererSegTimer.OnTick();
            if (lineRendererSegTimer.IsFinished(false))
            {
                lineRendererSegTimer.StartTimer(0.05f);
                lineRenderer.positionCount = lineRenderer.positionCount + 1;
                lineRenderer.SetPosition(lineRenderer.positionCount - 1, mTr.position);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Mirrors the button animator's last trigger so Show and Hide are never sent twice in a row.
    /// </summary>
    bool travelBtnVisible = false;
    AudioSource travelScribbleSound;

    /// <summary>
    /// A previously visited destination shows the button at once. An unvisited one hides it until
    /// the flight and fog reveal finish. For example, switching from a visited target to a new one
    /// sends Hide now and Show at the end.
    /// </summary>
    IEnumerator _Travel()
    {
        yield return null;

         
        CleanUpScribbleSound();
        travelScribbleSound = AudioManager.Play2DClip(travelSound);

        bool hasBeenThere = WildlandsChallenge.Visited(targetLocation.location);
        if (hasBeenThere != travelBtnVisible)
        {
            btnTravel.GetComponent<Animator>().SetTrigger(hasBeenThere ? "Show" : "Hide");
            travelBtnVisible = hasBeenThere;
            if (hasBeenThere)
            {
                // Select runs on the frame after the Show trigger.
                yield return null;
                btnTravel.GetComponentInChildren<Button>().Select();
            }
        }

        if (IELineRenderer != null)
        {
            StopCoroutine(IELineRenderer);
        }
        IELineRenderer = _LineRenderer();
        StartCoroutine(IELineRenderer);

        if (IEBallonTravel != null)
        {
            StopCoroutine(IEBallonTravel);
        }
        IEBallonTravel = _BalloonTravel();
        // Waits until _BalloonTravel ends, which is when the final waypoint is reached or its 3 s
        // timer runs out.
        yield return StartCoroutine(IEBallonTravel);

        // Path tracing stops as soon as the balloon arrives.
        StopCoroutine(IELineRenderer);
        IELineRenderer = null;

        CleanUpScribbleSound();

        // Only these six scenes have fog to reveal; Badgetown and island scenes fall through. Each
        // reveal plays only while the region is still unvisited.
        switch (targetLocation.location)
        {
            case SceneTag.mamoonia:
                if (!WildlandsChallenge.VisitedMamoonia())
                {
                    yield return StartCoroutine(FadeFog(mamooniaFog));
                }
                break;
            case SceneTag.dirigibleExterior:
                if (!WildlandsChallenge.VisitedDirigible())
                {
                    yield return StartCoroutine(FadeFog(dirigibleFog));
                }
                break;
            case SceneTag.portForward:
                if (!WildlandsChallenge.VisitedPortforward())
                {
                    yield return StartCoroutine(FadeFog(portforwardFog));
                }
                break;
            case SceneTag.nullwhereTrail:
                if (!WildlandsChallenge.VisitedNullwhere())
                {
                    yield return StartCoroutine(FadeFog(nullwhereFog));
                }
                break;
            case SceneTag.pantsabearHill:
                if (!WildlandsChallenge.VisitedPantsabearHill())
                {
                    yield return StartCoroutine(FadeFog(pantsabearHillFog));
                }
                break;
            case SceneTag.tippytop:
                if (!WildlandsChallenge.VisitedTippyTop())
                {
                    yield return StartCoroutine(FadeFog(tippyTopFog));
                }
                break;
        }

        if (!hasBeenThere)
        {
            if (!travelBtnVisible)
            {
                btnTravel.GetComponent<Animator>().SetTrigger("Show");
                yield return null;
                travelBtnVisible = true;
                btnTravel.GetComponentInChildren<Button>().Select();
            }
        }

        // Cleared so Submit sees no trip in progress.
        mIETravel = null;
    }

    /// <summary>
    /// Does nothing when no sound is held, so every stop point can call it. The whole GameObject
    /// that Play2DClip returned is destroyed.
    /// </summary>
    void CleanUpScribbleSound()
    {
        if (travelScribbleSound != null)
        {
            travelScribbleSound.Stop();
            Destroy(travelScribbleSound.gameObject);
            travelScribbleSound = null;
        }
    }

    /// <summary>
    /// Steers pathRoot through waypoints spaced evenly along the straight line from start to end,
    /// and each waypoint is pushed sideways. A new waypoint is taken when the point comes within
    /// 0.1 (squared distance 0.01) or after 1 s. From 0 to 10 with scribblyness 3, waypoint k sits
    /// at k/30 of the way. Waypoint 29 is the end itself with a 3 s limit, and the next trigger
    /// ends the coroutine. A zero-length trip gives 0 iterations and ends on the first frame.
    /// </summary>
    IEnumerator _BalloonTravel()
    {
        #region Setup
         
        Vector3 start = pathRoot.position;

        Vector3 end = targetLocation.balloonLocation.position;

        Vector3 targetPos = end;

        Vector3 straightPath = end - start;
        float totalDist = straightPath.magnitude;

        straightPath = straightPath.normalized;

        int maxIterations = Mathf.RoundToInt(totalDist * pathScribblyness);

        finalBalloonDir = (end - start).normalized;

        int pathIterations = 0;

        balloonVel = 0;

        Timer balloonTravelTimer = new Timer();
        #endregion
          
        while (true)
        {
            Vector3 v3 = targetPos - pathRoot.position;
            float sqrDist = v3.sqrMagnitude;
            v3 = v3.normalized;

            #region New Target
            balloonTravelTimer.OnTick();
            if (sqrDist <= 0.010000001f || balloonTravelTimer.IsFinished(false))
            {
                balloonTravelTimer.StartTimer(1);
                if (pathIterations == maxIterations - 1)
                {
                    balloonTravelTimer.StartTimer(3);
                    targetPos = end;
                    pathIterations++;
                }
                else
                {
                    if (pathIterations == maxIterations)
                    {
                        //We're done
                        yield break;
                    }

                     
                    // For a path pointing along +x, Cross((1,0,0),(0,0,1)) is (0,-1,0).
                    Vector3 perpendicular = Vector3.Cross(straightPath.normalized, Vector3.forward);

                     
                    targetPos = start + (straightPath * ((float)pathIterations / (float)maxIterations) * totalDist);
                     
                    // Random.Range(0, 2) on ints returns 0 or 1, so the factor is -1 or 0. Each
                    // waypoint is either shifted by 0.5 to 1 along the negated perpendicular,
                    // which is +y for a +x path, or left on the line.
                    targetPos += perpendicular * (Random.Range(0, 2) - 1) * Random.Range(pathRngMin, pathRngMax);
                     
                    pathIterations++;
                }
            }
            #endregion

            // Lerp between unit vectors gives a shorter vector, so the point also slows while
            // turning.
            finalBalloonDir = Vector3.Lerp(finalBalloonDir, v3, pathEase * Time.unscaledDeltaTime);
             
            // Speed eases toward pathSpeed over about 1 s. Unscaled time keeps the flight moving
            // when Time.timeScale is 0.
            balloonVel = Mathf.SmoothDamp(balloonVel, pathSpeed, ref bVel, 1f, pathSpeed, Time.unscaledDeltaTime);
             
            pathRoot.position += finalBalloonDir * balloonVel * Time.unscaledDeltaTime;

            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Hides both groups, waits, then fades the root in over 0.15 s and the map over 0.1 s. Each
    /// alpha is set to 1 after its loop so it ends fully opaque.
    /// </summary>
    System.Collections.IEnumerator _Open()
    {
         
        rootGrp.alpha = 0;
        mapGrp.alpha = 0;

        yield return new WaitForSecondsRealtime(OPEN_WAIT_TIME);

        mFadeTimer.StartTimer(0.15f);
        while (!mFadeTimer.IsFinished(false))
        {
            mFadeTimer.OnTick();
            rootGrp.alpha = Mathf.Lerp(0, 1, mFadeTimer.GetCompletePercent());
            yield return mWait;
        }
        rootGrp.alpha = 1;

        mFadeTimer.StartTimer(0.1f);
        while (!mFadeTimer.IsFinished(false))
        {
            mFadeTimer.OnTick();
            mapGrp.alpha = Mathf.Lerp(0, 1, mFadeTimer.GetCompletePercent());
            yield return mWait;
        }
        mapGrp.alpha = 1;

        mIEOpening = null;
    }

    void Update()
    {
        // Cancel is ignored while the panel is animating open or closed.
        if (opening || closing)
        {
            return;
        }

        InputController controller;
        Rewired.Player player;
        InputController.GetInputObjects(out controller, out player);
        if (controller.CancelBtn(player))
        {
            BeginClose();
        }
    }

    void LateUpdate()
    {
        // Gives focus back to the travel button whenever it is shown and nothing is selected.
        if (travelBtnVisible && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            btnTravel.GetComponentInChildren<Button>().Select();
        }
    }

    /// <summary>
    /// Tears down the kapow, music, scribble sound and path line. Without a confirmed SetSail, the
    /// balloon caller unloads everyone. A missing caller makes the call throw, which the catch
    /// logs, and closing continues either way.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        if (kapowUI != null)
        {
            kapowUI.BeginClose();
        }

        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, 0.01f);
        AudioManager.Play2DClip(closeSound);

        CleanUpScribbleSound();

        lineRenderer.enabled = false;

        if (!userConfirmedTravel)
        {
            var caller = FindObjectOfType<HotAirBalloonCaller>();
            try
            {
                caller.StartCoroutine(caller.EverybodyGetOff());
            }
            catch (System.Exception e)
            {
                DebugGUI.OobletsException("caller couldn't get everybody off balloon", e, true, false, "balloon");
            }
        }

        base.OnPanelIsClosing();
    }

    public override void OnPanelIsDestroyed()
    {
        // Restores the music a second time in case the panel is destroyed without going through
        // closing.
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, 0.01f);
    }    

    #region Fogging
    /// <summary>
    /// visible true means the locked look: disable groups opaque and fogGrp transparent. Inactive
    /// fogGrp objects are switched on so their alpha takes effect.
    /// </summary>
    void ToggleFogVisuals(RegionContext ctx, bool visible)
    {
        for (int i = 0; i < ctx.disable.Length; i++)
        {
            ctx.disable[i].alpha = visible ? 1 : 0;
        }
        for (int i = 0; i < ctx.fogGrp.Length; i++)
        {
            if (!ctx.fogGrp[i].gameObject.activeSelf)
            {
                ctx.fogGrp[i].gameObject.SetActive(true);
            }
            ctx.fogGrp[i].alpha = visible ? 0 : 1;
        }
    }

    /// <summary>
    /// Each gated region gets the locked look when it is unreachable or not yet visited.
    /// Badgetown's context is never touched here.
    /// </summary>
    IEnumerator IEReveal()
    {
        yield return new WaitForSecondsRealtime(OPEN_WAIT_TIME);

        ToggleFogVisuals(mamooniaFog, CantGoToMamoonia(false) || !WildlandsChallenge.VisitedMamoonia());
        ToggleFogVisuals(nullwhereFog, CantGoToNullwhere(false) || !WildlandsChallenge.VisitedNullwhere());
        ToggleFogVisuals(dirigibleFog, CantGoToDirigible(false) || !WildlandsChallenge.VisitedDirigible());
        ToggleFogVisuals(portforwardFog, CantGoToPortforward(false) || !WildlandsChallenge.VisitedPortforward());
        ToggleFogVisuals(pantsabearHillFog, CantGoToPantsabearHill(false) || !WildlandsChallenge.VisitedPantsabearHill());
        ToggleFogVisuals(tippyTopFog, CantGoTippyTop(false) || !WildlandsChallenge.VisitedTippyTop());
    }

    /// <summary>
    /// Plays the discovery sound and kapow, with sortingOrder 200 placing the kapow canvas in front
    /// of lower-ordered canvases. It then starts from the locked look, waits 0.5 s, and crossfades
    /// to the revealed look over 0.5 s. It shares mFadeTimer with _Open.
    /// </summary>
    IEnumerator FadeFog(RegionContext ctx)
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(newLocSound);
        kapowUI = ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>();
        kapowUI.Go_ScreenPosition(newLocationDiscovered.ToString(), newlocKapow, performerDeets);
        kapowUI.GetComponent<Canvas>().sortingOrder = 200;
        ToggleFogVisuals(ctx, true);
        yield return new WaitForSecondsRealtime(0.5f);
        mFadeTimer.StartTimer(0.5f);
        while (!mFadeTimer.IsFinished(false))
        {
            mFadeTimer.OnTick();
            for (int i = 0; i < ctx.disable.Length; i++)
            {
                ctx.disable[i].alpha = Mathf.Lerp(1, 0, mFadeTimer.GetCompletePercent());
            }
            for (int i = 0; i < ctx.fogGrp.Length; i++)
            {
                ctx.fogGrp[i].alpha = Mathf.Lerp(0, 1, mFadeTimer.GetCompletePercent());
            }
            yield return mWait;
        }

        ToggleFogVisuals(ctx, false);
    }


    #endregion

    #region Flight Controls
    /// <summary>
    /// Routes the six gated scenes to their checks; every other scene passes. react chooses whether
    /// a failure shows a message.
    /// </summary>
    bool CantGoToScene(SceneTag scene, bool react)
    {
        switch (scene)
        {
            case SceneTag.mamoonia:
                return CantGoToMamoonia(react);
            case SceneTag.nullwhereTrail:
                return CantGoToNullwhere(react);
            case SceneTag.dirigibleExterior:
                return CantGoToDirigible(react);
            case SceneTag.portForward:
                return CantGoToPortforward(react);
            case SceneTag.pantsabearHill:
                return CantGoToPantsabearHill(react);
            case SceneTag.tippytop:
                return CantGoTippyTop(react);
            default:
                break;
        }

        return false;
    }

    bool BlockedByStoryFinaleActive(SceneTag travelingTo, bool react)
    {
        if (!EventChain_AfterHq.InLimitedGameState())
        {
            return false;
        }

        // In the limited finale state, everything up to and including bringEvidence blocks travel
        // and always shows a message, even when react is false.
        if ((int)EventChain_AfterHq.GetES() <= (int)EventChain_AfterHq.EventState.bringEvidence)
        {
            NoGo(meetTinstleFirstBt);
            return true;
        }

        // From new Badgetown, travel is fully blocked once the chain is done, and before that only
        // the dirigible is allowed. From the dirigible, only new Badgetown is allowed. Other
        // starting scenes are not blocked here.
        SceneTag curScene = ServiceSingleton<GameManager>.I().currentScene;
        SceneTag target = travelingTo;
        bool post = EventChain_AfterHq.GetES() == EventChain_AfterHq.EventState.done;

        if (curScene == SceneTag.newBadgetown_whitebox)
        {
            if (post)
            {
                //cant travel anywhere
                if (react)
                    NoGo(storyFinaleCantTravel);
                return true;
            }
            else
            {
                //can ONLY go to the dirigible
                if (target != SceneTag.dirigibleExterior)
                {
                    if (react)
                        NoGo(storyFinaleOnlyGotoDirigible);
                    return true;
                }
            }
        }
        else if (curScene == SceneTag.dirigibleExterior)
        {
            if (target != SceneTag.newBadgetown_whitebox)
            {
                //only go to new badgetown
                if (react)
                    NoGo(storyFinaleCantTravel);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Travel is blocked when any current event chain is almost finished. In new Badgetown every
    /// destination is blocked. Elsewhere every destination except new Badgetown is blocked. With no
    /// chains the loop bound is 0 and nothing blocks.
    /// </summary>
    bool NeedTinstleFirst(SceneTag travelingTo, bool react)
    {
        bool anyEventAlmostfinished = false;
        for (int i = 0; i < (!ManagerSingleton<WorldManager>.I().currentEventChainsExist ? 0 : ManagerSingleton<WorldManager>.I().currentEventChains.Count); i++)
        {
            if (ManagerSingleton<WorldManager>.I().currentEventChains.Count == 0)
            {
                return false;
            }
            WorldEventChain evChainRef = ManagerSingleton<WorldManager>.I().currentEventChains[i];
            if (evChainRef != null && evChainRef.IsAlmostFinished())
            {
                anyEventAlmostfinished = true;
            }
        }

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        {
            if (anyEventAlmostfinished)
            {
                if (react)
                    NoGo(finishEventFirst);
                return true;
            }
        }
        else
        {
            if (!(travelingTo == SceneTag.newBadgetown_whitebox))
            {
                if (anyEventAlmostfinished)
                {
                    if (react)
                        if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.newBadgetown_whitebox)
                        {
                            NoGo(meetTinstleFirstBt);
                        }
                        else
                        {
                            NoGo(meetTinstleFirst);
                        }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Needs the Badgetown tower done, then the Mamoonia tower active or done. The first failing
    /// check picks the message.
    /// </summary>
    bool CantGoToMamoonia(bool react)
    {
        if (!TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }

        if (!TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).IsActive() && !TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).IsDone())
        {
            if (react)
                NoGo(mamooniaNotActiveReq);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs the Badgetown tower done, the Nullwhere tower active or done, and Mamoonia finished
    /// through either its quest chain or its tower.
    /// </summary>
    bool CantGoToNullwhere(bool react)
    {
        if (!TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }
        bool hasActiveOrDoneTower = TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsActive() || TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsDone();
        if (!(ManagerSingleton<QuestManager>.I().mamoonia_state == EventChain_Mamoonia.EventState.done || TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).IsDone()))
        {
            hasActiveOrDoneTower = false;
        }
        if (!hasActiveOrDoneTower)
        {
            if (react)
                NoGo(nullwhereNotActiveReq);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs the Badgetown tower, the Port Forward tower active or done, Nullwhere finished, and
    /// then the balloon upgrade. The unlock message wins over the upgrade one: with the tower
    /// active but no upgrade, noBalloonUpgrade shows.
    /// </summary>
    bool CantGoToPortforward(bool react)
    {
        if (!TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }
        bool hasActiveOrDoneTower = TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower).IsActive() || TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower).IsDone();
        if (!(ManagerSingleton<QuestManager>.I().nullwhere_state == EventChain_NullwhereTrail3.EventState.done || TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsDone()))
        {
            hasActiveOrDoneTower = false;
        }
        bool hasBalloonUpgrade = TownProjectState.Get(TownProjects.TownProjectTag.balloonUpgrade).IsDone();
        if (!hasActiveOrDoneTower)
        {
            if (react)
                NoGo(portforwardNotActiveReq);
            return true;
        }

        if (!hasBalloonUpgrade)
        {
            if (react)
                NoGo(noBalloonUpgrade);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the dirigible project's HasBegun rather than IsActive, and needs the same Nullwhere
    /// progress as Port Forward.
    /// </summary>
    bool CantGoToDirigible(bool react)
    {
        if (!TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }

        bool hasActiveOrDoneTower = TownProjectState.Get(TownProjects.TownProjectTag.dirigible).HasBegun() 
            || TownProjectState.Get(TownProjects.TownProjectTag.dirigible).IsDone();
        if (!(ManagerSingleton<QuestManager>.I().nullwhere_state == EventChain_NullwhereTrail3.EventState.done
            || TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsDone()))
        {
            hasActiveOrDoneTower = false;
        }

        if (!hasActiveOrDoneTower)
        {
            if (react)
                NoGo(dirigibleNotActiveReq);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs the Badgetown tower, the Pantsabear tower active or done, Port Forward finished, and
    /// the relic project begun. After that the relic must be done. A relic that is begun but not
    /// done yields noPantsabearRelic.
    /// </summary>
    bool CantGoToPantsabearHill(bool react)
    {
        if (!TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }
        bool hasActiveOrDoneTower = TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower).IsActive() || TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower).IsDone();
        bool portforwardDone = ManagerSingleton<QuestManager>.I().portforward2_state == EventChain_PortForward.EventState.done || TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower).IsDone();
        bool hasPantsabearRelic = TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic).IsDone();
        bool hasStartedPantsabearRelic = TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic).HasBegun();
        if (!portforwardDone || !hasStartedPantsabearRelic)
        {
            hasActiveOrDoneTower = false;
        }
        if (!hasActiveOrDoneTower)
        {
            if (react)
                NoGo(pantsabearNotActiveReq);
            return true;
        }

        if (!hasPantsabearRelic)
        {
            if (react)
                NoGo(noPantsabearRelic);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the Badgetown tower and the two quest states only; it queries no Tippy Top town
    /// project.
    /// </summary>
    bool CantGoTippyTop(bool react)
    {
        bool badgetownTowerDone = TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone();
        if (!badgetownTowerDone)
        {
            if (react)
                NoGo(badgetownTowerReq);
            return true;
        }

        bool hasDoableState = true;
        bool hasCompletedPantsabearEvent = ManagerSingleton<QuestManager>.I().pantsabearHill_state == EventChain_PantsabearHill.EventState.done;
        // Tippy Top reuses the Pantsabear message. It needs Pantsabear's chain done and its own
        // chain past none.
        bool hasStartedTippyTopEvent = (int)ManagerSingleton<QuestManager>.I().tippyTop_state > (int)EventChain_TippyTop.EventState.none;
        if (!hasCompletedPantsabearEvent || !hasStartedTippyTopEvent)
        {
            hasDoableState = false;
        }
        if (!hasDoableState)
        {
            if (react)
                NoGo(pantsabearNotActiveReq);
            return true;
        }

        return false;
    }
    #endregion

    void NoGo(TextObject txt)
    {
        // Every refusal message in this panel is shown through this error tip.
        ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(txt.ToString(), 3, false, true, false);
    }
}
