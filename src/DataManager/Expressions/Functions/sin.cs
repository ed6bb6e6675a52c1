using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// Sin function for the Waveform Dependent data
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class sin : Function
    {
        /// <summary>
        /// Minimum number of arguments for sin function
        /// </summary>
        protected override int LeastNumParameters 
        { 
            get { return 1; } 
        }
        /// <summary>
        /// Maximium number of argument for sin function 
        /// </summary>
        protected override int MostNumParameters 
        { 
            // The optional second argument is the degrees flag.
            get { return 2; } 
        }
        /// <summary>
        /// Sine function for the dependent data for the waveform data, this function takes the values in radians, or in degrees when the second parameter is 1
        /// </summary>
        /// <param name="p"> the BVDataItem class for the dependent data</param>
        /// <param name="indep"> the independent data</param>
        /// <returns> The result of the applying the sine funtion on the dependent data</returns>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep) 
        {
            IBVDataItemReadOnly theData = p[0];
            Atomic answer = null;
            long param_is_deg = 0;
            // The degrees flag must be a single value.
            if (p.Count<IBVDataItemReadOnly>() > 1)
            {
                // a second parameter was provided.
                if (p[1].NumElements > 1)
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.DEGREE_OR_RADIAN_OUT_OF_RANGE, "In the function,  Radian and Degree value can only 0 or 1");

                // The flag is read as a long. 0 means radians and 1 means degrees; any other value
                // is rejected.
                param_is_deg = p[1].GetItemAsLong(0);
                if(param_is_deg < 0 || param_is_deg > 1)
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "degreeOrRadian can either be 0 or 1 , 0 for radian and 1 for degree");
            }
            // Integer and MinMaxAvgDataPoint inputs are read as doubles, so the result is always a
            // double array.
            if (theData.TypeOfOneElement == typeof(float)  
                || theData.TypeOfOneElement == typeof(long)
                || theData.TypeOfOneElement == typeof(double) 
                || theData.TypeOfOneElement == typeof(int)
                || theData.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                // The output has the same length as the input and is filled by index.
                ISpoolableDataArray<double> new_data = SpoolableArrayFactory<double>.CreateWithCapacity(theData.NumElements);    
                for (long i = 0; i < theData.NumElements; i++)
                {
                    if (param_is_deg == 0)
                    {
                        // passed value is in radians
                        new_data[i] = Math.Sin(theData.GetItemAsDouble(i));
                    }
                    else
                    {
                        // passed value in degrees, function accept the value in radian, so convert 
                        // this value in radian and then pass it to the function
                        double this_theta = theData.GetItemAsDouble(i) * (Math.PI / 180.0);
                        // For example, 90 degrees times pi / 180 gives pi / 2, and the sine is 1.
                        new_data[i] = Math.Sin(this_theta);
                    }
                }
                // The result is built from the values alone; no independent data is attached here.
                answer = Atomic.CreateFromData(new_data);
            }
            else if (theData.TypeOfOneElement == typeof(System.Numerics.Complex))
            {
                ISpoolableDataArray<System.Numerics.Complex> new_data = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(theData.NumElements);
                for (long i = 0; i < theData.NumElements; i++)
                {
                    if (param_is_deg == 0)
                    {
                        // radian
                        new_data[i] = System.Numerics.Complex.Sin(theData.GetItemAsComplex(i));
                    }
                    else
                    {
                        // degree
                        System.Numerics.Complex this_theta = theData.GetItemAsComplex(i) * (Math.PI / 180.0);
                        // The degree factor is real, so both the real and imaginary parts are
                        // scaled.
                        new_data[i] = System.Numerics.Complex.Sin(this_theta);
                    }
                }
                answer = Atomic.CreateFromData(new_data);
            }
            else
            {
                // Any other element type, such as string, is rejected.
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.TYPE_OF_PARAMETER_IS_NOT_SUPPORTED, "Got an unrecognized data type in the sin() function.");
            }

            return answer;
        }
    }
}
