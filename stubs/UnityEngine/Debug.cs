// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	// Writes to the console; safe to call from worker threads.
	public static class Debug
	{
		static readonly object gate = new object();

		// Not part of Unity: tests may hook this to see every message. Kept by EngineLoop.Reset.
		public static Action<LogType, string> onLog;

		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
			{
				if (type == LogType.Log)
					Console.Out.WriteLine(text);
				else
					Console.Error.WriteLine(type + ": " + text);
				Action<LogType, string> hook = onLog;
				if (hook != null)
					hook(type, text);
			}
		}
	}
}
