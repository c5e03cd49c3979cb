/*
 * Starts an unload of unused assets and reports whether the latest such operation is still
 * running.
 */
using UnityEngine;

internal static class ResourceUtils
{
	private static AsyncOperation UnloadOperation;

	internal static bool IsUnloading
	{
		get { return UnloadOperation != null && !UnloadOperation.isDone; }
	}

	internal static void UnloadUnusedAssets()
	{		
		UnloadOperation = Resources.UnloadUnusedAssets();
	}
}
