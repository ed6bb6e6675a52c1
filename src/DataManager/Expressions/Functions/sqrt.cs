/*
 * Takes the element-wise square root of the one argument's dependent data and returns it as a new
 * array. The argument's element type decides how each value is read and whether the output holds
 * real or complex values. The independent data is never read, so the result carries only the
 * computed values.
 */
using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// Method for square root
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class sqrt : Function
    {
        /// <summary>
        /// Together with MostNumParameters, this requires exactly one argument.
        /// </summary>
        protected override int LeastNumParameters 
        { 
            get { return 1; } 
        }
        protected override int MostNumParameters
        {
            get { return 1; } 
        }
        /// <summary>
        /// it will find the square root for the given data
        /// In this particular function we will not be able 
        /// to raise the sqrt for the time data "i.e Independent"
        /// </summary>
        /// <param name="p">Expect one time from the user</param>
        /// <param name="indep"></param>
        /// <returns></returns>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly theData = p[0];
            Atomic answer = null;

            // Real-valued types are read as double. A negative value gives NaN from Math.Sqrt
            // rather than an error, so -4 yields NaN.
            if (theData.TypeOfOneElement == typeof(float) 
                || theData.TypeOfOneElement == typeof(double) 
                || theData.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                ISpoolableDataArray<double> new_data = SpoolableArrayFactory<double>.CreateWithCapacity(theData.NumElements);
                for (long i = 0; i < theData.NumElements; i++)
                {
                    new_data[i] = Math.Sqrt(theData.GetItemAsDouble(i));
                }
                answer = Atomic.CreateFromData(new_data);
            }
            else if (theData.TypeOfOneElement == typeof(long) 
                || theData.TypeOfOneElement == typeof(int))
            {
                // Integer types are widened to a double result, so the square root of 2 gives
                // 1.414... and is not truncated to 1.
                ISpoolableDataArray<double> new_data = SpoolableArrayFactory<double>.CreateWithCapacity(theData.NumElements);
                for (long i = 0; i < theData.NumElements; i++)
                {
                    new_data[i] = Math.Sqrt(theData.GetItemAsLong(i));
                }
                answer = Atomic.CreateFromData(new_data);
            }
            else if (theData.TypeOfOneElement == typeof(System.Numerics.Complex))
            {
                // Complex input uses Complex.Sqrt, which returns the principal root, so -4+0i
                // gives 0+2i.
                ISpoolableDataArray<System.Numerics.Complex> new_data = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(theData.NumElements);
                for (long i = 0; i < theData.NumElements; i++)
                {
                    new_data[i] = System.Numerics.Complex.Sqrt(theData.GetItemAsComplex(i));
                }
                answer = Atomic.CreateFromData(new_data);
            }
            else
            {
                // Any other element type, such as string, is rejected with an exception.
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.TYPE_OF_PARAMETER_IS_NOT_SUPPORTED, "Got an unrecognized data type in the sqrt() function.");
            }

            return answer;
        }
    }
}
