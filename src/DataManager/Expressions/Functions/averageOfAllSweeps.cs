/*
 * Computes a running average over one dependent data item, pairing each averaged point with the
 * matching independent value as a long. Operation.Evaluate reduces the single parameter to an
 * atomic, Function.OperationEvaluate hands it through EvaluateShell, which rejects string data,
 * and then Evaluate builds two new spooled arrays of equal length. The result is wrapped as a new
 * Variable inside a VariableReference.
 */
using System;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// Function for implementing the running average over all sweeps built-in (called by BuiltInExpressions).
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class averageOfAllSweeps : Function
    {
        /// <summary>
        /// Exactly one parameter is allowed, as the Operation.Parameters setter enforces.
        /// </summary>
        protected override int LeastNumParameters { get { return 1; } }
        protected override int MostNumParameters { get { return 1; } }
        /// <summary>
        /// Every evaluation redoes the whole average, because each output point depends on all
        /// earlier points.
        /// </summary>
        public override bool CanCalculateIncrementally { get { return false; } }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly target = p[0];
            IBVDataItemReadOnly indep2 = indep[0];

            // An empty dependent or independent item gives a null result instead of an error.
            if (target.NumElements == 0 || indep2.NumElements == 0) 
            {  
                return null; 
            }

            if(target.NumElements != indep2.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_INDEX_INVALID_TARGET,
                        "Dependent Data and Independent Data should have same number of elements");
            }

            // Float input is read through GetItemAsDouble, so it shares the double path.
            if (target.TypeOfOneElement == typeof(double) || target.TypeOfOneElement == typeof(float))
            {
                ISpoolableDataArray<double> return_data = SpoolableArrayFactory<double>.CreateWithCapacity(target.NumElements);
                ISpoolableDataArray<Int64> return_indep_values = SpoolableArrayFactory<Int64>.CreateWithCapacity(indep2.NumElements);
                // Element zero is copied unchanged, since the average of one value is that value.
                return_data[0] = target.GetItemAsDouble(0);
                return_indep_values[0] = indep2.GetItemAsLong(0);

                double sum_so_far = target.GetItemAsDouble(0);
                for (Int64 j = 1; j <= (target.NumElements - 1); j++)
                {
                    sum_so_far += target.GetItemAsDouble(j);
                    // Element j is the mean of the j+1 values seen so far; for inputs 2, 4, 9 the
                    // outputs are 2, 3 and 5.
                    double averageOfAllElements = sum_so_far / (j+1);

                    return_data[j] = averageOfAllElements;
                    return_indep_values[j] = indep2.GetItemAsLong(j);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem(return_data), BVDataItem.CreateDataItem(return_indep_values)));
            }
            else if (target.TypeOfOneElement == typeof(Int32) || target.TypeOfOneElement == typeof(Int64))
            {
                ISpoolableDataArray<double> return_data = SpoolableArrayFactory<double>.CreateWithCapacity(target.NumElements);
                ISpoolableDataArray<Int64> return_indep_values = SpoolableArrayFactory<Int64>.CreateWithCapacity(indep2.NumElements);
                // Integer input still yields double output, because the averages need not be whole
                // numbers.
                return_data[0] = target.GetItemAsLong(0);
                return_indep_values[0] = indep2.GetItemAsLong(0);

                Int64 sum_so_far = target.GetItemAsLong(0);
                for (Int64 j = 1; j <= (target.NumElements - 1); j++)
                {
                    sum_so_far += target.GetItemAsLong(j);
                    // Both operands are cast to double so the division is not truncated; for 1 and
                    // 2 the second output is 1.5, not 1.
                    double averageOfAllElements = (double)sum_so_far / (double)(j+1);
                    return_data[j] = averageOfAllElements;
                    return_indep_values[j] = indep2.GetItemAsLong(j);
                }

                return new VariableReference(new Variable(BVDataItem.CreateDataItem(return_data), BVDataItem.CreateDataItem(return_indep_values)));
            }

            // Reached only when the element type is not double, float, Int32 or Int64.
            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_INVALID_EXPRESSION_OPERAND,
                "Got an unrecognized data type in the averageOfAllSweeps() function.");
        }
    }
}
