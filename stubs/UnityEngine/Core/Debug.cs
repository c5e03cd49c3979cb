// Stand-in for the engine's Debug: log lines go to the console ("[Log] ...", "[Warning] ...", "[Error] ...", "[Exception] ...").
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly Logger s_logger = new Logger();

		// Release player by default; the start or a test may switch it.
		public static bool isDebugBuild { get; set; }

		public static ILogger logger
		{
			get { return s_logger; }
		}

		static void Write(string kind, object message)
		{
			if (!s_logger.logEnabled)
			{
				return;
			}
			string text = message == null ? "Null" : message.ToString();
			System.Console.Out.WriteLine("[" + kind + "] " + text);
		}

		public static void Log(object message)
		{
			Write("Log", message);
		}

		/// <summary>
		/// Context is ignored here; Unity uses it to link the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write("Log", message);
		}

		public static void LogWarning(object message)
		{
			Write("Warning", message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write("Warning", message);
		}

		public static void LogError(object message)
		{
			Write("Error", message);
		}

		public static void LogError(object message, Object context)
		{
			Write("Error", message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception", exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write("Exception", exception);
		}

		/// <summary>
		/// This and the other Draw methods draw nothing here; Unity draws them in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void Break()
		{
		}
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
	}
}
