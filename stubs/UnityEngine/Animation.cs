// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, controllers, AnimationClip, legacy Animation, StateMachineBehaviour…): parameters and states are kept, nothing is animated. Written from how src/ calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public class AnimatorControllerParameter
	{
		internal string name = "";
		public int nameHash => Animator.StringToHash(name);
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_Name;
		internal float m_Length;
		internal float m_NormalizedTime;
		internal int m_Tag;

		public int fullPathHash => m_FullPath;
		public int nameHash => m_Name;
		public float length => m_Length;
		public float normalizedTime => m_NormalizedTime;
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
		public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
	}

	public class Motion : Object
	{
		public bool isLooping { get; set; }
	}

	public sealed class AnimationEvent
	{
		public string stringParameter { get; set; } = "";
		public int intParameter { get; set; }
	}

	public sealed class AnimationClip : Motion
	{
		public float length { get; set; } = 1f;

		/// <summary>
		/// Does nothing here, while Unity poses the object as the clip stands at that time.
		/// </summary>
		public void SampleAnimation(GameObject go, float time) { }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	// Overrides map a base clip's name to its replacement. Base clips are not authored here, so a
	// base clip is known by the name it was first overridden under.
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, KeyValuePair<AnimationClip, AnimationClip>> overrides = new Dictionary<string, KeyValuePair<AnimationClip, AnimationClip>>();

		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get => name != null && overrides.TryGetValue(name, out var pair) ? pair.Value : null;
			set
			{
				if (name == null) return;
				AnimationClip original;
				if (overrides.TryGetValue(name, out var pair)) original = pair.Key;
				else
				{
					original = new AnimationClip();
					original.name = name;
				}
				overrides[name] = new KeyValuePair<AnimationClip, AnimationClip>(original, value);
			}
		}

		/// <summary>
		/// Lists only the clips that were overridden, while Unity lists every clip of the base
		/// controller, with null where nothing overrides it.
		/// </summary>
		public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
		{
			overrides.Clear();
			overrides.AddRange(this.overrides.Values);
		}

		public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
		{
			if (overrides == null) return;
			foreach (var pair in overrides)
			{
				if (pair.Key == null) continue;
				this.overrides[pair.Key.name] = pair;
			}
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly HashSet<int> triggers = new HashSet<int>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
		readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
		readonly Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
		readonly Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		public bool applyRootMotion { get; set; }
		public float playbackTime { get; set; }
		public bool isInitialized => runtimeAnimatorController != null;
		/// <summary>
		/// Always 1 here, while Unity reports the controller's layer count.
		/// </summary>
		public int layerCount => 1;
		public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];

		// Same string hash for the same name; the values need not match Unity's.
		public static int StringToHash(string name)
		{
			if (name == null) return 0;
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => triggers.Add(id);
		public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
		public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
		public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
		public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
		public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => ints[id] = value;

		public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

		// Playing a state makes it the layer's current state, at the normalized time given.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (layer < 0) layer = 0;
			// The state becomes current at once with length 1. A negative-infinity normalizedTime
			// starts it at 0 even when it is already playing, where Unity keeps its current time.
			states[layer] = new AnimatorStateInfo { m_FullPath = stateNameHash, m_Name = stateNameHash, m_Length = 1f, m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : new AnimatorStateInfo { m_Length = 1f };
		/// <summary>
		/// Always an empty state here, because no transitions are modelled.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();

		public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPositionWeights[goal] = value;
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotationWeights[goal] = value;
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPositions[goal] = goalPosition;
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[goal] = goalRotation;

		// Advances the current states' clocks; triggers are consumed as a transition would.
		public void Update(float deltaTime)
		{
			foreach (var layer in new List<int>(states.Keys))
			{
				var s = states[layer];
				if (s.m_Length > 0f) s.m_NormalizedTime += deltaTime * speed / s.m_Length;
				states[layer] = s;
			}
			// Every trigger is cleared on each update even with no transition, while Unity keeps a
			// trigger set until a transition consumes it.
			triggers.Clear();
		}

		/// <summary>
		/// Does nothing, while Unity restores the animated properties to their default values.
		/// </summary>
		public void WriteDefaultValues() { }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller) { }
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; } = "";
		public float length => clip != null ? clip.length : 0f;
		public float speed { get; set; } = 1f;
		public float time { get; set; }
	}

	// Legacy Animation component: a clip plays (unseen) from Play until Stop or until its length has passed.
	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> statesByName = new Dictionary<string, AnimationState>();
		AnimationState playing;
		float startTime;
		int startFrame;

		public AnimationClip clip { get; set; }

		public bool isPlaying
		{
			get
			{
				if (playing == null) return false;
				float speed = Math.Abs(playing.speed);
				// A clip ends once its length has passed whatever its wrap mode, so a looping clip
				// stops too. A speed of 0 keeps it playing until Stop.
				if (Time.frameCount > startFrame && (speed == 0f ? false : (Time.time - startTime) * speed >= playing.length)) playing = null;
				return playing != null;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				if (name == null) return null;
				if (!statesByName.TryGetValue(name, out var s))
				{
					// Clips are not authored here: a state exists for every name asked for.
					s = new AnimationState { clip = clip != null && clip.name == name ? clip : null, name = name };
					statesByName[name] = s;
				}
				return s;
			}
		}

		public bool Play()
		{
			if (clip == null) return false;
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			var s = this[animation];
			if (s == null) return false;
			s.time = 0f;
			playing = s;
			startTime = Time.time;
			startFrame = Time.frameCount;
			return true;
		}

		public void Stop() => playing = null;
	}
}

namespace UnityEngine.Animations
{
	public struct AnimatorControllerPlayable
	{
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();

		/// <summary>
		/// Does nothing, unlike Unity, where it plays the state on that controller.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { }
	}
}
