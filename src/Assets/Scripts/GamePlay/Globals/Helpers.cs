/*
 * Formats localized text. LocalizePattern looks up a key, renumbers every {…} placeholder in the
 * text from 0 in order of appearance, and fills them with the arguments through string.Format.
 * LocalizeCustomPattern formats a given pattern without any lookup.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.GamePlay.Globals
{
    public class Helpers
    {
        public Helpers()
        { }

		/// <summary>
		/// Formats the pattern as given, without any localization lookup.
		/// </summary>
		public static string LocalizeCustomPattern(string pattern, params string[] keys)
		{
			return string.Format(pattern, keys);
		}

		public static string LocalizePattern(string key, params object[] args)
        {
            /// Backup conversion for previously crappy implemented, now up to date, variable referencing ... now should be no longer required :)
            string pattern = TransformValue(Localization.Localize(key));

            // Throws FormatException if the text has more placeholders than args supplies.
            return string.Format(pattern, args);
        }

        /// <summary>
        /// Replaces each {…} with {0}, {1}, … in order, whatever is inside. For example, "Hi
        /// {name}, {n} left" becomes "Hi {0}, {1} left". Text without both braces is returned
        /// unchanged.
        /// </summary>
        private static string TransformValue(string value)
        {
            string transformedValue = string.Empty;
            int arg = 0;
            int offset = 0;
            while (true)
            {
                // Both braces are searched from the same offset; scanning stops when either is
                // missing.
                var indexOfLeft = value.IndexOf("{", offset, value.Length - offset);
                var indexOfRight = value.IndexOf("}", offset, value.Length - offset);

                if (indexOfLeft == -1 || indexOfRight == -1)
                    break;

                transformedValue += value.Substring(offset, indexOfLeft - offset);
                transformedValue += "{" + arg++ + "}";

                // Continues after the closing brace, so the placeholder's original contents are
                // dropped.
                offset = indexOfRight + 1;
            }

            transformedValue += value.Substring(offset, value.Length - offset);

            return transformedValue;
        }
    }
}
