// Stand-in for the Google Play expansion-file (OBB) downloader plug-in: not on Android, no expansion file needed.
public static class GooglePlayDownloader
{
	// False: the boot skips the expansion-file check and goes on to the main menu.
	public static bool RunningOnAndroid()
	{
		return false;
	}

	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
	}
}
