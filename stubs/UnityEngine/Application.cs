// Stand-in for Unity's UnityEngine.Application (paths as settings, platform constants, quit events), written from how src/ calls it.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		PS4 = 25,
		XboxOne = 27,
		Switch = 32
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
		Hungarian = 18
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public static class Application
	{
		private static string s_PersistentDataPath;
		private static string s_DataPath;
		private static string s_StreamingAssetsPath;

		/// <summary>Settable (not in Unity). Default: env GAME_PERSISTENT_PATH, else a folder under the temp directory.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH");
					s_PersistentDataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
				}
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set => s_PersistentDataPath = value;
		}

		/// <summary>Settable (not in Unity). Default: AssetRegistry.DataRoot/Assets.</summary>
		public static string dataPath
		{
			get => s_DataPath ?? Path.Combine(AssetRegistry.DataRoot, "Assets");
			set => s_DataPath = value;
		}

		public static string streamingAssetsPath
		{
			get => s_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets");
			set => s_StreamingAssetsPath = value;
		}

		public static bool isPlaying => true;

		public static bool isEditor => false;

		/// <summary>
		/// Settable here, while Unity's platform is read-only and reports the running platform.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static event Func<bool> wantsToQuit;

		public static event Action quitting;

		/// <summary>True once Quit has gone through (the host's loop should stop).</summary>
		internal static bool s_HasQuit;

		internal static void ResetState()
		{
			wantsToQuit = null;
			quitting = null;
			s_HasQuit = false;
			backgroundLoadingPriority = ThreadPriority.BelowNormal;
			platform = RuntimePlatform.WindowsPlayer;
			systemLanguage = SystemLanguage.English;
		}

		/// <summary>Asks wantsToQuit; if nobody objects, sends OnApplicationQuit and quitting, and saves PlayerPrefs.</summary>
		public static void Quit()
		{
			Func<bool> ask = wantsToQuit;
			if (ask != null)
			{
				foreach (Func<bool> f in ask.GetInvocationList())
				{
					bool ok = true;
					try { ok = f(); }
					catch (Exception e) { Debug.LogException(e); }
					if (!ok) return;
				}
			}
			s_HasQuit = true;
			PlayerLoop.SendApplicationQuit();
			try { quitting?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Only logs the address and opens nothing, unlike Unity.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}
}
