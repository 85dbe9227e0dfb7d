// Stand-in for Unity's UnityEngine.Debug (log to the console; errors also collected in Host.Errors), written from how src/ calls it.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>
		/// Fixed at true here; Unity gives false in a non-development player.
		/// </summary>
		public static bool isDebugBuild => true;

		private static string Text(object message) => message == null ? "Null" : message.ToString();

		private static string Context(Object context) => Object.IsNull(context) ? "" : " [" + context.name + "]";

		public static void Log(object message) => Write(LogType.Log, Text(message));

		public static void LogWarning(object message) => Write(LogType.Warning, Text(message));

		public static void LogError(object message) => Write(LogType.Error, Text(message));

		public static void LogError(object message, Object context) => Write(LogType.Error, Text(message) + Context(context));

		public static void LogException(Exception exception) => LogException(exception, null);

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, (exception == null ? "null exception" : exception.ToString()) + Context(context));
		}

		/// <summary>
		/// Draws nothing here, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void ClearDeveloperConsole()
		{
		}

		/// <summary>
		/// Only logs; Unity pauses play mode in the editor.
		/// </summary>
		public static void Break()
		{
			Write(LogType.Log, "Debug.Break()");
		}

		private static void Write(LogType type, string text)
		{
			switch (type)
			{
				case LogType.Log:
					if (Host.LogToConsole) Console.Out.WriteLine(text);
					break;
				case LogType.Warning:
					if (Host.LogToConsole) Console.Out.WriteLine("Warning: " + text);
					break;
				default:
					string line = (type == LogType.Exception ? "Exception: " : "Error: ") + text;
					lock (Host.Errors) Host.Errors.Add(line);
					Console.Error.WriteLine(line);
					break;
			}
		}
	}
}
