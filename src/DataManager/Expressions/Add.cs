/*
 * Adds two operands in the expression tree: the constructor stores them, evaluation casts them to
 * Atomic and passes them with ExecuteAdd to ExecuteArithmetic.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
	/// <summary>
	///		Addition Operator Implementation
	/// </summary>
	internal class Add : Operation
	{
		protected override int LeastNumParameters
		{
			get { return 1; }
		}

		protected override int MostNumParameters
		{
			get { return 2; }
		}

		public Add(ExpressionTreeItem lhs, ExpressionTreeItem rhs)
		{
			base._parameters.Add(lhs);
			base._parameters.Add(rhs);
		}

		protected override ExpressionTreeItem OperationEvaluate()
		{
			// Reads the parameters in the order the constructor added them, so lhs and rhs keep
			// their sides; a non-Atomic operand makes the cast throw.
			System.Collections.Generic.IEnumerator<ExpressionTreeItem> enumerator = _parameters.GetEnumerator();
			enumerator.MoveNext();
			Atomic lhs = (Atomic)enumerator.Current;
			
			enumerator.MoveNext();
			Atomic rhs = (Atomic)enumerator.Current;

			ExpressionTreeItem result = ExecuteArithmetic(ExecuteAdd, new Atomic[] { lhs, rhs });
			
			return result;
		}

		private Atomic ExecuteAdd(BVDataItem[] p, long depth= 0, long index = 0)
		{
			BVDataItem lastAtomic = p[0];
			BVDataItem atomic = p[1];

			// A missing operand raises a DataManagerException here rather than failing inside
			// AddTo.
			if (lastAtomic == null || atomic == null)
			{
				throw new DataManagerShared.DataManagerException(DataManagerShared.DataManagerException.ErrorNumberEnum.BundleKeyNull, "Cannot add variables unless they both contain data");
			}

			// The left operand's AddTo does the addition.
			return (Atomic)lastAtomic.AddTo(atomic);
		}
	}
}
