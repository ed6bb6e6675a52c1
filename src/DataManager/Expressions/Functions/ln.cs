/*
 * Computes the natural logarithm of every element of the single argument and returns a new array
 * of the same length. Real inputs of any of five element types are read as doubles and give a
 * double array. Complex inputs give a complex array through Complex.Log. Any other element type
 * raises an invalid-parameter error.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class ln : Function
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

            // int, long, float and MinMaxAvgDataPoint elements are all read through
            // GetItemAsDouble, so they share one double result path.
            if (d.TypeOfOneElement == typeof(float) || d.TypeOfOneElement == typeof(long) || d.TypeOfOneElement == typeof(double) || d.TypeOfOneElement == typeof(int) || d.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                // Capacity equals the input length, so each result index matches its input index
                // one to one.
                ISpoolableDataArray<double> res = SpoolableArrayFactory<double>.CreateWithCapacity(d.NumElements);
                for (long i = 0; i < d.NumElements; i++)
                {
                    // Zero and negative inputs become negative infinity and are not passed to
                    // Math.Log, which returns NaN for a negative value. So ln of -3 gives
                    // -Infinity here, not NaN.
                    if (d.GetItemAsDouble(i) <= 0)
                    {
                        res[i] = Double.NegativeInfinity;
                    }
                    else
                    {
                        res[i] = Math.Log(d.GetItemAsDouble(i));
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
                    // Complex inputs have no such guard; a negative real value takes the complex
                    // logarithm, so -1 gives (0, π).
                    res[i] = Complex.Log(d.GetItemAsComplex(i));
                }

                retVal = Atomic.CreateFromData(res);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ERR_EXPR_INVALID_PARM, "Got an unrecognized data type in the ln() function.");
            }

            return retVal;
        }
    }
}
