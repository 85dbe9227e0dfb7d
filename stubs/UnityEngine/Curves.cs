// Stand-in for Unity's UnityEngine.AnimationCurve, Keyframe, WrapMode, Gradient and gradient keys (Unity's evaluation rules), written from how src/ calls them.
using System;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1,
	}

	/// <summary>
	/// Unity's Keyframe exposes time, value, inTangent and outTangent as public read-write
	/// properties and also carries tangent weights; this one has only internal fields and its two
	/// constructors.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		// Fields named as Unity serializes a key.
		[SerializeField] internal float time;
		[SerializeField] internal float value;
		[SerializeField] internal float inSlope;
		[SerializeField] internal float outSlope;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inSlope = 0f; outSlope = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; inSlope = inTangent; outSlope = outTangent; }
	}

	/// <summary>
	/// Unity's AnimationCurve also offers keys, length, AddKey, MoveKey, preWrapMode and
	/// postWrapMode; from code this one can be set only through its constructor, so both wrap modes
	/// stay Clamp.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Curve = new Keyframe[0];
		[SerializeField] WrapMode m_PreInfinity = WrapMode.Clamp;
		[SerializeField] WrapMode m_PostInfinity = WrapMode.Clamp;

		public AnimationCurve(params Keyframe[] keys) { SetKeys(keys); }
		public AnimationCurve() { }

		void SetKeys(Keyframe[] keys)
		{
			m_Curve = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
		}

		public float Evaluate(float time)
		{
			var k = m_Curve;
			if (k == null || k.Length == 0) return 0f;
			if (k.Length == 1) return k[0].value;
			float start = k[0].time, end = k[k.Length - 1].time, len = end - start;
			if (time < start) time = Wrap(time, start, len, m_PreInfinity);
			else if (time > end) time = Wrap(time, start, len, m_PostInfinity);
			if (time <= start) return k[0].value;
			if (time >= end) return k[k.Length - 1].value;
			int i = 0;
			while (i < k.Length - 2 && time >= k[i + 1].time) i++;
			return Hermite(k[i], k[i + 1], time);
		}

		static float Wrap(float time, float start, float len, WrapMode mode)
		{
			if (len <= 0f) return start;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, len);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, len);
			return time;
		}

		static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outSlope) || float.IsInfinity(k1.inSlope)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float m0 = k0.outSlope * dt, m1 = k1.inSlope * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
	}

	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1,
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		[SerializeField] GradientMode m_Mode = GradientMode.Blend;

		public GradientColorKey[] colorKeys
		{
			get => (GradientColorKey[])m_ColorKeys.Clone();
			set
			{
				m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public Color Evaluate(float time)
		{
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		Color EvaluateColor(float t)
		{
			var k = m_ColorKeys;
			if (k == null || k.Length == 0) return Color.white;
			if (t <= k[0].time) return k[0].color;
			for (int i = 0; i < k.Length - 1; i++)
			{
				if (t <= k[i + 1].time)
				{
					if (m_Mode == GradientMode.Fixed) return k[i + 1].color;
					float span = k[i + 1].time - k[i].time;
					float f = span <= 0f ? 1f : (t - k[i].time) / span;
					return Color.Lerp(k[i].color, k[i + 1].color, f);
				}
			}
			return k[k.Length - 1].color;
		}

		float EvaluateAlpha(float t)
		{
			var k = m_AlphaKeys;
			if (k == null || k.Length == 0) return 1f;
			if (t <= k[0].time) return k[0].alpha;
			for (int i = 0; i < k.Length - 1; i++)
			{
				if (t <= k[i + 1].time)
				{
					if (m_Mode == GradientMode.Fixed) return k[i + 1].alpha;
					float span = k[i + 1].time - k[i].time;
					float f = span <= 0f ? 1f : (t - k[i].time) / span;
					return Mathf.Lerp(k[i].alpha, k[i + 1].alpha, f);
				}
			}
			return k[k.Length - 1].alpha;
		}
	}
}
