// Stand-in for Unity's audio types (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixer): they hold what is set on them and play nothing. Written from how src/ calls them.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

	public sealed class AudioClip : Object
	{
		public int samples { get; set; }
		internal int frequency = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float maxDistance { get; set; } = 500f;
		public float spatialBlend { get; set; }
		public float panStereo { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		// Playback is not heard, but it takes its time: a source plays from Play until Stop, or,
		// when not looping, until the clip's length has passed in real time (a silent clip: one frame).
		bool playing;
		float startTime;
		int startFrame;
		int startSamples;

		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (loop) return true;
				if (Time.frameCount > startFrame && ElapsedSamples() + startSamples >= (clip != null ? clip.samples : 0)) playing = false;
				return playing;
			}
		}

		int ElapsedSamples()
		{
			if (clip == null) return 0;
			return (int)((Time.unscaledTime - startTime) * Math.Abs(pitch) * clip.frequency);
		}

		public int timeSamples
		{
			get
			{
				if (!isPlaying) return startSamples;
				int total = clip != null ? clip.samples : 0;
				int pos = startSamples + ElapsedSamples();
				return total > 0 ? pos % total : 0;
			}
			set
			{
				startSamples = value;
				startTime = Time.unscaledTime;
			}
		}

		public float time
		{
			get => clip != null && clip.frequency > 0 ? (float)timeSamples / clip.frequency : 0f;
			set => timeSamples = clip != null ? (int)(value * clip.frequency) : 0;
		}

		public void Play()
		{
			playing = true;
			startSamples = 0;
			startTime = Time.unscaledTime;
			startFrame = Time.frameCount;
		}

		public void Stop()
		{
			playing = false;
			startSamples = 0;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		// Nothing is heard here: the spectrum is silent.
		public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			if (samples != null) Array.Clear(samples, 0, samples.Length);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			if (name == null) return false;
			floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			if (name != null && floats.TryGetValue(name, out value)) return true;
			value = 0f;
			return false;
		}
	}
}
