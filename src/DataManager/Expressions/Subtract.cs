/*
 * Subtracts one evaluated operand from the other. OperationEvaluate takes the two parameters as
 * atomics and passes them with ExecuteSubtract to ExecuteArithmetic, and ExecuteSubtract applies
 * BVDataItem.Subtract to each pair of data items it receives.
 */
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// This is an operation that subtracts its left side from its right side.
    /// </summary>
    internal class Subtract : Operation
    {
        /// <summary>
        /// Exactly two parameters are allowed.
        /// </summary>
        protected override int LeastNumParameters { get { return 2; } }
        protected override int MostNumParameters { get { return 2; } }

        public Subtract(ExpressionTreeItem lhs, ExpressionTreeItem rhs)
        {
            _parameters.Add(lhs);
            _parameters.Add(rhs);
        }

        protected override ExpressionTreeItem OperationEvaluate()
        {
            IEnumerator<ExpressionTreeItem> Enumerator = _parameters.GetEnumerator();
            Enumerator.MoveNext();
            // An operand that is not Atomic becomes null here.
            Atomic lhs = Enumerator.Current as Atomic;
            Enumerator.MoveNext();
            Atomic rhs = Enumerator.Current as Atomic;
            return ExecuteArithmetic(new ArithmeticDelegate(ExecuteSubtract), lhs, rhs);
        }

        /// <summary>
        /// The depth and index arguments are not read here.
        /// </summary>
        private Atomic ExecuteSubtract(BVDataItem[] p, System.Int64 depth = 0, System.Int64 index = 0)
        {
            BVDataItem rhs = p[0];
            BVDataItem lhs = p[1];
            // Each item is compared as BVBundleItem, so a missing operand throws before any
            // subtraction.
            if ((BVBundleItem)rhs == null || (BVBundleItem)lhs == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_SUBTRACT_EMPTY_BUNDLES,
                    "Cannot subtract variables unless they both contain data");
            }

            // The result is the first array element's Subtract called with the second, so the
            // order of p decides the sign: 5 and 3 give 2, while 3 and 5 give -2.
            return (Atomic)rhs.Subtract(lhs);
        }
    }
}
