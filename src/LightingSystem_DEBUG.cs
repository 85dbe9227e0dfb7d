/*
 * Declares the inspector references and runtime state shared with LightingSystem's logic: lights,
 * camera, skybox and ramp template, the three-day schedule, the chunks being blended, and the
 * weather values pushed as shader globals.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Rendering;
public partial class LightingSystem : MonoBehaviour
{
	public int npcs;
	public Material skybox;
	public int[] matIndices;
	public Texture2D templateRamp;

	public Light primaryLight;
	public Light playerLight;
	public Camera cam;
    public Material normalMat;
    public Material windowMat;
    public Material iluminateMat;

    Texture2D mRunTimeRamp;
	/// <summary>
	/// Time in ticks at which lighting is evaluated; GameManager overwrites it unless manualControl
	/// is set.
	/// </summary>
	public int newTime;
	float lastCalculation;
    public DaySchedule.DayChunk lastSetting;
    public DaySchedule.DayChunk currentSetting;
    public DaySchedule.DayChunk nextSetting;
    /// <summary>
    /// A LightingSceneTag field named tag, which the logic reads instead of the GameObject tag
    /// string.
    /// </summary>
    public LightingSceneTag tag;
    ParticleSystem starSystem;
    public DaySchedule[] days;

    public bool overrideForNoWeather;
    public bool manualControl;

    bool manualFade;
    int fadeTo;
    float fadeToHelper;

    public float lightsOn;

    VignetteAndChromaticAberration cached_vig;


    #region weather settings from app
    public float snowyVal;
    public float emissiveVal;
    public Color tintVal;
    #endregion
}
