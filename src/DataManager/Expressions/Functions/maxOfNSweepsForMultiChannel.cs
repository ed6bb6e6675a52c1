/*
 * Builds a peak-hold trace over several channels: at each point it takes the largest value across
 * all channels and keeps the highest such value seen within a sliding window of the last N points.
 * Evaluate checks its arguments, seeds the output with point 0 of the channel whose first value is
 * largest, and then walks the points of channel 0. When a point's cross-channel maximum is not
 * below the previous output, that point is appended. Otherwise one of the two window helpers finds
 * the earlier maximum to hold. Double and float data share one branch and int and long data share
 * another, with matching logic.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;
using DataManagerException = Keysight.BenchVue.DataManagerShared.DataManagerException;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class maxOfNSweepsForMultiChannel : Function
    {
        /// <summary>
        /// Three to 1002 arguments means 1 to 1000 channel variables followed by two trailing
        /// scalar arguments.
        /// </summary>
        protected override int LeastNumParameters
        {
            get { return 3; }
        }

        protected override int MostNumParameters
        {
            get { return 1002; }
        }

        public override bool CanCalculateIncrementally => false;

        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {
            dynamic currentMax = 0;
            long indexOfMax = 0;
            long indexOfMaxInNSweeps = 0;

            // Channel j is read as the pair dependent[j] and independent[j], so both arrays must
            // be the same length.
            if (dependent.Count() - 2 != independent.Count() - 2)
            {
                throw new InvalidExpressionException(
                    DataManagerException.ErrorNumberEnum.FunctionInternalError,
                    "Variables contain unequal independent and dependent data");
            }

            // The second-to-last argument is the window length N and must be a scalar: at most one
            // dependent element and no independent data.
            if (dependent[dependent.Count() - 2].NumElements > 1 ||
                independent[independent.Count() - 2] != null)
            {
                throw new InvalidExpressionException(
                    DataManagerException.ErrorNumberEnum.FunctionInternalError,
                    "Number of sweeps has to be integer");
            }

            var numberOfSweeps = dependent[dependent.Count() - 2].GetItemAsLong(0);

            // Checks each channel and picks the one with the largest first value. Example: first
            // values 3, 7, 5 give indexOfMax 1 and currentMax 7. Because currentMax starts at 0,
            // channel 0 stays chosen if every first value is 0 or below.
            for (var j = 0; j < dependent.Count() - 2; j++)
            {
                // An empty channel makes the whole result null rather than an error.
                if (dependent[j].NumElements == 0 || independent[j].NumElements == 0)
                    return null;

                if (dependent[j].NumElements != independent[j].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.FunctionInternalError,
                        "Dependent Data and Independent Data should have same number of elements for each variable");
                }

                // The element type of channel 0 decides how every channel is read.
                if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
                {
                    if (currentMax < dependent[j].GetItemAsDouble(0))
                    {
                        indexOfMax = j;
                    }

                    currentMax = dependent[indexOfMax].GetItemAsDouble(0);
                }
                else if ((dependent[0].TypeOfOneElement == typeof(int) || dependent[0].TypeOfOneElement == typeof(long)))
                {
                    if (currentMax < dependent[j].GetItemAsLong(0))
                    {
                        indexOfMax = j;
                    }

                    currentMax = dependent[indexOfMax].GetItemAsLong(0);
                }
                else
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.FunctionWithThisTypeOfData,
                        "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }

            // The last argument is a scalar flag, read into isEqualTo. When it is 0, a held value
            // keeps the x of the point where it occurred. Any other value uses the x of the
            // current point.
            var numberOfSweepsData = dependent[dependent.Count() - 1];
            if (numberOfSweepsData.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.FunctionInternalError,
                    "NumberOfSweeps has to be an integer");
            }

            var isEqualTo = numberOfSweepsData.GetItemAsLong(0);
            var listDependentForNSweeps = dependent[0].GetNewEmptyClone(dependent[0].NumElements);
            var listIndependentForNSweeps = independent[0].GetNewEmptyClone(independent[0].NumElements);

            // indexOfMaxInNSweeps is still 0 here, so the output starts with point 0 of the
            // winning channel and channel 0's first x.
            listDependentForNSweeps.Append(dependent[indexOfMax], indexOfMaxInNSweeps);
            listIndependentForNSweeps.Append(independent[0], indexOfMaxInNSweeps);

            if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
            {
                // values[i] stores the cross-channel maximum at point i. The window search reads
                // this array, not the output.
                SpoolableDataArray<double> values =
                    SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
                values[0] = dependent[indexOfMax].GetItemAsDouble(indexOfMaxInNSweeps);
                // no needed to check 0 again since we append it with respect to the large value of 0th data.
                for (int i = 1; i < dependent[0].NumElements; i++)
                {
                    // The window runs from i-N+1 to i. For example, N=3 and i=1 give -1..1, and
                    // the helper clamps -1 to 0.
                    long previousValue = i - numberOfSweeps + 1;
                    long currentValue = i;
                    currentMax = dependent[0].GetItemAsDouble(i);
                    indexOfMax = 0;
                    // Channels shorter than channel 0 drop out at points past their end. Because
                    // the comparison is strict, a tie keeps the lower-numbered channel.
                    for (int j = 1; j < dependent.Count() - 2; j++)
                    {
                        if (i >= dependent[j].NumElements)
                            continue;
                        double currentholder = dependent[j].GetItemAsDouble(i);
                        if (currentMax < currentholder)
                        {
                            indexOfMax = j;
                            indexOfMaxInNSweeps = i;
                            currentMax = currentholder;
                        }
                    }

                    values[i] = currentMax;
                    // If the new cross-channel maximum is not below the value output for point
                    // i-1, it becomes the new peak. Both its x and y then come from the winning
                    // channel at point i.
                    if (listDependentForNSweeps.GetItemAsDouble(i - 1) <= currentMax)
                    {
                        listDependentForNSweeps.Append(dependent[indexOfMax], i);
                        listIndependentForNSweeps.Append(independent[indexOfMax], i);
                    }
                    else
                    {
                        // Otherwise the earlier peak is held. Example: N=3 and values 5, 2, 4. At
                        // i=1, 5 > 2, so the window 0..1 gives index 0 and 5 is appended. At i=2,
                        // 5 > 4, so the window 0..2 again gives 5.
                        var maxOfDependent = GetMaximumValueInNSweepsForDouble(values, previousValue, currentValue);
                        listDependentForNSweeps.Append(Atomic.CreateFromData(values[maxOfDependent]));
                        if (isEqualTo == 0)
                        {
                            listIndependentForNSweeps.Append(independent[0], maxOfDependent);
                        }
                        else
                        {
                            listIndependentForNSweeps.Append(independent[0], i);
                        }
                    }
                }

                return new VariableReference(new Variable(listDependentForNSweeps, listIndependentForNSweeps));
            }
            else
            {
                // Same steps as the floating-point branch, with values read as long.
                SpoolableDataArray<long> values =
                    SpoolableDataArray<long>.CreateWithCapacity(dependent[0].NumElements);
                values[0] = dependent[indexOfMax].GetItemAsLong(indexOfMaxInNSweeps);
                // no needed to check 0 again since we append it with respect to the large value of 0th data.
                for (int i = 1; i < dependent[0].NumElements; i++)
                {
                    long previousValue = i - numberOfSweeps + 1;
                    long currentValue = i;
                    currentMax = dependent[0].GetItemAsLong(i);
                    indexOfMax = 0;
                    for (int j = 1; j < dependent.Count() - 2; j++)
                    {
                        if (i >= dependent[j].NumElements)
                            continue;
                        // Long values are compared as long here.
                        long currentholder = dependent[j].GetItemAsLong(i);
                        if (currentMax < currentholder)
                        {
                            indexOfMax = j;
                            indexOfMaxInNSweeps = i;
                            currentMax = currentholder;
                        }
                    }

                    values[i] = currentMax;
                    if (listDependentForNSweeps.GetItemAsLong(i - 1) <= currentMax)
                    {
                        listDependentForNSweeps.Append(dependent[indexOfMax], i);
                        listIndependentForNSweeps.Append(independent[indexOfMax], i);
                    }
                    else
                    {
                        var maxOfDependent = GetMaximumValueInNSweepsForLong(values, previousValue, currentValue);
                        listDependentForNSweeps.Append(Atomic.CreateFromData(values[maxOfDependent]));
                        if (isEqualTo == 0)
                        {
                            listIndependentForNSweeps.Append(independent[0], maxOfDependent);
                        }
                        else
                        {
                            listIndependentForNSweeps.Append(independent[0], i);
                        }
                    }
                }

                return new VariableReference(new Variable(listDependentForNSweeps, listIndependentForNSweeps));
            }
        }

        /// <summary>
        /// Linear scan for the index of the largest value in array[startIndex..endIndex],
        /// inclusive, with a negative start raised to 0. The comparison is strict, so the earliest
        /// of equal maxima wins.
        /// </summary>
        private long GetMaximumValueInNSweepsForDouble(SpoolableDataArray<double> array, long startIndex,
            long endIndex)
        {
            startIndex = startIndex < 0 ? 0 : startIndex;
            double currentMax = array[startIndex];
            long indexOfMax = startIndex;
            for (long i = startIndex + 1; i <= endIndex; i++)
            {
                if (array[i] > currentMax)
                {
                    indexOfMax = i;
                    currentMax = array[i];
                }
            }

            return indexOfMax;
        }

        /// <summary>
        /// Long counterpart of the helper above. It holds the running maximum as a double while
        /// scanning.
        /// </summary>
        private long GetMaximumValueInNSweepsForLong(SpoolableDataArray<long> array, long startIndex,
            long endIndex)
        {
            startIndex = startIndex < 0 ? 0 : startIndex;
            double currentMax = array[startIndex];
            long indexOfMax = startIndex;
            for (long i = startIndex + 1; i <= endIndex; i++)
            {
                if (array[i] > currentMax)
                {
                    indexOfMax = i;
                    currentMax = array[i];
                }
            }

            return indexOfMax;
        }
    }
}
