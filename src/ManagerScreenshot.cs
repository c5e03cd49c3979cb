/*
 * Builds signed screenshot URLs for tracks and hands them to a shared texture cache. This
 * component starts that cache with its picture and size limits and advances it every frame.
 */
using System;
using UnityEngine;

public class ManagerScreenshot : MonoBehaviour
{
	public static int m_maxUserPicturesOnScreen = 16;

	public static int m_screenshotWidthPixels = 512;

	public static int m_screenshotHeightPixels = 256;

	/// <summary>
	/// H is the MD5 of id, passcode, track id and a fixed string, concatenated in that order. The
	/// returned texture is whatever RequestTexture yields for the URL.
	/// </summary>
	public static Texture2D GetScreenshotTex2D(int trackId)
	{
		string str = MD5Wrapper.Md5Sum(string.Concat(new object[]
		{
			PlayerProfile.gameData.login.id,
			PlayerProfile.gameData.login.passcode,
			trackId,
			"System.IO"
		}));
		string url = string.Concat(new object[]
		{
			GetMasterServerAddress.m_serverBaseURL,
			"v1.0/gts.php?V=1.0&I=",
			PlayerProfile.gameData.login.id,
			"&P=",
			PlayerProfile.gameData.login.passcode,
			"&T=",
			trackId,
			"&H=",
			str
		});
		Texture2D result = g_ScreenshotsCache.RequestTexture(url);
		return result;
	}

	private void Start()
	{
		// The cache is started with up to 16 pictures at 512 by 256 pixels.
		g_ScreenshotsCache.Start(this, ManagerScreenshot.m_maxUserPicturesOnScreen, ManagerScreenshot.m_screenshotWidthPixels, ManagerScreenshot.m_screenshotHeightPixels);
	}

	private void Update()
	{
		g_ScreenshotsCache.Update(Time.deltaTime);
	}

	private static string RemoveStringTags(string text)
	{
		return text.Replace("&nbsp;", string.Empty);
	}
}
