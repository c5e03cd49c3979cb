/// <summary>
/// Holds game-wide constants: game identity, tile geometry, UI layers, scene numbers, level counts,
/// language tables and store product ids, plus helpers that build product ids.
/// </summary>
public static class g_Globals
{
	public enum ProductName
	{
		tokens1 = 0,
		tokens2 = 1,
		tokens3 = 2,
		tokens4 = 3,
		tokens5 = 4,
		tokens6 = 5
	}

	public const string m_gamePlatform = "Android";

	public const string m_gameVersion = "1.0";

	public const string m_gameName = "Starlit On Wheels";

	public const string m_gameBundleId = "com.dratalor.starlit.onwheels";

	public const string m_gameAppleId = "YOUR_APPLE_APP_ID";

	public const string m_gameHotSite = "http://www.game-site.example";

	public static bool IsPlaying;

	public const float TILE_SIZE = 5f;

	/// <summary>
	/// Derived from TILE_SIZE 5: half is 2.5 and the factor 1/5 is 0.2.
	/// </summary>
	public const float TILE_SIZE_HALF = 2.5f;

	public const float TILE_SIZE_PAD = 4.8f;

	public const float TILE_SIZE_ERROR = 5.01f;

	public const float TILE_SIZE_FACTOR = 0.2f;

	public const float TILE_DETAILED_DIV = 8f;

	public const int TILE_DETAILED_DIV_INT = 8;

	public const float TILE_DETAILED_FACTOR = 0.125f;

	/// <summary>
	/// A tile split into 8 detailed cells gives cells of 5 / 8 = 0.625, and TILE_DETAILED_RAY is
	/// half that, 0.3125.
	/// </summary>
	public const float TILE_DETAILED_DIAM = 0.625f;

	public const float TILE_DETAILED_RAY = 0.3125f;

	/// <summary>
	/// Equals TILE_SIZE_HALF minus TILE_DETAILED_RAY: 2.5 - 0.3125 = 2.1875.
	/// </summary>
	public const float TILE_DETAILED_IN_TILE_OFFSET = 2.1875f;

	public const int m_layerUI = 5;

	public const int m_layerUIFront = 17;

	public const int RACE_FPS = 50;

	public const int MAX_LAP_NUMBER = 3;

	public const int m_scenePreload = 0;

	public const int m_sceneBoot = 1;

	public const int m_sceneMainMenu = 2;

	public const int m_sceneGamePlay = 3;

	public const int m_totalWorlds = 8;

	public const int m_totalLevelsPerWorld = 16;

	/// <summary>
	/// 8 worlds times 16 levels per world gives 128.
	/// </summary>
	public const int m_totalLevels = 128;

	public const int m_totalTracksPageHUD = 14;

	public const int m_totalTracksPageStory = 128;

	public const int m_languagesCount = 2;

	/// <summary>
	/// Each read builds a new Vector3 from the in-tile offset on x and z, with 0 on y.
	/// </summary>
	public static UnityEngine.Vector3 TILE_DETAILED_OFF_3 => new UnityEngine.Vector3(2.1875f, 0f, 2.1875f);

	/// <summary>
	/// Puts TILE_DETAILED_RAY on all three axes.
	/// </summary>
	public static UnityEngine.Vector3 TILE_DETAILED_OFF => new UnityEngine.Vector3(0.3125f, 0.3125f, 0.3125f);

	public static char[] m_languageNumberSep = new char[16]
	{
		',',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.',
		'.'
	};

	public static string[] m_availableLanguages = new string[16]
	{
		"English",
		"Portuguese",
		"Spanish",
		"German",
		"French",
		"Italian",
		"Russian",
		"Korean",
		"ChineseSimplified",
		"Japanese",
		"Dutch",
		"Polish",
		"Swedish",
		"Turkish",
		"Arabic",
		"Indonesian"
	};

	public const string m_storeId = "G";

	public const string m_billingVersion = "v1";

	public const string m_billingBaseURL = "com.dratalor.starlit.onwheels.v1";

	public static string GetProductId(string pn)
	{
		// Appends the name to a prefix equal to m_billingBaseURL plus a dot, so "tokens1" gives
		// that prefix followed by "tokens1".
		return "com.dratalor.starlit.onwheels.v1." + pn;
	}

	public static string GetProductId(ProductName pn)
	{
		// An enum's ToString gives the member name, so ProductName.tokens3 yields the id ending in
		// "tokens3".
		return GetProductId(pn.ToString());
	}
}
