// Stand-in for Unity's UnityEngine.Playables PlayableDirector and PlayableAsset (a director plays for its asset's duration, then stops and raises stopped), written from how src/ calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState
	{
		Paused = 0,
		Playing = 1
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		[SerializeField]
		private double m_Duration;

		// Length in seconds of the content; nothing is evaluated here.
		public virtual double duration
		{
			get { return m_Duration; }
		}
	}

	// A MonoBehaviour here (a native Behaviour in Unity) so that the player loop runs its Update.
	public class PlayableDirector : MonoBehaviour
	{
		[SerializeField]
		private PlayableAsset m_PlayableAsset;

		private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
		private PlayState state = PlayState.Paused;
		private double time;

		public event Action<PlayableDirector> stopped;

		public PlayableAsset playableAsset
		{
			get { return m_PlayableAsset; }
			set { m_PlayableAsset = value; }
		}

		public void Play()
		{
			time = 0;
			state = PlayState.Playing;
		}

		public void SetGenericBinding(Object key, Object value)
		{
			if (key == null)
			{
				return;
			}
			bindings[key] = value;
		}

		// Advances the timeline by the frame's time; at the end the director stops.
		private void Update()
		{
			if (state != PlayState.Playing)
			{
				return;
			}
			time += Time.deltaTime;
			double length = m_PlayableAsset != null ? m_PlayableAsset.duration : 0;
			if (time >= length)
			{
				state = PlayState.Paused;
				time = 0;
				stopped?.Invoke(this);
			}
		}
	}
}
