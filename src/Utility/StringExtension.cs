using System;
using UnityEngine;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO;

/// <summary>
/// Extension methods commonly used in Apps
/// </summary>
namespace Utility
{
    /// <summary>
    /// This extension class has some commonly used utility methods for String.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Private SHA1 and MD5 provider objects should not be created everytime. Static fields are used to create them just once.
        /// </summary>
        static MD5 MD5 = MD5.Create();
        /// <summary>
        /// These hash objects are shared static instances and are not locked, so concurrent calls
        /// from several threads are not guarded.
        /// </summary>
        static SHA1 SHA1 = SHA1.Create();

        /// <summary>
        /// This methods returns the MD5 of the input string which is 128 bit long and entire range [0-255] uses small case 'a-f' for alphabets
        /// </summary>
        /// <returns>a smaller variable length value that is an one way ecrypted version of the input string.</returns>
        /// <param name="input">Input string.</param>
        public static string ToMD5(this string input)
        {
            if (MD5 == null)
                MD5 = MD5.Create();
            // Each byte becomes two lowercase hex digits, so the result is always 32 characters
            // long, e.g. byte 10 gives "0a". Null input throws.
            return 
                MD5.ComputeHash(Encoding.UTF8.GetBytes(input))
                .Aggregate(string.Empty, (a, b) => a + b.ToString("x2"));
        }

        /// <summary>
        /// This methods returns the SHA1 of the input string which is 160 bit long and entire range [0-255] uses small case 'a-f' for alphabets
        /// </summary>
        /// <returns>a smaller variable length value that is an one way hashed version of the input string.</returns>
        /// <param name="input">Input string.</param>
        public static string ToSHA1(this string input)
        {
            if (SHA1 == null)
                SHA1 = SHA1.Create();
            // Same scheme as ToMD5, giving 40 lowercase hex characters.
            return
                SHA1.ComputeHash(Encoding.UTF8.GetBytes(input))
                .Aggregate(string.Empty, (a, b) => a + b.ToString("x2"));
        }

        /// <summary>
        /// a camel aware comaparision of strings to check similarity
        /// </summary>
        /// <param name="input">typically a loong camelCaseText</param>
        /// <param name="other">typically a short word, acronym or abbreviaion</param>
        /// <returns>true if it's an equivalant abreviation, even if not exact (starts or ends or CamelCase matches)</returns>
        public static bool SimilarTo(this string input, string other)
        {
            var lowerInput = input.ToLower();
            var lowerOther = other.ToLower();
            if (lowerInput.StartsWith(lowerOther) || lowerInput.EndsWith(lowerOther))
                return true;
            // The initials: the first character and every upper case one after it.
            var camelCase = (input.Where((c, i) => i == 0 || char.IsUpper(c)).Aggregate(string.Empty, (a, b) => a + b)).ToLower();
            return camelCase.StartsWith(lowerOther);
        }

		/// <summary>
		/// This is just a wapper to String.Format so that Object Oriented functions like obj.function() can be called over 
		/// functional methods like function(obj).
		/// </summary>
		/// <returns>Formatted string.</returns>
		/// <param name="input">Input.</param>
		/// <param name="args">Arguments.</param>
		public static string With(this string input, params object[] args)
        {
            return string.Format(input, args);
        }

        /// <summary>
        /// Method to make sure the string passed is alphnumeric only
        /// This is added specially to avoid JWT Exception where character other than alphanumeric can cause exception in JWT.
        /// </summary>
        /// <returns>The alpha numeric.</returns>
        /// <param name="strToCheck">String to check.</param>
        public static bool isAlphaNumeric(this string strToCheck)
        {
            // The pattern uses *, so an empty string counts as alphanumeric and returns true.
            Regex rg = new Regex("^[a-zA-Z0-9]*$");
            return rg.IsMatch(strToCheck);
        }

		/// <summary>
		/// Packa the string into a hex-string of one char for every two chars.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="input">Input.</param>
		public static string Pack(this string input)
        {
            var index = 0;
            // Characters are grouped in pairs, and each pair is parsed as hex to give one char,
            // e.g. "4142" gives "AB". An odd length leaves the last digit alone, e.g. "414" gives
            // "A" then char 4. A non-hex character throws.
            return input
                .ToLookup(c => index++ / 2)
                .Select(g => (char)((Convert.ToInt32(g.Aggregate(string.Empty, (a, b) => a + b), 16) & 0xff)))
                .Aggregate(string.Empty, (a, b) => a + b);
        }

		/// <summary>
		/// A simple wrapper for Path.Combine to avoid any imports.
		/// </summary>
		/// <returns>The combined path.</returns>
		/// <param name="root">Root.</param>
		/// <param name="args">Arguments.</param>
		public static string BuildPath(this string root, params string[] args)
        {
            // Each argument is appended in turn with Path.Combine, and backslashes are then turned
            // into '/'. An absolute argument replaces everything before it.
            return args.Aggregate(root, Path.Combine).Replace("\\", "/");
        }

        /// <summary>
        /// To the hex string.
        /// </summary>
        /// <returns>The hex string.</returns>
        /// <param name="input">Input.</param>
        public static string ToHexString(this byte[] input)
        {
            StringBuilder sb = new StringBuilder(input.Length * 2);

            foreach (byte b in input)
            {
                // The hex digits here are uppercase, unlike the lowercase digits from ToMD5 and
                // ToSHA1.
                sb.AppendFormat("{0:X2}", b);
            }

            return sb.ToString();
        }
    }
}
