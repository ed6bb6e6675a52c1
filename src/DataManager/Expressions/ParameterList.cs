using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{

    /// <summary>
    /// This is just a list of ExpressionTreeItems that can be handled by operations like functions.  Notably, the evaluate for
    /// this always throws an exception, because it shouldn't just be called for evaluation by itself.
    /// </summary>
    internal class ParameterList : ExpressionTreeItem, IEnumerable<ExpressionTreeItem>
    {
        /// <summary>
        /// Insertion order is the order operations read the parameters in.
        /// </summary>
        private List<ExpressionTreeItem> _parameterList;

        /// <summary>
        /// Always true, so a bare list never blocks incremental calculation. Operation checks each
        /// item on its own instead.
        /// </summary>
        public override bool CanCalculateIncrementally { get { return true; } }
        public int NumParameters { get { return _parameterList.Count(); } }

        public ParameterList()
        {
            _parameterList = new List<ExpressionTreeItem>();
        }
        public void Add(ExpressionTreeItem o)
        {
            _parameterList.Add(o);
        }

        /// <summary>
        /// A list has no value of its own. Operation.Evaluate evaluates its items one by one
        /// instead of calling this.
        /// </summary>
        public override ExpressionTreeItem Evaluate()
        {
            throw new System.NotImplementedException();
        }

        public override bool DependsOn(Data d)
        {
            foreach (ExpressionTreeItem item in _parameterList)
            {
                if (item.DependsOn(d))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Results are concatenated without duplicate removal, the same as Operation.
        /// </summary>
        public override List<Data> GetListOfDataDependencies()
        {
            List<Data> depList = new List<Data>();

            foreach (ExpressionTreeItem item in _parameterList)
            {
                depList.AddRange(item.GetListOfDataDependencies());
            }

            return depList;
        }
        public override List<Variable> GetListOfVariableDependencies()
        {
            List<Variable> varList = new List<Variable>();

            foreach (ExpressionTreeItem item in _parameterList)
            {
                varList.AddRange(item.GetListOfVariableDependencies());
            }

            return varList;
        }

        /// <summary>
        /// Takes a snapshot of the DependentData and IndependentData in the variables this item depends on.
        /// This is only really used for incremental update.
        /// </summary>
        /// <param name="copy_incrementally">Whether to copy only the data added since the last snapshot</param>
        public override void GetShallowDataCopies(bool copy_incrementally)
        {
            foreach (ExpressionTreeItem item in _parameterList)
            {
                item.GetShallowDataCopies(copy_incrementally);
            }
        }
        /// <summary>
        /// Releases all snapshots taken with GetShallowDataCopies()
        /// </summary>
        public override void ReleaseShallowDataCopies()
        {
            foreach (ExpressionTreeItem item in _parameterList)
            {
                item.ReleaseShallowDataCopies();
            }
        }

        /// <summary>
        /// This extends the IEnumerable<ExpressionTreeItem> class to return an enumerator from the backing _parameterList, which
        /// iterates through the items in it..  Presumably, one could do this by just defining a getEnumerator 
        /// function to call it in the backing List, but this way was simple enough.
        /// </summary>
        /// <returns></returns>
        #region IEnumerable<ExpressionTreeItem> Members

        public IEnumerator<ExpressionTreeItem> GetEnumerator()
        {
            // Every call returns a fresh enumerator over the backing list. Adding to the list
            // while enumerating makes the next MoveNext throw InvalidOperationException.
            return new ParameterListEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This enumerator is used to just implement the IEnumerator interface for this class using the backing _parameterList.
        /// </summary>
        private sealed class ParameterListEnumerator : IEnumerator<ExpressionTreeItem>
        {
            /// <summary>
            /// List&lt;T&gt;.Enumerator is a struct. It is kept in a non-readonly field so that
            /// MoveNext advances the stored copy rather than a temporary one.
            /// </summary>
            private List<ExpressionTreeItem>.Enumerator _theEnumerator;

            public ParameterListEnumerator(ParameterList target)
            {
                _theEnumerator = target._parameterList.GetEnumerator();
            }

            #region IEnumerator<ExpressionTreeItem> Members

            /// <summary>
            /// Nothing to release, because the wrapped List enumerator holds no resources.
            /// </summary>
            void System.IDisposable.Dispose()
            {
            }

            public bool MoveNext()
            {
                return _theEnumerator.MoveNext();
            }

            public ExpressionTreeItem Current
            {
                get { return _theEnumerator.Current; }
            }

            #endregion

            #region IEnumerator Members

            /// <summary>
            /// Reset is not supported. Call GetEnumerator again to start over.
            /// </summary>
            public void Reset()
            {
                throw new System.NotSupportedException();
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            #endregion
        }


        #endregion
    }
}
