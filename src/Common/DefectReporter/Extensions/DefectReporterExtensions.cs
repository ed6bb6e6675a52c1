using System.Text;

namespace Keysight.BenchVue.Common.DefectReporter.Extensions
{
    internal static class DefectReporterExtensions
    {
        public static StringBuilder AppendDottedLine(this StringBuilder stringBuilder)
        {
            return stringBuilder.AppendLine("-----------------------------");
        }

        /// <summary>
        /// This will return a new bool based upon the new passed in string.
        /// If the newString is null or empty, it will return the 
        /// passed in current bool value.
        /// </summary>
        /// <param name="configString"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static bool GetBool(this string configString, bool currentValue)
        {
            // Whitespace-only text is not empty, so it falls to the default branch and also keeps
            // currentValue.
            if (string.IsNullOrEmpty(configString))
                return currentValue;

            // Matching ignores case, and only y, true, n and false are recognised, so "yes" or "1"
            // keeps currentValue.
            switch (configString.ToLower())
            {
                case "y":
                case "true":
                    {
                        return true;
                    }
                case "n":
                case "false":
                    {
                        return false;
                    }
                default:
                    return currentValue;
            }
        }

        /// <summary>
        /// This will return a new string based upon the compared passed
        /// in values.  If the newString is null or empty, it will return the 
        /// passed in currentString.
        /// </summary>
        /// <param name="newString"></param>
        /// <param name="currentString"></param>
        /// <returns>string</returns>
        public static string GetString(this string newString, string currentString)
        {
            // if they sent an empty string, then 
            // just return the currentValue
            if (!string.IsNullOrEmpty(newString))
            {
                // Whitespace-only input passes the check and comes back as "", not currentString.
                return newString.Trim();
            }

            return currentString;
        }

        /// <summary>
        /// This is the string extension method IsEmpty
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsEmpty(this string input)
        {
            // Whitespace does not count as empty.
            return string.IsNullOrEmpty(input);
        }

    }
}
