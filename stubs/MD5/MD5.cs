// Stand-in for the MyMD5 plug-in's MD5 helper: hands on to System.Security.Cryptography.
using System.Text;

namespace MyMD5
{
	public static class MD5
	{
		// MD5 of the string's UTF-8 bytes as 32 hex digits (the caller lowers the case).
		public static string GetHashString(string text)
		{
			byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
