/*
 * Forwards messages, warnings, errors and exceptions to Unity's Debug log only when
 * Debug.isDebugBuild is true, so the editor and development builds print them and release builds
 * drop them.
 */
using UnityEngine;

public static class Console
{
	public static void Log(object message)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(message);
		}
	}

	public static void LogWarning(object message)
	{
		if (Debug.isDebugBuild)
		{
			Debug.LogWarning(message);
		}
	}

	public static void LogError(object message)
	{
		if (Debug.isDebugBuild)
		{
			Debug.LogError(message);
		}
	}

	public static void LogException(System.Exception exception)
	{
		if (Debug.isDebugBuild)
		{
			Debug.LogException(exception);
		}
	}

	public static void Assert(bool condition)
	{
		if (Debug.isDebugBuild)
		{
		}
	}

	public static void Assert(bool condition, string msg)
	{
		if (Debug.isDebugBuild)
		{
		}
	}
}
