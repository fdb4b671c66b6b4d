/*
 * Encrypts a string with 256-bit AES in the default CBC mode, producing the IV followed by the
 * ciphertext, and decrypts such bytes back to a string. Before encryption the text is extended
 * with characters whose code equals the added count, which brings its byte length to a multiple of
 * 16. Decryption reads the last character and strips that many. String keys become UTF-8 bytes and
 * must come to exactly 32 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
	public static class AES
	{
		public static byte[] Encrypt(string input, string key)
		{
			return Encrypt (input, Encoding.UTF8.GetBytes (key));
		}

		/// <summary>
		/// Null or empty input returns null rather than an empty array. A key other than 32 bytes
		/// throws ArgumentOutOfRangeException before anything is encrypted.
		/// </summary>
		public static byte[] Encrypt(string input, byte[] key){
			byte[] output = null;
			if (string.IsNullOrEmpty (input)) {
				return output;
			}
			using (var aes = new AesManaged ()) {
				aes.KeySize = 256;
				if (key.Length != aes.KeySize / 8) {
					throw new ArgumentOutOfRangeException ("key length is not suitable");
				}
				aes.Key = key;
				// CBC and ZeroPadding will produce IV appended above
				aes.Padding = PaddingMode.Zeros;

				var encryptor = aes.CreateEncryptor (aes.Key, aes.IV);

				using (var memoryStream = new MemoryStream()) {
					using (var cryptoStream = new CryptoStream (memoryStream, encryptor, CryptoStreamMode.Write)) {
						using (var streamWriter = new StreamWriter (cryptoStream)) {
							var blockSize = aes.BlockSize / 8;

							// Padding
							// See <see href="http://msdn.microsoft.com/en-us/library/system.security.cryptography.paddingmode(v=vs.110).aspx">MSDN PaddingMode Enumeration</see>
							// Only works on CBC and ZeroPadding
							var padding = blockSize - Encoding.UTF8.GetByteCount (input) % blockSize;

							// Example: a 5-byte input gets padding 16 - 5 = 11, so eleven
							// characters of code 11 are appended, giving 16 bytes; a 16-byte input
							// gets a whole extra block of sixteen characters of code 16.
							input = input.PadRight (input.Length + padding, (char)padding);
							streamWriter.Write (input);
							streamWriter.Flush ();

							var buffer = memoryStream.ToArray ();

							// Combine IV and Cipher
							output = new byte[aes.IV.Length + buffer.Length];
							// The IV that AesManaged generated goes in the first 16 bytes so that
							// Decrypt can recover it.
							Buffer.BlockCopy (aes.IV, 0, output, 0, aes.IV.Length);
							Buffer.BlockCopy (buffer, 0, output, aes.IV.Length, buffer.Length);
						}
					}
				}
			}
			return output;
		}

		public static string Decrypt(byte[] input, string key){
			return Decrypt (input, Encoding.UTF8.GetBytes (key));
		}

		/// <summary>
		/// Mirrors Encrypt: the first 16 bytes become the IV and the rest is decrypted. Null or
		/// empty input yields an empty string.
		/// </summary>
		public static string Decrypt(byte[] input, byte[] key) {
			var output = string.Empty;
			if (input == null || input.Length == 0) {
				return output;
			}
			using(var aes = new AesManaged()) {
				aes.KeySize = 256;
				if (key.Length != aes.KeySize / 8) {
					throw new ArgumentOutOfRangeException ("key length is not suitable");
				}

				var iv = new byte[aes.IV.Length];

				Buffer.BlockCopy (input, 0, iv, 0, iv.Length);

				aes.IV = iv;
				aes.Key = key;

				// CBC and ZeroPadding will produce IV appended above
				aes.Padding = PaddingMode.Zeros;

				var decryptor = aes.CreateDecryptor (aes.Key, aes.IV);

				// Get cipher without IV
				var cipher = new byte[input.Length - aes.IV.Length];

				Buffer.BlockCopy (input, aes.IV.Length, cipher, 0, cipher.Length);

				using (var memoryStream = new MemoryStream (cipher)) {
					using (var cryptoStream = new CryptoStream (memoryStream, decryptor, CryptoStreamMode.Read)) {
						using (var streamReader = new StreamReader (cryptoStream)) {
							output = streamReader.ReadToEnd ();
						}
						// Strips the padding characters added by Encrypt, each holding the padding count.
						var padding = output.Length > 0 ? output [output.Length - 1] : 0;
						if (padding > 0 && padding <= aes.BlockSize / 8 && padding <= output.Length) {
							output = output.Substring (0, output.Length - padding);
						}
					}
				}

			}
			return output;

		}
	}
}
