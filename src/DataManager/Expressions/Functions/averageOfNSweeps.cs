/*
 * Computes a trailing moving average of a dependent series over a window of N points, where N is
 * the second argument. Evaluate checks that N is given as a single value and that the dependent
 * and independent series are non-empty and of equal length. It then walks the series once, summing
 * each window fetched through GetIndexRange and dividing by the number of items returned. The
 * first point passes through unchanged, and the result pairs the averaged values as doubles with
 * the independent values read as longs.
 */
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class averageOfNSweeps : Function
    {
        #region Required Members

        /// <summary>
        /// Exactly two parameters are taken: the data series and the window size N.
        /// </summary>
        protected override int LeastNumParameters
        { 
            get
            {
                return 2;
            } 
        }

        protected override int MostNumParameters
        { 
            get
            {
                return 2;
            }
        }
        public override bool CanCalculateIncrementally
        {
            get
            { 
                return false;
            }
        }
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly datay = p[0];
            IBVDataItemReadOnly numberOfSweepsItem = p[1];
            // The window size must be a single value, because only element 0 is read below.
            if (numberOfSweepsItem.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ArgInvalid_ExprMustBeType, "NumberOfSweeps has to be an integer");
            }
            long numberOfSweeps = numberOfSweepsItem.GetItemAsLong(0);
            var datax = indep[0];
            // Empty input yields null rather than an empty series.
            if (datay.NumElements == 0 || datax.NumElements == 0)
            {
                // can't compute, no input data
                return null;
            }

            // Each output point reuses the x value at the same index, so the two series must line
            // up one to one.
            if (datay.NumElements != datax.NumElements)
            {
                // x and y don't line up
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Dependent Data and Independent Data should have same number of elements");
            }

            // Floating-point data is handled here; the integer branch below differs only in
            // reading elements through GetItemAsLong before summing in double.
            if (datay.TypeOfOneElement == typeof(double) || datay.TypeOfOneElement == typeof(float))
            {
                var yValues = SpoolableDataArray<double>.CreateWithCapacity(datay.NumElements);
                var xValues = SpoolableDataArray<long>.CreateWithCapacity(datax.NumElements);
                // Index 0 has no earlier points, so its value is copied as is and the loop starts
                // at 1.
                yValues[0] = datay.GetItemAsDouble(0);
                xValues[0] = datax.GetItemAsLong(0);
                for (long i = 1; i < datay.NumElements; i++)
                {
                    // The window starts at i - N + 1, clamped at 0 so that early points average
                    // over whatever precedes them. With N = 3, i = 1 gives start 0, a range of two
                    // points, and i = 5 gives start 3, a range of 3 to 5.
                    long startIndex = i - numberOfSweeps + 1 < 0 ? 0 : i - numberOfSweeps + 1;
                    var result = datay.GetIndexRange(startIndex, i);
                    double sum = 0.0;
                    long numOfitems = 0;
                    for (long j = 0; j < result.NumElements; j++)
                    {
                        sum += result.GetItemAsDouble(j);
                        numOfitems++;
                    }
                    // Dividing by the number of items actually returned keeps the clamped early
                    // windows true averages instead of dividing by N.
                    double yValue = (sum / numOfitems);
                    yValues[i] = yValue;
                    xValues[i] = datax.GetItemAsLong(i);
                }
                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }
            if (datay.TypeOfOneElement == typeof(int) || datay.TypeOfOneElement == typeof(long))
            {
                var yValues = SpoolableDataArray<double>.CreateWithCapacity(datay.NumElements);
                var xValues = SpoolableDataArray<long>.CreateWithCapacity(datax.NumElements);
                // Index 0 passes through unchanged, as in the floating-point branch.
                yValues[0] = datay.GetItemAsDouble(0);
                xValues[0] = datax.GetItemAsLong(0);
                for (long i = 1; i <= datay.NumElements - 1; i++)
                {
                    long startIndex = i - numberOfSweeps + 1 < 0 ? 0 : i - numberOfSweeps + 1;
                    var result = datay.GetIndexRange(startIndex, i);
                    double sum = 0.0;
                    long numOfitems = 0;
                    for (long j = 0; j < result.NumElements; j++)
                    {
                        sum += result.GetItemAsLong(j);
                        numOfitems++;
                    }
                    double yValue = (sum / numOfitems);
                    yValues[i] = yValue;
                    xValues[i] = datax.GetItemAsLong(i);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }
            // Any element type other than float, double, int or long is rejected.
            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CannotConvertDataType, "Got an unrecognized data type in the averageOfNSweeps() function.");
        }
        #endregion
    }
}
