using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.GamePlay;
using UnityEngine;

namespace Assets.Scripts.Tools
{
    /// <summary>
    /// Logging, text and checksum helpers shared by the game code. Log is also a string extension,
    /// so "text".Log() works wherever this namespace is imported.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Turns on the on-screen log that ImmortalManager draws from DebugLogString.
        /// </summary>
        public static bool _useScreenLogs = false;

        /// <summary>
        /// Every LogOnScreen line, one per line, whether or not the on-screen log is shown.
        /// </summary>
        public static StringBuilder DebugLogString = new StringBuilder();

        public static void Log(this string message)
        {
            Debug.Log(message);
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        /// <summary>
        /// Logs the line and keeps it for the on-screen log.
        /// </summary>
        public static void LogOnScreen(string message)
        {
            DebugLogString.AppendLine(message);
            Debug.Log(message);
        }

        /// <summary>
        /// A new, unique guest login in e-mail form, registered once and then kept in PlayerPrefs.
        /// </summary>
        public static string GenerateLogin()
        {
            return "guest_" + Guid.NewGuid().ToString("N") + "@guest.example";
        }

        /// <summary>
        /// A new random password of 32 hex digits for a guest account.
        /// </summary>
        public static string GeneratePass()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes of the text; null counts as empty text. The server
        /// lists the MD5 of the pack file bytes, so both agree for a pack read as UTF-8.
        /// </summary>
        public static string Md5Sum(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }

        /// <summary>
        /// The text of the TextAsset at Resources/name (no extension); null, with an error logged,
        /// when there is none.
        /// </summary>
        public static string ReadFileFromResources(string name)
        {
            TextAsset asset = Resources.Load(name) as TextAsset;
            if (asset == null)
            {
                LogError("Resource not found: " + name);
                return null;
            }
            return asset.text;
        }

        /// <summary>
        /// Repairs text whose UTF-8 bytes were read one byte per character (e.g. "Ã©" becomes "é").
        /// Text that is not such a byte string is returned unchanged, so proper text, ASCII included,
        /// passes through as it is.
        /// </summary>
        public static string DecodeFromUtf8(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            byte[] bytes = new byte[text.Length];
            bool hasHighByte = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 0xFF)
                {
                    return text;
                }
                bytes[i] = (byte)text[i];
                hasHighByte |= text[i] > 0x7F;
            }
            if (!hasHighByte)
            {
                return text;
            }

            try
            {
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (ArgumentException)
            {
                return text;
            }
        }

        /// <summary>
        /// Decodes HTML entities (&amp;eacute;, &amp;#233;, &amp;amp; ...) into their characters.
        /// </summary>
        public static string HTMLToUtf(string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// A time in milliseconds in the game's time format (GameGlobals.TimeToString): under a
        /// minute seconds and hundredths, e.g. 9" 45, else minutes and seconds, e.g. 1' 23".
        /// </summary>
        public static string StringToHarryTime(int milliseconds)
        {
            return GameGlobals.TimeToString(milliseconds / 1000f);
        }
    }
}
