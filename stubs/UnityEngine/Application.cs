// Stand-in for UnityEngine.Application and Debug: the data folder the host sets, the log events,
// and log output to standard error.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		/// <summary>The folder the game's data lives in; set by the host.</summary>
		public static string dataPath { get; set; } = Path.Combine(Path.GetTempPath(), "calnetra");
		/// <summary>
		/// Returns dataPath in this stub, whereas Unity's persistent data folder is a separate
		/// location.
		/// </summary>
		public static string persistentDataPath => dataPath;
		public static bool isEditor { get; set; }
		/// <summary>
		/// Always true in this stub; in Unity it is false in the editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static void CancelQuit() { }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		static void Write(object message, LogType type, string stackTrace = "")
		{
			string text = message?.ToString() ?? "Null";
			System.Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.Log(text, stackTrace, type);
		}
		public static void Log(object message) => Write(message, LogType.Log);
		public static void Log(object message, Object context) => Write(message, LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogError(object message, Object context) => Write(message, LogType.Error);
		public static void LogException(Exception exception)
		{
			string stackTrace = exception.StackTrace ?? "";
			Write(exception.GetType().Name + ": " + exception.Message + " " + stackTrace.Split('\n')[0].Trim(), LogType.Exception, stackTrace);
		}
		public static void LogException(Exception exception, Object context) => LogException(exception);
	}
}
