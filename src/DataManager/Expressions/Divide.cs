/*
 * Expression operation that divides its first parameter by its second. OperationEvaluate reads
 * both as Atomic and hands ExecuteDivide to ExecuteArithmetic, which applies it to the operands'
 * BVDataItem forms.
 */
using System.Numerics;
using System.Collections;
using System.Collections.Generic;

using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    class Divide : Operation
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get { return 1; }
        }

        /// <summary>
        /// The order is significant: lhs is stored first and becomes the dividend, and rhs is
        /// stored second and becomes the divisor.
        /// </summary>
        public Divide(ExpressionTreeItem lhs, ExpressionTreeItem rhs)
        {
            _parameters.Add(lhs);
            _parameters.Add(rhs);
        }

        protected override ExpressionTreeItem OperationEvaluate()
        {
            IEnumerator<ExpressionTreeItem> iter = _parameters.GetEnumerator();
            iter.MoveNext();
            // The cast throws InvalidCastException if the parameter is not an Atomic at this
            // point.
            Atomic lhs = (Atomic)iter.Current;
            iter.MoveNext();
            Atomic rhs = (Atomic)iter.Current;

            return ExecuteArithmetic(new ArithmeticDelegate(ExecuteDivide), lhs, rhs);
        }

        private Atomic ExecuteDivide(BVDataItem[] p, long depth = 0, long index = 0)
        {
            BVDataItem sp0 = p[0];
            BVDataItem sp1 = p[1];

            // If either side lacks data, VariableContainsNoData is thrown before DivideBy is
            // reached.
            if ((sp0 == null) || (sp1 == null))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VariableContainsNoData, "Cannot divide variables unless they both contain data");
            return sp0.DivideBy(sp1);
        }
    }
}
