/*
 * Finds the largest element of the single argument and returns a reference to that one point,
 * paired with its independent point, with the position attached as IndexOfMax metadata. Between
 * calls it keeps the running maximum, the point count and the index in _last_time_answers. A later
 * call on a longer array therefore scans only the points added since. Real and integer data
 * compare values, and complex data compares magnitudes. MinMaxAvgDataPoint data instead returns
 * the max field of every point and clears the stored state. Other element types raise an
 * invalid-parameter error.
 */
using Keysight.BenchVue.DataManagerShared;
using System.Collections.Generic;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class max : Function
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
            long lastIndexOfMax = -1;
            // Stored state is used only when exactly three entries are present. Otherwise the scan
            // starts at point 0 with no previous index.
            if (_last_time_answers.Count == 3)
            {
                try
                {
                    // The count and index are unboxed as long, the type they are written with
                    // below. A missing key falls back to a full scan.
                    lastNumPoints = (long)_last_time_answers["lastnumpoints"];
                    lastIndexOfMax = (long)_last_time_answers["lastindex"];
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    lastNumPoints = 0;
                    lastIndexOfMax = -1;
                }
            }

            IBVDataItemReadOnly d = p[0];
            if (d.NumElements == 0)
                return null;

            Atomic retVal = null;
            // Starts from the remembered index when it lies inside the current array, otherwise
            // from 0, so the old position is reported when no new point beats the stored maximum.
            // Example: the stored max is at index 42 of 100 points, and the array now has 120
            // points with nothing larger after index 99, so the result stays at 42.
            long indexOfMax = (lastIndexOfMax > 0 && lastIndexOfMax < d.NumElements) ? lastIndexOfMax : 0;
            if (d.TypeOfOneElement == typeof(double) || d.TypeOfOneElement == typeof(float))
            {
                double maxValue = double.MinValue;
                // With earlier points on record, the running maximum starts from the stored answer
                // instead of double.MinValue. This relies on the earlier points being unchanged
                // and on the count only growing.
                if (lastNumPoints > 0)
                {
                    try
                    {
                        maxValue = (double)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        maxValue = double.MaxValue;
                        lastNumPoints = 0;
                        lastIndexOfMax = -1;
                    }
                }
                // Only points from lastNumPoints onward are examined. The strict > keeps the first
                // of equal maxima, and a NaN never compares greater, so it is never chosen.
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    double iD = d.GetItemAsDouble(i);
                    if (iD > maxValue)
                    {
                        indexOfMax = i;
                        maxValue = iD;
                    }
                }
                // Without an independent axis, the result pairs the maximum point with a data item
                // holding its index, so the index serves as the x value.
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax),  BVDataItem.CreateDataItem(indexOfMax)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax), indep[0].GetIndexRange(indexOfMax, indexOfMax)));
                }
                if (indexOfMax != lastIndexOfMax)
                {
                    lastIndexOfMax = indexOfMax;
                }
                try
                {
                   
                    // Exactly three entries are written, which matches the Count == 3 test at the
                    // start of the next call. The stored count is the full length, so the next
                    // scan resumes right after the last point seen here.
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                catch(System.Threading.ThreadAbortException)
                {

                    // The catch repeats the same three writes. The runtime raises
                    // ThreadAbortException again when the catch block ends, so the abort still
                    // propagates.
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                // The winning index travels on the returned value as metadata, so a caller can
                // read the position without searching the data again.
                retVal.AddMetadata(IndexOfMax.CreateInstance(indexOfMax));
            }
            else if (d.TypeOfOneElement == typeof(int) || d.TypeOfOneElement == typeof(long))
            {
                // int and long data are compared as long, and the stored answer is boxed as long
                // and read back with a long cast.
                long maxValue = long.MinValue;
                if (lastNumPoints > 0)
                {
                    try
                    {
                        maxValue = (long)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        maxValue = long.MaxValue;
                        lastNumPoints = 0;
                    }
                }
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    long iD = d.GetItemAsLong(i);
                    if (iD > maxValue)
                    {
                        indexOfMax = i;
                        maxValue = iD;
                        lastIndexOfMax = -1;
                    }
                }
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax), BVDataItem.CreateDataItem(indexOfMax)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax), indep[0].GetIndexRange(indexOfMax, indexOfMax)));
                }
                if (indexOfMax != lastIndexOfMax)
                {
                    lastIndexOfMax = indexOfMax;
                }

                try
                {
                   
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                catch (System.Threading.ThreadAbortException)
                {

                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                retVal.AddMetadata(IndexOfMax.CreateInstance(indexOfMax));
            }
            else if (d.TypeOfOneElement == typeof(Complex))
            {
                double maxValue = double.MinValue;
                if (lastNumPoints > 0)
                {
                    try
                    {
                        maxValue = (double)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        maxValue = double.MaxValue;
                        lastNumPoints = 0;
                        lastIndexOfMax = -1;
                    }
                }
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    // Complex points compete by magnitude, so 3+4i (magnitude 5) beats -4.5+0i
                    // (magnitude 4.5). The stored answer is that magnitude, not the complex value.
                    double iD = d.GetItemAsComplex(i).Magnitude;
                    if (iD > maxValue)
                    {
                        maxValue = iD;
                        indexOfMax = i;
                    }
                }
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax), BVDataItem.CreateDataItem(indexOfMax)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMax, indexOfMax), indep[0].GetIndexRange(indexOfMax, indexOfMax)));
                }
                if (indexOfMax != lastIndexOfMax)
                {
                    lastIndexOfMax = indexOfMax;
                }

                try
                {
                   
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                catch (System.Threading.ThreadAbortException)
                {

                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = maxValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMax;
                }
                retVal.AddMetadata(IndexOfMax.CreateInstance(indexOfMax));
            }
            else if (d.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
               
                // For MinMaxAvgDataPoint data no single maximum is chosen: the result is a new
                // array of each point's max field, the same length as the input.
                ISpoolableDataArray<double> res = SpoolableArrayFactory<double>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {
                    res[i] = d.GetItemAsMinMaxAvgDataPoint(i).max;
                   
                }

                retVal = Atomic.CreateFromData(res);
                // the indexOfMax is unknown in this case... we return the whole independent array.
                if (indep[0] != null)
                {
                    // With an independent axis, the array is paired with the full range 0 to
                    // NumElements - 1, so each max keeps its x value. Without one, the plain array
                    // is returned. In both cases no IndexOfMax metadata is added.
                    retVal = new VariableReference(new Variable(BVDataItem.CreateDataItem(res), indep[0].GetIndexRange(0, d.NumElements - 1)));
                }
                
                // Clearing leaves Count at 0, so the next call makes a full scan and does not
                // reuse state from this branch.
                _last_time_answers.Clear();
                
            }
            else
            {
                // Any element type not handled above ends evaluation with an invalid-parameter
                // error.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Got an unrecognized data type in the max() function.");
            }

            return retVal;
        }
    }
}
