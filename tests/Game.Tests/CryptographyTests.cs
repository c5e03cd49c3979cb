/*
 * Checks that AES.Encrypt with compression returns text other than its input, which decrypts back
 * only under the same password, and that ZipBytes at level 9 shrinks repeated bytes while
 * UnzipBytes restores them exactly.
 */
using System.Text;
using Common.Cryptography;
using Xunit;

public class CryptographyTests
{
	[Fact]
	public void EncryptedCompressedStringDecryptsOnlyWithItsPassword()
	{
		string text = "{\"tracks\":[1,2,3],\"name\":\"Player\"}";
		string cipher = AES.Encrypt(text, "secret", true);

		Assert.NotEqual(text, cipher);
		Assert.Equal(text, AES.Decrypt(cipher, "secret", true));
		Assert.NotEqual(text, AES.Decrypt(cipher, "other", true));
	}

	[Fact]
	public void GzipRoundTripShrinksRepeatedData()
	{
		byte[] data = Encoding.UTF8.GetBytes(new string('a', 4000) + "end");
		byte[] zipped = AES.ZipBytes(data, 9);

		Assert.True(zipped.Length < data.Length / 10);
		Assert.Equal(data, AES.UnzipBytes(zipped));
	}
}
