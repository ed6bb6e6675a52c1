/*
 * Builds a lower envelope across several channels. For each point index it finds the smallest
 * value over all channels. It either copies that channel's point or, when the value rose above the
 * previous output, emits the smallest combined value in a trailing window of sweeps. Evaluate
 * checks the argument layout (channels first, then two trailing scalar items) and picks a starting
 * channel. It then fills a combinedData array of per-index minima as it walks the points, calling
 * the window-search helper that matches channel 0's element type. The result is returned as a new
 * variable pairing the dependent and independent outputs.
 */
using Keysight.BenchVue.DataManagerShared;

using System.Linq;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
       [Obfuscation(Exclude = true, ApplyToMembers = false)]
       internal class minOfNSweepsForMultiChannel : Function
       {
              /// <summary>
              /// Returns the index of the first smallest element between startIndex (raised to 0 if
              /// negative) and endIndex inclusive; strict less-than keeps the earliest index on
              /// ties. With startIndex -1, endIndex 1 and values 4, 2 it scans indexes 0..1 and
              /// returns 1.
              /// </summary>
              private long GetMinimumValueInNSweepsForDouble( SpoolableDataArray<double> array, long startIndex, long endIndex )
              {
                     startIndex = startIndex < 0 ? 0 : startIndex;
                     double minimum = array[startIndex];
                     long minimumIndex = startIndex;
                     for (long j = startIndex + 1; j <= endIndex; j++)
                     {
                            if (array[j] < minimum)
                            {
                                   minimumIndex = j;
                                   minimum = array[j];
                            }
                     }
                     return minimumIndex;
              }

              /// <summary>
              /// Same window search over integer data; elements are compared against a double
              /// running minimum, so the chosen index follows the same first-smallest rule as the
              /// double variant.
              /// </summary>
              private long GetMinimumValueInNSweepsForLong(SpoolableDataArray<long> array, long startIndex, long endIndex )
              {
                     startIndex = startIndex < 0 ? 0 : startIndex;
                     double minimum = (double)array[startIndex];
                     long minimumIndex = startIndex;
                     for( long index = startIndex + 1; index <= endIndex; index++ )
                     {
                            if( array[index] < minimum )
                            {
                                   minimumIndex = index;
                                   minimum = array[index];
                            }
                     }
                     return minimumIndex;
              }

              /// <summary>
              /// Three is the smallest count that gives Evaluate one channel plus the two trailing
              /// scalar items it reads from the end of the arrays.
              /// </summary>
              protected override int LeastNumParameters => 3;
              protected override int MostNumParameters => 1002;
              /// <summary>
              /// Each output point can depend on earlier points through combinedData and the
              /// trailing window, so the whole result is produced in one pass.
              /// </summary>
              public override bool CanCalculateIncrementally => false;
              protected override Atomic Evaluate( IBVDataItemReadOnly[] dependent, IBVDataItemReadOnly[] independent )
              {
                     dynamic  valueSum = 0;
                     long channelIndex = 0;
                     long location = 0;
                     // Subtracting 2 on both sides leaves this equal to comparing the full counts
                     // of the two arrays.
                     if (dependent.Count() - 2 != independent.Count() - 2)
                     {
                            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.badExpression, "Variables contain unequal independent and dependent data");
                     }
                     // The second-to-last dependent entry is the window length; it may hold at
                     // most one element and its independent slot must be null.
                     if (dependent[dependent.Count() - 2].NumElements > 1 || independent[independent.Count() - 2] != null)
                     {
                            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.badExpression,
                                "Number of sweeps has to be integer");
                     }
                     // numberOfSweeps sets the window width: at point i the search covers i -
                     // numberOfSweeps + 1 through i.
                     long numberOfSweeps = dependent[dependent.Count() - 2].GetItemAsLong(0);
                     // Every entry before the two trailing scalars is a channel; an empty channel
                     // ends evaluation with null before any output is built.
                     for (int i = 0; i < dependent.Count() - 2; i++)
                     {
                            if (dependent[i].NumElements == 0 || independent[i].NumElements == 0)
                            {
                                   return null;
                            }
                            if (dependent[i].NumElements != independent[i].NumElements)
                            {
                                   throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.badExpression,
                                "Dependent Data and Independent Data should have same number of elements for each variable");
                            }
                            // Channel 0's element type decides the numeric path for all channels.
                            // valueSum tracks the smallest first element seen so far, so
                            // channelIndex ends on the channel with the lowest first value,
                            // earliest on ties: first elements 5, 3, 3 give channelIndex 1.
                            if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
                            {
                                   if (valueSum > dependent[i].GetItemAsDouble(0))
                                          channelIndex = i;
                                   valueSum = dependent[channelIndex].GetItemAsDouble(0);
                            }
                            else if (dependent[0].TypeOfOneElement == typeof(int) || dependent[0].TypeOfOneElement == typeof(long))
                            {
                                   if (valueSum > dependent[i].GetItemAsLong(0))
                                          channelIndex = i;
                                   valueSum = dependent[channelIndex].GetItemAsLong(0);
                            }
                            else
                            {
                                   throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.noSuchFunction,
                                       "Got an unrecognized data type in the minOfAllSweepsForMultiChannel() function.");
                            }
                     }


                     // The last dependent entry is read separately; below, it only decides which
                     // independent position is paired with a window-minimum point.
                     IBVDataItemReadOnly numSweepDataItem = dependent[dependent.Count() - 1];

                     if (numSweepDataItem.NumElements > 1)
                     {
                            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.badExpression,
                                "NumberOfSweeps has to be an integer");
                     }

                     long numSweeps = numSweepDataItem.GetItemAsLong(0);

                     // Empty clones sized like channel 0 receive the output. Point 0 is the
                     // starting channel's first element, paired with channel 0's first independent
                     // value, since location is still 0 here.
                     BVDataItem outDependent = dependent[0].GetNewEmptyClone(dependent[0].NumElements);
                     BVDataItem outIndependent = independent[0].GetNewEmptyClone(independent[0].NumElements);

                     outDependent.Append(dependent[channelIndex], location);
                     outIndependent.Append(independent[0], location);

                     if (dependent[0].TypeOfOneElement == typeof(double) || dependent[0].TypeOfOneElement == typeof(float))
                     {
                            double minimumValue;
                            // combinedData[i] holds the cross-channel minimum at point i, the
                            // series the window search runs over; index 0 is seeded from the
                            // starting channel.
                            SpoolableDataArray<double> combinedData = SpoolableDataArray<double>.CreateWithCapacity(dependent[0].NumElements);
                            combinedData[0] = dependent[channelIndex].GetItemAsDouble(location);
                            // Points are walked up to channel 0's length. At each point channel 0
                            // is the default, and any other channel long enough to have point i
                            // replaces it when strictly smaller.
                            for (int i = 1; i < dependent[0].NumElements; i++)
                            {
                                   long startIndex = i - numberOfSweeps + 1;
                                   long endIndex = i;
                                   minimumValue = dependent[0].GetItemAsDouble(i);
                                   channelIndex = 0;
                                   for (int j = 1; j < dependent.Count() - 2; j++)
                                   {
                                          if (i >= dependent[j].NumElements)
                                                 continue;
                                          double secondChannelValue = dependent[j].GetItemAsDouble(i);
                                          if (minimumValue > secondChannelValue)
                                          {
                                                 channelIndex = j;
                                                 location = i;
                                                 minimumValue = secondChannelValue;
                                          }
                                   }
                                   combinedData[i] = minimumValue;
                                   // If the new minimum does not exceed the previous output value,
                                   // that channel's own point i and its matching independent value
                                   // are copied.
                                   if (outDependent.GetItemAsDouble(i - 1) >= minimumValue)
                                   {
                                          outDependent.Append(dependent[channelIndex], i);
                                          outIndependent.Append(independent[channelIndex], i);
                                   }
                                   else
                                   {
                                          // Otherwise the output takes the smallest combined value
                                          // in the trailing window. Example: with numberOfSweeps 3
                                          // at i 5 it searches combinedData[3..5]; at i 1 the
                                          // start is -1 and is raised to 0.
                                          long minimumIndex = GetMinimumValueInNSweepsForDouble(combinedData, startIndex, endIndex);
                                          outDependent.Append(Atomic.CreateFromData(combinedData[minimumIndex]));
                                          // With numSweeps 0 the point keeps the independent
                                          // position where the window minimum was found; otherwise
                                          // it is paired with channel 0's independent value at the
                                          // current point.
                                          if (numSweeps == 0)
                                          {
                                                 outIndependent.Append(independent[0], minimumIndex);
                                          }
                                          else
                                          {
                                                 outIndependent.Append(independent[0], i);
                                          }
                                   }
                            }
                            return new VariableReference( new Variable( outDependent, outIndependent ) );
                     }
                     else
                     {
                            // This integer path mirrors the floating-point one but uses the long
                            // helper. Candidate values are held in a double for comparison and
                            // cast back to long when stored.
                            long minimumValue;
                            SpoolableDataArray<long> combinedData = SpoolableDataArray<long>.CreateWithCapacity(dependent[0].NumElements);
                            combinedData[0] = dependent[channelIndex].GetItemAsLong(location);
                            for (int i = 1; i < dependent[0].NumElements; i++)
                            {
                                   long startIndex = i - numberOfSweeps + 1;
                                   long endIndex = i;
                                   minimumValue = dependent[0].GetItemAsLong(i);
                                   channelIndex = 0;
                                   for (int j = 1; j < dependent.Count() - 2; j++)
                                   {
                                          if (i >= dependent[j].NumElements)
                                                 continue;
                                          double secondChannelValue = dependent[j].GetItemAsLong(i);
                                          if (minimumValue > secondChannelValue)
                                          {
                                                 channelIndex = j;
                                                 location = i;
                                                 minimumValue = (long)secondChannelValue;
                                          }
                                   }
                                   combinedData[i] = minimumValue;
                                   if (outDependent.GetItemAsLong(i - 1) >= minimumValue)
                                   {
                                          outDependent.Append(dependent[channelIndex], i);
                                          outIndependent.Append(independent[channelIndex], i);
                                   }
                                   else
                                   {
                                          long minimumIndex = GetMinimumValueInNSweepsForLong(combinedData, startIndex, endIndex);
                                          outDependent.Append(Atomic.CreateFromData(combinedData[minimumIndex]));
                                          if (numSweeps == 0)
                                          {
                                                 outIndependent.Append(independent[0], minimumIndex);
                                          }
                                          else
                                          {
                                                 outIndependent.Append(independent[0], i);
                                          }
                                   }
                            }
                            return new VariableReference( new Variable( outDependent, outIndependent ) );
                     }
              }
       }
}
