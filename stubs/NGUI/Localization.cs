// Stand-in for NGUI's Localization: no text tables ship, so Get answers the key; the language is kept.
public static class Localization
{
	static string mLanguage = "English";

	public static string language
	{
		get { return mLanguage; }
		set
		{
			if (!string.IsNullOrEmpty(value)) mLanguage = value;
		}
	}

	public static string Get(string key)
	{
		return Get(key, true);
	}

	public static string Get(string key, bool warnIfMissing)
	{
		return key;
	}

	public static bool Exists(string key)
	{
		return false;
	}
}
