/*
 * Raises each element of the first argument to a scalar exponent given as the second argument. The
 * result is a new array of the same length. Real inputs of five element types go through Math.Pow
 * into a double array. Complex inputs go through Complex.Pow, using a complex exponent when the
 * exponent is complex. An array exponent or an unknown element type raises an error.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class power : Function
    {
        /// <summary>
        /// Exactly two arguments: the base data and the exponent.
        /// </summary>
        protected override int LeastNumParameters
        {
            get { return 2; }
        }

        protected override int MostNumParameters
        {
            get { return 2; }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly d = p[0];
            Atomic retVal = null;

            // The exponent must be a single value. An array exponent is rejected before any
            // element is read.
            if (p[1].IsArray)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_WRONG_NUMBER_ATOMIC_OPERAND, "Tried to execute the power() function but the exponent was an array.");
            }
            // Only element 0 of the exponent is read, as a double, for the real path.
            var power = p[1].GetItemAsDouble(0);

            if (d.TypeOfOneElement == typeof(float) || d.TypeOfOneElement == typeof(long) || d.TypeOfOneElement == typeof(double) || d.TypeOfOneElement == typeof(int) || d.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                ISpoolableDataArray<double> res = SpoolableArrayFactory<double>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {

                    // Math.Pow rules apply: a negative base with a fractional exponent such as
                    // (-8)^(1/3) gives NaN, and 0 to a negative power gives +Infinity.
                    res[i] = Math.Pow(d.GetItemAsDouble(i), power);

                }

                retVal = Atomic.CreateFromData(res);
            }
            else if (d.TypeOfOneElement == typeof(Complex))
            {
                ISpoolableDataArray<Complex> res = SpoolableArrayFactory<Complex>.CreateWithCapacity(d.NumElements);
                // The exponent is read once as a complex value before the loop, so the loop only
                // picks which overload to call.
                Complex powerAsComplex = p[1].GetItemAsComplex(0);
                for (long i = 0; i < d.NumElements; i++)
                {
                    // The exponent's element type is the same on every iteration, so every element
                    // takes the same branch.
                    if (p[1].TypeOfOneElement == typeof(System.Numerics.Complex))
                    {
                        res[i] = Complex.Pow(d.GetItemAsComplex(i), powerAsComplex);
                    }
                    else
                    {
                        // A real exponent uses the Complex.Pow(Complex, double) overload; for
                        // example, (0+1i)^2 gives approximately -1.
                        res[i] = Complex.Pow(d.GetItemAsComplex(i), power);
                    }

                }

                retVal = Atomic.CreateFromData(res);
            }
            else
            {
                // Element types not handled above end evaluation with an invalid-parameter error.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Got an unrecognized data type in the power() function.");
            }

            return retVal;
        }
    }
}
