/*
 * Computes the base-10 logarithm of every element of the single argument and returns a new array
 * of the same length. Real inputs of five element types are read as doubles into a double array.
 * Complex inputs go into a complex array. Non-positive real values and zero complex values become
 * negative infinity instead of being passed to the logarithm. Any other element type raises an
 * invalid-parameter error.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class log : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get { return 1; }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly d = p[0];
            Atomic retVal = null;

            if (d.TypeOfOneElement == typeof(float) || d.TypeOfOneElement == typeof(long) || d.TypeOfOneElement == typeof(double) || d.TypeOfOneElement == typeof(int) || d.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                ISpoolableDataArray<double> res = SpoolableArrayFactory<double>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {
                    // The same guard as in ln: log of 1000 gives 3, while log of 0 or of -5 gives
                    // -Infinity and not NaN.
                    if (d.GetItemAsDouble(i) <= 0)
                    {
                        res[i] = Double.NegativeInfinity;
                    }
                    else
                    {
                        res[i] = Math.Log10(d.GetItemAsDouble(i));
                    }
                }

                retVal = Atomic.CreateFromData(res);
            }
            else if (d.TypeOfOneElement == typeof(Complex))
            {
                ISpoolableDataArray<Complex> res = SpoolableArrayFactory<Complex>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {
                    Complex l = d.GetItemAsComplex(i);
                    // A magnitude is never negative, so this test catches only zero, which becomes
                    // (-Infinity, 0).
                    if (l.Magnitude <= 0)
                    {
                        res[i] = new Complex(Double.NegativeInfinity, 0);
                    }
                    else
                    {
                        // Nonzero values go through Complex.Log10, so -100 gives a real part of 2
                        // and an imaginary part of π divided by ln 10.
                        res[i] = Complex.Log10(d.GetItemAsComplex(i));
                    }
                }

                retVal = Atomic.CreateFromData(res);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Got an unrecognized data type in the log() function.");
            }

            return retVal;
        }
    }
}
