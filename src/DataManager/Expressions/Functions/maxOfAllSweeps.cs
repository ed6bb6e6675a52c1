/*
 * Turns a data item into its running maximum: each output element is the largest input value seen
 * so far, paired with an independent value. The second argument is a single-value flag. It chooses
 * whether the independent value follows the position of the maximum or the current position. Empty
 * data or empty independent data gives null. Only double, float, int and long elements are
 * handled; any other type throws.
 */
namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    using Keysight.BenchVue.DataManagerShared;

    using System;
    using System.Linq;
    using System.Reflection;

    [Obfuscation(ApplyToMembers=false, Exclude = true)]
    internal class maxOfAllSweeps : Function
    {
        protected override int LeastNumParameters { get => 2; }

        protected override int MostNumParameters { get => 2; }

        public override bool CanCalculateIncrementally { get => false; }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly data = p[0];
            IBVDataItemReadOnly independentData = indep[0];

            if (data.NumElements == 0 || independentData.NumElements == 0)
            {
                return null;
            }

            if (data.NumElements != independentData.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "Dependent Data and Independent Data should have same number of elements");
            }

            IBVDataItemReadOnly channelIndicator = p[1];

            if (channelIndicator.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "NumberOfSweeps has to be an integer");
            }

            // Zero makes the independent output follow the position of the maximum. Any other
            // value keeps each position's own independent value.
            long isNumSweeps = channelIndicator.GetItemAsLong(0);

            // These are empty clones of the input types. Append on them converts each copied value
            // to that type.
            BVDataItem output = data.GetNewEmptyClone(data.NumElements);
            BVDataItem independentOutputData = independentData.GetNewEmptyClone(independentData.NumElements);

            // Copy the first element of the input data to the output data.
            // I'm also copying the first element of the independent data
            output.Append(data, 0);
            independentOutputData.Append(independentData, 0);

            if (data.TypeOfOneElement == typeof(double) || data.TypeOfOneElement == typeof(float))
            {
                double previousBaseline = data.GetItemAsDouble(0);
                int dataIndex = 0;

                for (int i = 1; i < data.NumElements; i++)
                {
                    double currentBaseline = data.GetItemAsDouble(i);

                    // The comparison is <=, so on a tie the later position becomes the maximum's
                    // position. For example, data [3, 1, 5, 2] gives output [3, 3, 5, 5]. With
                    // flag 0 the independent output is [x0, x0, x2, x2]; otherwise it is [x0, x1,
                    // x2, x3].
                    if (previousBaseline <= currentBaseline)
                    {
                        dataIndex = i;
                        previousBaseline = currentBaseline;
                    }

                    output.Append(data, dataIndex);

                    if (isNumSweeps == 0)
                        independentOutputData.Append(independentData, dataIndex);
                    else
                        independentOutputData.Append(independentData, i);
                }

                return new VariableReference(new Variable(output, independentOutputData));
            }
            else if (data.TypeOfOneElement == typeof(int) || data.TypeOfOneElement == typeof(long))
            {
                // Integer values are read as long and held in a double only for the comparison.
                // Output values are still copied from the input by index, so they keep their own
                // element type.
                double previousBaseline = data.GetItemAsLong(0);
                int dataIndex = 0;

                for (int i = 1; i < data.NumElements; i++)
                {
                    double currentBaseline = data.GetItemAsLong(i);

                    if (previousBaseline <= currentBaseline)
                    {
                        dataIndex = i;
                        previousBaseline = currentBaseline;
                    }

                    output.Append(data, dataIndex);

                    if (isNumSweeps == 0)
                        independentOutputData.Append(independentData, dataIndex);
                    else
                        independentOutputData.Append(independentData, i);
                }

                return new VariableReference(new Variable(output, independentOutputData));
            }

            // Reached only for element types other than double, float, int and long.
            throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.UNDEFINED_ERROR,
                "Got an unrecognized data type in the maxOfAllSweeps() function.");
        }
    }
}
