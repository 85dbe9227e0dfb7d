/*
 * Drives scene lighting from a three-entry day schedule holding yesterday, today and tomorrow.
 * Awake loads the schedule, with scene-specific event chains taking precedence. Update pushes
 * weather shader globals and advances any manual fade, then calls NewCalculate. NewCalculate finds
 * the current chunk for newTime and blends it with its neighbour, using the adjacent day's chunk
 * at either end of today. ApplyTweenedSettings lerps the lighting, lets active event chains modify
 * the result, and then writes it to the primary light, RenderSettings, the skybox, shader globals,
 * the player light and the environmental particle systems. Lamps report their strength each frame
 * through LightImHere, and this picks the lamp-lit variant of each chunk.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System;
using UnityEngine.Rendering;

public partial class LightingSystem : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so Static_DebugGUI and SInterior see null before the first Start and fall
	/// back.
	/// </summary>
	public static LightingSystem instance;

	/// <summary>
	/// The strongest lamp value reported this frame; LateUpdate consumes it and resets it to zero.
	/// </summary>
	private float closestLamp;

	/// <summary>
	/// Keeps only the maximum value across all callers this frame; for example, reports of 0.2 and
	/// then 0.3 leave 0.3.
	/// </summary>
	internal void LightImHere(float v)
	{
		if (v > closestLamp)
			closestLamp = v;
	}

	private void LateUpdate()
	{
		// LateUpdate runs after every Update, so all reports for this frame are in; a maximum of
		// 0.3 gives lightsOn 0.9.
		lightsOn = closestLamp * 3f;// light downup is much faster than lamp dim up
		// The reset means a lamp that stops reporting drops lightsOn to 0 on the next LateUpdate.
		closestLamp = 0f;
	}

	#region cached global ids
	/// <summary>
	/// nameof makes each property name identical to the field name, while the IDs below use
	/// explicit strings.
	/// </summary>
	static int _GLOBAL_LIGHT_COLOR = Shader.PropertyToID(nameof(_GLOBAL_LIGHT_COLOR));
	static int _GLOBAL_SKY_COLOR = Shader.PropertyToID(nameof(_GLOBAL_SKY_COLOR));

    static int _GLOBAL_SNOWY = Shader.PropertyToID("toonLit_snowy");
    static int _GLOBAL_SATURATION = Shader.PropertyToID("toonLit_saturation");
	static int _GLOBAL_UNSCALEDTIME = Shader.PropertyToID("_GLOBAL_UNSCALEDTIME");
    static int _GLOBAL_COLORTINT = Shader.PropertyToID("toonLit_envTint");
    static int _GLOBAL_EMISSIVE_VALUE = Shader.PropertyToID("toonLit_emissiveVal");
    public static int _EMISSION_VALUE = Shader.PropertyToID("_emissionFactor");
    #endregion

    public static float swatchSat = 0f;

    /// <summary>
    /// Static, so callers can refresh the unscaled-time global without an instance.
    /// </summary>
    public static void UpdateGlobalShaderDeltaTime()
	{
		Shader.SetGlobalFloat(_GLOBAL_UNSCALEDTIME, Time.unscaledTime);
	}

    /// <summary>
    /// The template is cloned on first access, so LerpedRamp_S writes pixels into the copy and not
    /// the shared asset.
    /// </summary>
    public Texture2D runTimeRamp
    {
        get
        {
            if (!mRunTimeRamp)
                mRunTimeRamp = Instantiate(templateRamp) as Texture2D;
            return mRunTimeRamp;
        }
        set
        {
            mRunTimeRamp = value;
        }
    }

    /// <summary>
    /// The fade starts from the current newTime and then moves 20 ticks per second in Update; going
    /// from 600 to 660 takes 3 seconds. manualControl stops GameManager time from overwriting
    /// newTime while the fade runs.
    /// </summary>
    public void FadePlease(int to)
    {
		fadeToHelper = newTime;
        manualFade = true;
        manualControl = true;
        fadeTo = to;
    }

    void Start()
    {
        BattleHandler.SetColorFlashToNone();
        instance = this;
        // Makes the time comparison in Update pass on the first frame.
        lastCalculation = -100;
		if (!manualControl)
			SetupUILight();
    }

	void SetupUILight()
	{
		// The primary light skips the UI layer, and the light created below lights only that
		// layer, so UI lighting stays fixed as the scene light changes.
		primaryLight.cullingMask = (int) DataLibrary.Get().everythingExceptUIMask;
			
		var newLightObj = new GameObject("uiLight");
		var newLight = newLightObj.AddComponent<Light>();
		newLight.type = LightType.Directional;
		newLight.cullingMask = (int) DataLibrary.Get().renderUIMask;

		newLight.transform.rotation = Quaternion.Euler(38.038f, -53.403f, 68.64301f);
		newLight.color = new Color(1f, .90625f, .6875f);
		newLight.intensity = .8f;
	}

	void Update()
	{
		// These three values are set from the last ApplyTweenedSettings and are pushed every
		// frame, before any early return below.
		Shader.SetGlobalFloat(_GLOBAL_SNOWY, snowyVal);
		Shader.SetGlobalColor(_GLOBAL_COLORTINT, tintVal);
		Shader.SetGlobalFloat(_GLOBAL_EMISSIVE_VALUE, emissiveVal);

        if (manualFade)
		{
			// fadeToHelper holds the fractional position, so steps under one tick per frame still
			// add up before rounding into newTime.
			fadeToHelper = Mathf.MoveTowards(fadeToHelper, fadeTo, Time.deltaTime * 20f);
			newTime = Mathf.RoundToInt(fadeToHelper);
		}

        if (BuildProperties.console)
        {
            if (Time.unscaledTime < lastCalculation + .33f)
                return;
        }
        else
        {
            if (Time.unscaledTime < lastCalculation + .1f)
                return;
        }
		
        if (!manualControl)
            newTime = ServiceSingleton<GameManager>.I().timeOfDayInTicks;
        NewCalculate();
    }

    public void NewCalculate()
    {
        // Needs exactly yesterday, today and tomorrow; any other shape skips the lighting update
        // entirely.
        if (days == null || days.Length != 3) return; // hmm.

        SyncVignette();

        var todayToConsider = days[1];

        var currentIndex = todayToConsider.GetCurrent(newTime);
        currentSetting = todayToConsider.chunks[currentIndex];
        var intensiryMultiplierA = todayToConsider.lightingIntensityMultiplier;
        float intensityMultiplierB;

        // The first chunk of today takes its predecessor from the last chunk of yesterday.
        if (currentIndex != 0)
        {
            lastSetting = todayToConsider.chunks[currentIndex - 1];
            intensityMultiplierB = todayToConsider.lightingIntensityMultiplier;
        }
        else
        {
            var yestDS = days[0];
            lastSetting = yestDS.chunks[yestDS.chunks.Length - 1];
            intensityMultiplierB = yestDS.lightingIntensityMultiplier;
        }

        // The last chunk of today takes its successor from the first chunk of tomorrow.
        if (currentIndex != todayToConsider.chunks.Length - 1)
        {
            nextSetting = todayToConsider.chunks[currentIndex + 1];
            intensityMultiplierB = todayToConsider.lightingIntensityMultiplier;
        }
        else
        {
            var tomoDS = days[2];
            nextSetting = tomoDS.chunks[0];
            intensityMultiplierB = tomoDS.lightingIntensityMultiplier;
        }

        // While fading in, the blend goes from the previous chunk toward the current one; while
        // fading out, it goes toward the next chunk. Otherwise the current chunk is applied alone
        // with v 0.
        if (currentSetting.FadingIn(newTime))
            ApplyTweenedSettings(lastSetting, currentSetting, currentSetting.FadeInValue(newTime), intensityMultiplierB, intensiryMultiplierA);
        else if (currentSetting.FadingOut(newTime))
            ApplyTweenedSettings(nextSetting, currentSetting, currentSetting.FadeOutValue(newTime), intensityMultiplierB, intensiryMultiplierA);
        else
            ApplyTweenedSettings(currentSetting, currentSetting, 0, intensiryMultiplierA, intensiryMultiplierA);
    }

    void SyncVignette()
    {
        // Looked up once and cached; without the component, only the vignette sync is skipped.
        if (cached_vig == null)
            cached_vig = cam.gameObject.GetComponent<VignetteAndChromaticAberration>();
        if (cached_vig == null) return;

        cached_vig.disableVignetting = !MetaManager.I().UserPrefs().vignetteEnabled;
    }


    /// <summary>
    /// Stores the value statically and sets the shader global, so later reads of swatchSat match
    /// what shaders see.
    /// </summary>
    public void SetSwatchSaturation(float val = 1f)
    {
        swatchSat = val;
		Shader.SetGlobalFloat(_GLOBAL_SATURATION, swatchSat);
    }

    public static void Static_DebugGUI()
    {
        if (instance == null)
        {
			GUILayout.Box("no instance of this class exists yet");
            return;
        }
        instance.Instance_DebugGUI();
    }

    void Instance_DebugGUI()
    {
		// Freezing only sets manualControl; the time buttons below show up once it is set.
		if (GUILayout.Button("freeze time visually"))
            manualControl = true;
        if (!manualControl)
            return;

		GUILayout.Space (30f);
		GUILayout.Box (HelperMonkey.ConvertTicksToReadableTime(newTime, false));
		GUILayout.Space (30f);
        if (GUILayout.Button("resume time"))
            manualControl = false;
		
		GUILayout.Space (30f);
		// Steps are in ticks, with 60 per hour going by the labels, and nothing clamps the result.
		if (GUILayout.Button("+1hr"))
			newTime += 60;
		if (GUILayout.Button("-1hr"))
			newTime -= 60;
		if (GUILayout.Button("+10min"))
			newTime += 10;
		if (GUILayout.Button("-10min"))
			newTime -= 10;
		if (GUILayout.Button("+1min"))
			newTime += 1;
		if (GUILayout.Button("-1min"))
			newTime -= 1;
	}

    public void Instance_DebugGUI_SetTime()
    {
		GUILayout.BeginHorizontal(GUILayout.Width(330f));

		var normalStyle = new GUIStyle(GUI.skin.button);
		var specialStyle = new GUIStyle(GUI.skin.button);
		specialStyle.normal.background = Texture2D.whiteTexture;
		specialStyle.normal.textColor = Color.gray;
		// The label and style show the current state; a click toggles between frozen and live
		// time.
		if (GUILayout.Button(manualControl ? "▶" : "<b>‖</b>", manualControl ? specialStyle : normalStyle, GUILayout.Width(30f)))
			manualControl = !manualControl;

		if (GUILayout.Button("morning", normalStyle, GUILayout.Width(75f)))
			newTime = 301;
		if (GUILayout.Button("noon", normalStyle, GUILayout.Width(75f)))
			newTime = 661;
		if (GUILayout.Button("evening", normalStyle, GUILayout.Width(75f)))
			newTime = 1051;
		if (GUILayout.Button("night", normalStyle, GUILayout.Width(75f)))
			newTime = 1266;

		GUILayout.EndHorizontal();
	}


	public void ForceLightSettings (DaySchedule ds)
	{
		// Using one schedule for all three slots makes the wrap-around neighbours in NewCalculate
		// come from that same schedule.
		days = new DaySchedule[]{ds, ds, ds};
		NewCalculate();
	}

	public SceneTag sceneIfDefined;

	public void FetchAppropriateLightingSettings (bool force = false) 
	{
	    // Each scene-specific source wins whenever it returns a schedule; a null result falls
	    // through to the later checks and the default lookup.
	    if (sceneIfDefined == SceneTag.bungleFactory)
	    {
	        var res = EventChain_BungleFactory.GetLighting(sceneIfDefined);
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.nullwhere_towerRoom)
	    {
	        var res = EventChain_NullwhereTrail3.GetLighting();
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.portforwardTowerRoom)
	    {
	        var res = EventChain_PortForward.GetLighting(sceneIfDefined);
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.pantsabearHillTowerRoom)
	    {
	        var res = EventChain_PantsabearHill.GetLighting(sceneIfDefined);
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.bungleMine)
	    {
	        var res = EventChain_BungleMine.GetLighting(sceneIfDefined);
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.bungleHQ)
	    {
	        var res = EventChain_BungleHQ.GetLighting(sceneIfDefined);
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    if (sceneIfDefined == SceneTag.miniOobletIsland1)
	    {
	        var dl = DataLibrary.Get();
	        var ls = dl.miniOobletIslandLighting;
	        // This array is never null, so this scene always returns here with the island
	        // schedule.
	        var res = new DaySchedule[] { ls, ls, ls };
	        if (res != null)
	        {
	            days = res;
	            return;
	        }
	    }

	    // The default lookup combines the game's yesterday, today and tomorrow tags with this
	    // object's LightingSceneTag field. It is skipped under manual control unless forced, which
	    // keeps the current days.
	    if (!manualControl || force)
	    {
	        var dl = DataLibrary.Get();
	        var gm = ServiceSingleton<GameManager>.I();
	        days = new DaySchedule[] {
	            dl.GetLightingPresetByTags (gm.yesterdayTag, this.tag),
	            dl.GetLightingPresetByTags (gm.todayTag, this.tag),
	            dl.GetLightingPresetByTags (gm.tomorrowTag, this.tag)
	        };
	    }
	}

	private void Awake ()
	{
		FetchAppropriateLightingSettings ();
	}
	
	void ApplyTweenedSettings(DaySchedule.DayChunk a, DaySchedule.DayChunk b, float v, float multiplierA, float multiplierB)
	{
	    // Each chunk resolves its settings for the current lightsOn before blending, and its
	    // particle amounts are blended with the same v.
	    ApplyTweenedSettings (a.Setting (lightsOn), b.Setting (lightsOn), v, multiplierA, multiplierB);
	    EnvironmentalEffects (a.FullParticles (), b.FullParticles (), v);
	}
	
	/// <summary>
	/// One scratch settings object is created lazily and passed back to LerpedLighting as its
	/// target on every call.
	/// </summary>
	LightingSettings ls;
	public void ApplyTweenedSettings (LightingSettings a, LightingSettings b, float v, float multiplierA, float multiplierB)
	{
	    if (!ls)
	        ls = ScriptableObject.CreateInstance<LightingSettings> ();

	    // runTimeRamp is passed so the lerp can blend correction ramps into the cloned texture.
	    ls = DaySchedule.DayChunk.LerpedLighting (ls, a, b, v, runTimeRamp);

	    // weather stuff happens here

	    if (ManagerSingleton<WorldManager>.I ().currentEventChainsExist) {
	        // Event chains change the blended result before it reaches any light or render
	        // setting.
	        for (int i = 0; i < ManagerSingleton<WorldManager>.I ().currentEventChains.Count; i++)
	            ManagerSingleton<WorldManager>.I ().currentEventChains [i].ModifyLighting (ls);
	    }

	    //block for front app injectors
	    {
	        Shader.SetGlobalColor(_GLOBAL_LIGHT_COLOR, ls.ambientSkyColor);
	        Shader.SetGlobalColor(_GLOBAL_SKY_COLOR, ls.lightColor);
	    }


	    primaryLight.color = ls.lightColor;
	    primaryLight.intensity = ls.lightIntensity;
	    // Scales the blended intensity by the day multipliers; with A 1, B 0.5 and v 0.5, the
	    // factor is 0.75.
	    primaryLight.intensity *= Mathf.Lerp(multiplierA, multiplierB, v);

	    RenderSettings.ambientSkyColor = ls.ambientSkyColor;
	    RenderSettings.ambientEquatorColor = ls.ambientEquatorColor;
	    RenderSettings.ambientGroundColor = ls.ambientGroundColor;
	    cam.gameObject.GetComponent<ColorCorrectionRamp> ().textureRamp = ls.correctionRamp;

	    RenderSettings.fogColor = ls.fogColor;
        // A non-zero fog mode is applied only outside tippyTop and while FogOverride is off; fog
        // colour above is set regardless.
        if ((int) ls.fogMode != 0 && tag != LightingSceneTag.tippyTop && !fogOverride)
        {
            RenderSettings.fogMode = (UnityEngine.FogMode)ls.fogMode;
            RenderSettings.fogStartDistance = ls.fogStartDistance;
            RenderSettings.fogEndDistance = ls.fogEndDistance;
        }

        // Mode 0 switches to exponential fog at density 0.001.
        if ((int) ls.fogMode == 0)
        {
            RenderSettings.fogMode = FogMode.Exponential;
            RenderSettings.fogDensity = 0.001f;
        }
	    PlayerLight (ls.playerLightIntensity);
	    Blossom (ls.blossom);
        Sky(ls, Interior());

        float swatchSaturationVal = ls.swatchSaturation;
	    snowyVal = ls.snowyFactor;
	    tintVal = ls.tintVal;
        emissiveVal = ls.emissiveVal;
        // Saturation is pushed only when a UIManager exists and does not control the swatch
        // saturation itself.
        if (ManagerSingleton<UIManager>.HasInstance && !ManagerSingleton<UIManager>.I().DoControlSwatchSat ())
            SetSwatchSaturation(swatchSaturationVal);
	}

    [NonSerialized]
    public bool fogOverride = false;
	/// <summary>
	/// While on, ApplyTweenedSettings leaves fog mode and distances alone, so these values stay in
	/// place.
	/// </summary>
	public void FogOverride (bool toggle, float start, float end)
	{
	    fogOverride = toggle;
	    if (fogOverride) {
	        RenderSettings.fogStartDistance = start;
	        RenderSettings.fogEndDistance = end;
	    }
	}

	void EnvironmentalEffects (EnviroParticles_Val[] a, EnviroParticles_Val[] b, float v)
	{
	    var particleEffectCount = FXLength();
        // Index i in both arrays matches EnviroParticles_Tag i and GraphicsLibrary's
        // enviroParticles entry i, so both arrays must have the enum's length.
        if (a.Length != particleEffectCount || b.Length != particleEffectCount)
	    {
	        Debug.LogWarning ("particle stuff not configured correctly");
	        return;
	    }

	    var gLib = GraphicsLibrary.Get ();
	    bool isI = Interior ();

	    for (int i = 0; i < a.Length; i++) {
	        var prop = gLib.enviroParticles [i];
	        // Effects flagged to ignore indoors get 0 in interiors or when overrideForNoWeather is
	        // set; the rest use the lerped amount.
	        var amount = (prop.ignoreIfIndoor && (isI || overrideForNoWeather)) ? 0f : Mathf.Lerp (a [i].amount, b [i].amount, v);
	        EnvironmentalParticleSystem (prop, amount, (EnviroParticles_Tag) i);
	    }
	}

    Component[] instancedParticleSystems;

    /// <summary>
    /// A lazy cache per tag: when createIfMissing is false and nothing has been spawned, null comes
    /// back, so a zero amount never instantiates a prefab.
    /// </summary>
    Component GetEffectSystem (EnviroParticles_Tag effectTag, bool createIfMissing)
    {
        if (instancedParticleSystems == null)
            instancedParticleSystems = new Component[FXLength()];
        if (instancedParticleSystems[(int)effectTag] != null)
            return instancedParticleSystems[(int)effectTag];
        if (!createIfMissing)
            return null;
        var go = Instantiate(GraphicsLibrary.Get().enviroParticles[(int)effectTag].prefabToUse);
        // The stored component type must match the setter that EnvironmentalParticleSystem picks
        // for the same tag.
        switch (effectTag)
        {
            case EnviroParticles_Tag.lightning:
                instancedParticleSystems[(int)effectTag] = go.GetComponent<LightningEffect>();
                break;
            case EnviroParticles_Tag.interiorRain: case EnviroParticles_Tag.interiorStormyRain:
                instancedParticleSystems[(int)effectTag] = go.GetComponent<InteriorParticleSystem>();
                break;
            default:
                instancedParticleSystems[(int)effectTag] = go.GetComponent<ParticleSystem>();
                break;
        }

        return instancedParticleSystems[(int)effectTag];
    }

    int cachedFXLength = 0;
    int FXLength()
    {
        if (cachedFXLength == 0) { cachedFXLength = Enum.GetNames(typeof(EnviroParticles_Tag)).Length; }
        return cachedFXLength;
    }

	void EnvironmentalParticleSystem (EnviroParticles_Props prop, float amount, EnviroParticles_Tag effectTag)
	{
	    // Fireflies are forced off on the date GameManager.FestiveDate reports, before event
	    // chains get a chance to change the amount.
	    if (effectTag == EnviroParticles_Tag.fireflies && GameManager.FestiveDate (true))
	        amount = 0f;

        var rs = ManagerSingleton<WorldManager>.I();
	    if (rs.currentEventChainsExist) {
	        for (int i = 0; i < rs.currentEventChains.Count; i++)
	            rs.currentEventChains [i].ModifyEnvironmentalParticleSystem (prop, ref amount, effectTag);
	    }

        // The amount after event-chain changes decides whether a missing system gets created.
        var component = GetEffectSystem(effectTag, amount > 0.0f);

        if (component == null)
            return;

        if (prop.followPlayer)
	    {
	        component.transform.position = InfrontOfPlayerPosition (prop.verticalOffset);
            var activeScene = ServiceSingleton<GameManager>.I().currentScene;
            // In this scene during a camera move, the effect follows the camera instead of the
            // player.
            if (activeScene == SceneTag.newBadgetown_whitebox && FancyCameraMovement.isGoing)
                component.transform.position = Camera.main.transform.position;
        }
	    if (effectTag == EnviroParticles_Tag.lightning)
	        SetLightning (component as LightningEffect, amount);
        else if (effectTag == EnviroParticles_Tag.interiorRain || effectTag == EnviroParticles_Tag.interiorStormyRain)
            SetInteriorParticles(component as InteriorParticleSystem, amount);
        else 
	        SetParticleFX (component as ParticleSystem, amount);
	}

    void SetInteriorParticles(InteriorParticleSystem ps, float amount)
    {
        ps.SetAmount(amount);
    }

	void SetLightning (LightningEffect l, float amount)
	{
	    l.onIntensity = amount;
	}

	void SetParticleFX (ParticleSystem sys, float amount)
	{
		var emission = sys.emission;

	    var curve = emission.rateOverTime;

        var qualitySetting = GraphicsLibrary.Get().particleQualitySettings[QualitySettings.GetQualityLevel()];
        // Scales by the current quality level's ratio; amount 50 with a ratio of 0.5 emits 25 per
        // second.
        curve.constantMax = amount * qualitySetting.emissionRateRatio;
		emission.rateOverTime = curve;
	}

	Vector3 InfrontOfPlayerPosition (float offset)
	{
	    // Base height is 1.6 plus the effect's vertical offset.
	    float v = 1.6f;
	    v += offset;
	    if (Player.HasInstance) {
	        var vel = Player.instance.navMeshAgent.velocity;
	        vel.y = 0;
	        // With vertical speed removed, the effect sits 6 units ahead in the walking direction;
	        // a standing player has zero velocity, so the effect sits straight above them.
	        if (vel != Vector3.zero)
	            vel = Vector3.Normalize (vel);
	        return Player.instance.transform.position + (Vector3.up * v) + (vel * 6);
	    } else if (CameraLerp.instance != null && CameraLerp.instance.cameraTarget != null) {
	        return CameraLerp.instance.cameraTarget.position + (Vector3.up * v);
	    } else
	        return Vector3.zero;
	}

    public static bool SInterior()
    {
        return instance == null ? false : instance.Interior();
    }

	public bool Interior()
	{
		return tag == LightingSceneTag.interior || tag == LightingSceneTag.vampireBento;
	}

    Material instancedSkybox;
	void Sky (LightingSettings ls, bool interior)
	{
	    // On first use the shared skybox asset is swapped for an instance, so SetColor and
	    // SetFloat do not change the asset.
	    if (RenderSettings.skybox == skybox) {
	        if (instancedSkybox == null)
	            instancedSkybox = Instantiate(skybox);
            RenderSettings.skybox = instancedSkybox;
	    }
        instancedSkybox.SetColor ("_Tint", interior ? ls.skyboxTint_interior : ls.skyBoxTint);
        instancedSkybox.SetFloat ("_Exposure", interior ? ls.skyboxExposure_interior : ls.skyBoxExposure);
	}

	void PlayerLight (float intensity)
	{
		if (!LoadPlayerLight ())
			return;
		// Below 0.02 the light is switched off rather than left at a near-zero intensity.
		if (intensity < 0.02) {
			if (playerLight)
				playerLight.enabled = false;
			return;
		}
		playerLight.enabled = true;
		playerLight.intensity = intensity;
	}

	/// <summary>
	/// Creates the light at most once, as a child of the first Player found at local position (0,
	/// 2, 1); returns false while no Player exists.
	/// </summary>
	bool LoadPlayerLight ()
	{
		if (playerLight != null)
			return true;

		var player = FindObjectOfType<Player> ();
		if (player != null) {
			playerLight = Instantiate (DataLibrary.Get ().playerLightPrefab).GetComponent<Light> ();
			playerLight.transform.parent = player.transform;
			playerLight.transform.localPosition = new Vector3 (0, 2, 1);
			return true;
		} else
			return false;
	}

    ParticleSystem blossomSystem;
	void Blossom (float amt)
	{
		if (!Player.HasInstance) return;

		//blossom
		if (blossomSystem == null && amt >= 1.0f) {
		    var go = Instantiate(DataLibrary.Get().blossom);
		    go.transform.SetParent(Player.instance.transform, false);
			if (go != null)
				blossomSystem = go.GetComponent<ParticleSystem>();
			
			// spring time!
			try
			{
				// Any exception from the seasonal spawns is caught and ignored, so the blossom
				// rate below is still set.
				if (!Interior () && ServiceSingleton<GameManager>.I().gameRunning)
				{
					if (GameManager.HalloweenDate(true))
					{
						var leaf = Instantiate (DataLibrary.Get ().leafs);
						leaf.transform.SetParent (Player.instance.transform, false);
					}
					if (GameManager.SpringDate())
					{
						var leaf = Instantiate (DataLibrary.Get ().springPetals);
						leaf.transform.SetParent (Player.instance.transform, false);
					}
					if (GameManager.FestiveDate(true))
					{
						var leaf = Instantiate (DataLibrary.Get ().winterFlurries);
						leaf.transform.SetParent (Player.instance.transform, false);
					}
				}
			}
			catch {
			
			}
		}
		if (blossomSystem == null)
			return;
		var emission = blossomSystem.emission;

		var curve = emission.rateOverTime;
	    // After the spawn, every call sets the emission rate directly to amt, including values
	    // below 1.
	    curve.constantMax = amt;
		emission.rateOverTime = curve;
	}

	/// <summary>
	/// Static, so the caller supplies the ramp that is written to.
	/// </summary>
	public static Texture2D LerpedRamp_S (Texture2D rampA, Texture2D rampB, float v, Texture2D runTimeRamp)
	{
	    if (!runTimeRamp)
	        return rampA;
	    if (rampA == rampB)
	        return rampA;
	    // Near either end the source ramp is returned as is, with no pixel work; v 0.97 gives
	    // rampB.
	    if (v > 0.95f)
	        return rampB;
	    if (v < 0.05f)
	        return rampA;

	    // Only the first 256 pixels of the bottom row are read, so ramps are laid out as a single
	    // row of at least 256 pixels.
	    var setA = rampA.GetPixels (0, 0, 256, 1);
	    var setB = rampB.GetPixels (0, 0, 256, 1);

	    for (int i = 0; i < setA.Length; i++)
	        setA [i] = Color.Lerp (setA [i], setB [i], v);

	    // The blended row goes into the shared runtime texture; Apply uploads it before it is
	    // returned.
	    runTimeRamp.SetPixels (setA, 0);
	    runTimeRamp.Apply ();
	    return runTimeRamp;
	}
}
