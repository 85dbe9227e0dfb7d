/*
 * Declares shared contracts that components implement so that other systems can call them without
 * knowing the concrete type: forwarded collisions, scene-load setup, following, interaction,
 * toggles, popups, progress and quality refreshes, along with predicate delegates for filtering.
 */
using UnityEngine;

/// <summary>
/// Mirrors Unity's three collision callbacks, so collisions can be relayed to an object other than
/// the one that received them.
/// </summary>
public interface ICollisionReciever
{
	void OnICollisionEnter(Collision collision);
	void OnICollisionStay(Collision collision);
	void OnICollisionExit(Collision collision);
}

public interface ICustomGameBehaviour
{
	void SceneLoaded_Initialize();
}

public interface IFollowee
{
	void FetchTarget(FollowBaby f);
	void FetchTarget(PatootBehav pb);
}

/// <summary>
/// The index can only be written, while the follow target can be read and written.
/// </summary>
public interface IFollower
{
	int i_myIndex { set; }
	Transform i_followTarget { get; set; }
}

public interface IGrumboirePage
{
	UILibrary.GrumboirePage PageOfGrumboire();
}

public interface IHerderSpotHelper
{
	Transform[] GetHerdSpots { get; }
	void HerdRadiiConfig(ref SceneInfo.HerdRadius obj, int index);
}

public interface IInteractable
{
	void DetermineAction(PlayerInteraction i);
	bool CanBeInteractedWith();
	string[] FetchHeaders();
}

public interface IMoveMode
{
	MoveMode GetMoveMode();
	void SetMoveMode(MoveMode mode);
}

public interface IPlaceableItemToggle
{
	bool CanBeInteractedWith();
	string ActionName(bool isActive);
	void OnToggle(bool isActive);
}

public interface IPopupCaller
{
	void GetPopupResponse(int buttonNum);
}

public interface IProgressShow
{
	float GetProgress();
}

public interface IQualityObject
{
	void RefreshQualitySettings();
}

public interface IRecordInstance
{
	void RecordInstance();
}

/// <summary>
/// Holds the timing and counters for an action that needs a number of taps, including a float copy
/// of the tap count for smoothing.
/// </summary>
public interface IRepeatActionHelper
{
	float lastTap { get; set; }
	int tapRequirement { get; set; }
	int timesTapped { get; set; }
	float timesTapped_lerp { get; set; }
}

public interface IStandHelper
{
	NumberLibrary.MinMax GetStandDistance();
	PlayerInteraction.StandRequirement GetStandRequirement();
}

/// <summary>
/// Both delegates are predicates: they return true when the item or ooblet passes the filter.
/// </summary>
public delegate bool ItemFilterDelegate(CollectableItem itm);

public delegate bool OobletFilter(OobletStats ooblet);
