/*
 * Pools several channels over a moving window into one population standard deviation. The last
 * argument is the window size, and every argument before it is a channel. For each index i of the
 * first channel, the output is the standard deviation of all channels' values at indices max(0, i
 * - sweeps + 1) through i, paired with the first channel's independent value at i. Evaluate
 * validates the channels and the window argument, returns null if any channel is empty, and calls
 * FindStandardDeviationForChannels once per index.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Begin of standardDeviationOfNSweepsForMultiChannel function
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class standardDeviationOfNSweepsForMultiChannel : Function
    {
        protected override int LeastNumParameters
        {
            get { return 2; }
        }

        protected override int MostNumParameters
        {
            get
            {
                // Allows up to 1000 channels plus the trailing window-size argument.
                return 1001;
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
            // The dependent and independent arrays must be the same length.
            if (dependent.Count() - 1 != independent.Count() - 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Variables contain unequal independent and dependent data");
            }

            // The window size must be a single value with no independent data of its own.
            if (dependent[dependent.Count() - 1].NumElements > 1 || independent[independent.Count() - 1] != null)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression, "Number of sweeps has to be integer");
            }

            var sweeps = dependent[dependent.Count() - 1].GetItemAsLong(0);

            // The bound stops before the last entry, which holds the window size rather than
            // channel data.
            for (int i = 0; i < dependent.Count() - 1; i++)
            {
                // One empty channel makes the whole result null.
                if (dependent[i].NumElements == 0 || independent[i].NumElements == 0) return null;
                if (dependent[i].NumElements != independent[i].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression,
                                                         "Dependent Data and Independent Data should have same number of elements for each variable");
                }
                // FindStandardDeviationForChannels reads every channel at the first channel's
                // indices, so no channel may be shorter than the first.
                if (dependent[i].NumElements < dependent[0].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CommaInAssignmentExpression,
                                                         "Each variable should have at least as many elements as the first variable");
                }

                if (dependent[i].TypeOfOneElement != typeof(double) && dependent[i].TypeOfOneElement != typeof(float) && dependent[i].TypeOfOneElement != typeof(int) && dependent[i].TypeOfOneElement != typeof(long))
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the standardDeviationOfNSweepsForMultiChannel() function.");
                }
            }

            SpoolableDataArray<double> newDependent = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
            SpoolableDataArray<long> newIndependent = SpoolableDataArray<long>.CreateWithCapacity(independent[0].NumElements);

            if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float) || dependent[0].TypeOfOneElement == typeof(int) || dependent[0].TypeOfOneElement == typeof(long))
            {
                for (int i = 0; i < dependent[0].NumElements; ++i)
                {
                    int currIndex = i;
                    var channeldata = FindStandardDeviationForChannels(dependent, currIndex, sweeps);
                    newDependent[i] = channeldata;
                    newIndependent[i] = independent[0].GetItemAsLong(i);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem(newDependent), BVDataItem.CreateDataItem(newIndependent)));
            }

            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the standardDeviationOfNSweepsForMultiChannel() function.");
        }




        /// <summary>
        /// Reads the block of values from StartIndex through endIndex in every channel except the
        /// trailing window argument. It first sums them for the mean, then adds squared deviations
        /// from that mean, and returns the square root of their average. count goes up once per
        /// value read, so it equals the window length times the channel count.
        /// </summary>
        private double FindStandardDeviationForChannels(IBVDataItemReadOnly[] dependent, long endIndex, long sweeps)
        {
            long count = 0;
            double dependentSum = 0.0;
            double Summation = 0.0;
            // The start is clamped at 0, so windows near the beginning are shorter. With sweeps of
            // 0 the start passes endIndex, nothing is read, count stays 0 and the result is NaN.
            long StartIndex = endIndex - sweeps + 1 < 0 ? 0 : endIndex - sweeps + 1;

            for (long iteratorI = StartIndex; iteratorI < endIndex + 1; ++iteratorI)
            {
                // The bound excludes the last entry, which holds the window size rather than a
                // channel.
                for (long iteratorJ = 0; iteratorJ < dependent.Count() - 1; ++iteratorJ)
                {
                    dependentSum += dependent[iteratorJ].GetItemAsDouble(iteratorI);
                    count++;
                }
            }

            double AverageDependent = dependentSum / count;

            for (long iteratorI = StartIndex; iteratorI < endIndex + 1; ++iteratorI)
            {
                for (long iteratorJ = 0; iteratorJ < dependent.Count() - 1; ++iteratorJ)
                {
                    Summation = Summation + SquareofDifferenceFromTheMean(AverageDependent, dependent[iteratorJ].GetItemAsDouble(iteratorI));

                }
            }

            // Example with sweeps 2 at endIndex 1 and channels [1, 3] and [5, 7]: the values 1, 5,
            // 3, 7 give count 4 and mean 4. The squared deviations 9, 1, 1, 9 sum to 20, 20 / 4 is
            // 5, and the result is about 2.236.
            Summation /= count;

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
    // End of standardDeviationOfNSweepsForMultiChannel function
}
