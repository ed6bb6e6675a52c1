/*
 * Builds a new sweep in which each point holds the smallest source value among the last N points,
 * a sliding-window minimum over positions index-N+1 through index. Evaluate validates the three
 * parameters, seeds the output with the first source point, and walks the source once. It keeps
 * the position of the current window minimum and reuses it, rescanning the window with a private
 * helper only when that position has slid out of the window. The address mode picks the x for each
 * output point: either the x of the winning point or the x at the current position.
 */
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Implements getting minimum y value in a sweep of N sweeps
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class minOfNSweeps : Function
    {
        /// <summary>
        /// Exactly three parameters: the source data, the window length N, and the address mode.
        /// </summary>
        protected override int LeastNumParameters => 3;
        protected override int MostNumParameters => 3;
        public override bool CanCalculateIncrementally => false;

        /// <summary>
        /// Calculates the minimum value over the last N sweeps.
        /// Takes advantage of the fact that operations are performed on each sweep,
        ///   and thus, the input list can also be treated as a list of folded sweeps.
        /// </summary>
        /// <param name="p">The parameters: source data, number of sweeps and address mode.</param>
        /// <param name="indep">The independent data belonging to the parameters.</param>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly source = p[0];
            IBVDataItemReadOnly nInput = p[1];

            // The window length is checked and read before the emptiness test, so a multi-element
            // value throws even for an empty source.
            if (nInput.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "NumberOfSweeps has to be an integer");
            }
            long NumberOfSweeps = nInput.GetItemAsLong(0);

            IBVDataItemReadOnly independent = indep[0];
            // An empty source or an empty x set gives a null result.
            if (source.NumElements == 0 || independent.NumElements == 0)
            {
                return null;
            }

            // The x data is indexed in step with the y data, so the two must have the same length.
            if (source.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "Dependent Data and Independent Data should have same number of elements");
            }

            IBVDataItemReadOnly addressParam = p[2];
            if (addressParam.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "NumberOfSweeps has to be an integer");
            }
            // A mode of 0 pairs each output point with the x of the window minimum; any other
            // value uses the x at the current position.
            long address_mode = addressParam.GetItemAsLong(0);

            //Output sweep needs to contain exactly same amount of points
            BVDataItem sweep = source.GetNewEmptyClone(source.NumElements);
            BVDataItem independentData = independent.GetNewEmptyClone(independent.NumElements);
            sweep.Append(source, 0);
            // The window at index 0 contains only that point, so the output starts with source[0]
            // and x[0].
            independentData.Append(independent, 0);

            if (source.TypeOfOneElement == typeof(double) || source.TypeOfOneElement == typeof(float))
            {
                // Position in source of the current window minimum, carried across iterations to
                // avoid rescanning each window.
                long minIndex = 0;
                for (int index = 1; index < source.NumElements; index++)
                {
                    // The window spans startIndex..endIndex inclusive, for example 3..5 when N=3
                    // and index=5. Negative starts are clamped by the helper.
                    long startIndex = index - NumberOfSweeps + 1;
                    long endIndex = index;

                    // The last appended point, sweep[index-1], is the previous window's minimum,
                    // because each iteration appends exactly one point.
                    double prev_point = sweep.GetItemAsDouble(index - 1);
                    // A new point no larger than the previous minimum is the new window minimum.
                    // Ties move the minimum to the newer point.
                    if (source.GetItemAsDouble(index) <= prev_point)
                    {
                        minIndex = index;
                    }
                    else if (minIndex < startIndex)
                    {
                        // The window is rescanned only once the old minimum has left it. Example:
                        // [3,1,4,5,2] with N=2 gives [3,1,1,4,2]. At index 3 the minimum at index
                        // 1 is below startIndex 2, so indices 2..3 are rescanned and 4 is chosen.
                        GetMinimumValueInNSweepsForDouble(source, startIndex, endIndex, out minIndex); // Get min value in n sweeps
                    }

                    // One point is appended per iteration, so the output length equals the source
                    // length.
                    sweep.Append(source, minIndex);
                    if (address_mode == 0)
                    {
                        independentData.Append(independent, minIndex);
                    }
                    else //address_mode == 1
                    {
                        independentData.Append(independent, index);
                    }
                }

                Variable variable = new Variable(sweep, independentData);
                return new VariableReference(variable);
            }
            else if (source.TypeOfOneElement == typeof(int) ||
                        source.TypeOfOneElement == typeof(long))
            {
                // Same sliding-window logic, with values read and compared as long.
                long minIndex = 0;
                for (int index = 1; index < source.NumElements; index++)
                {
                    long startIndex = index - NumberOfSweeps + 1;

                    long prev_point = sweep.GetItemAsLong(index - 1);
                    if (source.GetItemAsLong(index) <= prev_point)
                    {
                        minIndex = index;
                    }
                    else if (minIndex < startIndex)
                    {
                        // These bounds equal startIndex..index, the same window as in the
                        // floating-point branch.
                        GetMinimumValueInNSweepsForLong(source, index - NumberOfSweeps + 1, index, out minIndex);// Get min value in n sweeps
                    }

                    sweep.Append(source, minIndex);
                    if (address_mode == 0)
                    {
                        independentData.Append(independent, minIndex);
                    }
                    else //address_mode == 1
                    {
                        independentData.Append(independent, index);
                    }
                }
                Variable variable = new Variable(sweep, independentData);
                return new VariableReference(variable);
            }
            else
            {
                // Element types other than double, float, int and long are rejected.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.InvalidType,
                                                     "Got an unrecognized data type in the minOfNSweeps() function.");
            }
        }

        /// <summary>
        /// Scans startIndex..endIndex inclusive and returns through minIndex the position of the
        /// smallest value. The &lt;= test makes ties resolve to the latest position.
        /// </summary>
        private void GetMinimumValueInNSweepsForDouble(IBVDataItemReadOnly dependentData, long startIndex, long endIndex, out long minIndex)
        {
            // In the first N-1 iterations the computed start is negative, and clamping it keeps
            // the scan within the data.
            startIndex = startIndex < 0 ? 0 : startIndex;
            double minValue = dependentData.GetItemAsDouble(startIndex);
            minIndex = startIndex;
            for (long index = startIndex; index <= endIndex; ++index)
            {
                double value = dependentData.GetItemAsDouble(index);
                if (value <= minValue)
                {
                    minIndex = index;
                    minValue = value;
                }
            }
        }

        /// <summary>
        /// Long counterpart of the double scan, with the same clamping and the same rule that ties
        /// go to the later position.
        /// </summary>
        private void GetMinimumValueInNSweepsForLong(IBVDataItemReadOnly dependentData, long startIndex, long endIndex, out long minIndex)
        {
            startIndex = startIndex < 0 ? 0 : startIndex;
            long minValue = dependentData.GetItemAsLong(startIndex);
            minIndex = startIndex;
            for (long index = startIndex; index <= endIndex; ++index)
            {
                long value = dependentData.GetItemAsLong(index);
                if (value <= minValue)
                {
                    minIndex = index;
                    minValue = value;
                }
            }
        }
    }
}
