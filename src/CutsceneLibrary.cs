/*
 * Central table of cutscene templates and camera settings, reached through DataLibrary by the
 * static Get. The fields are grouped by story section, with header_ booleans and [Header] labels
 * splitting them into groups in the Unity inspector. Cutscenes are fetched by reading the matching
 * field, so renaming a field breaks every reference to it in code and can drop the value
 * serialized in the asset.
 */
using UnityEngine;

public class CutsceneLibrary : ScriptableObject
{
	public bool header_portForward;

	public CameraSetting test1;

	public CameraSetting test2;

	public CutsceneTemplate meetJatsam;

	public CutsceneTemplate meetBrubuh;

	public CutsceneTemplate meetBloppun;

	public CutsceneTemplate brubuh_noHighscores;

	public CutsceneTemplate brubuh_someHighscores;

	public CutsceneTemplate brubuh_allHighscores;

	public CutsceneTemplate landingInBadgetown_portforward;

	public CutsceneTemplate portforward_insideBadgetownTower;

	public bool header_colaIntro;

	[Header("arrive")]
	public CutsceneTemplate cola_arrivalCutscene;

	[Header("after battle")]
	public CutsceneTemplate cola_afterBattle;

	[Header("farm tutorial")]
	public CutsceneTemplate cola_farmArrival;

	public CutsceneTemplate cola_wateringDone;

	public bool header_townProjects;

	[Header("town hall")]
	public CutsceneTemplate townHallCutscene1;

	public CutsceneTemplate townHallCutscene2;

	public CutsceneTemplate townHallCutscene3;

	/// <summary>
	/// This group covers the farmhouse fix-up cutscene and the player animation object that goes
	/// with it.
	/// </summary>
	[Header("bundle 0: farmHouse, stickers, mystery cans,scanner")]
	public CutsceneTemplate fixupHouse;

	public GameObject fixupHousePlayerAnim;

	[Header("bundle 0 complete")]
	public CutsceneTemplate mimpinsCutscene1;

	public CutsceneTemplate mimpinsCutscene2;

	[Header("bundle 2: wildlands, frunbuns")]
	public CutsceneTemplate tp_wildsCutscene1;

	[Header("bundle 3: frunbuns,balloon,danceBarn")]
	public CutsceneTemplate tp_danceBarn1;

	public CutsceneTemplate tp_danceBarn2;

	public bool header_introEventChain;

	[Header("arrive")]
	public CutsceneTemplate arrivalCutscene;

	public CutsceneTemplate grumboireCutscene;

	[Header("farm")]
	public CutsceneTemplate farmArrivalCutscene;

	public CutsceneTemplate wateringIntroCutscene;

	[Header("day 2")]
	public CutsceneTemplate wakeUpCutscene;

	[Header("join a club")]
	public CutsceneTemplate bumpIntoTinstle;

	public CutsceneTemplate clubhouseJoin;

	public CutsceneTemplate clubhouseJoin2;

	[Header("after tutorial battle")]
	public CutsceneTemplate afterBattle;

	public CutsceneTemplate goodbyeTinstle;

	public bool header_mamoonia;

	public CutsceneTemplate meetDownmark;

	public CutsceneTemplate mamoonia_doneA;

	public CutsceneTemplate mamoonia_doneB;

	public CutsceneTemplate mamoonia_doneC;

	public CutsceneTemplate landingInMamoonia;

	public CutsceneTemplate landingInBadgetown;

	public CutsceneTemplate mamoonia_insideBadgetownTower;

	public bool header_nullwhere;

	public CutsceneTemplate meetNilda;

	public CutsceneTemplate meetPersimmy;

	public CutsceneTemplate persimmyPlayerWin;

	public CutsceneTemplate persimmyPlayerLose;

	public CutsceneTemplate nullwhere_leverPulled;

	public CutsceneTemplate landingInBadgetown_nullwhere;

	public CutsceneTemplate nullwhere_insideBadgetownTower;

	/// <summary>
	/// Two separate arrays of camera settings. Nothing here looks them up by name, unlike
	/// CameraLibrary.
	/// </summary>
	public bool header_cameraSettings;

	public CameraSetting[] allCameraSettings;

	public CameraSetting[] allCameraSettings2;

	public bool header_testCutscene;

	public bool header_fancyCutsceneThings;

	/// <summary>
	/// A prefab object, not a CutsceneTemplate, kept with the cutscene data.
	/// </summary>
	public GameObject boatCutscenePrefab;

	public CutsceneTemplate depositOobletsCutscene;

	/// <summary>
	/// Paired with depositOobletsCutscene above. The _subsequent suffix marks the second of the two
	/// templates.
	/// </summary>
	public CutsceneTemplate depositOobletsCutscene_subsequent;

	/// <summary>
	/// Returns the instance held by DataLibrary, so every caller shares the same asset.
	/// </summary>
	public static CutsceneLibrary Get()
	{
		return DataLibrary.Get().cutsceneLibrary;
	}
}
