using System;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;

namespace Utility
{
    /// <summary>
    /// This is a simple cache for storing simple Key Vaule Pair.
    /// Strings are encrypted and saved to PlayerPref under a hash of the Key.
    /// Strings left in a file under the cache location are moved to PlayerPref once read, and the
    /// file is deleted.
    /// </summary>
    public static class StringCache
    {
        /// <summary>
        /// Saves the string.
        /// </summary>
        /// <returns><c>true</c>, if string was saved, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="stringToSave">String to save.</param>
        public static bool Save(string fileName, string stringToSave)
        {

            try { 
                // The key is the MD5 of the name, so the raw name never reaches PlayerPrefs; the
                // value is AES-encrypted, then Base64-encoded so it can be stored as a string.
                PlayerPrefs.SetString(StringExtension.ToMD5(fileName), Base64.Encode(AES.Encrypt(stringToSave, Config.SUPERFUN_KEY)));
                PlayerPrefs.Save();
                return true;
            } catch {
                // Any failure in hashing, encryption or PlayerPrefs is reported as false instead
                // of being thrown.
                return false;
            }
        }

		/// <summary>
		/// Loads the string referenced by key.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="fileName">File name.</param>
		public static string Load(string fileName)
        {
            // A null or empty name returns null before hashing, so ToMD5 never sees null here.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var loadLocation = Path.Combine(Path.Combine(Application.temporaryCachePath, RootPath), StringExtension.ToMD5(fileName));
            try
            {
                // A file left under the cache path takes priority. It is read, decrypted, copied
                // into PlayerPrefs and then deleted, so later loads come from PlayerPrefs.
                string value = AES.Decrypt(Base64.Decode(File.ReadAllText(loadLocation)), Config.SUPERFUN_KEY);
                Save(fileName, value);
                File.Delete(loadLocation);
                return value;
            } catch {
                // Reaching here means the file was missing or unreadable. PlayerPrefs is tried
                // next; a missing key or a decryption failure gives null.
                try
                {
                    if (PlayerPrefs.HasKey(StringExtension.ToMD5(fileName)))
                    {
                        return AES.Decrypt(Base64.Decode(PlayerPrefs.GetString(StringExtension.ToMD5(fileName))), Config.SUPERFUN_KEY);
                    }
                }
                catch (Exception e) {
                    }
                return null;
            }
        }

        /// <summary>
        /// Deletes the key without returning the corresponding string.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void Delete(string fileName)
        {
            // The file and the PlayerPrefs entry are removed in separate try blocks, so a failure
            // on one does not stop removal of the other.
            var orignalPath = Path.Combine(Path.Combine(Application.temporaryCachePath, RootPath), StringExtension.ToMD5(fileName));

            try
            {
                File.Delete(orignalPath);
            }
            catch { 
            }
            try
            {
                PlayerPrefs.DeleteKey(StringExtension.ToMD5(fileName));
            }
            catch { 
                }
        }

		/// <summary>
		/// The Root Path under which all cache String will be saved.
		/// </summary>
		public static string RootPath = string.Empty;
	}
}
