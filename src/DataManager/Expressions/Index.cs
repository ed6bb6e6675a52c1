using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// Selects elements of a 1D variable, or sweeps of a multidimensional one, by a single integer
    /// or by an inclusive range. It always recalculates in full, never incrementally.
    /// </summary>
    internal class Index : Operation
    {
        
        protected override int LeastNumParameters { get { return 2; } }
        protected override int MostNumParameters { get { return 2; } }
        public override bool CanCalculateIncrementally { get { return false; } }

        public Index(ExpressionTreeItem target, ExpressionTreeItem index)
        {
            _parameters.Add(target);
            _parameters.Add(index);
        }

        /// <summary>
        /// Builds a mask of length max with only position true_item set, so (2, 4) gives false,
        /// false, true, false. If filling fails, the partly built array is disposed before the
        /// rethrow so its storage is not left behind.
        /// </summary>
        private ISpoolableDataArray<bool> GetTrimArray(Int64 true_item, Int64 max)
        {
            ISpoolableDataArray<bool> b = null;
            try
            {
                b = SpoolableArrayFactory<bool>.CreateWithCapacity(max);
                // these should be slight fillers
                for (Int64 i = 0; i < max; i++)
                { 
                    b[i] = (true_item == i);
                }
            }
            catch
            {
                if (b != null)
                { 
                   b.Dispose();
                }
                throw;
            }
            return b;
        }

        // handle the multidimensional index feature.
        /// <summary>
        /// The index function can select several things:
        /// 1. If there is a Variable that has 1D data, it can select one or more indexes in it, and return that as the result.
        /// 2. If there is a Variable that has 2D data, it can select one or more sweeps in that, and return that as the result.
        /// </summary>
        /// <returns></returns>
        protected override ExpressionTreeItem OperationEvaluate()
        {
            // The constructor adds the target first and the index second, so the first MoveNext
            // yields the target.
            IEnumerator<ExpressionTreeItem> Enumerator = _parameters.GetEnumerator();

            Enumerator.MoveNext();
            ExpressionTreeItem target_to_index = Enumerator.Current;
            Enumerator.MoveNext();
            ExpressionTreeItem index_to_use = Enumerator.Current;

            // this part is for finding the indexes to use
            // first, the target object always HAS to be a VariableReference
            if (!(target_to_index is VariableReference))
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_INDEX_INVALID_TARGET,
                    "Target of index operation is not a variable.");
            }
            Variable v = (target_to_index as VariableReference).ToVariable();

            // now, second part, the index also must be a range or set of integers;
            long start_index = 0;
            long end_index = 0;
            // Both ends of a range are inclusive. A single int or long becomes a one-element range
            // with start equal to stop.
            if (index_to_use is AtomicIndexRange)
            {
                start_index = (index_to_use as AtomicIndexRange).Start;
                end_index = (index_to_use as AtomicIndexRange).Stop;
            }
            else if (index_to_use is IntValue)
            {
                start_index = (index_to_use as IntValue).Value;
                end_index = start_index;
            }
            else if (index_to_use is LongValue)
            {
                start_index = (index_to_use as LongValue).Value;
                end_index = start_index;
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_INDEX_INVALID_TARGET,
                    "Invalid index.");
            }


            // check for multi-dimensional
            if (v.IsMultidimensional)
            {
                // get out the variables that need to be returned.
                Variable[] incomingVariables = v.MultidimensionalDependentData;
                List<Variable> variablesToReturn = new List<Variable>();
                // Sweeps outside the range are simply skipped. With 3 sweeps, the range 1..5
                // returns sweeps 1 and 2, and a start above the stop returns no sweeps. The
                // independent data is passed along unchanged.
                for (long i = 0; i < incomingVariables.Length; i++)
                {
                    if ((i >= start_index) && (i <= end_index))
                    {
                        variablesToReturn.Add(incomingVariables[i]);
                    }
                }

                return new VariableReference(new Variable(variablesToReturn.ToArray(), v.IndependentData));
            }
            else
            {
                // When independent data exists, it is cut with the same range so each value stays
                // paired with its dependent element.
                if (v.IndependentData == null)
                {
                    return new VariableReference(new Variable(v.DependentData.GetJustTheData(false).GetIndexRange(start_index, end_index), null));
                }
                else
                {
                    return new VariableReference(new Variable(v.DependentData.GetJustTheData(false).GetIndexRange(start_index, end_index),
                        v.IndependentData.GetJustTheData(false).GetIndexRange(start_index, end_index)));
                }
            }
        }

    }
}
