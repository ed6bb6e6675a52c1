/*
 * Computes a moving average over the last N indexes across several channels, where the final
 * parameter is the window size N and every earlier parameter is a channel. Evaluate validates the
 * channels and sums all channels at each index into a per-index total kept in yValueforEachIndex.
 * For each index it then divides the totals inside the window by the number of values the window
 * spans. Earlier totals are reused from that array instead of being re-read from the channels, so
 * the array must be filled in index order. Channel 0 sets the element type, the output length and
 * the x values.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class avgOfNScanSweepsForMultiChannel : Function
    {
        #region Required Members

        /// <summary>
        /// Least number of input parameters needed for the function to be evaluated
        /// </summary>
        protected override int LeastNumParameters
        { 
            get
            {
                return 2;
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
        /// <summary>
        /// With channels A = [1, 3, 5], B = [3, 5, 7] and N = 2, the per-index totals are 4, 8 and
        /// 12. The outputs are 4 / 2 = 2, (4 + 8) / 4 = 3 and (8 + 12) / 4 = 5.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {

            // The dependent and independent arrays must have the same length, including the
            // trailing window-size slot.
            if ((dependent.Count()-1) != (independent.Count()-1))
            {
                // x and y don't line up
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Variables contain unequal independent and dependent data");
            }
            // The window size must be one value with no independent data attached; otherwise the
            // call is rejected.
            if(dependent[dependent.Count()-1].NumElements>1 || independent[independent.Count()-1] != null)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Number of sweeps has to be integer");
            }
            long sweeps = dependent[dependent.Count()-1].GetItemAsLong(0);
            double yValue = 0;
            double yValueEachSum = 0;
            long numberOfitems = 0;
            // The last slot holds the window size, so only the slots before it are treated as
            // channels.
            for (int i = 0; i < dependent.Count()-1; i++)
            {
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
                if (dependent[i].NumElements < dependent[0].NumElements)
                {
                    // every channel must cover the indexes of the first channel
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Each channel should have at least as many elements as the first channel");
                }
                if (dependent[0].TypeOfOneElement == typeof(double) ||
                dependent[0].TypeOfOneElement == typeof(float))
                {
                    
                    // Summing the channels' first values gives the index 0 total, which seeds both
                    // the first output and yValueforEachIndex[0].
                    yValue= yValue+dependent[i].GetItemAsDouble(0);
                    
                }
                else if (dependent[0].TypeOfOneElement == typeof(Int32) ||
                dependent[0].TypeOfOneElement == typeof(Int64))
                {
                    
                    yValue= yValue+dependent[i].GetItemAsLong(0);
                    
                }
                else
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CannotConvertDataType, "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }
            var yValues = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
            var xValues = SpoolableDataArray<long>.CreateWithCapacity(independent[0].NumElements);
            var yValueforEachIndex = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);

            // Index 0 has no earlier indexes, so its output is just the mean across channels.
            yValues[0]=(yValue/(dependent.Count()-1));
            xValues[0] =(independent[0].GetItemAsLong(0));
            yValueforEachIndex[0]=(yValue);
            if (dependent[0].TypeOfOneElement == typeof(double) ||
                dependent[0].TypeOfOneElement == typeof(float))
            {
                for (int i = 1; i < dependent[0].NumElements; i++)
                {

                    // The window starts at i - N + 1, clamped at 0. When N is 1 or less, the start
                    // lies past i - 1, so the loop below runs zero times and the output is the
                    // mean across channels at index i alone.
                    var start = i-sweeps+1;

                    if(start<0)
                    {
                        start =0;
                    }

                    yValue = 0;
                    yValueEachSum = 0;
                    numberOfitems = 0;
                    // Earlier indexes in the window use their stored totals, and each counts as
                    // one value per channel.
                    for (long j = start; j < i; j++)
                    {
                        
                        yValueEachSum+=yValueforEachIndex[j];
                        numberOfitems  += dependent.Count()-1;
                    }
                    // The current index is read fresh from the channels and added after the stored
                    // totals.
                    for (int k = 0; k < dependent.Count()-1; k++)
                    {
                        yValue += dependent[k].GetItemAsDouble(i);
                    }

                    yValueEachSum = yValueEachSum+yValue;
                    numberOfitems  += dependent.Count()-1;
                    yValues[i] = (yValueEachSum/numberOfitems);
                    xValues[i] = independent[0].GetItemAsLong(i);
                    // This index's total is stored so that later windows can reuse it.
                    yValueforEachIndex[i] = yValue;

                }
                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }

                // The integer branch uses the same window arithmetic as above, reading values with
                // GetItemAsLong. Only Int32 or Int64 data reaches here, because other types threw
                // earlier.
                for (int i = 1; i < dependent[0].NumElements; i++)
                {

                    yValueEachSum =0;
                    numberOfitems =0;
                    var start = i-sweeps+1;
                    if(start<0)
                    {
                        start=0;
                    }
                    for (long j = start; j < i; j++)
                    {
                        
                        yValueEachSum+=yValueforEachIndex[j];
                        numberOfitems  += dependent.Count()-1;
                    }
                    yValue = 0;
                    for (int k = 0; k < dependent.Count()-1; k++)
                    {
                        yValue += dependent[k].GetItemAsLong(i);
                    }




                    yValueEachSum = yValueEachSum+yValue;
                    numberOfitems  += dependent.Count()-1;


                    yValues[i] = (yValueEachSum/numberOfitems);
                    xValues[i] = independent[0].GetItemAsLong(i);
                    yValueforEachIndex[i] = yValue;

                }
            return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));

        }

        #endregion
    }
}
