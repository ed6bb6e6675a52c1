/*
 * Averages all elements of the first argument into one scalar. It caches the running sum and
 * element count between calls, so a later call on a grown array only adds the new items. The cache
 * lives in the inherited _last_time_answers dictionary under "lastsum" and "lastindex", and each
 * branch replaces both keys after summing. Resuming assumes the earlier elements have not changed
 * since the previous call. Empty input returns null, and unsupported element types throw.
 */
using System.Collections.Generic;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// Function <code>average(x)</code> returns average of array <code>x</code>.
	/// <para>Permitted types for the array are number or complex. Result will be the same type as the array.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class average : Function
	{
		protected override int LeastNumParameters => 1;
		protected override int MostNumParameters => 1;

		public override bool CanCalculateIncrementally
		{
			get
			{
				return false;
			}
		}

		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			long prevIndex = 0;
			// The cache is used only when it holds exactly the two expected entries; otherwise
			// summing starts at index 0. Example: a first call on 4 elements summing 10 returns
			// 2.5 and stores lastsum 10 and lastindex 4. A later call on 6 elements then adds only
			// items 4 and 5 to 10.
			if (_last_time_answers.Count == 2)
			{
				try
				{
					prevIndex = (long)(_last_time_answers["lastindex"]);
				}
				catch (KeyNotFoundException)
				{
					prevIndex = 0;
				}
			}

			IBVDataItemReadOnly data = p[0];
			if(data.NumElements == 0)
			{
				return null;
			}

			Atomic ret = null;
			// Float and MinMaxAvgDataPoint items are summed as doubles, so the result is a double.
			if (data.TypeOfOneElement == typeof(double) || data.TypeOfOneElement == typeof(MinMaxAvgDataPoint) || data.TypeOfOneElement == typeof(float))
			{
				double sum = 0;

				if (prevIndex > 0)
				{
					try
					{
						sum = (double)_last_time_answers["lastsum"];
					}
					catch (KeyNotFoundException)
					{
						sum = 0;
					}
				}

				for (long i = prevIndex; i < data.NumElements; ++i)
				{
					sum += data.GetItemAsDouble(i);
				}

				ret = Atomic.CreateFromData(sum / data.NumElements);

				try
				{
					// Clearing first leaves exactly the two keys, which the count check at the top
					// of the method relies on.
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
				catch (System.Threading.ThreadAbortException)
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
			}
			else if (data.TypeOfOneElement == typeof(int))
			{
				// Int items are summed into a long so the total does not wrap at int range. The
				// quotient is taken in double, so the inputs 1 and 2 give 1.5 rather than 1.
				long sum = 0;

				if (prevIndex > 0)
				{
					try
					{
						sum = (long)_last_time_answers["lastsum"];
					}
					catch (KeyNotFoundException)
					{
						sum = 0;
					}
				}

				for (long i = prevIndex; i < data.NumElements; ++i)
				{
					sum += data.GetItemAsInt(i);
				}
				ret = Atomic.CreateFromData((double)sum / data.NumElements);

				try
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
				catch (System.Threading.ThreadAbortException)
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
			}
			else if (data.TypeOfOneElement == typeof(long))
			{
				long sum = 0;

				if (prevIndex > 0)
				{
					try
					{
						sum = (long)_last_time_answers["lastsum"];
					}
					catch (KeyNotFoundException)
					{
						sum = 0;
					}
				}

				for (long i = prevIndex; i < data.NumElements; ++i)
				{
					sum += data.GetItemAsLong(i);
				}
				ret = Atomic.CreateFromData((double)sum / data.NumElements);

				try
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
				catch (System.Threading.ThreadAbortException)
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
			}
			else if (data.TypeOfOneElement == typeof(System.Numerics.Complex))
			{
				System.Numerics.Complex sum = 0;

				if (prevIndex > 0)
				{
					try
					{
						sum = (System.Numerics.Complex)_last_time_answers["lastsum"];
					}
					catch (KeyNotFoundException)
					{
						sum = 0;
					}
				}

				for (long i = prevIndex; i < data.NumElements; ++i)
				{
					sum += data.GetItemAsComplex(i);
				}
				// The complex sum is divided by the count as a real number, which averages the
				// real and imaginary parts separately.
				ret = Atomic.CreateFromData(sum / data.NumElements);

				try
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
				catch (System.Threading.ThreadAbortException)
				{
					_last_time_answers.Clear();
					_last_time_answers["lastsum"] = sum;
					_last_time_answers["lastindex"] = data.NumElements;
				}
			}
			else
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.GenericError, "Got an unrecognized data type in the average() function.");
			}

			return ret;
		}
	}
}
