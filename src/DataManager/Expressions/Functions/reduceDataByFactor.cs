using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// This method is a custom method for Trace Data Only.
    /// reduceDataByFactor (Dependent Data, integer or double value)    
    /// Like "reduceDataToNPoints" function, "reduceDataByFactor function will also reduce the 
    /// amount of data displayed. "reduceDataByFactor" splits the data into blocks whose size is
    /// derived from the reduction factor and keeps the min and max values of each block.
    /// The first and last data points are always preserved. If factor equal to 1, this function
    /// will give identical data without any reduction, return same data that user passed.
    /// For a factor of 3.5, the number of data points per block is 3.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class reduceDataByFactor : Function
    {
        /// <summary>
        /// reduceDataByFactor only work binary parameters which are dependent Data and Reduction Factor.
        /// </summary>
        protected override int LeastNumParameters
        {
            // Exactly two arguments are accepted: the trace values and the reduction factor.
            get { return 2; }
        }
        protected override int MostNumParameters
        {
            get { return 2; }
        }
        /// <summary>
        /// This method will not be calcualted incrementally.  This is due to the way that data
        /// is reduced - the max and min of each data block is found.  So, while some of the data
        /// may not have changed, the rest may, which would change which data gets used in the
        /// reduced equations - if run incrementally, it's possible that all of the data would
        /// have to be reexamined and thus you wouldn't see any performance benefit of running
        /// this incrementally.
        /// </summary>
        public override bool CanCalculateIncrementally
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Evaluate function for reduceDataByFactor, it will take three parameter which are dependent Data, Reduction Factor and Independent Data, it will invoke GetReducedTraceData method for reduction of data and return the reduced data and independent data.
        /// </summary>
        /// <param name="p">Array of IBVDataItemReadOnly in which passed reconstitute parameter will be dependent data and reduced factor</param>
        /// <param name="indep">independent data of reconstitute data</param>
        /// <returns></returns>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            // p[0] holds the trace values, p[1] the reduction factor, and indep[0] the trace's
            // independent axis.
            IBVDataItemReadOnly theData = p[0];
            IBVDataItemReadOnly theIndepData = indep[0];
            IBVDataItemReadOnly reductionFactor = p[1];
            // We have to be careful here, since we can take the min/max values of 
            // a list since there may be some Strings in the list.  So, in the
            // special case that we have nothing in our list, we just return null.
            if (theData.NumElements == 0)
                return null;
            // Only long, int and double factors are accepted. The factor is read as a double, so a
            // fractional factor such as 3.5 keeps its fraction until GetRealBucketSize truncates
            // the bucket size.
            if (reductionFactor.TypeOfOneElement != typeof(long) &&
                reductionFactor.TypeOfOneElement != typeof(int) &&
                reductionFactor.TypeOfOneElement != typeof(double))
            {
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.FIRST_ARG_NOT_INT, "Reduction factor must be an integer or a double.");
            }
            // We can't work on complex values, since the min/max of complex number is a bit weird!
            if (theIndepData.TypeOfOneElement == typeof(System.Numerics.Complex) ||
                theData.TypeOfOneElement == typeof(System.Numerics.Complex))
            {
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.FIRST_ARG_NOT_INT, "reduceDataByFactor function doesn't work for complex data.");
            }
            double factor = reductionFactor.GetItemAsDouble(0);
            if (!(factor > 0.0))
            {
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.FIRST_ARG_NOT_INT, "Reduction factor must be greater than zero.");
            }
            return GetReducedTraceData(theData, theIndepData, factor);
        }

        /// <summary>
        /// This method will take dependentdata, independent data and factor and reduced the data of dependent and independent data of trace by giiven factor, 
        /// Also it preserve the first item of dependent and independent data for the first
        /// and last items of the dependent and independent data arrays, if those values correspond to 
        /// the maximum or minimum points within the interval of indeces preserved.   
        /// </summary>
        /// <param name="theData">dependent data of trace</param>
        /// <param name="theIndepData">indpendent data of trace</param>
        /// <param name="factor">factor by which data need to be reduced</param>
        /// <returns>It will return reduced dependent data and reduced independent data as VaraibleReference class</returns>
        private Atomic GetReducedTraceData(IBVDataItemReadOnly theData, IBVDataItemReadOnly theIndepData, double factor)
        {
            // With two or fewer points there is nothing to thin, so full copies of both arrays
            // come back unchanged, even if their lengths differ.
            if (theIndepData.NumElements <= 2 || theData.NumElements <= 2)
            {
                return new VariableReference(
                             new Variable((BVDataItem)((IBVBundleItemReadOnly)theData).Clone((AllocLengthDataType)(theData.NumElements))
                             , (BVDataItem)((IBVBundleItemReadOnly)theIndepData).Clone((AllocLengthDataType)(theIndepData.NumElements))));
            }
            long numpts = theData.NumElements;

            // Truncate the overlap if the user has different arrays.
            long numpts2 = theIndepData.NumElements;

            // Only the prefix the two arrays share is thinned, so every index below numpts is
            // valid in both.
            numpts = Math.Min(numpts, numpts2);

            long tru_factor;
            long real_bucket_size = GetRealBucketSize(numpts, factor, out tru_factor);
            // The output gets at most two points per bucket, plus the first point, the last point
            // and the leftover block. For example, 1000 points in buckets of 4 give 2 * 1000 / 4 +
            // 4 = 504.
            long allocation_guess = 2 * (numpts) / real_bucket_size + 4;
            BVDataItem new_data = theData.GetNewEmptyClone(allocation_guess);
            BVDataItem new_indep = theIndepData.GetNewEmptyClone(allocation_guess);

            // Add the first points.
            new_data.Append(theData, 0);
            // Index 0 is always kept. The later appends skip index 0 (the "> 0" checks), so it is
            // never added twice.
            new_indep.Append(theIndepData, 0);
            long min_idx = -1;
            long max_idx = -1;
            // The final bucket may be partial. The inner loop stops at numpts.
            for (long i = 0; i < numpts; i += real_bucket_size)
            {
                // Starting from the extreme values lets the first element set both min and max.
                // NaN never compares, so an all-NaN bucket leaves both indices at the bucket
                // start.
                double min = double.MaxValue;
                double max = double.MinValue;
                // This is just in case we never set these - shouldn't ever happen.
                min_idx = i;
                max_idx = i;

                for (long j = i; j < (i + real_bucket_size); j++)
                {
                    if (j >= numpts) break;
                    double this_val = theData.GetItemAsDouble(j);
                    if (this_val > max)
                    {
                        max = this_val;
                        max_idx = j;
                    }

                    if (this_val < min)
                    {
                        min = this_val;
                        min_idx = j;
                    }
                }

                // Set a reasonable Indep value for this set of points
                long idx = Math.Min(i + real_bucket_size / 2, numpts - 1);

                // Min and max are appended in index order so the thinned trace keeps its sample
                // order. Both take the bucket's midpoint independent value, so the pair shares one
                // x position.
                if (max_idx > min_idx)
                {
                    if (min_idx > 0)
                    {
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    if (max_idx > 0)
                    {
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                else if (min_idx > max_idx)
                {
                    if (max_idx > 0)
                    {
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    if (min_idx > 0)
                    {
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                else if (min_idx > 0)
                {
                    // min and max indeces are the same - single point only
                    new_data.Append(theData, min_idx);
                    new_indep.Append(theIndepData, idx);
                }
            }
            // What if some points remain at the end?
            if (tru_factor > 1)
            {
                // This runs only when more than one point is left over after the full buckets. The
                // last tru_factor points are scanned again as one block and reported at an
                // independent index near the block's middle. For example, with numpts 103 and
                // tru_factor 3, idx is Math.Min(102, 103 - 1) = 102.
                double min = double.MaxValue;
                double max = double.MinValue;
                // This is just in case we never set these - shouldn't ever happen.
                min_idx = numpts - tru_factor;
                max_idx = numpts - tru_factor;
                for (long j = numpts - tru_factor; j < numpts; j++)
                {
                    double this_val = theData.GetItemAsDouble(j);
                    if (this_val > max)
                    {
                        max = this_val;
                        max_idx = j;
                    }

                    if (this_val < min)
                    {
                        min = this_val;
                        min_idx = j;
                    }
                }

                // Set a reasonable Indep value for this set of points
                long idx = Math.Min(numpts - 1, numpts - tru_factor / 2);
                if (max_idx > min_idx)
                {
                    if (min_idx > 0)
                    {
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    if (max_idx > 0)
                    {
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                else if (min_idx > max_idx)
                {
                    if (max_idx > 0)
                    {
                        new_data.Append(theData, max_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                    if (min_idx > 0)
                    {
                        new_data.Append(theData, min_idx);
                        new_indep.Append(theIndepData, idx);
                    }
                }
                else if (min_idx > 0)
                {
                    // min and max indeces are the same - single point only
                    new_data.Append(theData, min_idx);
                    new_indep.Append(theIndepData, idx);
                }
            }

            // Add the last point unless it was already appended.
            if (min_idx != (numpts - 1) && max_idx != (numpts - 1))
            {
                // min_idx and max_idx still hold the last block scanned. The final point is added
                // only if that block did not already append it.
                new_data.Append(theData, numpts - 1);
                new_indep.Append(theIndepData, numpts - 1);
            }

            return new VariableReference(new Variable(new_data, new_indep));
        }
        /// <summary>
        /// It will return the bucket size for batch of element from total element defined by ptcount, reduction factor is that paramter by which dependent and independent dat of trace will reduce
        /// </summary>
        /// <param name="ptCount"></param> Represents element count
        /// <param name="reductionFactor"></param> Reduction factor of dependent and independent data
        /// <param name="Overflow"></param> number of elements left over after the full buckets
        /// <returns></returns>
        private long GetRealBucketSize(long ptCount, double reductionFactor, out long Overflow)
        {
            // A factor above 1 is inverted, so 4 and 0.25 both give a bucket size of 4. A factor
            // of 1 gives a bucket size of 1 and no leftover points.
            if (reductionFactor > 1.0)
            {
                reductionFactor = 1.0 / reductionFactor;
            }
            double foo = ptCount * reductionFactor;
            // ptCount cancels out, leaving roughly 1/f truncated. With factor 3.5 and 1000 points:
            // foo is 285.71, 1000 / 285.71 = 3.5, and the bucket size is 3.
            long retval = (long)(ptCount / foo);
            // The leftover is the points past the last full bucket. 1000 % 3 = 1, so the tail
            // block is skipped. With 1001 points the leftover is 2 and the tail block runs.
            Overflow = ptCount % retval;

            return retval;
        }
    }
}
