/*
 * Computes the element-wise absolute value of the first argument. It picks a branch by the element
 * type the data item reports and fills a spoolable array of the same length. Double, float, int
 * and long inputs keep their element type. MinMaxAvgDataPoint items are read as doubles and give a
 * double array. Any other element type raises InvalidExpressionException.
 */
using System;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// Function <code>abs(x)</code> or <code>abs(r,i)</code> returns absolute value of <code>x</code> or complex number <code>r + ij</code>.
	/// <para>Permitted types are number or complex. Result will have same type and shape as the input.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class abs : Function
	{
		protected override int LeastNumParameters => 1;
		protected override int MostNumParameters => 1;
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly Data = p[0];
			Atomic ret;
			// MinMaxAvgDataPoint goes through the double branch because it is read with
			// GetItemAsDouble, so its result is a plain double array.
			if (Data.TypeOfOneElement == typeof(double) || Data.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
			{
				ISpoolableDataArray<double> arr = SpoolableArrayFactory<double>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					arr[i] = Math.Abs(Data.GetItemAsDouble(i));
				}
				ret = Atomic.CreateFromData(arr);
			}
			else if (Data.TypeOfOneElement == typeof(float))
			{
				ISpoolableDataArray<float> arr = SpoolableArrayFactory<float>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					arr[i] = Math.Abs(Data.GetItemAsFloat(i));
				}
				ret = Atomic.CreateFromData(arr);
			}
			else if (Data.TypeOfOneElement == typeof(int))
			{
				ISpoolableDataArray<int> arr = SpoolableArrayFactory<int>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					// Math.Abs throws OverflowException for int.MinValue because its positive
					// counterpart does not fit in an int; the long branch behaves the same way for
					// long.MinValue.
					arr[i] = Math.Abs(Data.GetItemAsInt(i));
				}
				ret = Atomic.CreateFromData(arr);
			}
			else if (Data.TypeOfOneElement == typeof(long))
			{
				ISpoolableDataArray<long> arr = SpoolableArrayFactory<long>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					arr[i] = Math.Abs(Data.GetItemAsLong(i));
				}
				ret = Atomic.CreateFromData(arr);
			}
			else if (Data.TypeOfOneElement == typeof(System.Numerics.Complex))
			{
				ISpoolableDataArray<System.Numerics.Complex> arr = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					// Complex.Abs returns the magnitude as a double, which is stored as a complex
					// with zero imaginary part; for 3+4i the element becomes 5+0i.
					arr[i] = System.Numerics.Complex.Abs(Data.GetItemAsComplex(i));
				}
				ret = Atomic.CreateFromData(arr);
			}
			else
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.GenericError, "Got an unrecognized data type in the abs() function.");
			}
			return ret;
		}
	}
}
