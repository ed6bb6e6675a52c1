/*
 * Produces a moving-window population standard deviation, where sweeps is the second argument.
 * Output element i is the standard deviation of input elements from max(0, i - sweeps + 1) through
 * i, paired with the independent value at i. Evaluate recomputes the window sum and squared
 * deviations from scratch at every index. It returns a new variable holding a double dependent
 * array and a long independent array.
 */
using Keysight.BenchVue.DataManagerShared;
using System;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of standardDeviationOfNSweeps function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class standardDeviationOfNSweeps : Function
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

        public override bool CanCalculateIncrementally
        {
            get
            {
                return false;
            }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            var dependent = p[0];
            var independent = indep[0];
            var sweepsarg = p[1];

            // The window size must be a single value; only its first element is read.
            if (sweepsarg.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "NumberOfSweeps has to be an integer");
            }

            long sweeps = sweepsarg.GetItemAsLong(0);

            if (dependent.NumElements == 0 || independent.NumElements == 0) return null;

            if (dependent.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Dependent Data and Independent Data should have same number of elements");
            }

            if (dependent.TypeOfOneElement == typeof(double) || dependent.TypeOfOneElement == typeof(float) || dependent.TypeOfOneElement == typeof(int) || dependent.TypeOfOneElement == typeof(long))
            {
                var newDependent = SpoolableArrayFactory<double>.CreateWithCapacity(dependent.NumElements);
                var newIndependent = SpoolableArrayFactory<long>.CreateWithCapacity(independent.NumElements);
                // The first output is fixed at 0, whatever the window size.
                newDependent[0] = 0;
                newIndependent[0] = independent.GetItemAsLong(0);
                for (long iteratorI = 1; iteratorI < dependent.NumElements; ++iteratorI)
                {
                    // Both totals restart at zero on every index, because each window has its own
                    // mean.
                    double dependentSum = 0.0;
                    double Summation = 0.0;
                    // The window start is clamped at 0, so early windows are shorter. With sweeps
                    // 3, index 1 starts at 0 with count 2, and index 5 starts at 3 with count 3.
                    // With sweeps of 0 the start passes iteratorI and count is 0, so both loops
                    // are skipped and 0 / 0 makes the output NaN.
                    long StartIndex = iteratorI - sweeps + 1 < 0 ? 0 : iteratorI - sweeps + 1;
                    long count = iteratorI - StartIndex + 1;
                    for (long iteratorJ = StartIndex; iteratorJ <= iteratorI; iteratorJ++)
                    {
                        dependentSum += dependent.GetItemAsDouble(iteratorJ);

                    }
                    for (long iteratorJ = StartIndex; iteratorJ <= iteratorI; iteratorJ++)
                    {
                        Summation += SquareofDifferenceFromTheMean(dependentSum / count, dependent.GetItemAsDouble(iteratorJ));

                    }
                    // Dividing by count gives the population form. Inputs 1, 3, 5 with sweeps 2
                    // give outputs 0, 1 and 1.
                    Summation /= count;
                    double sd = Math.Sqrt(Summation);

                    newDependent[iteratorI] = sd;
                    newIndependent[iteratorI] = independent.GetItemAsLong(iteratorI);


                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem(newDependent), BVDataItem.CreateDataItem(newIndependent)));
            }

            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the averageOfAllSweeps() function.");
        }



        /// <summary>
        /// Gives the square of difference of value from the mean
        /// </summary>
        /// <param name="mean">the mean of the entire dataset</param>
        /// <param name="value">a single element from the array</param>
        /// <returns>Square of difference from the mean</returns>
        private double SquareofDifferenceFromTheMean(double mean, double value)
        {
            return Math.Pow(mean - value, 2);
        }
    }
}// End of  StandardDeviationOfNSweeps
