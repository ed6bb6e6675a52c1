using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// This handles everything about the generic function, except actually calculating each of the data points.
    /// </summary>
    internal abstract class Function : Operation
    {
        /// <summary>
        /// Takes one, two or three BVDataItems, and creates one out
        /// </summary>
        /// <param name="dep"></param>
        /// <param name="indep"></param>
        /// <returns></returns>
        protected abstract Atomic Evaluate(IBVDataItemReadOnly[] dep, IBVDataItemReadOnly[] indep);
        /// <summary>
        /// Functions normally go ahead and handle strings, which just passes them along unchanged or does something useful with
        /// them.
        /// 
        /// However, there are some functions that simply cannot functionally handle strings, like the statistics functions.
        /// You can't find the average of something that doesn't have an average.  Functions that work slightly with strings
        /// should override the following property and return "true". 
        /// </summary>
        protected virtual bool CanHandleStringsAsDependentData { get { return false; } }
        /// <see cref="CanHandleStringsAsDependentData"/>
        protected virtual bool CanHandleStringsAsIndependentData { get { return false; } }
        /// <summary>
        /// This exists so that the basic Function class can have a chance to throw errors the
        /// derived classes wouldn't and do some general housekeeping.  It is 
        /// the method passed to executeFunction, and it calls evaluate when it has done it's 
        /// pre-scanning stuff.
        /// </summary>
        /// <param name="dep">The BVBundleItem to pass to Evaluate</param>
        /// <param name="indep">The BVBundleItem to pass to Evaluate</param>
        /// <returns>An atomic expression to eventually return from Evaluate</returns>
        private Atomic EvaluateShell(IBVDataItemReadOnly[] dep, IBVDataItemReadOnly[] indep, long depth = 0, long index = 0)
        {
            // Strings are rejected here, before the derived Evaluate runs, so a function that
            // cannot take text fails with DM_CANT_HANDLE_STRING_DATA and its own class name, not
            // somewhere inside its arithmetic. A null array skips the check, and so do null
            // entries inside it.
            if (dep != null)
            {
                if (!CanHandleStringsAsDependentData)
                {
                    // verify that we don't get strings
                    foreach (IBVDataItemReadOnly d in dep)
                    {
                        if ((d != null) && d.TypeOfOneElement == typeof(string))
                        {
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                                "Cannot handle strings as dependent data in the " + GetType().Name + " function.");
                        }
                    }
                }
            }
            // Independent data is checked under its own flag, so a function can accept text on one
            // side and refuse it on the other.
            if (indep != null)
            {
                if (!CanHandleStringsAsIndependentData)
                {
                    // verify that we don't get strings
                    foreach (IBVDataItemReadOnly d in indep)
                    {
                        if ((d != null) && d.TypeOfOneElement == typeof(string))
                        {
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                                "Cannot handle strings as independent data in the " + GetType().Name + " function.");
                        }
                    }
                }
            }
            // This runs only after both string checks pass, using the depth and index handed in by
            // ExecuteFunction.
            GetCachedData(depth, index);
            return Evaluate(dep, indep);
        }

        /// <summary>
        ///  This is called by "evaluate" past all the bookkeeping and whatnot.  This extracts the parameters into an array of
        ///  Atomics and hands them, together with EvaluateShell, to ExecuteFunction.
        ///  This pattern of Atomic Functions handled in this way means that the derived class just handles the functionality of the function, and the numeric stuff
        ///  is handled here.
        /// </summary>
        /// <returns></returns>
        protected override ExpressionTreeItem OperationEvaluate()
        {
            // extract the BV_DataItem's
            Atomic[] p = new Atomic[_parameters.LongCount()];
            // Array.Copy casts each element to Atomic. That cast holds because Operation.Evaluate
            // has already swapped in a list that it checked is all Atomic.
            Array.Copy(_parameters.ToArray(), p, p.Length);
            // EvaluateShell is passed rather than Evaluate, so every evaluation through the tree
            // goes through the string checks.
            return ExecuteFunction(EvaluateShell, p);
        }

        /// <summary>
        /// Dynamically instantiates the Function by name, and then calls evaluate() and returns the output.
        /// </summary>
        /// <param name="name">The name of the Function to call</param>
        /// <param name="dep">The dependent data to send to the Functions evaluate()</param>
        /// <param name="indep">The independent data to send to the Functions evaluate()</param>
        /// <returns></returns>
        protected static Atomic CallDirectly(string name, IBVDataItemReadOnly[] dep, IBVDataItemReadOnly[] indep)
        {
            // The class is found by name in the Functions sub-namespace, so "averageOfAllSweeps"
            // resolves to Expressions.Functions.averageOfAllSweeps. The name must match the class
            // name exactly, case included. An unknown name makes Type.GetType return null, and
            // Activator.CreateInstance then throws.
            Function f = (Function)Activator.CreateInstance(Type.GetType(typeof(Function).Namespace + ".Functions." + name));
            // This path calls Evaluate directly and skips EvaluateShell, so the string checks are
            // repeated here. The error message uses the requested name, and GetCachedData is never
            // called on this path.
            if (dep != null)
            {
                if (!f.CanHandleStringsAsDependentData)
                {
                    // verify that we don't get strings
                    foreach (IBVDataItemReadOnly d in dep)
                    {
                        if ((d != null) && d.TypeOfOneElement == typeof(string))
                        {
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                                "Cannot handle strings as dependent data in the " + name + " function.");
                        }
                    }
                }
            }
            if (indep != null)
            {
                if (!f.CanHandleStringsAsIndependentData)
                {
                    // verify that we don't get strings
                    foreach (IBVDataItemReadOnly d in indep)
                    {
                        if ((d != null) && d.TypeOfOneElement == typeof(string))
                        {
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_CANT_HANDLE_STRING_DATA,
                                "Cannot handle strings as independent data in the " + name + " function.");
                        }
                    }
                }
            }
            return f.Evaluate(dep, indep);
        }
    }
}
