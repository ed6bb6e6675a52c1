/*
 * Splits a series into consecutive, non-overlapping blocks of N elements and returns one average
 * per block, where N is the second argument. The number of blocks is the element count divided by
 * N using integer division, so a trailing partial block is left out. Each output y is the block
 * mean as a double, and each output x is the independent value at the block's last index.
 */
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class getAverageOnEveryNthElement : Function
    {
        #region Required Members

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
            IBVDataItemReadOnly numberOfItereable = p[1];
            // The block size must be a single value, because only element 0 is read.
            if (numberOfItereable.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ArgInvalid_ExprMustBeType, "NumberOfSweeps has to be an integer");
            }
            long numberOfitems = numberOfItereable.GetItemAsLong(0);
            // Zero is rejected here because the element count is divided by it below.
            if (numberOfitems == 0)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ArgInvalid_ExprMustBeType, "NumberOfSweeps has to be a non-zero integer");
            }
            var datax = indep[0];
            if (datay.NumElements == 0 || datax.NumElements == 0)
            {
                // can't compute, no input data
                return null;
            }

            if (datay.NumElements != datax.NumElements)
            {
                // x and y don't line up
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Dependent Data and Independent Data should have same number of elements");
            }
            // With 10 elements and N = 3, this gives 3 blocks covering indexes 0 to 8, and element
            // 9 is dropped. An N larger than the element count gives 0 blocks, so no block is
            // averaged.
            long averageGroupForEachXElement = datay.NumElements/numberOfitems;

            if (datay.TypeOfOneElement == typeof(double) || datay.TypeOfOneElement == typeof(float))
            {
                var yValues = SpoolableDataArray<double>.CreateWithCapacity(averageGroupForEachXElement);
                var xValues = SpoolableDataArray<long>.CreateWithCapacity(averageGroupForEachXElement);
                long startIndex = 0;
                for (long i = 0; i < averageGroupForEachXElement; i++)
                {

                    // The end index is start + N - 1, clamped to the last element; for the second
                    // block with N = 3, that is 3 + 2 = 5.
                    long endingIndex  = startIndex + numberOfitems - 1 > datay.NumElements -1 ? datay.NumElements -1 : startIndex + numberOfitems - 1 ;
                    var result = datay.GetIndexRange(startIndex, endingIndex);
                    double sum = 0.0;
                    long numOfitems = 0;
                    for (long j = 0; j < result.NumElements; j++)
                    {
                        sum+=result.GetItemAsDouble(j);
                        numOfitems++;  
                    }
                    // The sum is divided by the count actually read, so a clamped block still
                    // yields its true mean.
                    double yValue=(sum/numOfitems);
                    // startIndex advances by N so that blocks never overlap.
                    startIndex= startIndex+numberOfitems;
                    yValues[i] = yValue;
                    // Each x is taken at the block's last index, which is 2, 5 and 8 in the
                    // example above.
                    xValues[i] = datax.GetItemAsLong(endingIndex);
                }
                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }
            // The integer branch uses identical blocking, reading elements with GetItemAsLong
            // before summing in double.
            if (datay.TypeOfOneElement == typeof(int) || datay.TypeOfOneElement == typeof(long))
            {
                var yValues = SpoolableDataArray<double>.CreateWithCapacity(averageGroupForEachXElement);
                var xValues = SpoolableDataArray<long>.CreateWithCapacity(averageGroupForEachXElement);
                long startIndex = 0;
                yValues[0] = datay.GetItemAsLong(0);
                xValues[0] = datax.GetItemAsLong(0);
                for (long i = 0; i < (averageGroupForEachXElement); i++)
                {

                    long endingIndex  = startIndex + numberOfitems - 1 > datay.NumElements -1 ? datay.NumElements -1 : startIndex + numberOfitems - 1 ;
                    var result = datay.GetIndexRange(startIndex, endingIndex);
                    double sum = 0.0;
                    long numOfitems = 0;
                    for (long j = 0; j < result.NumElements; j++)
                    {
                        sum+=result.GetItemAsLong(j);
                        numOfitems++;  
                    }
                    double yValue=(sum/numOfitems);
                    startIndex= startIndex+numberOfitems;
                    yValues[i] = yValue;
                    xValues[i] = datax.GetItemAsLong(endingIndex);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem((ISpoolableDataArray<double>)yValues), BVDataItem.CreateDataItem((ISpoolableDataArray<long>)xValues)));
            }
            // Any element type other than float, double, int or long is rejected.
            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CannotConvertDataType, "Got an unrecognized data type in the averageOfNSweeps() function.");


        }
        #endregion
    }
}
