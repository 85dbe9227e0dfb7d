// Stand-in for Unity's UnityEngine.Time (a frame clock advanced by Host.Frame), written from how src/ calls it.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_Realtime, s_FixedTime, s_FixedUnscaledTime, s_LevelLoadTime, s_SmoothDeltaTime;
		internal static int s_FrameCount;
		internal static float s_TimeScale = 1f;
		internal static float s_FixedDeltaTime = 0.02f;
		internal static float s_MaximumDeltaTime = 0.3333333f;
		internal static bool s_InFixedStep;

		public static float time => s_InFixedStep ? s_FixedTime : s_Time;

		public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;

		public static float unscaledTime => s_UnscaledTime;

		public static float unscaledDeltaTime => s_UnscaledDeltaTime;

		public static float fixedDeltaTime
		{
			get => s_FixedDeltaTime;
			set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f;
		}

		public static float timeScale
		{
			get => s_TimeScale;
			set => s_TimeScale = value < 0f ? 0f : value;
		}

		public static int frameCount => s_FrameCount;

		/// <summary>
		/// Advances only by the dt passed to each frame, unlike Unity, which reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup => s_Realtime;


		internal static void Reset()
		{
			s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_Realtime = s_FixedTime = s_FixedUnscaledTime = s_LevelLoadTime = s_SmoothDeltaTime = 0f;
			s_FrameCount = 0;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			s_MaximumDeltaTime = 0.3333333f;
			s_InFixedStep = false;
		}

		/// <summary>Starts a new frame of dt real seconds.</summary>
		internal static void BeginFrame(float dt)
		{
			if (dt < 0f) dt = 0f;
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			s_Realtime += dt;
			float scaled = (dt > s_MaximumDeltaTime ? s_MaximumDeltaTime : dt) * s_TimeScale;
			s_DeltaTime = scaled;
			s_Time += scaled;
			s_SmoothDeltaTime = s_FrameCount == 1 ? scaled : s_SmoothDeltaTime + (scaled - s_SmoothDeltaTime) * 0.2f;
		}
	}
}
