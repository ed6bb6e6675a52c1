/*
 * Computes the arcsine of every numeric element and returns the results as a new double array, in
 * radians when the second argument is 0 and in degrees when it is 1. Evaluate validates that flag
 * first, then returns null for empty data. It also requires the dependent and independent lengths
 * to match and rejects element types outside the listed numeric ones.
 */
using 
System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of sinInverse function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class sinInverse : Function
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

            // The unit flag must be a single value; anything other than 0 or 1 is rejected just
            // below.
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

            // Empty data yields null rather than an empty array.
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
                    // Math.Asin returns a value in -π/2 to π/2 and NaN for inputs outside -1 to 1,
                    // so out-of-range samples become NaN instead of throwing.
                    double sinValue = Math.Asin(dependent.GetItemAsDouble(i));
                    if (argumentAsLong == 0)
                    {
                        newDependent[i] = sinValue;
                    }
                    else
                    {
                        // Radians to degrees: Asin(0.5) is π/6, which times 180/π gives 30, up to
                        // floating-point rounding.
                        newDependent[i] = sinValue * (180 / Math.PI);
                    }
                }
                result = Atomic.CreateFromData(newDependent);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the sinInverse function.");
            }


            return result;
        }
    }
}
