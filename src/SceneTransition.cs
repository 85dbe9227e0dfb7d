/// <summary>
/// Describes one requested scene change: target scene name and tag, entrance, fade timings, travel
/// mode, and flags for music, NPCs, follow babies and normal mode. The tag-based constructors
/// resolve the actual scene name through SceneDataLibrary, picking the entry of sceneActualNames at
/// the index WorldItemManager gives for that tag. SetCustomEntrance returns the same object so it
/// can be chained after construction.
/// </summary>
public class SceneTransition
{
	public enum TravelMode
	{
		notApplicable,
		walk,
		simpleWalk,
		balloonOverworld,
		balloon,
		wake,
		fromSave,
		fromOobCoop,
		simplestWalk,
		minecart,
		trashChute
	}

	public string _scene;

	public SceneTag _sceneTag;

	public int _entrance;

	public float _fifoTime;

	public float _timeBetweenFifo;

	public TravelMode _modeOfTravel;

	public string customEntrance;

	public SceneTag _sceneFrom;

	public bool complete;

	public FadeInFadeOut.fademode fadeMode;

	public bool enterNormalMode = true;

	public bool doPlayMusic = true;

	public bool doLoadNPCs = true;

	public bool doLoadFollowBabies = true;

	public SceneTransition(SceneTag sceneTo, float fifoTime, float timeBetweenFifo, TravelMode modeOfTravel)
	{
		_scene = SceneDataLibrary.Get().GetSceneInfo(sceneTo).sceneActualNames[ManagerSingleton<WorldItemManager>.I().GetSceneOverrideIndex(sceneTo)];
		_sceneFrom = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
		_sceneTag = sceneTo;
		_fifoTime = fifoTime;
		_timeBetweenFifo = timeBetweenFifo;
		_modeOfTravel = modeOfTravel;
	}

	public SceneTransition SetCustomEntrance(string name)
	{
		customEntrance = name;
		return this;
	}

	/// <summary>
	/// Unlike the other tag constructor, this one leaves _sceneFrom unset.
	/// </summary>
	public SceneTransition(SceneTag scene, int entrance, float fifoTime, float timeBetweenFifo, TravelMode modeOfTravel)
	{
		_scene = SceneDataLibrary.Get().GetSceneInfo(scene).sceneActualNames[ManagerSingleton<WorldItemManager>.I().GetSceneOverrideIndex(scene)];
		_entrance = entrance;
		_fifoTime = fifoTime;
		_timeBetweenFifo = timeBetweenFifo;
		_modeOfTravel = modeOfTravel;
		_sceneTag = scene;
	}

	public SceneTransition(string scene, float fifoTime, float timeBetweenFifo)
	{
		_scene = scene;
		// A raw scene name carries no entrance data, so -1 marks it, and the tag and travel mode
		// are set to notApplicable.
		_entrance = -1;
		_fifoTime = fifoTime;
		_timeBetweenFifo = timeBetweenFifo;
		_modeOfTravel = TravelMode.notApplicable;
		_sceneTag = SceneTag.notApplicable;
	}

	public void OverrideTransitionForCutscene()
	{
		enterNormalMode = false;
		_fifoTime = 1f;
		_modeOfTravel = TravelMode.simplestWalk;
		fadeMode = FadeInFadeOut.fademode.alpha;
	}
}
