/*
 * Selects the dependent values whose paired independent values fall inside an inclusive range. It
 * returns them, with the matching independent values, as a new variable. Evaluate checks that both
 * series exist, have equal lengths and have scalar bounds, then calls GetDataInRange. When the
 * caller flags the independent data as sorted, that method finds the range ends by nearest-index
 * searches and slices by index. Otherwise, or when a search fails, it scans every element into a
 * boolean mask and trims both series with it.
 */
using System;
using System.Linq;
using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// S = dataInRange( X, min, max )
	/// <para>Extract subset of dependent variable X corresponding to independent variables between min and max.</para>
	/// <para>Does not sort dependent variable by indep first.
	/// Used as a helper function for more specific analysis functions.</para>
	/// <para>Optional fourth argument <code>dataIsSorted</code>, when zero (default), is assumed indep variable may be unsorted.</para>
	/// <para>When <code>dataIsSorted</code> is non-zero, indep variable is assumed to be sorted in ascending or
	/// descending order. In this case, inputs are converted to indexes and a sub-range is extracted from dependent
	/// variable using these indexes.</para>
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class dataInRange : Function
	{
		protected override int LeastNumParameters => 3;
		protected override int MostNumParameters => 4;

		public override bool CanCalculateIncrementally
		{
			get
			{
				return false;
			}
		}

		protected override bool CanHandleStringsAsDependentData
		{
			get
			{
				return true;
			}
		}

		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly theDepData = p[0];
			// must not be a const because the resulting plot will then see the data as "from a generator"
			IBVDataItemReadOnly theIndepData = indep[0];
			// A missing series yields null rather than an error, so the expression has no value.
			if (theDepData == null)
			{
				return null;
			}
			if (theIndepData == null)
			{
				return null;
			}
			if (theDepData.NumElements != theIndepData.NumElements)
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.LengthsOfArraysNotEqual, "In the dataInRange function, the independent data has a different number of points than the dependent data.");
			}

			IBVDataItemReadOnly start = p[1];
			IBVDataItemReadOnly stop = p[2];
			if (theIndepData == null)
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.OutOfRangeValue, "First argument to the dataInRange function has no independent data.");
			}
			if (start.NumElements != 1 || stop.NumElements != 1)
			{
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DataNeedsToBeScalarValue, "In the dataInRange function, the start and stop values are not both scalar values.");
			}
			bool data_is_sorted = false;
			// The sorted flag is read from element 0 of the optional fourth argument; any non-zero
			// value selects the index-search path.
			if (p.Count() > 3 && p[3].GetItemAsInt(0) != 0)
			{
				data_is_sorted = true;
			}

			return GetDataInRange(theIndepData, theDepData, start, stop, data_is_sorted);
		}

		// returns a Variable
		internal static Atomic GetDataInRange(IBVDataItemReadOnly theIndepData, IBVDataItemReadOnly theDepData, 
			IBVDataItemReadOnly start, IBVDataItemReadOnly stop, bool data_is_sorted)
		{
			// The sorted path expects monotonic independent data, ascending or descending. Each
			// bound's nearest index comes from a proportional search, with a binary search as
			// fallback when it gives -1. If the start already needed the binary search, the stop
			// goes straight to it. If either index is still -1, control falls through to the mask
			// scan below.
			if (data_is_sorted)
			{

				bool reverse = false;
				bool need_to_be_binary_search = true;
				long start_index = getIndexOfDataNearestTo.proportionalSearchForClosestIndex(start, theIndepData);

				if (start_index == -1)
				{
					start_index = getIndexOfDataNearestTo.binarySearchForClosestIndex(start, theIndepData);
					need_to_be_binary_search = false;
				}
				long stop_index = -1;
				if (need_to_be_binary_search)
				{
					stop_index = getIndexOfDataNearestTo.proportionalSearchForClosestIndex(stop, theIndepData);
				}
				if (stop_index == -1)
				{
					stop_index = getIndexOfDataNearestTo.binarySearchForClosestIndex(stop, theIndepData);
				}

				if (start_index != -1 && stop_index != -1)
				{
					if (start_index > stop_index)
					{
						long temp = start_index;
						start_index = stop_index;
						stop_index = temp;
					}
					//check to see if interpa is decreasing. Special case for these decreasing values.
					if (theIndepData.TypeOfOneElement == typeof(long) || theIndepData.TypeOfOneElement == typeof(int))
					{
						// Direction is decided from the first two samples only: a first value
						// greater than the second marks the data as descending.
						if (theIndepData.NumElements > 1 && theIndepData.GetItemAsLong(0) > theIndepData.GetItemAsLong(1))
						{
							reverse = true;
						}

						// The nearest sample can lie just outside the range, so each end moves
						// inward by one when its value is past the bounds, clamped to the array.
						// For descending data the start end is checked against the larger bound
						// and the stop end against the smaller one.
						if (reverse)
						{
							if (theIndepData.GetItemAsLong(start_index) > Math.Max(start.GetItemAsLong(0), stop.GetItemAsLong(0)))
							{
								start_index++;
								if (start_index >= theIndepData.NumElements)
								{
									start_index = theIndepData.NumElements - 1;
								}
							}

							if (theIndepData.GetItemAsLong(stop_index) < Math.Min(start.GetItemAsLong(0), stop.GetItemAsLong(0)))
							{
								stop_index--;
								if (stop_index < 0)
								{
									stop_index = 0;
								}
							}

						}
						else
						{
							if (theIndepData.GetItemAsLong(start_index) < start.GetItemAsLong(0))
							{
								start_index++;
								if (start_index >= theIndepData.NumElements)
								{
									start_index = theIndepData.NumElements - 1;
								}
							}

							if (theIndepData.GetItemAsLong(stop_index) > stop.GetItemAsLong(0))
							{
								stop_index--;
								if (stop_index < 0)
								{
									stop_index = 0;
								}
							}
						}
					}
					else
					{
						if (theIndepData.NumElements > 1 && theIndepData.GetItemAsDouble(0) > theIndepData.GetItemAsDouble(1))
						{
							reverse = true;
						}

						if (reverse)
						{
							if (theIndepData.GetItemAsDouble(start_index) > Math.Max(start.GetItemAsDouble(0), stop.GetItemAsDouble(0)))
							{
								start_index++;
								if (start_index >= theIndepData.NumElements)
								{
									start_index = theIndepData.NumElements - 1;
								}
							}

							if (theIndepData.GetItemAsDouble(stop_index) < Math.Min(start.GetItemAsDouble(0), stop.GetItemAsDouble(0)))
							{
								stop_index--;
								if (stop_index < 0)
								{
									stop_index = 0;
								}
							}
						}
						else
						{
							// Example with ascending doubles 0, 1, 2, 3, 4 and the range 1.5 to
							// 2.5. If the nearest indices are 1 and 3, index 1 holds 1 < 1.5, so
							// start moves to 2. Index 3 holds 3 > 2.5, so stop moves to 2, leaving
							// only the sample 2.
							if (theIndepData.GetItemAsDouble(start_index) < start.GetItemAsDouble(0))
							{
								start_index++;
								if (start_index >= theIndepData.NumElements)
								{
									start_index = theIndepData.NumElements - 1;
								}
							}

							if (theIndepData.GetItemAsDouble(stop_index) > stop.GetItemAsDouble(0))
							{
								stop_index--;
								if (stop_index < 0)
								{
									stop_index = 0;
								}
							}
						}
					}
					// The inward moves can cross the indices, so they are reordered to keep start
					// no greater than stop for GetIndexRange.
					if (start_index > stop_index)
					{
						long temp = start_index;
						start_index = stop_index;
						stop_index = temp;
					}
					return new VariableReference(new Variable(theDepData.GetIndexRange(start_index, stop_index), theIndepData.GetIndexRange(start_index, stop_index)));
				}

			}
			// The unsorted path marks one boolean per element for whether its independent value
			// lies within the inclusive bounds. The mask is disposed when this block exits, after
			// both Trim calls have returned.
			using (ISpoolableDataArray<bool> includes = SpoolableArrayFactory<bool>.CreateWithCapacity(theDepData.NumElements))
			{
				// The comparison type follows the independent data, so int and long bounds are not
				// rounded through double. If start exceeds stop, no element is marked.
				if (theIndepData.TypeOfOneElement == typeof(int))
				{
					int f_start = start.GetItemAsInt(0);
					int f_stop = stop.GetItemAsInt(0);
					for (long i = 0; i < theDepData.NumElements; ++i)
					{
						int X = theIndepData.GetItemAsInt(i);
						includes[i] = (X >= f_start && X <= f_stop);
					}
				}
				else if (theIndepData.TypeOfOneElement == typeof(long))
				{
					long f_start = start.GetItemAsLong(0);
					long f_stop = stop.GetItemAsLong(0);
					for (long i = 0; i < theDepData.NumElements; ++i)
					{
						long X = theIndepData.GetItemAsLong(i);
						includes[i] = (X >= f_start && X <= f_stop);
					}
				}
				else
				{
					double f_start = start.GetItemAsDouble(0);
					double f_stop = stop.GetItemAsDouble(0);
					for (long i = 0; i < theDepData.NumElements; ++i)
					{
						double X = theIndepData.GetItemAsDouble(i);
						includes[i] = X >= f_start && X <= f_stop;
					}
				}
				return new VariableReference(new Variable(theDepData.Trim(includes), theIndepData.Trim(includes)));
			}
		}
	}
}
