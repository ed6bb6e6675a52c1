/*
 * Multiplies every element of a single numeric argument by π and returns a double array of the
 * same length.
 */
using System;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class pi : Function
    {
	    protected override int LeastNumParameters => 1;
	    protected override int MostNumParameters => 1;

	    protected override Atomic Evaluate( IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep )
	    {
		    IBVDataItemReadOnly dependent = p[0];
		    IBVDataItemReadOnly independent = indep[0];
		    Atomic returnATOM = null;

		    // Empty data yields null rather than an empty result; otherwise the dependent and
		    // independent counts must match.
		    if( dependent.NumElements == 0 || independent.NumElements == 0 )
		    {
			    return null;
		    }

		    if( dependent.NumElements != independent.NumElements )
		    {
			    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.badExpression,
				                                     "Dependent Data and Independent Data should have same number of elements");
		    }

		    // Every accepted element type, including MinMaxAvgDataPoint, is read through
		    // GetItemAsDouble, so the output is doubles; for example, 2 becomes about 6.2832.
		    if( dependent.TypeOfOneElement == typeof (float) ||
		        dependent.TypeOfOneElement == typeof (long) ||
		        dependent.TypeOfOneElement == typeof (double) ||
		        dependent.TypeOfOneElement == typeof (int) ||
		        dependent.TypeOfOneElement == typeof (MinMaxAvgDataPoint) )
		    {
			    ISpoolableDataArray <double> outputData = SpoolableArrayFactory <double>.CreateWithCapacity(dependent.NumElements);

			    for( long ii = 0; ii < dependent.NumElements; ++ii )
			    {
				    outputData [ii] = Math.PI * dependent.GetItemAsDouble(ii);
			    }
			    returnATOM = Atomic.CreateFromData(outputData);
		    }
		    else //unknown
		    {
			    // Any other element type is reported as an unsupported use of pi().
			    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.noSuchFunction,
			                                         "Got an unrecognized data type in the pi() function.");
		    }
		    return returnATOM;
	    }
    }
}
