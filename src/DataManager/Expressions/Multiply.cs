/*
 * Multiplies two evaluated operands. OperationEvaluate takes the first two parameters as atomics
 * and passes them with ExecuteMultiply to ExecuteArithmetic; ExecuteMultiply multiplies each pair
 * of data items it receives.
 */
using System;
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// This is an operation that multiplies its left side by its right side.
    /// </summary>
    internal class Multiply : Operation
    {
        protected override int LeastNumParameters { get { return 1; } }
        protected override int MostNumParameters { get { return 1; } }

        public Multiply(ExpressionTreeItem lhs, ExpressionTreeItem rhs)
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
            return ExecuteArithmetic(new ArithmeticDelegate(ExecuteMultiply), lhs, rhs);
        }

        /// <summary>
        /// The depth and index arguments are not read here.
        /// </summary>
        private Atomic ExecuteMultiply(BVDataItem[] p, Int64 depth = 0, Int64 index = 0)
        {
            BVDataItem rhs = p[0];
            BVDataItem lhs = p[1];
            // Both items are compared as BVBundleItem before the multiply, so a missing operand
            // raises a DataManagerException.
            if ((BVBundleItem)rhs == null || (BVBundleItem)lhs == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_SUBTRACT_EMPTY_BUNDLES,
                    "Cannot multiply variables unless they both contain data");
            }

            // The first array element, named rhs, has Multiply called with the second, and the
            // result is cast to Atomic.
            return (Atomic)rhs.Multiply(lhs);
        }
    }
}
