/*
 * Converts between the language enum and culture-name strings through a CultureNameAttribute on
 * each enum field. ToCultureName reads that attribute by reflection, and ToEnumLanguages scans all
 * enum values for an exact name match.
 */
using System;
using System.Reflection;

namespace Keysight.BenchVue.Common.Resources
{
    public static class enumLanguagesExtension
    {
        /// <summary>
        /// Tranform the enum type member to regional culture name. ex eEnglish to "en-US".
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ToCultureName(this enumLanguages val)
        {
            CultureNameAttribute[] attributes =
                (CultureNameAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(CultureNameAttribute), false);

            // An enum member without the attribute maps to an empty string.
            if (attributes.Length == 0)
            {
                return string.Empty;
            }

            return attributes[0].Name;
        }

        public static enumLanguages ToEnumLanguages(this string CultureName)
        {
            foreach (enumLanguages enLang in Enum.GetValues(typeof(enumLanguages)))
            {
                // The comparison is case-sensitive, so "en-us" does not match "en-US".
                if (ToCultureName(enLang).CompareTo(CultureName) == 0)
                {
                    return enLang;
                }
            }

            // Thrown when no member carries the given name; a null name also ends here.
            throw new ArgumentException("Culture name is not specified in enum.");
        }
    }
}
