using Keysight.BenchVue.DataManagerShared;
using System.Linq;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// returns (in VariableReference) the data being passed in as the first arg where the dependent value is closest to the second argument.  
    /// May also pass in a third parameter of type Int which determines whether to use the 
    /// indep values when doing the test, and also a fourth parameter which is also an int, 
    /// determining whether or not to use the binary search algorithm.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class getDataNearestTo : Function
    {
        protected override int LeastNumParameters => 2;

        protected override int MostNumParameters => 4;
        public override bool CanCalculateIncrementally => false;

        /// <summary>
        /// Searches the same way as getIndexOfDataNearestTo, then returns a one-element slice of
        /// the first argument, with the matching independent value when there is one.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly theData = p[0];
            IBVDataItemReadOnly target = p[1];
            bool use_binary_search = false;
            //see if we have at least 3 parameters
            if (p.Count() > 2)
            {
                // Only the first element of the flag is read. Any nonzero value switches the
                // search to the independent axis when there is one, but the returned data still comes from p[0].
                if (p[2].GetItemAsInt(0) != 0 && indep[0] != null)
                {
                    theData = indep[0]; //use the indep data.
                }
            }
            if (p.Count() > 3)
            {
                if (p[3].GetItemAsInt(0) != 0)
                {
                    use_binary_search = true; //search for values
                }
                //can't do binary search on complex data.
                if (theData.TypeOfOneElement == typeof(System.Numerics.Complex))
                {
                    use_binary_search = false;
                }

            }
            // Checked after the flags so that it applies to the series actually searched.
            if(theData.NumElements == 0)
            {
                return null;
            }
            //now see whether the target is an array.
            if (target.NumElements > 1)
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.Array_Index_Must_Be_Scalar,
                                         "In getDataNearestTo function, the target value must not be an array.");
            }
            long targetIndex;
            if (use_binary_search)
            {
                // Proportional, then binary, then linear. Each faster search returns -1 when it
                // cannot settle the answer, and the linear search always returns an index.
                targetIndex = getIndexOfDataNearestTo.proportionalSearchForClosestIndex(target, theData);
                if (targetIndex == -1)
                {
                    targetIndex = getIndexOfDataNearestTo.binarySearchForClosestIndex(target, theData);
                }
                if (targetIndex == -1)
                {
                    targetIndex = getIndexOfDataNearestTo.linearSearchForClosestIndex(target, theData);
                }
            }
            else
            {

                targetIndex = getIndexOfDataNearestTo.linearSearchForClosestIndex(target, theData);
            }
            Variable returnData;
            if(indep[0] != null)
            {
                // A range from targetIndex to targetIndex holds exactly one element.
                returnData = new Variable(p[0].GetIndexRange(targetIndex, targetIndex), indep[0].GetIndexRange(targetIndex, targetIndex));
            }
            else
            {
                returnData = new Variable(p[0].GetIndexRange(targetIndex, targetIndex), null);
            }
            return new VariableReference(returnData);
            
        }
    }
}
