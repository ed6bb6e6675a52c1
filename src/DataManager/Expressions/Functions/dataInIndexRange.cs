using System.Reflection;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
	/// <summary>
	/// S = dataInIndexRange( X, min, max )
	/// <para>Extract subset of dependent variable X corresponding to indices between min and max of independent variable.</para>
	/// <para>Does not sort dependent variable by indep first.
	/// Used as a helper function for more specific analysis functions.</para>
	/// <code>X' = dataInIndexRange( X, min, max )</code>
	/// where <code>X</code> is dependent data, <code>min</code> and <code>max</code> are indexes
	/// into independent data. Results in dependent data <code>X'</code> constrained to the range
	/// indicated, both of which are considered valid inclusive.
	/// </summary>
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	class dataInIndexRange : Function
	{
		protected override int LeastNumParameters => 3;
		protected override int MostNumParameters => 3;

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

		/// <summary>
		/// Null dependent or independent data returns null. Both must have the same length, and
		/// start and stop must be scalars, otherwise InvalidExpressionException is thrown. Strings
		/// are accepted as dependent data.
		/// </summary>
		protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
		{
			IBVDataItemReadOnly theDepData = p[0];
			// must not be a const because the resulting plot will then see the data as "from a generator"
			IBVDataItemReadOnly theIndepData = indep[0];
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
				throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DataNeedsToBeScalarValue, "In the dataInIndexRange function, the start and stop values are not both scalar values.");
			}

			// The indexes go to GetIndexRange as given, with no swap or bounds check here.
			long startIndex = start.GetItemAsLong(0);
			long stopIndex = stop.GetItemAsLong(0);

			// The same index range is cut from both the dependent and independent data, so the
			// pairs stay aligned.
			return new VariableReference(new Variable(theDepData.GetIndexRange(startIndex, stopIndex), theIndepData.GetIndexRange(startIndex, stopIndex)));
		}
	}
}
