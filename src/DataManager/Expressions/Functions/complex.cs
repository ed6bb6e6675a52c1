using System;
using System.Numerics;
using System.Reflection;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// Function <code>complex(r)</code> or <code>complex(r,i)</code> returns complex number <code>r + ij</code> or
	/// <para><code>r + ji</code> for input <code>r</code> and <code>i</code>, when supplied.</para>
	/// <para>Inputs must be numbers and pair-wise array inputs must be same shape. Result will be type <c>complex</c>, scalar if for scalar inputs
	///	or the same shape if array inputs.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class complex : Function
	{
		protected override int LeastNumParameters => 1;
		protected override int MostNumParameters => 2;
		/// <summary>
		/// Returns null when the real argument is empty. With one argument the imaginary part is
		/// zero; with two, both must hold the same number of elements, e.g. complex(3,4) gives
		/// 3+4i. Complex input in either position is rejected.
		/// </summary>
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly realData = p[0];
			IBVDataItemReadOnly imData = null;
			if(p.Count() > 1)
			{
				imData = p[1];
			}
			if (realData.NumElements == 0)
			{
				return null;
			}
			Atomic ret = null;
			if (realData.TypeOfOneElement == typeof(System.Numerics.Complex) 
				|| (imData != null && imData.TypeOfOneElement == typeof(System.Numerics.Complex)))
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.OutOfRangeValue, "Can't pass complex data to the complex() function.");
			}

			ISpoolableDataArray<System.Numerics.Complex> complexArray = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(realData.NumElements);

			if (imData == null)
			{
				for (long i = 0; i < realData.NumElements; ++i)
				{
					complexArray[i] = new System.Numerics.Complex(realData.GetItemAsDouble(i), 0);
				}
				ret = Atomic.CreateFromData(complexArray);
			}
			else
			{
				// This check runs after the empty test, so an empty real part with a non-empty
				// imaginary part returns null rather than throwing.
				if(realData.NumElements != imData.NumElements)
				{
					throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.LengthsOfArraysNotEqual, "Tried to execute the complex() function but the number of real values isn't equal to the number of imaginary values.");
				}
				for(long i = 0; i < realData.NumElements; ++i)
				{
					complexArray[i] = new System.Numerics.Complex(realData.GetItemAsDouble(i), imData.GetItemAsDouble(i));
				}
				ret = Atomic.CreateFromData(complexArray);
			}
			return ret;
		}
	}
}
