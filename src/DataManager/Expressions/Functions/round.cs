/*
 * Rounds every numeric element of a data item to a requested number of decimal places and returns
 * the results as a new double array. Evaluate checks the digit count before anything else, so a
 * bad count throws even when the data is empty. It then returns null for empty data, requires the
 * dependent and independent lengths to match, and converts each element with GetItemAsDouble
 * before rounding.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of Round function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class round : Function
    {
        /// <summary>
        /// Exactly two arguments: the data to round and the digit count.
        /// </summary>
        protected override int LeastNumParameters
        {
            get { return 2; }
        }

        protected override int MostNumParameters
        {
            get
            {
                return 2;
            }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            var dependent = p[0];
            var independent = indep[0];
            var roundingDigits = p[1];
            Atomic result = null;

            // The digit count must be a single value; only its first element is read below.
            if (roundingDigits.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.UnrecognizedToken, "In the function, roundingdigits cannot be an array");
            }

            if (roundingDigits.TypeOfOneElement != typeof(int) && roundingDigits.TypeOfOneElement != typeof(long))
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.UnrecognizedToken, "In the function, Count can only be an int or a long");

            }

            int roundingDigitsInt = roundingDigits.GetItemAsInt(0);

            // Empty data gives null, not an empty array.
            if (dependent.NumElements == 0 || independent.NumElements == 0) return null;

            if (dependent.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Dependent Data and Independent Data should have same number of elements");
            }

            if (dependent.TypeOfOneElement == typeof(float) || dependent.TypeOfOneElement == typeof(long) || dependent.TypeOfOneElement == typeof(double) || dependent.TypeOfOneElement == typeof(int) || dependent.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                var newDependent = SpoolableArrayFactory<double>.CreateWithCapacity(dependent.NumElements);

                for (long i = 0; i < dependent.NumElements; i++)
                {
                    // Math.Round rounds midpoints to even by default, so Math.Round(2.5, 0) gives
                    // 2 and Math.Round(3.5, 0) gives 4. It throws ArgumentOutOfRangeException when
                    // the digit count is outside 0 to 15.
                    newDependent[i] = Math.Round(dependent.GetItemAsDouble(i), roundingDigitsInt);
                }
                // The independent values are only checked for length; the result is built from the
                // rounded dependent values alone.
                result = Atomic.CreateFromData(newDependent);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the round() function.");
            }
            return result;
        }
    }
}
