/*
 * Returns the first value of the independent axis that accompanies the single argument, as a
 * scalar Atomic whose kind follows that axis's element type. The argument values in p are never
 * read; only indep[0] is used. An empty axis gives null, and an unsupported element type throws
 * InvalidExpressionException.
 */
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class firstIndepVal : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get
            {
                return 1;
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
            // Only the first independent axis is consulted, so the result depends on the axis
            // attached to the argument and not on its values.
            IBVDataItemReadOnly my_indep = indep[0];
            // An empty axis has no first value, so null is returned instead of an Atomic.
            if (my_indep.NumElements == 0)
            {
                return null;
            }
            Atomic theAtomic = null;
            // float is read as a double and wrapped in a DoubleValue, so a float axis yields a
            // double scalar.
            if (my_indep.TypeOfOneElement == typeof(double) || my_indep.TypeOfOneElement == typeof(float))
            {
                theAtomic = new DoubleValue(my_indep.GetItemAsDouble(0));
            }
            else if (my_indep.TypeOfOneElement == typeof(Complex))
            {
                theAtomic = new ComplexValue(my_indep.GetItemAsComplex(0));
            }
            else if (my_indep.TypeOfOneElement == typeof(int))
            {
                theAtomic = new IntValue(my_indep.GetItemAsInt(0));
            }
            else if (my_indep.TypeOfOneElement == typeof(long))
            {
                theAtomic = new LongValue(my_indep.GetItemAsLong(0));
            }
            else if (my_indep.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                // The whole MinMaxAvgDataPoint is wrapped, not a single number taken from it.
                theAtomic = new MinMaxAvgValue(my_indep.GetItemAsMinMaxAvgDataPoint(0));
            }
            else
            {
                // Element types other than the five above raise an error, unlike the empty case,
                // which returns null.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.Invalid_Ast,
                                                     "Unknown data type passed to firstIndepValue function.");

            }


            return theAtomic;
        }
    }
}
