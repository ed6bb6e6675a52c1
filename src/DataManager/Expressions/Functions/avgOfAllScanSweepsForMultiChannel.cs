/*
 * Computes a cumulative average across several channels, where each parameter is one channel with
 * its own independent data. Evaluate first validates every channel and sums the channels' first
 * values. It then walks the indexes of channel 0, adding the sum of all channels at each index to
 * a running total and dividing by a running count of values. Each output point is therefore the
 * mean of every channel over all indexes so far. Channel 0 sets the element type used to read
 * every channel, the output length and the x values.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class avgOfAllScanSweepsForMultiChannel : Function
    {
        #region Required Members

        /// <summary>
        /// Least number of input parameters needed for the function to be evaluated
        /// </summary>
        protected override int LeastNumParameters
        { 
            get
            {
                return 1;
            } 
        }

        /// <summary>
        /// Maximum number of input parameters allowed for the function to be evaluated
        /// </summary>
        /// <value>The most number parameters.</value>
        protected override int MostNumParameters
        { 
            get
            {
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
        /// <summary>
        /// With channels A = [1, 3] and B = [3, 5], index 0 gives (1 + 3) / 2 = 2 and index 1 gives
        /// (4 + 3 + 5) / 4 = 3.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {

            // Each channel needs a matching independent series in the same position.
            if (dependent.Count() != independent.Count())
            {
                // x and y don't line up
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Variables contain unequal independent and dependent data");
            }

            double yValue = 0;
            double yValueEachSum = 0;
            long numberOfitems = 0;
            for (int i = 0; i < dependent.Count(); i++)
            {
                // Any empty channel makes the whole result null, even if other channels hold data.
                if (dependent[i].NumElements == 0 || independent[i].NumElements == 0)
                {

                    // can't compute, no input data
                    return null;
                }

                if (dependent[i].NumElements != independent[i].NumElements)
                {

                    // x and y don't line up
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Dependent Data and Independent Data should have same number of elements for each variable");
                }
                // Channels may be longer than channel 0, but elements beyond channel 0's length
                // are never read.
                if (dependent[i].NumElements < dependent[0].NumElements)
                {
                    // every channel is read at each index of channel 0
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Each variable should have at least as many elements as the first variable");
                }
                // The type test always looks at channel 0, so every channel is read the way
                // channel 0's element type requires.
                if (dependent[0].TypeOfOneElement == typeof(double) ||
                dependent[0].TypeOfOneElement == typeof(float))
                {
                    
                    yValueEachSum += dependent[i].GetItemAsDouble(0);
                    
                }
                else if (dependent[0].TypeOfOneElement == typeof(Int32) ||
                dependent[0].TypeOfOneElement == typeof(Int64))
                {
                    
                    yValueEachSum += dependent[i].GetItemAsLong(0);
                    
                }
                else
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CannotConvertDataType, "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }
            // After the loop, yValue holds the total of every channel at index 0 and numberOfitems
            // holds the channel count; both seed the running sums below.
            yValue = yValueEachSum;
            numberOfitems = dependent.Count();
            var yValues = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
            var xValues = SpoolableDataArray<long>.CreateWithCapacity(independent[0].NumElements);

            yValues[0]=(yValue/dependent.Count());
            xValues[0] =(independent[0].GetItemAsLong(0));
            if (dependent[0].TypeOfOneElement == typeof(double) ||
                dependent[0].TypeOfOneElement == typeof(float))
            {
                for (int i = 1; i < dependent[0].NumElements; i++)
                {

                    yValueEachSum = 0;
                    for (int j = 0; j < dependent.Count(); j++)
                    {
                        yValueEachSum += dependent[j].GetItemAsDouble(i);
                    }
                    // yValue is never reset, so it accumulates every value from index 0 through i,
                    // while numberOfitems grows by the channel count at each step.
                    yValue = yValue+yValueEachSum;
                    numberOfitems += dependent.Count();
                    yValues[i] = (yValue/numberOfitems);
                    // The x values come only from channel 0's independent data.
                    xValues[i] = independent[0].GetItemAsLong(i);

                }
                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }

                // This branch is reached only for Int32 or Int64 data in channel 0, since any
                // other type already threw in the validation loop. The accumulation matches the
                // floating-point branch.
                for (int i = 1; i < dependent[0].NumElements; i++)
                {

                    yValueEachSum = 0;
                    for (int j = 0; j < dependent.Count(); j++)
                    {
                        yValueEachSum += dependent[j].GetItemAsLong(i);
                    }
                    yValue = yValue+yValueEachSum;
                    numberOfitems += dependent.Count();
                    yValues[i] = (yValue/numberOfitems);
                    xValues[i] = independent[0].GetItemAsLong(i);

                }
            return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));

        }

        #endregion
    }
}
