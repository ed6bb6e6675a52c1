/*
 * Turns doubles into text with an engineering prefix and a unit, and parses such text back. The
 * three public formatters differ only in how they choose the power of ten and the digit limit.
 * Each of them hands these to the private Format step, which applies special values, rounding,
 * trailing-zero trimming and the suffix. Prefix letters and their exponents come from one string,
 * in which each character is three decades above the one before it and a space means no prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Formats numbers with engineering prefixes (k, m, µ, ...) and units, and reads them back.
    /// </summary>
    public static class FormatUtilities
    {
        /// <summary>
        /// Index i stands for 10^(-15 + 3i): f is -15, m (index 4) is -3, the space (index 5) is 0,
        /// and T (index 9) is 12.
        /// </summary>
        private const string Prefixes = "fpnµm kMGT";
        private const int LowestExponent = -15;

        /// <summary>
        /// precision counts significant digits, or decimal places when precisionIsDecimalPlaces.
        /// A value matching one of specialValues shows that value's text instead.
        /// </summary>
        public static string FormatNumber(double value, int precision, bool showDecimalTrailingZeros, string units, bool showPrefix, bool spaceBetweenValueAndUnit, bool precisionIsDecimalPlaces = false, List<MeasurmentSpecialValueDouble> specialValues = null)
        {
            // With no prefix wanted, the exponent is 0, so the value is formatted unscaled.
            int exponent = showPrefix ? PrefixExponent(value) : 0;
            return Format(value, exponent, int.MaxValue, precision, precisionIsDecimalPlaces, showDecimalTrailingZeros, units, spaceBetweenValueAndUnit, specialValues);
        }

        /// <summary>
        /// As FormatNumber with significant digits, showing at most maxDigits digits.
        /// </summary>
        public static string FormatNumberMaxDigits(double value, int maxDigits, int precision, bool showDecimalTrailingZeros, string units, bool showPrefix, bool spaceBetweenValueAndUnit, List<MeasurmentSpecialValueDouble> specialValues)
        {
            // The digit limit is the only difference from FormatNumber.
            int exponent = showPrefix ? PrefixExponent(value) : 0;
            return Format(value, exponent, maxDigits, precision, false, showDecimalTrailingZeros, units, spaceBetweenValueAndUnit, specialValues);
        }

        /// <summary>
        /// As FormatNumberMaxDigits, scaled to the given prefix ("m", "k", "" ...) whatever the value.
        /// </summary>
        public static string FormatNumberForcedPrefix(double value, string forcedPrefix, int maxDigits, int precision, bool showDecimalTrailingZeros, string units, bool showPrefix, bool spaceBetweenValueAndUnit, List<MeasurmentSpecialValueDouble> specialValues)
        {
            // The exponent comes from the prefix, not from the value.
            int exponent = ExponentOfPrefix(forcedPrefix);
            return Format(value, exponent, maxDigits, precision, false, showDecimalTrailingZeros, units, spaceBetweenValueAndUnit, specialValues);
        }

        /// <summary>
        /// Reads a number written by FormatNumber ("1.5 mV", "-2k", "3e-3"); text after the
        /// prefix is the unit and is ignored. Throws FormatException when no number leads the text.
        /// </summary>
        public static double DeformatNumber(string text)
        {
            // Null is read as empty text, which makes the Parse below throw FormatException.
            string s = (text ?? string.Empty).Trim();
            int end = 0;
            // Scans the longest leading run of signs, dots and digits. An e or E counts only when
            // a digit or a sign follows it, so in "2e" the e is left for the suffix.
            while (end < s.Length && ("+-.".IndexOf(s[end]) >= 0 || char.IsDigit(s[end])
                || ((s[end] == 'e' || s[end] == 'E') && end + 1 < s.Length && (char.IsDigit(s[end + 1]) || s[end + 1] == '-' || s[end + 1] == '+'))))
            {
                end++;
            }
            // A run such as "1.2.3" or a lone "-" also reaches Parse and throws FormatException.
            double number = double.Parse(s.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture);
            string rest = s.Substring(end).TrimStart();
            // The rest was trimmed, so its first character is the first letter after the number. A
            // typed u is read as µ. Example: "1.5 mV" leaves "mV", where m is at index 4.
            int index = rest.Length == 0 ? -1 : Prefixes.IndexOf(rest[0] == 'u' ? 'µ' : rest[0]);
            if (index >= 0 && rest[0] != ' ')
            {
                // m at index 4 scales by 10^(-15 + 12) = 10^-3, so "1.5 mV" gives 0.0015. Any unit
                // whose first letter is in the prefix string is read as a prefix the same way.
                number *= Math.Pow(10, LowestExponent + 3 * index);
            }
            return number;
        }

        private static int PrefixExponent(double value)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return 0;
            }
            // Rounds the exponent down to a multiple of 3. Example: 0.0015 has log10 -2.82;
            // dividing by 3 and flooring gives -1, so the exponent is -3 (m). For 1500 it is 3
            // (k).
            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
            // Clamps the exponent to the string's range, -15 to 12, so 1e-18 is shown with f and
            // 1e15 with T.
            return Math.Max(LowestExponent, Math.Min(LowestExponent + 3 * (Prefixes.Length - 1), exponent));
        }

        private static int ExponentOfPrefix(string prefix)
        {
            // An empty prefix maps to the space, exponent 0. Only the first character counts, so
            // "ms" acts as m. An unknown letter also gives 0.
            int index = string.IsNullOrEmpty(prefix) ? Prefixes.IndexOf(' ') : Prefixes.IndexOf(prefix == "u" ? 'µ' : prefix[0]);
            return index < 0 ? 0 : LowestExponent + 3 * index;
        }

        private static string Format(double value, int exponent, int maxDigits, int precision, bool precisionIsDecimalPlaces, bool showDecimalTrailingZeros, string units, bool spaceBetweenValueAndUnit, List<MeasurmentSpecialValueDouble> specialValues)
        {
            // The special values are checked in list order, and the first match wins, before any
            // number check.
            if (specialValues != null)
            {
                foreach (MeasurmentSpecialValueDouble specialValue in specialValues)
                {
                    if (specialValue.EvaluateCondition(value))
                    {
                        return specialValue.DisplayText;
                    }
                }
            }
            // NaN and infinities are returned bare, without a prefix or unit.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            double scaled = value / Math.Pow(10, exponent);
            // Values below 1 after scaling still count as one integer digit, because of Math.Max.
            int integerDigits = scaled == 0 ? 1 : Math.Max(1, (int)Math.Floor(Math.Log10(Math.Abs(scaled))) + 1);
            int decimals = precisionIsDecimalPlaces ? precision : precision - integerDigits;
            // Example: 0.0015 at exponent -3 with 3 significant digits scales to 1.5, has 1
            // integer digit and gets 2 decimals, giving "1.50". The clamp keeps the F format
            // between 0 and 15 decimals. maxDigits of int.MaxValue sets no limit.
            decimals = Math.Max(0, Math.Min(15, Math.Min(decimals, maxDigits - integerDigits)));
            string number = scaled.ToString("F" + decimals, CultureInfo.InvariantCulture);
            string separator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            // Zeros are trimmed only when a decimal point is present, so "100" keeps its zeros
            // while "1.50" becomes "1.5".
            if (!showDecimalTrailingZeros && number.Contains(separator))
            {
                number = number.TrimEnd('0');
                if (number.EndsWith(separator))
                {
                    number = number.Substring(0, number.Length - separator.Length);
                }
            }

            // Trimming turns the space prefix into "", so values without a prefix get only the
            // unit. Example: "1.5" with "V" at exponent -3 becomes "1.5 mV".
            string prefix = Prefixes[(exponent - LowestExponent) / 3].ToString().Trim();
            string suffix = prefix + (units ?? string.Empty).Trim();
            if (suffix.Length == 0)
            {
                return number;
            }
            return number + (spaceBetweenValueAndUnit ? " " : string.Empty) + suffix;
        }
    }
}
