/*
 * Builds one running-maximum trace across several channels. At each position it takes the largest
 * value seen so far in any channel, together with a matching independent value. The arguments are
 * the channels' data followed by one single-value sweep flag, up to 1001 in all. The independent
 * array must have as many entries as the dependent one. A pass over the first elements picks the
 * starting channel, then a position-by-position pass carries the running maximum on. Element types
 * are judged by the first channel alone.
 */
namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    using Keysight.BenchVue.DataManagerShared;

    using System;
    using System.Linq;
    using System.Reflection;

    [Obfuscation(ApplyToMembers=false, Exclude = true)]
    internal class maxOfAllSweepsForMultiChannel : Function
    {
        protected override int LeastNumParameters { get => 2; }

        protected override int MostNumParameters { get => 1001; }

        public override bool CanCalculateIncrementally { get => false; }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {
            // Declared dynamic so it can hold either a double or a long reading; it starts at 0.
            dynamic previousBaseline = 0;
            var previousIndex = 0;
            var yIndex = 0;

            if (dependent.Count() - 1 != independent.Count() - 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "Variables contain unequal independent and dependent data");
            }

            // Every entry except the last, which is the sweep flag, is a channel. Any empty
            // channel makes the whole result null.
            for (var i = 0; i < dependent.Count() - 1; i++)
            {
                if (dependent[i].NumElements == 0 || independent[i].NumElements == 0)
                {
                    return null;
                }

                if (dependent[i].NumElements != independent[i].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                        "Dependent Data and Independent Data should have same number of elements for each variable");
                }

                // get the max if the first element of the array
                if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
                {
                    // The comparison is a strict <, so on a tie of first elements the earlier
                    // channel is kept. Because the baseline starts at 0, channel 0 is kept when no
                    // first element is above 0.
                    if (previousBaseline < dependent[i].GetItemAsDouble(0))
                    {
                        previousIndex = i;
                    }

                    previousBaseline = dependent[previousIndex].GetItemAsDouble(0);
                }
                else if (dependent[0].TypeOfOneElement == typeof(int) || dependent[0].TypeOfOneElement == typeof(long))
                {
                    if (previousBaseline < dependent[i].GetItemAsLong(0))
                    {
                        previousIndex = i;
                    }

                    previousBaseline = dependent[previousIndex].GetItemAsLong(0);
                }
                else
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.UNDEFINED_ERROR,
                        "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }

            // Get Number of sweeps
            var numberOfSweeps = dependent[dependent.Count() - 1];

            if (numberOfSweeps.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "NumberOfSweeps has to be an integer");
            }

            // Zero makes the independent output follow the position where the maximum was found.
            // Any other value uses the current position, read from the channel holding the
            // maximum.
            var isNumSweeps = numberOfSweeps.GetItemAsLong(0);

            var output = dependent[0].GetNewEmptyClone(dependent[0].NumElements);
            var independentOutputData = independent[0].GetNewEmptyClone(independent[0].NumElements);

            // Copy the first element of the input data to the output data.
            // I'm also copying the first element of the independent data
            output.Append(dependent[previousIndex], yIndex);
            independentOutputData.Append(independent[0], yIndex);

            if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
            {
                // Positions run over the length of channel 0.
                for (var i = 1; i < dependent[0].NumElements; i++)
                {
                    for (var j = 0; j < dependent.Count() - 1; j++)
                    {
                        var currentBaseline = dependent[j].GetItemAsDouble(i);

                        // The comparison is <=, so a later channel or position takes over on a
                        // tie. For example, with channels [1, 4, 2] and [3, 2, 5], the first pass
                        // picks channel 1 (value 3). Position 1 then takes 4 from channel 0, and
                        // position 2 takes 5 from channel 1, giving [3, 4, 5].
                        if (previousBaseline <= currentBaseline)
                        {
                            previousIndex = j;
                            yIndex = i;
                            previousBaseline = currentBaseline;
                        }
                    }

                    output.Append(dependent[previousIndex], yIndex);

                    if (isNumSweeps == 0)
                        independentOutputData.Append(independent[previousIndex], yIndex);
                    else
                        independentOutputData.Append(independent[previousIndex], i);
                }

                return new VariableReference(new Variable(output, independentOutputData));
            }
            else
            {
                // The first pass has already thrown on types other than double, float, int and
                // long, so this branch handles int and long.
                for (var i = 1; i < dependent[0].NumElements; i++)
                {
                    for (var j = 0; j < dependent.Count() - 1; j++)
                    {
                        double currentBaseline = dependent[j].GetItemAsLong(i);

                        if (previousBaseline <= currentBaseline)
                        {
                            previousIndex = j;
                            yIndex = i;
                            previousBaseline = currentBaseline;
                        }
                    }

                    output.Append(dependent[previousIndex], yIndex);

                    if (isNumSweeps == 0)
                        independentOutputData.Append(independent[previousIndex], yIndex);
                    else
                        independentOutputData.Append(independent[previousIndex], i);
                }

                return new VariableReference(new Variable(output, independentOutputData));
            }
        }
    }
}
