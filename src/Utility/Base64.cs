using System;
using System.Text;

namespace Utility
{
	public static class Base64 {
		// Encode plain text string to base64 string
		public static string Encode(string input)
		{
			// Text is taken as UTF-8, so Decode returns UTF-8 bytes that need matching decoding.
			return Encode (Encoding.UTF8.GetBytes (input));
		}

		// Encode byte[] to base64 string
		public static string Encode(byte[] input) {
			return Convert.ToBase64String (input);
		}

		// Decode base64 string to byte[]
		public static byte[] Decode(string input) {
			// Throws FormatException on input that is not valid base64.
			return Convert.FromBase64String (input);
		}
	}
}
