/*
 * Produces a running population standard deviation: output element i is the standard deviation of
 * input elements 0 through i, paired with the independent value at i. Evaluate keeps a running sum
 * for the mean, but it re-walks the whole prefix for the squared deviations at each step, so the
 * work grows with the square of the length. The result is a new variable holding a double
 * dependent array and a long independent array.
 */
using Keysight.BenchVue.DataManagerShared;
using System;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of standardDeviationOfAllSweeps function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class standardDeviationOfAllSweeps : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Each output depends on every earlier input, and this function reports that it cannot be
        /// calculated incrementally.
        /// </summary>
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

            if (dependent.NumElements == 0 || independent.NumElements == 0) return null;

            if (dependent.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Dependent Data and Independent Data should have same number of elements");
            }

            if (dependent.TypeOfOneElement == typeof(double) || dependent.TypeOfOneElement == typeof(float) || dependent.TypeOfOneElement == typeof(int) || dependent.TypeOfOneElement == typeof(long))
            {
                var newDependent = SpoolableArrayFactory<double>.CreateWithCapacity(dependent.NumElements);
                var newIndependent = SpoolableArrayFactory<long>.CreateWithCapacity(independent.NumElements);
                // A single sample has zero spread, so the first output is fixed at 0.
                newDependent[0] = 0;
                newIndependent[0] = independent.GetItemAsLong(0);
                // dependentSum is the sum of elements 0 through iteratorI. Each outer pass adds
                // one element, so dependentSum / (iteratorI + 1) is the prefix mean.
                double dependentSum = dependent.GetItemAsDouble(0);
                for (long iteratorI = 1; iteratorI < dependent.NumElements; ++iteratorI)
                {
                    dependentSum += dependent.GetItemAsDouble(iteratorI);
                    double Summation = 0.0;
                    // This inner loop walks the whole prefix again on every outer pass, because
                    // each prefix has a different mean.
                    for (long iteratorJ = 0; iteratorJ <= iteratorI; iteratorJ++)
                    {
                        Summation += SquareofDifferenceFromTheMean(dependentSum / (iteratorI + 1), dependent.GetItemAsDouble(iteratorJ));

                    }
                    // Dividing by the sample count, not count minus one, gives the population
                    // form. For inputs 1 and 3 the mean is 2 and the squared deviations sum to 2.
                    // Then 2 / 2 is 1 and the square root is 1, so the outputs are 0 and 1.
                    Summation /= (iteratorI + 1);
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
    // End of standardDeviationOfAllSweeps function
}
