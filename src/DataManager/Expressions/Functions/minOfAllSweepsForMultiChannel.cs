/*
 * Computes one running-minimum sweep across several variables. At each position the output holds
 * the smallest value seen so far in any channel. The last entry of the dependent array is the
 * NumberOfSweeps setting; every earlier entry is a channel with its x data in the matching
 * independent entry. A first pass validates the channels and picks the channel with the smallest
 * first value as the seed. A second pass walks the positions of the first channel, checks every
 * channel at each position, and appends the minimum so far together with the x from the winning
 * channel.
 */
using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Implements a running minimum over the sweeps of several variables.
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class minOfAllSweepsForMultiChannel : Function
    {
        /// <summary>
        /// Between one channel plus the NumberOfSweeps entry and 1000 channels plus that entry.
        /// </summary>
        protected override int LeastNumParameters => 2;
        protected override int MostNumParameters => 1001;

        public override bool CanCalculateIncrementally => false;

        /// <summary>
        /// dependent holds the channels followed by the NumberOfSweeps value; independent must have
        /// the same count.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent)
        {
            // dynamic lets this single variable hold either a double or a long minimum, depending
            // on the element type.
            dynamic minValue = 0;
            int chosenChannel = 0;
            int minSweep = 0;
            // Subtracting one on both sides reduces this test to the two arrays having equal
            // length.
            if (independent.Count() - 1 != dependent.Count() - 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                "Variables contain unequal independent and dependent data");
            }

            // The last dependent entry is skipped here because it is the NumberOfSweeps setting,
            // not a channel.
            for (int channelNum = 0; channelNum < dependent.Count() - 1; channelNum++)
            {
                // Any empty channel or empty x set makes the whole result null.
                if (dependent[channelNum].NumElements == 0 || independent[channelNum].NumElements == 0)
                {
                    return null;
                }
                if (dependent[channelNum].NumElements != independent[channelNum].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                        "Dependent Data and Independent Data should have same number of elements for each variable");
                }
                // Later channels are read at every position of channel 0, so each must be at least
                // as long as channel 0.
                if (dependent[channelNum].NumElements < dependent[0].NumElements)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                        "Each variable should have at least as many elements as the first variable");
                }
                // The element type of channel 0 decides whether all channels are read as double or
                // as long.
                if (dependent[0].TypeOfOneElement == typeof(double) ||
                    dependent[0].TypeOfOneElement == typeof(float))
                {
                    // The strict > keeps the earliest channel on ties. After the loop,
                    // chosenChannel is the channel with the smallest first value and minValue
                    // holds that value.
                    if (dependent[chosenChannel].GetItemAsDouble(0) > dependent[channelNum].GetItemAsDouble(0))
                    {
                        chosenChannel = channelNum;
                    }
                    minValue = dependent[chosenChannel].GetItemAsDouble(0);
                }
                else if (dependent[0].TypeOfOneElement == typeof(int) ||
                         dependent[0].TypeOfOneElement == typeof(long))
                {
                    if (dependent[chosenChannel].GetItemAsLong(0) > dependent[channelNum].GetItemAsLong(0))
                    {
                        chosenChannel = channelNum;
                    }
                    minValue = dependent[chosenChannel].GetItemAsLong(0);
                }
                else
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.InvalidType,
                     "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                }
            }

            // The last dependent entry is the setting that chooses the x pairing, as in the other
            // minimum functions.
            IBVDataItemReadOnly NumberOfSweepsParam = dependent[dependent.Count() - 1];

            if (NumberOfSweepsParam.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "NumberOfSweeps has to be an integer");
            }
            long NumberOfSweeps = NumberOfSweepsParam.GetItemAsLong(0);

            //Output sweep needs to contain exactly same amount of points
            BVDataItem sweep = dependent[0].GetNewEmptyClone(dependent[0].NumElements);
            BVDataItem independentData = independent[0].GetNewEmptyClone(independent[0].NumElements);
            // The first output point is the seed channel's first value. Its x comes from channel
            // 0, because chosenChannel is not applied to the x data here.
            sweep.Append(dependent[chosenChannel],minSweep);
            independentData.Append(independent[0],minSweep);

            if (dependent[0].TypeOfOneElement == typeof(double) ||
                        dependent[0].TypeOfOneElement == typeof(float))
            {
                // Example: channels A=[5,3,4] and B=[2,6,1] seed with B, giving 2. Index 1 finds
                // nothing at or below 2 and repeats B[0]. At index 2, B's 1 wins, so the output is
                // [2,2,1].
                for (int index = 1; index < dependent[0].NumElements; index++)
                {
                    for (int channelNum = 0; channelNum < dependent.Count() - 1; channelNum++)
                    {
                        double value = dependent[channelNum].GetItemAsDouble(index);
                        // The <= test lets later channels and later positions take over on ties.
                        // minSweep records the position of the minimum and chosenChannel records
                        // its channel.
                        if (minValue >= value)
                        {
                            chosenChannel = channelNum;
                            minSweep = index;
                            minValue = value;
                        }
                    }
                    // The minimum so far is appended once per position, so the output matches
                    // channel 0's length.
                    sweep.Append(dependent[chosenChannel],minSweep);
                    if (NumberOfSweeps == 0)
                    {
                        // 0 gives the x of the minimum point in its own channel. Any other value
                        // gives the winning channel's x at the current position.
                        independentData.Append(independent[chosenChannel], minSweep);
                    }
                    else //NumberOfSweeps == 1
                    {
                        independentData.Append(independent[chosenChannel], index);
                    }
                }
                Variable variable = new Variable(sweep, independentData);
                return new VariableReference(variable);
            }
            else
            {
                // int and long data arrive here, because the validation loop already threw for any
                // other element type of channel 0.
                for (int index = 1; index < dependent[0].NumElements; index++)
                {
                    for (int channelNum = 0; channelNum < dependent.Count() - 1; channelNum++)
                    {
                        // Integer values are widened to double for the comparison against the
                        // dynamic minimum.
                        double value = dependent[channelNum].GetItemAsLong(index);
                        if (minValue >= value)
                        {
                            chosenChannel = channelNum;
                            minSweep = index;
                            minValue = value;
                        }
                    }
                    sweep.Append(dependent[chosenChannel],minSweep);
                    if (NumberOfSweeps == 0)
                    {
                        independentData.Append(independent[chosenChannel], minSweep);
                    }
                    else //NumberOfSweeps == 1
                    {
                        independentData.Append(independent[chosenChannel], index);
                    }
                }
                Variable variable = new Variable(sweep, independentData);
                return new VariableReference(variable);
            }
        }
    }
}
