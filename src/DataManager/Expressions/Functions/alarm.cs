/*
 * Maps each element of the first argument to one of three integer levels and returns an int array
 * of the same length, or null when the input is empty. The lower and upper bounds come from
 * element 0 of the second and third arguments. Optional fourth, fifth and sixth arguments override
 * the in-range, below-range and above-range levels.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{ 
	/// <summary>
	/// N = alarm( x, min, max[, nomVal, errLevel, normLevel] )
	/// <para>If x &lt; min returns specified errLevel (defaults to -1), if x &gt; max returns errLevel, otherwise norm (defaults to 0).</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class alarm : Function
	{
		protected override int LeastNumParameters => 3;
		protected override int MostNumParameters => 6;
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly data = p[0];
			IBVDataItemReadOnly theIndepData = indep[0];
			if (data.NumElements == 0)
			{
				return null;
			}

			// 0,+1,-1
			int upperLevel = +1;
			int lowerLevel = -1;
			int nominalLevel = 0;
			// Each optional level is read only from element 0 of its argument; the defaults are 0
			// inside the range, -1 below and +1 above.
			if (p.Count() > 3)
			{
				nominalLevel = p[3].GetItemAsInt(0);
			}
			if (p.Count() > 4)
			{
				lowerLevel = p[4].GetItemAsInt(0);
			}
			if (p.Count() > 5)
			{
				upperLevel = p[5].GetItemAsInt(0);
			}

			ISpoolableDataArray<int> ints = SpoolableArrayFactory<int>.CreateWithCapacity(data.NumElements);
			// Integer inputs are compared as long so the bounds are not rounded through double;
			// all other types are compared as double. The bounds are inclusive: with min 0 and max
			// 10, 10 gives 0, 11 gives +1 and -1 gives -1.
			if (data.TypeOfOneElement == typeof(int) || data.TypeOfOneElement == typeof(long))
			{
				long lower = p[1].GetItemAsLong(0);
				long upper = p[2].GetItemAsLong(0);
				for (long i = 0; i < data.NumElements; ++i)
				{
					long q = data.GetItemAsLong(i);
					if (q > upper)
					{
						ints[i] = upperLevel;
					}
					else if (q < lower)
					{
						ints[i] = lowerLevel;
					}
					else
					{
						ints[i] = nominalLevel;
					}
				}
			}
			else
			{
				double lower = p[1].GetItemAsDouble(0);
				double upper = p[2].GetItemAsDouble(0);
				for (long i = 0; i < data.NumElements; ++i)
				{
					double q = data.GetItemAsDouble(i);
					if (q > upper)
					{
						ints[i] = upperLevel;
					}
					else if (q < lower)
					{
						ints[i] = lowerLevel;
					}
					else
					{
						ints[i] = nominalLevel;
					}
				}
			}
			return Atomic.CreateFromData(ints);
		}
	}
}
