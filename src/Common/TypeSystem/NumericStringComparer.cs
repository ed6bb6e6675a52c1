using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A string comparer that is aware of alphabetic and numeric ordering
    /// </summary>
    public class NumericStringComparer
    {
        #region Methods

        /// <summary>
        /// A static compare method that compares two strings using alphabetic ordering unless both strings are numbers
        /// </summary>
        /// <param name="s1">One string to compare</param>
        /// <param name="s2">Another string to compare</param>
        /// <returns>An integer indicating if the instance value should appear before (-1) or after (1) the argument string</returns>
        public static int Compare(string s1, string s2)
        {
            // Null sorts before any string, including the empty string.
            if (s1 == null || s2 == null)
            {
                if (s1 == null && s2 == null)
                    return 0;
                if (s1 == null)
                    return -1;
                else
                    return 1;
            }

            // The empty string sorts before any non-empty string.
            if (s1.Equals(string.Empty) || s2.Equals(string.Empty))
            {
                if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
                    return 0;
                if (s1.Equals(string.Empty))
                    return -1;
                else
                    return 1;
            }

            // Only the first character is checked here. A string starting with a symbol or space
            // sorts before one starting with a letter or digit, so "_b" comes before "a". Two such
            // strings fall through to the loop.
            bool s1isValid = Char.IsLetterOrDigit(s1, 0);
            bool s2isValid = Char.IsLetterOrDigit(s2, 0);
            if (s1isValid && !s2isValid)
                return 1;
            else if (!s1isValid && s2isValid)
                return -1;

            int i1 = 0;
            int i2 = 0;
            int result = 0;

            do
            {
                bool isDigit1 = Char.IsDigit(s1, i1);
                bool isDigit2 = Char.IsDigit(s2, i2);

                // From here on, at each position a digit sorts before a symbol and a symbol before
                // a letter. At position 0 the check above puts symbols first instead.
                if (!isDigit1 && !isDigit2)
                {
                    bool isLetter1 = Char.IsLetter(s1, i1);
                    bool isLetter2 = Char.IsLetter(s2, i2);

                    if ((isLetter1 && isLetter2) || (!isLetter1 && !isLetter2))
                    {
                        if (isLetter1 && isLetter2)
                        {
                            // Letters compare case-insensitively, so "B" and "b" tie. Other
                            // non-digits compare by char code.
                            result = Char.ToLower(s1[i1]).CompareTo(Char.ToLower(s2[i2]));
                        }
                        else
                        {
                            result = s1[i1].CompareTo(s2[i2]);
                        }

                        if (result != 0)
                            return result;
                    }
                    else if (!isLetter1 && isLetter2)
                        return -1;
                    else if (isLetter1 && !isLetter2)
                        return 1;
                }
                else if (isDigit1 && isDigit2)
                {
                    // CompareNum moves i1 and i2 to the last digit of each run, so the increments
                    // below step past the whole number.
                    result = CompareNum(s1, ref i1, s2, ref i2);
                    if (result != 0)
                        return result;
                }
                else if (isDigit1)
                    return -1;
                else if (isDigit2)
                    return 1;

                i1++;
                i2++;

                // The string that runs out first sorts first, so "ab" comes before "abc". Strings
                // differing only in letter case return 0.
                if ((i1 >= s1.Length) && (i2 >= s2.Length))
                    return 0;
                else if (i1 >= s1.Length)
                    return -1;
            }
            while (i2 < s2.Length);

            // s2 ran out while s1 still has characters, so s1 is longer and sorts after.
            return 1;
        }

        /// <summary>
        /// A static comparing method for two strings when both start with digits
        /// </summary>
        /// <param name="s1">One string</param>
        /// <param name="i1">The index where this will begin checking</param>
        /// <param name="s2">Another string</param>
        /// <param name="i2">Another index</param>
        /// <returns>An integer indicating if the instance should appear before (-1) or after (1) the argument</returns>
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            int nzStart1 = i1;
            int nzStart2 = i2;
            int end1 = i1;
            int end2 = i2;

            ScanNumEnd(s1, i1, ref end1, ref nzStart1);
            ScanNumEnd(s2, i2, ref end2, ref nzStart2);
            int start1 = i1;
            i1 = end1 - 1;

            int start2 = i2;
            i2 = end2 - 1;

            int nzLength1 = end1 - nzStart1;
            int nzLength2 = end2 - nzStart2;

            // Leading zeros are excluded, so more significant digits means a larger number: "100"
            // (3 digits) comes after "99" (2). Nothing is parsed, so runs longer than any integer
            // type still compare.
            if (nzLength1 < nzLength2)
                return -1;

            if (nzLength1 > nzLength2)
                return 1;

            int j1 = nzStart1;
            int j2 = nzStart2;

            // With equal lengths the first differing digit decides, so "123" comes before "129".
            while (j1 <= i1)
            {
                int r = s1[j1].CompareTo(s2[j2]);

                if (r != 0)
                    return r;

                j1++;
                j2++;
            }

            //At this point the string is basically the same, however we have to know if it has any leading zeros
            int fullLength1 = (end1 - start1);
            int fullLength2 = (end2 - start2);

            // For the same value, more leading zeros sorts first: "007" before "07" before "7".
            if (fullLength1 == fullLength2)
                return 0;

            if (fullLength1 > fullLength2)
                return -1;

            return 1;
        }

        /// <summary>
        /// Finds the beginning and end of a numeric string
        /// </summary>
        /// <param name="s">The string</param>
        /// <param name="start">The first index the calling method has determined indicates a numeric string</param>
        /// <param name="end">The end of the numeric string</param>
        /// <param name="nzStart">the beginning of a numeric string after ignoring preceding zeros</param>
        private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart)
        {
            // On return, end is one past the last digit and nzStart is the first non-zero digit,
            // or equals end if every digit is zero. For "a007b" from index 1: nzStart 3, end 4.
            nzStart = start;
            end = start;
            bool countZeros = true;

            while (Char.IsDigit(s, end))
            {
                if (countZeros)
                {
                    if (s[end].Equals('0'))
                    {
                        nzStart++;
                    }
                    else
                    {
                        countZeros = false;
                    }
                }

                end++;

                // Stops at the end of the string so Char.IsDigit never reads past it.
                if (end >= s.Length)
                    break;
            }
        }

        #endregion
    }
}
