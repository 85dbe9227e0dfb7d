/*
 * Acts as a ScriptableObject asset that holds the game's sound effects, sequences, music settings
 * and per-scene ambience, and looks them up on request. Several arrays (multTracks_asString,
 * voices, ambiences) are indexed directly by an enum's integer value, so their serialized order
 * must follow that enum. Scene audio works in two steps: GetAmbienceFor finds an
 * AmbientAudioProperties entry by scene name or SceneTag, falling back to the entry named
 * "default". That entry then maps day, night and weather to an AmbienceTag and chooses music tags
 * from its own list, a shared MusicGroup, or battle music.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class AudioLibrary : ScriptableObject
{
	/// <summary>
	/// Builds "Music/&lt;name&gt;.asset" from the multTracks_asString entry at the tag's integer
	/// value, then takes the .Result of SceneService.LoadAsset directly. For example, tag value 3
	/// uses multTracks_asString[3].
	/// </summary>
	public MultiAudioTrack GetMultiTrack(MusicTag tag)
	{
		string path = "Music/" + this.multTracks_asString[(int)tag];
		SceneService sceneService;
		LaundryBear.ServiceLocator.TryGetService<SceneService>(out sceneService);
		return sceneService.LoadAsset<MultiAudioTrack>(path + ".asset").Result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static AudioLibrary Get()
	{
		// Reaches the library through the AudioManager service, so this only works once that
		// service holds a library.
		return Services.AudioManager.AudioLibrary;
	}

	/// <summary>
	/// Returns the first backgroundSounds entry whose sceneName matches exactly. Otherwise it
	/// repeats the search for the entry whose sceneName is "default".
	/// </summary>
	public AudioLibrary.AmbientAudioProperties GetAmbienceFor(string sceneName)
	{
		for (int i = 0; i < this.backgroundSounds.Length; i++)
		{
			if (this.backgroundSounds[i].sceneName == sceneName)
			{
				return this.backgroundSounds[i];
			}
		}
		return this.GetAmbienceFor("default");
	}

	/// <summary>
	/// Searches each entry's scenes array in order and returns the first entry that lists the tag.
	/// If no entry lists it, the entry named "default" is returned.
	/// </summary>
	public AudioLibrary.AmbientAudioProperties GetAmbienceFor(SceneTag sceneTag)
	{
		for (int i = 0; i < this.backgroundSounds.Length; i++)
		{
			for (int j = 0; j < this.backgroundSounds[i].scenes.Length; j++)
			{
				if (this.backgroundSounds[i].scenes[j] == sceneTag)
				{
					return this.backgroundSounds[i];
				}
			}
		}
		return this.GetAmbienceFor("default");
	}

	public AudioProperties RandomPlop()
	{
		return this.plops[UnityEngine.Random.Range(0, this.plops.Length)];
	}

	public AudioProperties RandomOobletJibber()
	{
		// Random.Range with int bounds excludes the upper bound, so every index from 0 to Length-1
		// can be chosen.
		return this.newOobletJibberish[UnityEngine.Random.Range(0, this.newOobletJibberish.Length)];
	}

	public AudioProperties JibberByVoiceTag(AudioLibrary.VoiceTag t)
	{
		// voices is indexed by the VoiceTag value, so voices[0] belongs to notDefined and the
		// array must follow the enum's order.
		return this.voices[(int)t].GetRandom();
	}

	/// <summary>
	/// Returns the first entry whose move matches, or null. Callers must handle null.
	/// </summary>
	public FootStepSoundData GetFootStepData(MoveMode mode)
	{
		for (int i = 0; i < this.footStepData.Length; i++)
		{
			if (this.footStepData[i].move == mode)
			{
				return this.footStepData[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Falls back to the DEFAULT move mode. Among contexts whose id equals the given id, the first
	/// one is kept unless a later one also matches the foot tag. For example, with contexts (id "",
	/// left) and (id "", right), a request for right returns the second context, and a request for
	/// a tag neither has returns the first.
	/// </summary>
	public AudioProperties GetRandomFootStepSound(MoveMode mode, FootTag tag, string id = "")
	{
		FootStepSoundData footStepData = this.GetFootStepData(mode);
		if (footStepData == null)
		{
			footStepData = this.GetFootStepData(MoveMode.DEFAULT);
			if (footStepData == null)
			{
				Debug.LogError("Could not find foot step data for: " + mode.ToString());
				return null;
			}
		}
		if (footStepData.footstepContexts == null)
		{
			Debug.LogError("No footsteps defined in: " + footStepData.name);
			return null;
		}
		FootStepSoundContext footStepSoundContext = null;
		for (int i = 0; i < footStepData.footstepContexts.Length; i++)
		{
			FootStepSoundContext context = footStepData.footstepContexts[i];
			// This is a double negative, so a context is considered only when its id equals the
			// requested id.
			if (!(context.id != id))
			{
				if (footStepSoundContext == null)
				{
					footStepSoundContext = context;
				}
				if (context.footTag == tag)
				{
					footStepSoundContext = context;
					break;
				}
			}
		}
		// Reached when no context carries the requested id.
		if (footStepSoundContext == null)
		{
			return null;
		}
		return footStepSoundContext.sounds[UnityEngine.Random.Range(0, footStepSoundContext.sounds.Length)];
	}

	public static int lastPlayedBoyJibber;

	public MusicTag battleResults;

	public MusicTag oobletGetMusic;

	public AudioLibrary.VoiceTag playerVoiceTag;

	public float durationOfTrack;

	public AudioSequence loseBattle;

	public AudioSequence addBeats;

	public AudioSequence doorLocked;

	public AudioSequence eatItem;

	public AudioSequence drinkItem;

	public AudioSequence badgeGet;

	public AudioSequence genericAlert;

	public AudioSequence genericAlert2;

	public AudioSequence questAlert;

	public AudioSequence genericAlert3;

	public AudioSequence genericErrorTip;

	public AudioSequence reconstitoot;

	public AudioSequence levelUp;

	public AudioSequence junkGet;

	public AudioSequence XPFill;

	public AudioSequence sproing;

	public AudioSequence friendshipPoints;

	public AudioSequence playerXP;

	public AudioSequence discovery;

	public AudioSequence scanner;

	public AudioSequence scanComplete;

	public AudioSequence oobletGet;

	public AudioSequence placeItem;

	public AudioSequence[] oobletProcessing;

	public AudioProperties hotbarUp;

	public AudioProperties hotbarDown;

	public AudioProperties click;

	public AudioProperties chirp;

	public AudioProperties gulp;

	public AudioProperties errorSound;

	public AudioSequence newOobletSeen;

	public AudioSequence oobletRunSequence;

	public AudioSequence oobletRunToSequence;

	public AudioProperties woosh;

	public GameObject source3D;

	public GameObject source2D;

	public GameObject sparkleSound;

	public AudioProperties plunk;

	public AudioProperties button;

	public AudioProperties buttonSelect;

	public AudioProperties[] plops;

	public AudioSequence doorOpen;

	public AudioProperties bipbipbip;

	public AudioLibrary.AudioCollection cards_handScroll;

	public AudioProperties cards_selectCard;

	public AudioProperties cards_newDeck;

	public FootStepSoundData[] footStepData;

	public AudioProperties sadOoblet;

	public AudioProperties raspberry;

	public AudioLibrary.AudioCollection[] panelSounds;

	public AudioSequence confettiSequence;

	public AudioSequence changePoints;

	public AudioSequence earnPoints2;

	public AudioSequence earnPoints2_small;

	public AudioSequence losePoints2;

	public AudioSequence treeShakeA;

	public AudioSequence treeShakeB;

	public AudioSequence repeatActionSound;

	public AudioSequence snapBranchA;

	public AudioSequence snapBranchB;

	public AudioSequence rockA;

	public AudioSequence rockB;

	public AudioSequence harvestWeed;

	public AudioSequence tippytopBoulderSmash;

	public AudioProperties bongo;

	public AudioProperties[] newOobletJibberish;

	public AudioSequence hairSquirtNoise;

	public AudioProperties hairChoose;

	/// <summary>
	/// Each entry is found by sceneName or scenes. One entry should be named "default", because
	/// both GetAmbienceFor overloads fall back to it.
	/// </summary>
	public AudioLibrary.AmbientAudioProperties[] backgroundSounds;

	public AudioSequence hoeingSound;

	public AudioSequence plantingSound;

	public AudioSequence wateringSound;

	public AudioSequence harvestingSound;

	public AudioSequence fertilizingSound;

	public AudioSequence mailLetterOpenSound;

	public AudioSequence mailLetterCloseSound;

	public AudioSequence mailboxOpenSound;

	public AudioSequence grumboireOpenSound;

	public AudioSequence grumboireCloseSound;

	public AudioSequence grumboirePageTurnSound;

	public AudioSequence towerFlipSwitch;

	public AudioSequence balloonAudio;

	public float balloonAudioBlasts;

	public float balloonBlastMin;

	public float balloonBlastMax;

	public AudioProperties balloonTakeOff;

	/// <summary>
	/// These constants are fixed values used by other code, and no method here reads them.
	/// </summary>
	public const float modalOpenLowpass = 1200f;

	public const float modalClosedLowpass = 22000f;

	public const float highpassOn = 776.65f;

	public const float highpassOff = 0f;

	public const float flangeValue = 0f;

	public const float lowpassFadeTime = 3f;

	public AudioProperties toot;

	public AudioProperties toot2;

	public AudioProperties drum;

	public AudioProperties maraca;

	public AudioSequence playerGetMoneyPlop;

	public AudioSequence tinstleTaskEnded;

	public AudioSequence npcGetItemPlop;

	public AudioLibrary.MusicGroup[] musicGroups;

	/// <summary>
	/// Indexed by the AmbienceTag value in AmbienceFromTag, so entry 0 is for none and entry 7 is
	/// for ocean.
	/// </summary>
	public AudioProperties[] ambiences;

	public AudioLibrary.AudioCollection harvest;

	public AudioSequence cannotRemoveItemSound;

	private static AudioManager audioManager;

	public AudioSequence fishingCastSound;

	public AudioSequence fishingRetrieveSound;

	public AudioSequence fishingSplashSound;

	public AudioSequence fishingRodPickupSound;

	public AudioSequence watercanFillSound;

	public AudioSequence watercanEmptySound;

	public AudioSequence hotplateCookingSound;

	public AudioSequence fabricatorCraftingSound;

	public AudioSequence reconstitootAddItemSound;

	public AudioSequence reconstitootFinishSound;

	public AudioSequence reconstitootRunningSound;

	public AudioSequence gotsaponInteractSound;

	public AudioSequence gotsaponUseSound;

	public AudioProperties tippyTopSummitMusic;

	public AudioSequence shopItemPickedUp;

	public AudioSequence shopItemReturned;

	public float ego_repeat;

	public float ego_inc;

	public int ego_num;

	public MultiAudioTrack[] multTracks;

	public AudioLibrary.AudioCollection[] voices;

	/// <summary>
	/// Indexed by the MusicTag value in GetMultiTrack.
	/// </summary>
	public string[] multTracks_asString;

	public AudioProperties ticktick;

	public AudioSequence yawn;

	public AudioSequence harvestingOobletSound;

	public AudioSequence secretDoorOpen;

	public AudioSequence terminalBeep;

	[Serializable]
	public class AudioCollection
	{
		/// <summary>
		/// Picks uniformly from collection and plays it as 2D audio at volume and pitch 1 through
		/// the AudioManager singleton.
		/// </summary>
		public void PlayRandom()
		{
			AudioProperties toPlay = this.collection[UnityEngine.Random.Range(0, this.collection.Length)];
			ServiceSingleton<AudioManager>.I().Play2D(toPlay, 1f, 1f);
		}

		public AudioProperties GetRandom()
		{
			return this.collection[UnityEngine.Random.Range(0, this.collection.Length)];
		}

		public AudioProperties[] collection;
	}

	public enum VoiceTag
	{
		notDefined,
		niceboy,
		nicegirl,
		silly,
		man,
		otherman,
		toocute,
		dontwannause,
		silly2,
		dontknow
	}

	[Serializable]
	public class MusicGroup
	{
		public string id;

		/// <summary>
		/// GetMusicGroup uses this daytime list, and also uses it at night when
		/// appropriateMusics_night is null or empty.
		/// </summary>
		public MusicTag[] appropriateMusics;

		public MusicTag[] appropriateMusics_night;
	}

	[Serializable]
	public class AmbientAudioProperties
	{
		/// <summary>
		/// Every DayTag other than sunny counts as rainy, and rain takes precedence over night.
		/// Sunny at night gives nighttimeAmbience, while rain at any hour gives rainyAmbience.
		/// </summary>
		public AudioLibrary.AmbienceTag GetAmbienceNow_Tag(GameManager.DayTag dayType, bool isNight)
		{
			bool rainy = dayType != GameManager.DayTag.sunny;
			if (isNight)
			{
				if (!rainy)
				{
					return this.nighttimeAmbience;
				}
				return this.rainyAmbience;
			}
			else
			{
				if (!rainy)
				{
					return this.dayAmbience;
				}
				return this.rainyAmbience;
			}
		}

		public AudioProperties GetAmbienceNow(GameManager.DayTag dayType, bool isNight)
		{
			return AudioLibrary.AmbientAudioProperties.AmbienceFromTag(this.GetAmbienceNow_Tag(dayType, isNight));
		}

		public static AudioProperties AmbienceFromTag(AudioLibrary.AmbienceTag tag)
		{
			return AudioLibrary.Get().ambiences[(int)tag];
		}

		/// <summary>
		/// A scene list that contains danceBarn always uses the battle music for that scene.
		/// Otherwise the entry uses its own appropriateMusics, or the group named by musicGroupID
		/// when useMusicGroup is set. An unknown group id yields null.
		/// </summary>
		private MusicTag[] GetMusics()
		{
			bool inDanceBarn = false;
			for (int i = 0; i < this.scenes.Length; i++)
			{
				if (this.scenes[i] == SceneTag.danceBarn)
				{
					inDanceBarn = true;
					break;
				}
			}
			if (inDanceBarn)
			{
				return BattleLibrary.Get().PossibleBattleMusics(SceneTag.danceBarn);
			}
			if (!this.useMusicGroup)
			{
				return this.appropriateMusics;
			}
			return this.GetMusicGroup(this.musicGroupID);
		}

		/// <summary>
		/// An empty or missing list gives cuteBadgetown. If the current music is in the list,
		/// PercentBasedChance(75, 100) decides whether to keep it. Otherwise a uniform pick is
		/// made, which can still land on the current track.
		/// </summary>
		public MusicTag RandomMusicBecauseSceneChanged()
		{
			MusicTag[] musics = this.GetMusics();
			if (musics == null || musics.Length == 0)
			{
				return MusicTag.cuteBadgetown;
			}
			MusicTag currentMusic = ManagerSingleton<MusicManager>.I().currentMusic;
			bool currentFits = false;
			for (int i = 0; i < musics.Length; i++)
			{
				if (musics[i] == currentMusic)
				{
					currentFits = true;
					break;
				}
			}
			if (currentFits && HelperMonkey.PercentBasedChance(75f, 100f))
			{
				return currentMusic;
			}
			return musics[UnityEngine.Random.Range(0, musics.Length)];
		}

		public MusicTag[] GetMusicGroup(string id)
		{
			// Returns the first group whose id matches. Night is read from the GameManager at
			// lookup time, not stored.
			for (int i = 0; i < AudioLibrary.Get().musicGroups.Length; i++)
			{
				if (AudioLibrary.Get().musicGroups[i].id == id)
				{
					MusicTag[] musics = ServiceSingleton<GameManager>.I().IsNight(false) ? AudioLibrary.Get().musicGroups[i].appropriateMusics_night : AudioLibrary.Get().musicGroups[i].appropriateMusics;
					if (musics == null || musics.Length == 0)
					{
						musics = AudioLibrary.Get().musicGroups[i].appropriateMusics;
					}
					return musics;
				}
			}
			return null;
		}

		/// <summary>
		/// Leaves the current music playing when there is nothing to choose from or a battle is
		/// running.
		/// </summary>
		public MusicTag RandomMusicBecauseItsTime()
		{
			MusicTag[] musics = this.GetMusics();
			MusicTag currentMusic = ManagerSingleton<MusicManager>.I().currentMusic;
			if (musics == null || musics.Length == 0)
			{
				return currentMusic;
			}
			if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.battle || ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.battle)
			{
				return currentMusic;
			}
			// The copy is shuffled rather than this.appropriateMusics or the group's array, so the
			// serialized order stays as it is.
			MusicTag[] shuffled = HelperMonkey.ArrayToList<MusicTag>(musics).ToArray();
			HelperMonkey.RandomizeBuiltinArray<MusicTag>(shuffled);
			// Returns the first shuffled tag that differs from the current one. If the list is [a,
			// a] and a is playing, no tag differs and a is returned.
			for (int i = 0; i < shuffled.Length; i++)
			{
				if (shuffled[i] != currentMusic)
				{
					return shuffled[i];
				}
			}
			return currentMusic;
		}

		public string desc;

		public string sceneName;

		public SceneTag[] scenes;

		public MusicTag[] appropriateMusics;

		public AudioLibrary.AmbienceTag dayAmbience;

		public AudioLibrary.AmbienceTag nighttimeAmbience;

		public AudioLibrary.AmbienceTag rainyAmbience;

		public bool useMusicGroup;

		public string musicGroupID;
	}

	public enum AmbienceTag
	{
		none,
		birds,
		rain,
		roomTone,
		crickets,
		wind,
		louderRoomTone,
		ocean
	}
}
