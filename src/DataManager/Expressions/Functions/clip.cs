/*
 * Limits each element of the first argument to the range given by element 0 of the second and
 * third arguments, producing a new array of the same length. Int and long keep their type. Double,
 * float and MinMaxAvgDataPoint are clipped as doubles and returned as a double array. A complex
 * element is compared through its double reading and, when out of range, rescaled to the bound's
 * magnitude while keeping its phase. Other element types throw.
 */
using System;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// y = clip( x, min, max )
	/// <para>Permitted types for the array are number or complex. Result will be same type as array, clipped by <code>min</code> and <code>max</code> arguments.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class clip : Function
	{
		protected override int LeastNumParameters => 3;
		protected override int MostNumParameters => 3;
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly Data = p[0];
			Atomic ret = null;
			if (Data.TypeOfOneElement == typeof(double) || Data.TypeOfOneElement == typeof(MinMaxAvgDataPoint) || Data.TypeOfOneElement == typeof(float))
			{
				double lower = p[1].GetItemAsDouble(0);
				double upper = p[2].GetItemAsDouble(0);
				ISpoolableDataArray<double> answers = SpoolableArrayFactory<double>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					double q = Data.GetItemAsDouble(i);
					// The lower bound is tested first, so if min exceeds max a value below min
					// becomes min: with min 5 and max 3, the value 4 yields 5.
					if (q < lower)
					{
						answers[i] = lower;
					}
					else if (q > upper)
					{
						answers[i] = upper;
					}
					else
					{
						answers[i] = q;
					}
				}
				ret = Atomic.CreateFromData(answers);
			}
			else if (Data.TypeOfOneElement == typeof(int))
			{
				int lower = p[1].GetItemAsInt(0);
				int upper = p[2].GetItemAsInt(0);
				ISpoolableDataArray<int> answers = SpoolableArrayFactory<int>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					int q = Data.GetItemAsInt(i);
					if (q < lower)
					{
						answers[i] = lower;
					}
					else if (q > upper)
					{
						answers[i] = upper;
					}
					else
					{
						answers[i] = q;
					}
				}
				ret = Atomic.CreateFromData(answers);
			}
			else if (Data.TypeOfOneElement == typeof(long))
			{
				long lower = p[1].GetItemAsLong(0);
				long upper = p[2].GetItemAsLong(0);
				ISpoolableDataArray<long> answers = SpoolableArrayFactory<long>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					long q = Data.GetItemAsLong(i);
					if (q < lower)
					{
						answers[i] = lower;
					}
					else if (q > upper)
					{
						answers[i] = upper;
					}
					else
					{
						answers[i] = q;
					}
				}
				ret = Atomic.CreateFromData(answers);
			}
			else if (Data.TypeOfOneElement == typeof(System.Numerics.Complex))
			{
				// For complex data the bounds are read as doubles and act as magnitudes, not as
				// complex limits.
				double lower = p[1].GetItemAsDouble(0);
				double upper = p[2].GetItemAsDouble(0);
				ISpoolableDataArray<System.Numerics.Complex> answers = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(Data.NumElements);
				for (long i = 0; i < Data.NumElements; ++i)
				{
					System.Numerics.Complex q = Data.GetItemAsComplex(i);
					double q2 = Data.GetItemAsDouble(i);
					if (q2 < lower)
					{
						// The replacement has the bound as its magnitude and the original phase.
						// For 3+4i clipped to an upper bound of 2, the phase is atan2(4,3), giving
						// 1.2+1.6i.
						var phase = q.Phase;
						System.Numerics.Complex clippedQ = new System.Numerics.Complex(lower * Math.Cos(phase), lower * Math.Sin(phase));
						answers[i] = clippedQ;
					}
					else if (q2 > upper)
					{
						var phase = q.Phase;
						System.Numerics.Complex clippedQ = new System.Numerics.Complex(upper * Math.Cos(phase), upper * Math.Sin(phase));
						answers[i] = clippedQ;
					}
					else
					{
						answers[i] = q;
					}
				}
				ret = Atomic.CreateFromData(answers);
			}
			else
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.GenericError, "Got an unrecognized data type in the clip() function.");
			}
			return ret;
		}
	}
}
