/*
 * Computes the tangent of every numeric element and returns the results as a new double array. The
 * inputs are treated as radians when the second argument is 0 and as degrees when it is 1.
 * Evaluate validates that flag first, then returns null for empty data, requires the dependent and
 * independent lengths to match, and rejects element types outside the listed numeric ones.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of tan function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class tan : Function
    {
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
            var argument = p[1];

            // The unit flag must be a single value, and only 0 or 1 passes the next check.
            if (argument.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "degreeOrRadian has to be an integer");
            }

            var argumentAsLong = argument.GetItemAsLong(0);

            if (argumentAsLong < 0 || argumentAsLong > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "degreeOrRadian can either be 0 or 1 , 0 for radian and 1 for radian");
            }

            Atomic result = null;

            // Empty data gives null rather than an empty array.
            if (dependent.NumElements == 0 || independent.NumElements == 0) return null;

            if (dependent.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Dependent Data and Independent Data should have same number of elements");
            }

            // Integer, float and MinMaxAvgDataPoint elements are all read through GetItemAsDouble,
            // so the output array is double.
            if (dependent.TypeOfOneElement == typeof(float) || dependent.TypeOfOneElement == typeof(long) || dependent.TypeOfOneElement == typeof(double) || dependent.TypeOfOneElement == typeof(int) || dependent.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                var newDependent = SpoolableArrayFactory<double>.CreateWithCapacity(dependent.NumElements);

                for (long i = 0; i < dependent.NumElements; i++)
                {
                    if (argumentAsLong == 0)
                    {
                        newDependent[i] = Math.Tan(dependent.GetItemAsDouble(i));
                    }
                    else
                    {
                        // Degrees are converted to radians first: 45 becomes π/4, whose tangent is
                        // about 1. Because π/2 is not exact in floating point, 90 degrees gives a
                        // very large finite value rather than infinity.
                        double tanValue = dependent.GetItemAsDouble(i) * (Math.PI / 180);
                        newDependent[i] = Math.Tan(tanValue);
                    }
                }
                result = Atomic.CreateFromData(newDependent);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the Tan() function.");
            }


            return result;
        }
    }
}
