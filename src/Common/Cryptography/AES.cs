/*
 * Turns strings or bytes into AES ciphertext and back, optionally GZip-compressing the data first.
 * On the way in, Encrypt and EncryptBytes zip the data if asked, and EncryptToBytes writes a fresh
 * IV followed by the CBC ciphertext. It keys the cipher with the ASCII bytes of the password's
 * lower-cased MD5 string. On the way out, the byte Decrypt reads that IV back and decrypts the
 * rest, and its wrappers unzip if asked and turn any exception into null. Both sides must use the
 * same password and compress flag.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Unity.IO.Compression;

namespace Common.Cryptography
{
	public static class AES
	{
		/// <summary>
		/// Copies in 2048-byte chunks until Read returns 0 and returns the total, so 5000 bytes go
		/// as 2048, 2048 and 904 and the result is 5000.
		/// </summary>
		public static long CopyTo(this Stream source, Stream destination)
		{
			byte[] array = new byte[2048];
			int count;
			long num = 0L;
			while ((count = source.Read(array, 0, array.Length)) > 0)
			{
				destination.Write(array, 0, count);
				num += count;
			}
			return num;
		}

		public static byte[] Zip(string str, int compressionLevel)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (GZipStream destination = new GZipStream(memoryStream2, CompressionMode.Compress, compressionLevel))
					{
						CopyTo(memoryStream, destination);
					}
					// The GZipStream is disposed before this line so it writes its last compressed
					// block and footer; reading the buffer earlier would give truncated data.
					return memoryStream2.ToArray();
				}
			}
		}

		public static string Unzip(byte[] bytes)
		{
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (GZipStream source = new GZipStream(memoryStream, CompressionMode.Decompress, 3))
					{
						CopyTo(source, memoryStream2);
					}
					return Encoding.UTF8.GetString(memoryStream2.ToArray());
				}
			}
		}

		public static byte[] ZipBytes(byte[] bytes, int compressionLevel)
		{
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (GZipStream destination = new GZipStream(memoryStream2, CompressionMode.Compress, compressionLevel))
					{
						CopyTo(memoryStream, destination);
					}
					return memoryStream2.ToArray();
				}
			}
		}

		public static byte[] UnzipBytes(byte[] bytes)
		{
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (GZipStream source = new GZipStream(memoryStream, CompressionMode.Decompress, 3))
					{
						CopyTo(source, memoryStream2);
					}
					return memoryStream2.ToArray();
				}
			}
		}

		public static string Encrypt(string plainText, string password, bool compress, int compressionLevel = 3)
		{
			return System.Convert.ToBase64String(EncryptToBytes(compress ? Zip(plainText, compressionLevel) : System.Text.Encoding.UTF8.GetBytes(plainText), password));
		}

		public static byte[] EncryptBytes(byte[] bytes, string password, bool compress, int compressionLevel = 3)
		{
			return EncryptToBytes(compress ? ZipBytes(bytes, compressionLevel) : bytes, password);
		}

		public static byte[] EncryptToBytes(byte[] plainTextBytes, string password)
		{
			password = MD5Wrapper.Md5Sum(password);
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				// A new random IV on each call makes the same text and password encrypt
				// differently each time.
				rijndaelManaged.GenerateIV();
				byte[] iV = rijndaelManaged.IV;
				rijndaelManaged.Mode = CipherMode.CBC;
				rijndaelManaged.Padding = PaddingMode.PKCS7;
				rijndaelManaged.KeySize = 128;
				rijndaelManaged.BlockSize = 128;
				using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes(password), iV))
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
						{
							using (BinaryWriter binaryWriter = new BinaryWriter(stream))
							{
								// The IV goes straight into memoryStream, past the cipher, so the
								// output is the plain IV followed by the ciphertext, the layout
								// Decrypt expects.
								memoryStream.Write(iV, 0, iV.Length);
								memoryStream.Flush();
								// BinaryWriter writes a byte array raw, with no length prefix.
								binaryWriter.Write(plainTextBytes);
								binaryWriter.Flush();
								// FlushFinalBlock adds the PKCS7 padding, so 5 input bytes become
								// one 16-byte block and the result is 32 bytes with the IV.
								stream.FlushFinalBlock();
							}
						}
						return memoryStream.ToArray();
					}
				}
			}
		}

		public static string Decrypt(string cipherText, string password, bool compress)
		{
			try
			{
				// Spaces are turned back into '+' before Base64 decoding, so a '+' that arrived as
				// a space still decodes.
				byte[] array = Decrypt(System.Convert.FromBase64String(cipherText.Replace(' ', '+').Trim()), password);
				string result = ((array == null) ? string.Empty : ((!compress) ? System.Text.Encoding.UTF8.GetString(array) : Unzip(array)));
				return result.TrimEnd(default(char));
			}
			catch (System.Exception)
			{
				// A failure such as bad Base64, a wrong password or broken gzip data gives null
				// instead of an exception.
				return null;
			}
		}

		public static byte[] DecryptBytes(byte[] cipherBytes, string password, bool compress)
		{
			try
			{
				byte[] array = Decrypt(cipherBytes, password);
				return (array != null) ? (compress ? UnzipBytes(array) : array) : null;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		public static byte[] Decrypt(byte[] cipherTextBytes, string password)
		{
			password = MD5Wrapper.Md5Sum(password);
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				rijndaelManaged.Mode = CipherMode.CBC;
				rijndaelManaged.Padding = PaddingMode.PKCS7;
				rijndaelManaged.KeySize = 128;
				rijndaelManaged.BlockSize = 128;
				// The IV is generated only to learn its length, 16 bytes for a 128-bit block; the
				// real IV is read from the input.
				rijndaelManaged.GenerateIV();
				int num = rijndaelManaged.IV.Length;
				// Input no longer than the IV carries no ciphertext and gives null.
				if (cipherTextBytes.Length <= num)
				{
					return null;
				}
				using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
				{
					byte[] array = new byte[num];
					// Reading the IV moves memoryStream forward, so the CryptoStream starts at the
					// first cipher byte.
					memoryStream.Read(array, 0, num);
					rijndaelManaged.IV = array;
					using (ICryptoTransform transform = rijndaelManaged.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(password), array))
					{
						using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
						{
							using (MemoryStream memoryStream2 = new MemoryStream())
							{
								using (BinaryReader binaryReader = new BinaryReader(stream))
								{
									byte[] array2 = new byte[2048];
									int num2;
									// A wrong password or damaged data usually fails the padding
									// check here and throws; this overload lets the exception
									// through, and the string and byte wrappers catch it.
									while ((num2 = binaryReader.Read(array2, 0, array2.Length)) != 0)
									{
										memoryStream2.Write(array2, 0, num2);
									}
									return memoryStream2.ToArray();
								}
							}
						}
					}
				}
			}
		}
	}
}
