/*
 * Replaces characters that the platform forbids in file names or paths with a character the caller
 * chooses. The replacement is one for one, so the result has the same length as the input. A null
 * input gives null.
 */
using System;
using System.Linq;
using System.Text;

namespace Keysight.BenchVue.Common.Automation
{
    public static class PathSanitizer
    {
        private static readonly char[] invalidFilenameChars;
        private static readonly char[] invalidPathChars;

        /// <summary>
        /// Sorted once, so that Sanitize can test each character with a binary search.
        /// </summary>
        static PathSanitizer()
        {
            invalidFilenameChars = System.IO.Path.GetInvalidFileNameChars();
            invalidPathChars = System.IO.Path.GetInvalidPathChars();
            Array.Sort(invalidFilenameChars);
            Array.Sort(invalidPathChars);
        }

        public static string SanitizeFilename(string input, char errorChar)
        {
            return Sanitize(input, invalidFilenameChars, errorChar);
        }

        public static string SanitizePath(string input, char errorChar)
        {
            return Sanitize(input, invalidPathChars, errorChar);
        }

        /// <summary>
        /// For example, SanitizeFilename("a/b", '_') gives "a_b", while SanitizePath keeps the '/'.
        /// </summary>
        private static string Sanitize(string input, char[] invalidChars, char errorChar)
        {
            if (input == null)
                return null;

            StringBuilder result = new StringBuilder();
            foreach(char c in input)
                if (Array.BinarySearch(invalidChars, c) >= 0)
                    result.Append(errorChar);
                else
                    result.Append(c);
            return result.ToString();
        }
    }
}
