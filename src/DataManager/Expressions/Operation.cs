using Keysight.BenchVue.DataManagerShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// This class defines a simple operation in the math engine.
    /// About all an implementing
    /// class needs to do is to define a series of constructors
    /// and a few of the virtual methods below.
    /// 
    /// That should be enough to get the simple operations working.
    /// Simple operations are things like X + Y, 3 * M, sine(M), and 
    /// things like that.
    /// </summary>
    internal abstract class Operation : ExpressionTreeItem
    {
        /// <summary>
        /// Parameters stay in the order the derived constructor adds them, and each
        /// OperationEvaluate reads them by position.
        /// </summary>
        protected ParameterList _parameters = new ParameterList();
        protected abstract int LeastNumParameters { get; }
        protected abstract int MostNumParameters { get; }

        /// <summary>
        /// This is the method that does all the work.
        /// This extracts the values out of the parameters,
        /// performs the calculation, and finally packages the
        /// value into an Atomic.
        /// </summary>
        /// <returns>A newly created Atomic that contains the operation result</returns>
        protected abstract ExpressionTreeItem OperationEvaluate();

        
        /// <summary>
        /// A readwrite property that returns the internal list representing each parameter.
        /// Setting it checks that the number of parameters is within the allowed bounds.
        /// </summary>
        public ParameterList Parameters
        {
            get { return _parameters; }
            set
            {
                // The count bounds are enforced only through this setter. Derived constructors
                // that call _parameters.Add directly do not pass through it.
                if (value.Count() > MostNumParameters || value.Count() < LeastNumParameters)
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_INVALID_NUM_OF_PARAMETERS,
                        "Gave an illegal number of parameters to the function '" + GetType().Name + "'.");
                }
                _parameters = value;
            }
        }

        public Operation() { }
        public Operation(ParameterList p)
        {
            Parameters = p;
        }
        // this is invoked when someone calls a function and wants to add the ExpressionTreeItems to the parameter list.
        // if the expressiontreeitem is actually a ParameterList, that just assigns that parameter list to this one.
         protected void AddToParameterList(ExpressionTreeItem p)
        {
            // A ParameterList argument replaces the whole list and is checked against the count
            // bounds. Any other item is appended without a check.
            if (p is ParameterList)
            {
                Parameters = p as ParameterList;
            }
            else
            {
                Parameters.Add(p);
            }
        }

        public override bool CanCalculateIncrementally
        {
            get
            {
                // An operation with no parameters is never incremental. Otherwise a single
                // non-incremental parameter makes the whole operation non-incremental. Reading
                // stops at the first false, so the getters of later parameters, which can change
                // state in VariableReference, are not read on that pass.
                if (_parameters.Count() == 0)
                {
                    return false;
                }
                foreach (ExpressionTreeItem item in _parameters)
                {
                    if (!item.CanCalculateIncrementally)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// This invokes evaluate on each parameter in the parameter list, ensures that all parameters
        /// are atomics after they've been evaluated, and then ships it all off to the derived classes.
        /// </summary>
        /// <returns></returns>
        public override ExpressionTreeItem Evaluate()
        {
            // go through and make sure every ExpressionTreeItem in our list is atomic.
            ParameterList atomic_params = new ParameterList();
            // Parameters are evaluated in order. The first result that is not Atomic stops
            // evaluation with DM_VALUE_NOT_ATOMIC.
            foreach (ExpressionTreeItem E in _parameters)
            {
                ExpressionTreeItem a = E.Evaluate();
                atomic_params.Add(a);
                if (!(a is Atomic))
                {
                    throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.DM_VALUE_NOT_ATOMIC,
                        "Expression didn't evaluate properly.");
                }
            }

            // this isn't very elegant.  But it'll work.
            ParameterList old_params = _parameters;
            // The evaluated list is swapped in so OperationEvaluate reads atomics through the same
            // field. The unevaluated tree is put back afterwards so the operation can be evaluated
            // again.
            _parameters = atomic_params;
            try
            {
                return OperationEvaluate();
            }
            finally
            {
                _parameters = old_params;
            }
        }

        public override bool DependsOn(Data d)
        {
            foreach (ExpressionTreeItem item in _parameters)
            {
                if (item.DependsOn(d))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Dependencies are concatenated per parameter with no duplicate removal, so a variable
        /// used twice is listed twice.
        /// </summary>
        public override List<Data> GetListOfDataDependencies()
        {
            List<Data> depList = new List<Data>();

            foreach (ExpressionTreeItem item in _parameters)
            {
                depList.AddRange(item.GetListOfDataDependencies());
            }

            return depList;
        }
        public override List<Variable> GetListOfVariableDependencies()
        {
            List<Variable> varList = new List<Variable>();

            foreach (ExpressionTreeItem item in _parameters)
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
            // Snapshots are forwarded to every parameter. Each call here should be paired with
            // ReleaseShallowDataCopies so every VariableReference disposes its snapshot.
            foreach (ExpressionTreeItem item in _parameters)
            {
                item.GetShallowDataCopies(copy_incrementally);
            }
        }
        /// <summary>
        /// Releases all snapshots taken with GetShallowDataCopies()
        /// </summary>
        public override void ReleaseShallowDataCopies()
        {
            foreach (ExpressionTreeItem item in _parameters)
            {
                item.ReleaseShallowDataCopies();
            }
        }
    }
}
