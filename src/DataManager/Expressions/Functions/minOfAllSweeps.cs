/*
 * Builds a new sweep in which each point holds the smallest source value seen from the first point
 * up to the current one, a running minimum over the whole input. Evaluate validates its two
 * parameters and seeds the output with the first source point. It then walks the source once,
 * keeping the value and position of the minimum so far. The second parameter, read as
 * NumberOfSweeps, picks the x value for each output point: 0 gives the x of the minimum point, and
 * any other value gives the x at the current position.
 */
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // Implements an unfolded sweep consisting of only the min values in each sweep over all sweeps.
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class minOfAllSweeps : Function
    {
        /// <summary>
        /// Exactly two parameters: the source data, and a single-element value that controls the x
        /// pairing.
        /// </summary>
        protected override int LeastNumParameters => 2;
        protected override int MostNumParameters => 2;

        public override bool CanCalculateIncrementally => false;


        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly source = p[0];
            IBVDataItemReadOnly independent = indep[0];
            // An empty source or an empty x set gives a null result.
            if (source.NumElements == 0 || independent.NumElements == 0)
            {
                return null;
            }

            // The x values are read at the same indices as the y values, so both must have the
            // same length.
            if (source.NumElements != independent.NumElements)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "Dependent Data and Independent Data should have same number of elements");
            }

            IBVDataItemReadOnly nInput = p[1];
            if (nInput.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypesAreNotAllTheSame,
                    "NumberOfSweeps has to be an integer");
            }
            // Despite its name, this value only chooses which x goes with each output point; the
            // window always covers every point so far.
            long NumberOfSweeps = nInput.GetItemAsLong(0);

            //Output sweep needs to contain exactly same amount of points
            BVDataItem sweep = source.GetNewEmptyClone(source.NumElements);
            BVDataItem independentData = independent.GetNewEmptyClone(independent.NumElements);
            // The minimum over the first point alone is that point, so the output starts with
            // source[0] and x[0].
            sweep.Append(source, 0);
            independentData.Append(independent, 0);

            if (source.TypeOfOneElement == typeof(double) || source.TypeOfOneElement == typeof(float))
            {

                // Running minimum and its position, seeded from the first element and updated by
                // the loop.
                double minValue = source.GetItemAsDouble(0);
                int minIndex = 0;
                for (int index = 1; index < source.NumElements; index++)
                {
                    double value = source.GetItemAsDouble(index);

                    // The >= test makes ties move the minimum to the newer point. Example: source
                    // [4,2,3,2,5] gives [4,2,2,2,2], and with mode 0 the x indices are
                    // [0,1,1,3,3].
                    if (minValue >= value)
                    {
                        minIndex = index;
                        minValue = value;
                    }
                    sweep.Append(source, minIndex);
                    // 0 keeps the x of the minimum point; any other value uses the x at the
                    // current position.
                    if (NumberOfSweeps == 0)
                    {
                        independentData.Append(independent, minIndex);
                    }
                    else //NumberOfSweeps == 1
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
                // Integer values are widened to double and then compared the same way as in the
                // floating-point branch.
                double minValue = source.GetItemAsLong(0);
                int minIndex = 0;

                for (int index = 1; index < source.NumElements; index++)
                {
                    double value = source.GetItemAsLong(index);
                    if (minValue >= value)
                    {
                        minIndex = index;
                        minValue = value;
                    }
                    sweep.Append(source, minIndex);
                    if (NumberOfSweeps == 0)
                    {
                        independentData.Append(independent, minIndex);
                    }
                    else //NumberOfSweeps == 1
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
                                                     "Got an unrecognized data type in the minOfAllSweeps() function.");
            }
        }
    }
}
