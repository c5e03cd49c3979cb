/*
 * Formats a string's UTF-8 bytes as a brace list, so "hi" gives {104, 105}. It also gives the
 * lower-cased MD5 string that AES uses to build its key.
 */
using System.Text;
using MyMD5;

public static class MD5Wrapper
{
	public static string BytesTest(string strTest)
	{
		byte[] bytes = new UTF8Encoding().GetBytes(strTest);
		string text = string.Empty;
		foreach (byte b in bytes)
		{
			if (text.Length > 0)
			{
				text = text + ", " + b;
			}
			else
			{
				text += b;
			}
		}
		return "{" + text + "}";
	}

	public static string Md5Sum(string strToEncrypt)
	{
		return MD5.GetHashString(strToEncrypt).ToLower();
	}
}
