/*
 * Returns the element-wise cosine of the first argument as a new array. An optional scalar second
 * argument picks the unit: 0 for radians, the default, or 1 for degrees. Real numeric element
 * types, including MinMaxAvgDataPoint, are read as doubles and give a double array. Complex input
 * gives a complex array through Complex.Cos, and other types throw.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// Function <code>cos(x)</code> returns cosine of <code>x</code> where <code>x</code> is a number in radians.
	/// <para>Pemitted types are number or complex. An optional second paramter is available, indicating
	/// whether to assume input is in radians or degrees.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class cos : Function
	{
		protected override int LeastNumParameters => 1;
		protected override int MostNumParameters => 2;
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly Data = p[0];
			Atomic ret = null;
			long degreeOrRadian = 0;
			if (p.Count() > 1)
			{
				// The unit flag must be a single value equal to 0 or 1. An array of more than one
				// element, or any other value, throws before any data is read.
				if(p[1].NumElements > 1)
				{
					throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.LengthsOfArraysNotEqual, "In the function,  Radian and Degree value can only 0 or 1");
				}
				degreeOrRadian = p[1].GetItemAsLong(0);
				if(degreeOrRadian <0 || degreeOrRadian >1)
				{
					throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.OutOfRangeValue, "degreeOrRadian can either be 0 or 1 , 0 for radian and 1 for radian");
				}
			}
			if (Data.TypeOfOneElement == typeof(float) ||
				Data.TypeOfOneElement == typeof(long) ||
				Data.TypeOfOneElement == typeof(double) ||
				Data.TypeOfOneElement == typeof(int) ||
				Data.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
			{
				ISpoolableDataArray<double> arr = SpoolableArrayFactory<double>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					if (degreeOrRadian == 0)//radian
					{
						arr[i] = Math.Cos(Data.GetItemAsDouble(i));
					}
					else
					{
						// Degrees become radians by multiplying by pi/180: 60 degrees becomes
						// pi/3, whose cosine is 0.5.
						double rad = Data.GetItemAsDouble(i) * (Math.PI / 180);
						arr[i] = Math.Cos(rad);
					}
				}
				ret = Atomic.CreateFromData(arr);
			}
			else if (Data.TypeOfOneElement == typeof(System.Numerics.Complex))
			{
				ISpoolableDataArray<System.Numerics.Complex> arr = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					if (degreeOrRadian == 0)//radian
					{
						arr[i] = System.Numerics.Complex.Cos(Data.GetItemAsComplex(i));
					}
					else
					{
						// Multiplying by the real factor pi/180 scales both the real and imaginary
						// parts before Complex.Cos is applied.
						System.Numerics.Complex rad = Data.GetItemAsComplex(i) * (Math.PI / 180);
						arr[i] = System.Numerics.Complex.Cos(rad);
					}
				}
				ret = Atomic.CreateFromData(arr);
			}
			else
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.GenericError, "Got an unrecognized data type in the cos() function.");
			}
			return ret;
		}
	}
}
