/*
 * Pools several channels and sweeps into one running population standard deviation. For each index
 * i of the first channel, the output is the standard deviation of every channel's values at
 * indices 0 through i taken together. Evaluate checks that each dependent has an independent
 * partner of matching length, returns null if any channel is empty, and then calls
 * FindStandardDeviationForChannels once per index with a count of i + 1. The output is paired with
 * the first channel's independent values, and the work grows with the channel count times the
 * square of the length.
 */
using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of standardDeviationOfAllSweepsForMultiChannel function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class standardDeviationOfAllSweepsForMultiChannel : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get
            {
                // Accepts from one up to 1000 channel arguments.
                return 1000;
            }
        }

        public override bool CanCalculateIncrementally
        {
            get
            {
                return false;
            }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {
            // Each dependent array needs an independent array at the same position.
            if (dependent.Count() != independent.Count())
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Variables contain unequal independent and dependent data");
            }

            for (int i = 0; i < dependent.Count(); i++)
            {
                // A single empty channel makes the whole result null.
                if (dependent[i].NumElements == 0 || independent[i].NumElements == 0) return null;
                if (dependent[i].NumElements != independent[i].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression,
                                                         "Dependent Data and Independent Data should have same number of elements for each variable");
                }

                if (dependent[0].TypeOfOneElement != typeof(double) && dependent[0].TypeOfOneElement != typeof(float) && dependent[0].TypeOfOneElement != typeof(int) && dependent[0].TypeOfOneElement != typeof(long))
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }

            // The output takes its length from the first channel. The other channels are read at
            // the same indices, so each needs at least that many elements.
            SpoolableDataArray<double> newDependent = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
            SpoolableDataArray<long> newIndependent = SpoolableDataArray<long>.CreateWithCapacity(independent[0].NumElements);

            if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float) || dependent[0].TypeOfOneElement == typeof(int) || dependent[0].TypeOfOneElement == typeof(long))
            {
                for (int i = 0; i < dependent[0].NumElements; ++i)
                {

                    // Passing i + 1 as the count makes the block cover indices 0 through i
                    // inclusive.
                    var channeldata = FindStandardDeviationForChannels(dependent, i + 1);
                    newDependent[i] = channeldata;
                    newIndependent[i] = independent[0].GetItemAsLong(i);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem(newDependent), BVDataItem.CreateDataItem(newIndependent)));
            }

            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the averageOfAllSweeps() function.");
        }




        /// <summary>
        /// Makes two passes over the same block of values, indices 0 to count - 1 in every channel.
        /// The first pass sums them for the mean; the second adds squared deviations from that
        /// mean. For two channels at count 1 holding 1 and 3, the mean is 2, the squared deviations
        /// are 1 and 1, the variance is 1 and the result is 1.
        /// </summary>
        private double FindStandardDeviationForChannels(IBVDataItemReadOnly[] dependent, long count)
        {
            double dependentSum = 0;
            double Summation = 0;
            for (long iteratorI = 0; iteratorI < count; ++iteratorI)
            {
                for (long iteratorJ = 0; iteratorJ < dependent.Count(); ++iteratorJ)
                {
                    dependentSum += dependent[iteratorJ].GetItemAsDouble(iteratorI);

                }
            }

            for (long iteratorI = 0; iteratorI < count; ++iteratorI)
            {
                for (long iteratorJ = 0; iteratorJ < dependent.Count(); ++iteratorJ)
                {
                    Summation = Summation + SquareofDifferenceFromTheMean(dependentSum / (count * dependent.Count()), dependent[iteratorJ].GetItemAsDouble(iteratorI));

                }
            }

            // Dividing by count times the number of channels, the full number of values read,
            // gives the population form rather than the sample form.
            Summation /= (count * dependent.Count());

            return Math.Sqrt(Summation);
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
    // End of standardDeviationOfAllSweepsForMultiChannel function
}
