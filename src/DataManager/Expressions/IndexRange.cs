/*
 * Turns two integer atomics into an AtomicIndexRange, which Index reads as its Start and Stop.
 * Both bounds must be IntValue or LongValue and are widened to Int64; the order of the bounds is
 * not checked, so a start above the stop passes through unchanged.
 */
using System;
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    internal class IndexRange : Operation
    {
        protected override int LeastNumParameters { get { return 2; } }
        protected override int MostNumParameters { get { return 2; } }
        /// <summary>
        /// A range is rebuilt in full on each evaluation.
        /// </summary>
        public override bool CanCalculateIncrementally { get { return false; } }

        public IndexRange(ExpressionTreeItem start, ExpressionTreeItem stop)
        {
            _parameters.Add(start);
            _parameters.Add(stop);
        }
        protected override ExpressionTreeItem OperationEvaluate()
        {
            IEnumerator<ExpressionTreeItem> Enumerator = _parameters.GetEnumerator();

            Enumerator.MoveNext();
            // The "as" cast gives null for anything that is not Atomic, and null fails both type
            // tests below, so such input also throws.
            Atomic lhs = Enumerator.Current as Atomic;
            if ((!(lhs is IntValue)) && (!(lhs is LongValue)))
            {
                // The error carries the string-data error number, although any value that is not
                // an integer reaches this path.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                    "Index range start value is not an integer.");
            }
            Enumerator.MoveNext();
            Atomic rhs = Enumerator.Current as Atomic;
            if ((!(rhs is IntValue)) && (!(rhs is LongValue)))
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                    "Index range stop value is not an integer.");
            }

            // get as longs
            Int64 left_val = 0;
            Int64 right_val = 0;
            // An int widens to long without loss, so a bound of 3 from either wrapper becomes the
            // Int64 value 3.
            if (lhs is IntValue)
            {
                left_val = (lhs as IntValue).Value;
            }
            else
            {
                // there can *only* be longs here
                left_val = (lhs as LongValue).Value;
            }
            if (rhs is IntValue)
            {
                right_val = (rhs as IntValue).Value;
            }
            else
            {
                // there can *only* be longs here
                right_val = (rhs as LongValue).Value;
            }
            // For bounds 2 and 5, Index then keeps sweeps 2 through 5 inclusive when its target is
            // multidimensional.
            return new AtomicIndexRange(left_val, right_val);
        }

    }
}
