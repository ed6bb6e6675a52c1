/*
 * Counts how many dep values fall into evenly spaced bins between a minimum and a maximum and
 * returns the counts as dep data against the bin edges as indep data. The range comes from the
 * optional third and fourth parameters, or from a scan of the data for either one left out. A
 * leading bin and a trailing bin collect values below and above that range. Edges are turned into
 * int or long when the dep data holds that type, and stay double otherwise.
 */
using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // This function is designed to act on a dep data array whose members are very close in
    // value over short sequences. It is useful for combining with the getReducedDataForRectangularDisplay
    // function to plot dep data with large swings in value. This can happen when collecting
    // multiple data segments within a single measurement. After applying this function to the
    // dep data, the plot functions can use the bins and labels to more quickly and efficiently
    // plot all the data.
    [Obfuscation(Exclude=true, ApplyToMembers=false)]
    class histogram : Function
    {
        /// <summary>
        /// Parameters are the dep data, the bin count, then an optional minimum and an optional
        /// maximum.
        /// </summary>
        protected override int LeastNumParameters { get { return 2; } }
        protected override int MostNumParameters { get { return 4; } }
        public override bool CanCalculateIncrementally { get { return false; } }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly dep_data = p[0];
            // An empty data set gives null, not an empty histogram.
            if (dep_data.NumElements == 0)
            {
                return null;
            }

            int numBins = p[1].GetItemAsInt(0);

            double rangeMax = 0.0;
            double rangeMin = 0.0;
            if (p.Count() > 2)
                rangeMin = p[2].GetItemAsDouble(0);
            else
            {
                // Without an explicit minimum or maximum, each is found with its own full pass
                // over the data.
                rangeMin = Double.MaxValue;
                for (long i = 0; i < dep_data.NumElements; ++i)
                {
                    double x = dep_data.GetItemAsDouble(i);
                    if (x < rangeMin)
                        rangeMin = x;
                }
            }
            if (p.Count() > 3)
                rangeMax = p[3].GetItemAsDouble(0);
            else
            {
                rangeMax = Double.MinValue;
                for (long i = 0; i < dep_data.NumElements; ++i)
                {
                    double x = dep_data.GetItemAsDouble(i);
                    if (x > rangeMax)
                        rangeMax = x;
                }
            }

            // Reversed limits are swapped, so an explicit range may be given in either order.
            if (rangeMax < rangeMin)
            {
                double t = rangeMax;
                rangeMax = rangeMin;
                rangeMin = t;
            }

            double inc = (rangeMax - rangeMin);
            double[] bins = null;
            // When every value is equal, or both limits match, there is one real bin at that
            // value, flanked by the catch-all edges.
            if (rangeMax == rangeMin)
            {
                numBins = 3;
                bins = new double[numBins];
                bins[0] = Double.MinValue;
                bins[1] = rangeMax;
                bins[2] = Double.MaxValue;
            }
            else
            {
                // The requested count is widened by two catch-all bins: range 0 to 10 with 5 bins
                // gives delta 2 and edges MinValue, 0, 2, 4, 6, 8, 10.
                double delta = inc / numBins;
                numBins += 2;
                bins = new double[numBins];
                bins[0] = double.MinValue;
                double start = rangeMin;
                for (int i = 1; i < numBins-1; ++i)
                {
                    bins[i] = start;
                    start += delta;
                }
                bins[numBins-1] = start;
            }

            if (numBins > 2)
                bins[1] -= Double.Epsilon;
            if (numBins > 3)
            {
                // The top edge comes from summing delta, so it is set back to rangeMax exactly;
                // this keeps the x == rangeMax test below meaningful.
                bins[numBins-1] = rangeMax;
                bins[numBins-1] += Double.Epsilon;
            }

            // Count i holds values from edge i up to edge i + 1; the last count holds values above
            // the last edge.
            int[] values = new int[numBins];

            for (long i=0; i<dep_data.NumElements; ++i)
            {
                double x = dep_data.GetItemAsDouble(i);
                bool found = false;
                // Each value is matched by a linear scan of the edges, so the cost grows with data
                // length times bin count.
                for (long j = 0; j < numBins - 1; ++j)
                {
                    if (bins[j] <= x && bins[j+1] > x)
                    {
                        values[j] ++;
                        found = true;
                        break;
                    }
                } 
                // A value equal to rangeMax misses because the top test is strict, and goes to the
                // last real bin; in the example above, 10 is counted with 8 to 10.
                if (!found)
                {
                    if (x == rangeMax)
                        values[numBins - 2]++;
                    else if (x > rangeMax)
                        values[numBins - 1]++;
                }   
            }

            Atomic retval = null;
            if (dep_data.TypeOfOneElement == typeof(int))
            {
                int[] real_bins = new int[numBins];
                for (long i=0; i<numBins; i++)
                {
                    // Adding 0.1 before rounding down keeps an edge such as 2.9999999 from summed
                    // steps at 3; edges outside the integer range are clamped to it.
                    real_bins[i] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Floor(bins[i] + 0.1)));
                }
                // The counts are always int, whatever the dep type, and are paired with the edges
                // as indep data.
                retval = new VariableReference(new Variable(BVDataItem.CreateDataItem(values), 
                                                            BVDataItem.CreateDataItem(real_bins)));
            }
            else if (dep_data.TypeOfOneElement == typeof(long))
            {
                long[] real_bins = new long[numBins];
                for (long i=0; i<numBins; i++)
                {
                    // Edges beyond the long range, such as the catch-all edges, are clamped rather
                    // than cast.
                    real_bins[i] = bins[i] >= long.MaxValue ? long.MaxValue : bins[i] <= long.MinValue ? long.MinValue : (long)Math.Floor(bins[i] + 0.1);
                }
                retval = new VariableReference(new Variable(BVDataItem.CreateDataItem(values), 
                                                            BVDataItem.CreateDataItem(real_bins)));
            }
            else
            {
                retval = new VariableReference(new Variable(BVDataItem.CreateDataItem(values), 
                                                            BVDataItem.CreateDataItem(bins)));
            }
            return retval;
        }
    }
}
