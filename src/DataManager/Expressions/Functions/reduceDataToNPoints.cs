using System;
using System.Collections.Generic;
using System.Reflection;
using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// This function trace thins WAVEFORM data from x points to N points. 
    /// The function passes through the beginning and end points.
    /// Additionally, the min and max are appended to ensure thatn't lost in the data trace thinning.
    /// Warning If used on non-spectral data the math expression will fail.
    /// Examples of valid useage:
    /// TraceData::TraceItemArray::TraceX.reduceDataToNPoints
    /// search (expressionName == 'C1 - Ch2 Voltage') getValues().Item(1).reduceDataToNPoints
    /// </summary>
    //
    // NOTE - the current algorithources fosr crating the max/min/midpoint are such that it assumes that the independent
    // data is a function of the depenedent data!!   I.e., the indeps used (horizontal data!) are whatever's found
    // within the segment of the trace - somewhere in the middle.  This will never work for things like XYZ or vector plots!!!
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class reduceDataToNPoints : Function
    {
        /// <summary>
        /// Above this many points, two random samples per chunk replace the min/max scan.
        /// </summary>
        private const long LARGE_DATA_ALGORITHM_BREAKPOINT = 100000000;
        protected override int LeastNumParameters
        {
            // Exactly two arguments are accepted: the trace values and the target point count N.
            get { return 2; }
        }
        protected override int MostNumParameters
        {
            get { return 2; }
        }
        public override bool CanCalculateIncrementally
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true to allow strings in the list.
        /// </summary>
        protected override bool CanHandleStringsAsDependentData
        {
            get
            {
                // Strings are allowed. The string branch below picks fixed positions inside each
                // chunk instead of a min and max.
                return true;
            }
        }

        /// <summary>
        /// Evaluate function for reduceDataToNPoints function, it will take three paramter as input one is Dependent Data other one is Reduction Factor and last one is Independent Data, it will reduce the size of dependent and independet data by factor and return the data.
        /// </summary>
        /// <param name="p">Dependent data and reduction factor as IBVDataItemReadOnly parameter needs for reduceDataToNPoints function</param>
        /// <param name="indep">indepdendent data needs for reduce Data size in reduceDataToNPoints function</param>
        /// <returns></returns>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly theData = p[0];
            IBVDataItemReadOnly theIndepData = indep[0];
            IBVDataItemReadOnly numPoints = p[1];

            // We have to be careful here, since we can take the min/max values of 
            // a list since there may be some Strings in the list.  So, in the
            // special case that we have nothing in our list, we just return null.
            if (theData.NumElements == 0)
                return null;

            // We don't support doubles for number of points!
            if (numPoints.TypeOfOneElement != typeof(int) && numPoints.TypeOfOneElement != typeof(long))
            {
                // N must be an int or a long. A double count is rejected rather than rounded.
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.FIRST_ARG_NOT_INT, "In reduceDataToNPoints function, reduction factor must be an integer.");
            }

            BVDataItem new_data = theData.GetNewEmptyClone(numPoints.GetItemAsLong(0));
            BVDataItem new_indep = theIndepData.GetNewEmptyClone(numPoints.GetItemAsLong(0));
            
            // Truncate the overlap if the user has different arrays.
            long numpts = theData.NumElements;
            long numpts2 = theIndepData.NumElements;
            // Only the prefix the two arrays share is thinned.
            numpts = Math.Min(numpts, numpts2);

            // The first and last points are kept on their own and each chunk yields two points.
            // That spreads numpts - 2 interior points over (N - 2) / 2 chunks. For example, numpts
            // 1002 and N 302 give 2000 / 300 = 6.67: a nominal size of 6 with a fraction of 0.67.
            double chunk_size = 2 * (numpts - 2) / (numPoints.GetItemAsDouble(0) - 2.0);
            long iNominalChunkSize = (long)Math.Floor(chunk_size);
            // From here on, chunk_size holds only the fractional part. It is fed into the running
            // remainder.
            chunk_size -= iNominalChunkSize;

            // A nominal chunk of 2 or less would not thin anything. A copy of the shared prefix is
            // returned instead. This also covers N at or above the point count, and any negative
            // result.
            if (iNominalChunkSize <= 2)
            {
                return new VariableReference(
                             new Variable((BVDataItem)((IBVBundleItemReadOnly)theData).Clone((AllocLengthDataType)numpts)
                             , (BVDataItem)((IBVBundleItemReadOnly)theIndepData).Clone((AllocLengthDataType)numpts)));
            }

            // Add the first points.
            new_data.Append(theData, 0);
            new_indep.Append(theIndepData, 0);

            // If our vector is long enough, we'll use random sampling to 
            // reduce the number of points calculated/thinned.  Otherwise, try to preserve
            // the max/min points.
            // If it's less than 100,000,000, then just find the max/min in the series of chunks and use those 
            // points.
            System.Random r = null;
            // The list is filled only in sampling mode. Its capacity N + 2 is read through
            // GetItemAsInt.
            List<long> selectionOrder = new List<long>(numPoints.GetItemAsInt(0) + 2);
            if (numpts > LARGE_DATA_ALGORITHM_BREAKPOINT)
            {
                // Fixed seed so the sampling is repeatable.
                r = new Random(123456);
            }
            // The fractions accumulate here. Whenever the total reaches a whole number, that chunk
            // takes the extra points and the whole part is subtracted next round. A fraction of
            // 0.5 makes chunks alternate between nominal and nominal + 1.
            double MaxMin_fractional_remainder = 0;
            long reuse_chunk_count = 0;
            // Only interior points 1 to numpts - 2 are chunked. The first and last points are
            // appended outside the loop.
            for (long chunk_start_idx = 1; chunk_start_idx < numpts - 1;)
            {
                if (reuse_chunk_count > 0)
                {
                    MaxMin_fractional_remainder -= reuse_chunk_count;
                }
                MaxMin_fractional_remainder += chunk_size;
                reuse_chunk_count = (long)Math.Floor(MaxMin_fractional_remainder);
                // If this chunk would leave fewer than a nominal chunk of interior points, the
                // next check stretches it to end at numpts - 1 so no short chunk is left.
                long chunk_end = chunk_start_idx + iNominalChunkSize + reuse_chunk_count;

                // Would we reduce this next point? If so, we grab the rest of the points.
                if (
                    chunk_end < (numpts - 1)
                    && (numpts - 1 - chunk_end) < iNominalChunkSize
                )
                    reuse_chunk_count = numpts - 1 - (chunk_start_idx + iNominalChunkSize);

                if (numpts > LARGE_DATA_ALGORITHM_BREAKPOINT)
                {
                    
                    // Pick two random points from this chunk.
                    long randOne = chunk_start_idx + r.Next((int)iNominalChunkSize);
                    // Random.Next(n) returns 0 to n - 1, so samples fall only within the nominal
                    // part of the chunk. iNominalChunkSize must fit in an int.
                    long randTwo = chunk_start_idx + r.Next((int)iNominalChunkSize);
                    // A coinciding pair is redrawn once only, so a duplicate index can still
                    // remain.
                    if (randOne == randTwo)
                        randTwo = chunk_start_idx + r.Next((int)iNominalChunkSize); // only once more - these generated numbers rarely coincide as it is
                    // Samples are clamped below the last index, which is appended separately at
                    // the end.
                    if (randOne > (numpts - 2))
                        randOne = numpts - 2;
                    if (randTwo > (numpts - 2))
                        randTwo = numpts - 2;
                    // put in the correct order by value
                    if (randOne > randTwo)
                    {
                        long temp = randTwo;
                        randTwo = randOne;
                        randOne = temp;
                    }
                    selectionOrder.Add(randOne);
                    selectionOrder.Add(randTwo); 
                }
                else if ( theData.TypeOfOneElement == typeof(long) 
                       || theData.TypeOfOneElement == typeof(int))
                {
                    // Integer data is compared as long so large values keep their exact order. The
                    // indices start at 0 but are always overwritten, because the loop runs at
                    // least once.
                    long min_idx = 0;
                    long max_idx = 0;
                    long max = long.MinValue;
                    long min = long.MaxValue;
                    for (long i = chunk_start_idx; i < chunk_start_idx + iNominalChunkSize + reuse_chunk_count && i < (numpts - 1); i++)
                    {
                        long this_val = theData.GetItemAsLong(i);
                        if (this_val < min)
                        {
                            min = this_val;
                            min_idx = i;
                        }
                        if (this_val > max)
                        {
                            max = this_val;
                            max_idx = i;
                        }
                    }

                    // Set a reasonable Indep value for this set of points
                    long idx = Math.Min(chunk_start_idx + (iNominalChunkSize + reuse_chunk_count) / 2, numpts - 2);

                    // The independent index is the chunk midpoint, clamped to numpts - 2 so it
                    // never lands on the final point.
                    if (max_idx < min_idx)
                    {
                        // max is the lower index, append it first
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    else if (min_idx < max_idx)
                    {
                        // min is the lower index, append it first
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    else
                    {
                        // min and max are the same point, so it is appended twice
                        new_data.Append(theData, max_idx);
                        // A chunk whose min and max share an index still contributes two points,
                        // keeping the output near N entries.
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                else if (theData.TypeOfOneElement == typeof(string))
                {
                	// String arrays don't have a min and max.
                    // Let's just get the values at chunk_size/3 and 2*chunk_size/3.
                    new_data.Append(theData, chunk_start_idx + (iNominalChunkSize + reuse_chunk_count) / 3);
                    // For strings, the values at one third and two thirds of the chunk are kept,
                    // each with its own independent value. For example, chunk start 1 and size 9
                    // give indices 4 and 7.
                    new_indep.Append(theIndepData, chunk_start_idx + (iNominalChunkSize + reuse_chunk_count) / 3);
                    new_data.Append(theData, chunk_start_idx + 2 * (iNominalChunkSize + reuse_chunk_count) / 3);
                    new_indep.Append(theIndepData, chunk_start_idx + 2 * (iNominalChunkSize + reuse_chunk_count) / 3);
                }
                else
                {
                    // We need to check to make sure we don't step over our ending range because we're at the end of the vector
                    // already!
                    long min_idx = 0;
                    // Every other type, including float and MinMaxAvgDataPoint, is compared after
                    // reading it as a double.
                    long max_idx = 0;
                    double max = double.MinValue;
                    double min = double.MaxValue;
                    for (long i = chunk_start_idx; i < chunk_start_idx + iNominalChunkSize + reuse_chunk_count && i < (numpts - 1); i++)
                    {
                        double this_val = theData.GetItemAsDouble(i);
                        if (this_val < min)
                        {
                            min = this_val;
                            min_idx = i;
                        }
                        if (this_val > max)
                        {
                            max = this_val;
                            max_idx = i;
                        }
                    }

                    // Set a reasonable Indep value for this set of points
                    long idx = Math.Min(chunk_start_idx + (iNominalChunkSize + reuse_chunk_count) / 2, numpts - 2);

                    if (max_idx < min_idx)
                    {
                        // max is the lower index, append it first
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    else if (min_idx < max_idx)
                    {
                        // min is the lower index, append it first
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    else
                    {
                        // min and max are the same point, so it is appended twice
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                // The next chunk starts after this chunk's actual size, including any extra
                // points.
                chunk_start_idx += iNominalChunkSize + reuse_chunk_count;
            }

            // Only when random sampling was used, append the selected points.
            if (numpts > LARGE_DATA_ALGORITHM_BREAKPOINT)
            {
                // Sampled indices are appended only after the loop, data first and then
                // independent values. Each uses its own index, not a chunk midpoint.
                foreach (long a in selectionOrder)
                {
                    new_data.Append(theData, a);
                }
                foreach (long a in selectionOrder)
                {
                    new_indep.Append(theIndepData, a);
                } 
            }
            // Add the last point.
            new_data.Append(theData, numpts - 1);
            // The last shared point is always appended, so the output runs from the first point
            // through the chunk pairs to the last point.
            new_indep.Append(theIndepData, numpts - 1);

            return new VariableReference(new Variable(new_data, new_indep));
        }
    }
}
