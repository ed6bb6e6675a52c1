/*
 * Reduces the single argument to one MinMaxAvgDataPoint holding its smallest value, largest value
 * and mean. IndexOfMin and IndexOfMax metadata record where the extremes were found. The running
 * sum, both extremes, both indices and the point count are kept in six entries of
 * _last_time_answers. A later call on a longer array therefore only folds in the new points. Every
 * element is read through GetItemAsDouble, and no branch depends on element type.
 */
using Keysight.BenchVue.DataManagerShared;
using System.Collections.Generic;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class minmaxavg : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get { return 1; }
        }

        public override bool CanCalculateIncrementally
        {
            get { return false; }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            long lastNumPoints = 0;
            long lastIndexOfMin = -1;
            long lastIndexOfMax =  -1;
            double lastSum = 0.0;
            double lastMinVal =  double.MaxValue;
            double lastMaxVal = double.MinValue;
            // All six entries must be present to resume; any other count starts from zero with
            // empty extremes.
            if (_last_time_answers.Count == 6)
            {
                try
                {
                    // A missing key resets every running value to its starting state, so the next
                    // loop covers all points.
                    lastNumPoints = (long)_last_time_answers["lastnumpoints"];
                    lastIndexOfMin = (long)_last_time_answers["lastminindex"];
                    lastIndexOfMax = (long)_last_time_answers["lastmaxindex"];
                    lastSum = (double)_last_time_answers["lastsum"];
                    lastMinVal = (double)_last_time_answers["lastmin"];
                    lastMaxVal = (double)_last_time_answers["lastmax"];
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    lastNumPoints = 0;
                    lastIndexOfMin = -1;
                    lastIndexOfMax = -1;
                    lastSum = 0.0;
                    lastMinVal = double.MaxValue;
                    lastMaxVal = double.MinValue;
                }
            }
            IBVDataItemReadOnly d = p[0];
            if (d.NumElements == 0)
                return null;

            Atomic retVal = null;

            // The running values are seeded from the stored state, which assumes the first
            // lastNumPoints values have not changed.
            double sum = lastSum;
            double minValue = lastMinVal;
            double maxValue = lastMaxVal;
            // A stored index of -1 (no previous data) becomes 0, so a valid index is always
            // reported.
            long indexOfMin = System.Math.Max(0, lastIndexOfMin);
            long indexOfMax = System.Math.Max(0, lastIndexOfMax);
            // Each new point adds to the sum and is tested against both extremes. With no stored
            // state, the first point becomes both the minimum and the maximum.
            for(long i = lastNumPoints; i < d.NumElements;i++)
            {
                double iD = d.GetItemAsDouble(i);
                sum += iD;
                if (minValue > iD)
                {
                    indexOfMin = i;
                    minValue = iD;
                }
                if (maxValue < iD)
                {
                    indexOfMax = i;
                    maxValue = iD;
                }
            }
            
            // The mean divides the running sum by the full count. Example: 4 earlier points with
            // sum 10 plus new points 3 and 5 give sum 18 over 6 points, so the average is 3.
            retVal = Atomic.CreateFromData(new MinMaxAvgDataPoint(minValue, maxValue, sum / d.NumElements));
            if (indexOfMax != lastIndexOfMax)
            {
                lastIndexOfMax = indexOfMax;
            }
            if (indexOfMin != lastIndexOfMin)
            {
                lastIndexOfMin = indexOfMin;
            }
            try
            {
                
                // Exactly six entries are written, matching the Count == 6 test of the next call.
                // The full length is stored, so that call resumes after the last point seen here.
                _last_time_answers.Clear();
                _last_time_answers["lastmax"] = maxValue;
                _last_time_answers["lastmin"] = minValue;
                _last_time_answers["lastnumpoints"] = d.NumElements;
                _last_time_answers["lastsum"] = sum;
                _last_time_answers["lastmaxindex"] = lastIndexOfMax;
                _last_time_answers["lastminindex"] = lastIndexOfMin;
            }
            catch (System.Threading.ThreadAbortException)
            {

                // Repeats the six writes. ThreadAbortException is re-raised automatically at the
                // end of this catch block.
                _last_time_answers.Clear();
                _last_time_answers["lastmax"] = maxValue;
                _last_time_answers["lastmin"] = minValue;
                _last_time_answers["lastnumpoints"] = d.NumElements;
                _last_time_answers["lastsum"] = sum;
                _last_time_answers["lastmaxindex"] = lastIndexOfMax;
                _last_time_answers["lastminindex"] = lastIndexOfMin;
            }
            // Both positions travel on the returned value as metadata.
            retVal.AddMetadata(IndexOfMax.CreateInstance(indexOfMax));
            retVal.AddMetadata(IndexOfMin.CreateInstance(indexOfMin));
            return retVal;
        }
    }
}
