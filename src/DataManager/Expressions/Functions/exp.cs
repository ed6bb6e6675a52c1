/*
 * Computes the natural exponential of each element of the single argument and returns the results
 * as a new spooled array of the same length. Integer, floating and MinMaxAvgDataPoint elements are
 * each read as a double and passed to Math.Exp, so they always produce a double array. Complex
 * elements are passed to Complex.Exp and produce a complex array. Any other element type raises an
 * InvalidExpressionException.
 */
using System;
using Keysight.BenchVue.DataManagerShared;
using System.Numerics;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class exp : Function
    {
        /// <summary>
        /// Together with MostNumParameters this fixes the argument count at exactly one, which is
        /// why Evaluate reads only p[0].
        /// </summary>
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


        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly theParameter = p[0];
            Atomic returnValue = null;
            // All five real-valued element types share one path, and every element is read through
            // GetItemAsDouble; an int element 2 becomes about 7.389, stored as a double rather
            // than an int.
            if (theParameter.TypeOfOneElement == typeof(float) ||
                theParameter.TypeOfOneElement == typeof(Int64) ||
                theParameter.TypeOfOneElement == typeof(double) ||
                theParameter.TypeOfOneElement == typeof(int) ||
                theParameter.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                // The output is sized to the input length, and index ii of the output holds exp of
                // index ii of the input; with no elements the loop is skipped and an empty array
                // is still wrapped.
                ISpoolableDataArray<double> result = SpoolableArrayFactory<double>
                    .CreateWithCapacity(theParameter.NumElements);
                for (long ii = 0; ii < theParameter.NumElements; ii++)
                {
                    theParameter.GetItemAsDouble(ii);
                    result[ii] = Math.Exp(theParameter.GetItemAsDouble(ii));
                }
                returnValue = Atomic.CreateFromData(result);
            }
            else if (theParameter.TypeOfOneElement == typeof(Complex))
            {
                // Complex input keeps complex output: exp(a+bi) is e^a(cos b + i sin b), so an
                // element iπ gives about -1+0i.
                ISpoolableDataArray<Complex> result = SpoolableArrayFactory<Complex>.CreateWithCapacity(theParameter.NumElements);
                for (long ii = 0; ii < theParameter.NumElements; ii++)
                {
                    theParameter.GetItemAsComplex(ii);
                    result[ii] = Complex.Exp(theParameter.GetItemAsComplex(ii));
                }
                returnValue = Atomic.CreateFromData(result);

            }
            else
            {
                // Element types not matched above end evaluation with an error instead of
                // returning null.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.Invalid_Ast,
                                                     "Got an unrecognized data type in the exp() function.");
            }
            return returnValue;
        }
    }
}
