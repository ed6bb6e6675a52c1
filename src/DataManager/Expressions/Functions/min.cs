/*
 * Finds the smallest element of the single argument and returns a reference to that one point,
 * paired with its independent point, with the position attached as IndexOfMin metadata. The
 * running minimum, the point count and the index are kept in _last_time_answers from one call to
 * the next. A call on a grown array therefore only scans the newly added tail. Real and integer
 * data compare values, and complex data compares magnitudes. MinMaxAvgDataPoint data returns the
 * min field of every point and clears the stored state. Unknown element types raise an
 * invalid-parameter error.
 */
using Keysight.BenchVue.DataManagerShared;
using System.Collections.Generic;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class min : Function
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
            // Reuses previous results only when all three entries are present; any other count
            // means a scan from point 0.
            if (_last_time_answers.Count == 3)
            {
                try
                {
                    // A missing key resets both values, so the method falls back to a full scan
                    // instead of failing.
                    lastNumPoints = (long)_last_time_answers["lastnumpoints"];
                    lastIndexOfMin = (long)_last_time_answers["lastindex"];
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    lastNumPoints = 0;
                    lastIndexOfMin = -1;
                }
            }
            IBVDataItemReadOnly d = p[0];
            if (d.NumElements == 0)
                return null;

            Atomic retVal = null;
            // When points are on record, the stored index is the starting answer and is kept if no
            // new point is smaller. Example: the stored min is -2.1 at index 7 of 50 points, and
            // the array now has 60 points with every new value above -2.1, so the result is still
            // index 7.
            long indexOfMin = lastNumPoints > 0 ? lastIndexOfMin : 0;
            if (d.TypeOfOneElement == typeof(double) || d.TypeOfOneElement == typeof(float))
            {
                double minValue = double.MaxValue;

                // The running minimum is seeded from the stored answer rather than
                // double.MaxValue. This assumes the first lastNumPoints values have not changed
                // since the last call.
                if (lastNumPoints > 0)
                {
                    try
                    {
                        minValue = (double)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        minValue = double.MaxValue;
                        lastNumPoints = 0;
                        lastIndexOfMin = -1;
                    }
                }
                // Only points from lastNumPoints onward are scanned. The strict < keeps the first
                // of equal minima, and NaN never compares smaller, so it is never chosen.
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    double iD = d.GetItemAsDouble(i);
                    if (iD < minValue)
                    {
                        indexOfMin = i;
                        minValue = iD;
                    }
                }
                // With no independent axis, the point's own index is wrapped as a data item and
                // used as its x value.
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin),  BVDataItem.CreateDataItem(indexOfMin)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin), indep[0].GetIndexRange(indexOfMin, indexOfMin)));
                }
                if (indexOfMin != lastIndexOfMin)
                {
                    lastIndexOfMin = indexOfMin;
                }

                try
                {
                   
                    // Exactly three entries are written, so the Count == 3 test passes on the next
                    // call. The full length is stored, so that call resumes after the last point
                    // seen here.
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                }
                catch (System.Threading.ThreadAbortException)
                {

                    // Same writes as the try block. ThreadAbortException is re-raised
                    // automatically when this catch block finishes.
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                }
                // IndexOfMin metadata carries the chosen position on the result.
                retVal.AddMetadata(IndexOfMin.CreateInstance(indexOfMin));
            }
            else if (d.TypeOfOneElement == typeof(int) || d.TypeOfOneElement == typeof(long))
            {
                // int and long data use long comparison. The stored answer is boxed as long and
                // read back with a long cast.
                long minValue = long.MaxValue;

                if (lastNumPoints > 0)
                {
                    try
                    {
                        minValue = (long)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        minValue = long.MaxValue;
                        lastNumPoints = 0;
                        lastIndexOfMin = -1;
                    }
                }
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    long iD = d.GetItemAsLong(i);
                    if (iD < minValue)
                    {
                        indexOfMin = i;
                        minValue = iD;
                    }
                }
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin),  BVDataItem.CreateDataItem(indexOfMin)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin), indep[0].GetIndexRange(indexOfMin, indexOfMin)));
                }
                if (indexOfMin != lastIndexOfMin)
                {
                    lastIndexOfMin = indexOfMin;
                }

                try
                {
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                 }
                catch (System.Threading.ThreadAbortException)
                {

                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                }

                retVal.AddMetadata(IndexOfMin.CreateInstance(indexOfMin));
            }
            else if (d.TypeOfOneElement == typeof(Complex))
            {
                double minValue = double.MaxValue;

                if (lastNumPoints > 0)
                {
                    try
                    {
                        minValue = (double)_last_time_answers["answers"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        minValue = double.MaxValue;
                        lastNumPoints = 0;
                        lastIndexOfMin = -1;
                    }
                }
                for (long i = lastNumPoints; i < d.NumElements; i++)
                {
                    // Complex points are ranked by magnitude, so 0.6+0.8i (magnitude 1) is smaller
                    // than -2+0i (magnitude 2). The magnitude, not the complex value, is what gets
                    // stored.
                    double iD = d.GetItemAsComplex(i).Magnitude;
                    if (iD < minValue)
                    {
                        minValue = iD;
                        indexOfMin = i;
                    }
                }
                if (indep[0] == null)
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin),  BVDataItem.CreateDataItem(indexOfMin)));
                }
                else
                {
                    retVal = new VariableReference(new Variable(p[0].GetIndexRange(indexOfMin, indexOfMin), indep[0].GetIndexRange(indexOfMin, indexOfMin)));
                }
                if (indexOfMin != lastIndexOfMin)
                {
                    lastIndexOfMin = indexOfMin;
                }

                try
                {
                   
                   
                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                 }
                catch (System.Threading.ThreadAbortException)
                {

                    _last_time_answers.Clear();
                    _last_time_answers["answers"] = minValue;
                    _last_time_answers["lastnumpoints"] = d.NumElements;
                    _last_time_answers["lastindex"] = lastIndexOfMin;
                }
                retVal.AddMetadata(IndexOfMin.CreateInstance(indexOfMin));
            }
            else if (d.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                // No single minimum is chosen here: each point's min field is copied into a new
                // array of the same length.
                ISpoolableDataArray<double> res = SpoolableArrayFactory<double>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {
                    res[i] = d.GetItemAsMinMaxAvgDataPoint(i).min;
                }

                retVal = Atomic.CreateFromData(res);
                // the indexOfMin is unknown in this case... we return the whole independent array.
                if (indep[0] != null)
                    retVal = new VariableReference(new Variable(BVDataItem.CreateDataItem(res), indep[0].GetIndexRange(0, d.NumElements - 1)));
                // Clearing sets Count to 0, so the next call does a full scan.
                _last_time_answers.Clear();
            }
            else
            {
                // Element types not handled above end evaluation with an invalid-parameter error.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Got an unrecognized data type in the min() function.");
            }

            return retVal;
        }
    }
}
