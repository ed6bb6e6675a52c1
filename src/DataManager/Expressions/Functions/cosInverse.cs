/*
 * Applies arccosine to each element of a series and returns the angles in radians or degrees,
 * chosen by a second argument that must be 0 or 1. Values are read as doubles, so integer, single,
 * double and MinMaxAvgDataPoint elements all pass through Math.Acos, and inputs outside -1 to 1
 * give NaN. The result is built from the computed values alone through Atomic.CreateFromData.
 */
using System;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class cosInverse : Function
    {
        #region Required Members

        protected override int LeastNumParameters
        { 
            get
            {
                return 2;
            } 
        }

        protected override int MostNumParameters
        { 
            get
            {
                return 2;
            }
        }
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly data = p[0];
            IBVDataItemReadOnly indepData = indep[0];
            IBVDataItemReadOnly degreeOrRadian = p[1];

            // The unit flag must be a single value, because only element 0 is read.
            if (degreeOrRadian.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ArgInvalid_ExprMustBeType, "degreeOrRadian has to be an integer");
            }

            long degreeOrRadian1 = degreeOrRadian.GetItemAsLong(0);
            // The flag is checked before the data, so a bad flag throws even when the data is
            // empty.
            if(degreeOrRadian1<0 || degreeOrRadian1>1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ArgInvalid_ExprMustBeType, "degreeOrRadian can either be 0 or 1 , 0 for radian and 1 for radian");
            }
            Atomic returnValue = null;

            // Empty input yields null rather than an empty series.
            if (data.NumElements == 0 || indepData.NumElements == 0)
            {
               
                // can't compute, no input data
                return null;
            }

            if (data.NumElements != indepData.NumElements)
            {
               
                // x and y don't line up
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.iMreqsEquivalentNumOfElements, "Dependent Data and Independent Data should have same number of elements");
            }

            // MinMaxAvgDataPoint elements are accepted alongside the numeric types and read
            // through GetItemAsDouble like the rest.
            if (data.TypeOfOneElement == typeof(Single) ||
                data.TypeOfOneElement == typeof(Int64) ||
                data.TypeOfOneElement == typeof(double) ||
                data.TypeOfOneElement == typeof(Int32) ||
                data.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                
                ISpoolableDataArray<double> vArray = SpoolableArrayFactory<double>.CreateWithCapacity(data.NumElements);

                for (long i = 0; i < data.NumElements; i++)
                {
                    double signalData = Math.Acos(data.GetItemAsDouble(i));
                    // Flag 0 keeps radians. Flag 1 converts to degrees, so Acos(0.5), about
                    // 1.0472, becomes 60.
                    if(degreeOrRadian1 == 0)
                    {
                        vArray[i] = signalData;
                    }
                    else
                    {
                        // Because Math.PI is a double, 180 / Math.PI is a floating division,
                        // giving about 57.2958 degrees per radian.
                        vArray[i] = signalData*(180/Math.PI);
                    }
                    
                }

                returnValue = Atomic.CreateFromData(vArray);
            }
            else
            {   
                
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.CannotConvertDataType, "Got an unrecognized data type in the cosInverse function.");
            }

            return returnValue;
        }

        #endregion
    }
}
