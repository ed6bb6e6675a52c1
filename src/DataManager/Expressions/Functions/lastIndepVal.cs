/*
 * Returns the last point of the independent axis that goes with the single argument, as one scalar
 * value. Evaluate reads indep[0] and returns null when it is empty. Otherwise it picks a branch by
 * element type and wraps the final item in the matching value class. The dependent values in p are
 * never read.
 */
using Keysight.BenchVue.DataManagerShared;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class lastIndepVal : Function
    {
        /// <summary>
        /// Minimum and maximum are both 1, so the function declares exactly one argument.
        /// </summary>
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

        /// <summary>
        /// Takes the axis from indep[0], not from p, so the answer is an x value such as the last
        /// time stamp and not the last reading.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly iv = indep[0];
            // An empty axis has no last element, so null is returned and index -1 is never read.
            if (iv.NumElements == 0)
                return null;

            Atomic retVal = null;

            // float axes share the double path, so a float value comes back as a DoubleValue.
            // Index NumElements - 1 picks the last point: with 250 points it reads index 249.
            if (iv.TypeOfOneElement == typeof(double) || iv.TypeOfOneElement == typeof(float) )
            {
                retVal = new DoubleValue(iv.GetItemAsDouble(iv.NumElements - 1));
            }
            else if (iv.TypeOfOneElement == typeof(Complex))
            {
                retVal = new ComplexValue(iv.GetItemAsComplex(iv.NumElements - 1));
            }
            else if (iv.TypeOfOneElement == typeof(int))
            {
                retVal = new IntValue(iv.GetItemAsInt(iv.NumElements - 1));
            }
            else if (iv.TypeOfOneElement == typeof(long))
            {
                retVal = new LongValue(iv.GetItemAsLong(iv.NumElements - 1));
            }
            else if (iv.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                retVal = new MinMaxAvgValue(iv.GetItemAsMinMaxAvgDataPoint(iv.NumElements - 1));
            }
            else
            {
                // Any element type other than the five handled above ends evaluation with an
                // invalid-parameter error.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Unknown data type passed to firstIndepValue function.");
            }

            return retVal;
        }
    }
}
