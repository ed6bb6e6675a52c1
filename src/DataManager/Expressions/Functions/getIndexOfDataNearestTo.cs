/*
 * Finds the zero-based index of the element closest to a scalar target and returns it as a
 * LongValue; getDataNearestTo also calls its search routines. Evaluate chooses which array to
 * search: the first argument, or the independent axis when the third argument is nonzero and an
 * axis exists. It also chooses a strategy. The default is a linear scan. When the fourth argument
 * is nonzero and the data is not complex, it tries a proportional estimate, then a binary search,
 * then the linear scan, moving to the next each time one returns -1. The proportional and binary
 * searches assume monotonic data; the linear scan does not, and it never returns -1.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// returns the index of the passed data closest to the passed value.  If a third argument passed <> 0, 
    /// the closest value to the passed index instead of the passed data is found.
    /// if a fourth parameter is passed, and is not zero, try to use the binary search algorithm.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class getIndexOfDataNearestTo : Function
    {
        /// <summary>
        /// Two to four arguments: the data, the target, an optional flag to search the independent
        /// axis, and an optional flag to use the faster searches.
        /// </summary>
        protected override int LeastNumParameters
        {
            get
            {
                return 2;
            }
        }

        protected override int MostNumParameters
        {
            get
            {
                return 4;
            }
        }

        public override bool CanCalculateIncrementally
        {
            get
            {
                return false;
            }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly theData = p[0];
            IBVDataItemReadOnly target = p[1];
            bool use_binary_search = false;
            //see if we have at least 3 parameters
            if (p.Count() > 2)
            {
                // Only element 0 of the flag is read. A nonzero flag is ignored when there is no
                // independent axis, so the search then uses the argument data.
                if (p[2].GetItemAsInt(0) != 0 && indep[0] != null)
                {
                    theData = indep[0]; //use the indep data.
                }
            }
            if (p.Count() > 3)
            {
                // Any nonzero first element of the fourth argument turns on the proportional and
                // binary search chain.
                if (p[3].GetItemAsInt(0) != 0)
                {
                    use_binary_search = true;
                }
                //can't do binary search on complex data.
                if (theData.TypeOfOneElement == typeof(System.Numerics.Complex))
                {
                    // This test comes after the axis choice, so it checks the array that will
                    // actually be searched.
                    use_binary_search = false;
                }

            }
            // Empty data returns null rather than an index, before the target is examined.
            if (theData.NumElements == 0)
            {
                return null;
            }
            //now see whether the target is an array.
            if (target.NumElements > 1)
            {
                // Only targets with more than one element are rejected here; a one-element target
                // passes, and so does a target with zero elements.
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.Array_Index_Must_Be_Scalar,
                                        "In getIndexOfDataNearestTo function, the target value must not be an array.");
            }
            long returnedIndex;
            // Each later search runs only when the previous one returned -1. Here -1 means that
            // search gave up; it is never a real index.
            if (use_binary_search)
            {
                returnedIndex = proportionalSearchForClosestIndex(target,theData);
                if (returnedIndex == -1)
                {
                    returnedIndex = binarySearchForClosestIndex(target, theData);
                }
                if (returnedIndex == -1)
                {
                    returnedIndex = linearSearchForClosestIndex(target, theData);
                }
            }
            else
            {
                returnedIndex = linearSearchForClosestIndex(target, theData);
            }
            // The index counts positions in whichever array was searched, the data or its
            // independent axis.
            return new LongValue(returnedIndex);
        }
        //the meat of the function.  Note that the index returned is zero based.
        //returns the index of the minimum of the item. Note that it does NOT return the smallest number. 
        internal static long linearSearchForClosestIndex(IBVDataItemReadOnly target,
                                                         IBVDataItemReadOnly theData)
        {
            // Starting at 0 means index 0 is returned when no element beats the initial maximum
            // distance.
            long minIndex = 0;
            if (theData.TypeOfOneElement == typeof(int) || theData.TypeOfOneElement == typeof(Int64))
            {
                // Integer data is compared by exact 64-bit absolute differences. For example,
                // target 7 against [1, 5, 9] gives distances 6, 4 and 2, so index 2 is returned.
                Int64 min = Int64.MaxValue;
                Int64 targetItem = target.GetItemAsLong(0);
                for (long ii = 0; ii < theData.NumElements; ii++)
                {
                    Int64 val = Math.Abs(targetItem - theData.GetItemAsLong(ii));
                    // Strict less-than keeps the first of equally close elements. Target 5 against
                    // [4, 6] gives distance 1 twice and returns index 0.
                    if (val < min)
                    {
                        min = val;
                        minIndex = ii;
                    }
                }
            }
            else 
            {
                double min = Double.MaxValue;
                // All other types, including double, float and MinMaxAvgDataPoint, are read as
                // complex and compared by the magnitude of the difference, which equals the
                // absolute difference for real values. For example, target 1+1i against [0, 2+1i]
                // gives √2 and 1, so index 1 is returned.
                Complex targetItem = target.GetItemAsComplex(0);
                for (long ii = 0; ii < theData.NumElements; ii++)
                {
                    double val = Complex.Abs(targetItem - theData.GetItemAsComplex(ii));
                    if (val < min)
                    {
                        min = val;
                        minIndex = ii;
                    }
                }
            }
            return minIndex;
        }
        //take an estimation of the index of the actual value.  We compare target
        //to the end values of Data (we will assume Values are monotonic) to see where
        //it lies, and then calculate an index based on where it lies.  El presto.
        //It may return -1, which causes a binary or linear search instead.
        internal static long proportionalSearchForClosestIndex(IBVDataItemReadOnly target,
                                                             IBVDataItemReadOnly theData)
        {
            // The estimate needs ordered real values, so complex data goes straight to the
            // fallback.
            if (theData.TypeOfOneElement == typeof(System.Numerics.Complex))
                return -1; //can't do this with a complex.
            if (theData.NumElements == 0)
            {
                return -1;
            }
            if (theData.NumElements == 1)
            {
                // A single element is the closest by default.
                return 0;
            }
            //get the smallest and the largest Data value.  Subtract target.  If we have
            //a negative value, we have smaller, otherwise larger.
            if (theData.TypeOfOneElement == typeof(double) ||
                theData.TypeOfOneElement == typeof(MinMaxAvgDataPoint) ||
                theData.TypeOfOneElement == typeof(float))
            {
                try
                {
                    // Any exception inside this block, such as a failed read, is caught and turned
                    // into -1, so the caller falls back to the next search.
                    double targetItem = target.GetItemAsDouble(0);
                    double minelement = theData.GetItemAsDouble(0);
                    double maxelement = theData.GetItemAsDouble(theData.NumElements - 1);
                    // Equal end values make the span zero, and dividing by it would not give a
                    // usable index, so the estimate is abandoned.
                    if (maxelement == minelement)
                    {
                        return -1;
                    }
                    // Linear interpolation between the first and last values, truncated toward
                    // zero. For 11 elements evenly spaced from 0 to 100 and target 37, 10 × 0.37 =
                    // 3.7 gives index 3. Because of the truncation, a target just below the first
                    // value, giving for example -0.5, still yields 0 and is not rejected below.
                    long calcIndex = (long)((theData.NumElements - 1) * ((targetItem - minelement) / (maxelement - minelement)));
                    //check some boundaries.  The answer might have been off by one.  If not found travel along in either of - 1, 0, 1.
                    if (calcIndex >= theData.NumElements || calcIndex < 0)
                    {
                        // A target well outside the end values gives an index off the array, and
                        // the other searches handle it.
                        return -1;
                    }
                    long returnedIndex;
                    // Continuing the example, index 3 holds 30 and index 4 holds 40, so they
                    // bracket 37. The distance to 40 is 3 and the distance to 30 is 7, so 4 is
                    // returned.
                    returnedIndex = check_for_correct_index_double(calcIndex, theData, targetItem);
                    if (returnedIndex != -1)
                    {
                        return returnedIndex;
                    }
                    // If the estimate and its neighbours do not bracket the target, the next index
                    // up and then the next index down are checked, each only within the bounds
                    // tested here.
                    if (calcIndex < theData.NumElements - 2)
                    {
                        returnedIndex = check_for_correct_index_double(calcIndex + 1, theData, targetItem);
                        if (returnedIndex != -1)
                        {
                            return returnedIndex;
                        }
                    }
                    if (calcIndex > 1)
                    {
                        returnedIndex = check_for_correct_index_double(calcIndex - 1, theData, targetItem);
                        if (returnedIndex != -1)
                        {
                            return returnedIndex;
                        }
                    }
                    return -1;
                }
                catch { return -1; }
            }
            //try that with longs.
            else if (theData.TypeOfOneElement == typeof(long) || theData.TypeOfOneElement == typeof(int))
            {
                try
                {
                    long targetItem = target.GetItemAsLong(0);
                    long minelement = theData.GetItemAsLong(0);
                    long maxelement = theData.GetItemAsLong(theData.NumElements - 1);
                    if (maxelement == minelement)
                    {
                        return -1;
                    }
                    // Multiplying before dividing keeps precision in integer arithmetic. For 11
                    // elements from 0 to 100 and target 37, 10 × 37 / 100 = 3.
                    long calcIndex = ((theData.NumElements - 1) * (targetItem - minelement) / (maxelement - minelement));
                    if (calcIndex >= theData.NumElements || calcIndex < 0)
                    {
                        // The retry divides first. Its integer quotient is 0 for any target
                        // strictly between the ends, so the retried estimate becomes index 0 and
                        // is then checked like any other.
                        calcIndex = (theData.NumElements - 1) * ((targetItem - minelement) / (maxelement - minelement));
                    }
                    if (calcIndex >= theData.NumElements || calcIndex < 0)
                    {
                        return -1;
                    }
                    //Before we return, make sure we had the right answer.
                    long returnedIndex;
                    // The estimate is verified against its neighbours before being returned, as in
                    // the double branch.
                    returnedIndex = check_for_correct_index_long(calcIndex, theData, targetItem);
                    if (returnedIndex != -1)
                    {
                        return returnedIndex;
                    }
                    if (calcIndex < theData.NumElements - 2)
                    {
                        returnedIndex = check_for_correct_index_long(calcIndex + 1, theData, targetItem);
                        if (returnedIndex != -1)
                        {
                            return returnedIndex;
                        }
                    }
                    if (calcIndex > 1)
                    {
                        returnedIndex = check_for_correct_index_long(calcIndex - 1, theData, targetItem);
                        if (returnedIndex != -1)
                        {
                            return returnedIndex;
                        }
                    }
                    return -1;
                }
                catch { return -1; }
            }
            else
            {
                // Any type not handled above cannot be estimated, so the fallback searches are
                // used.
                return -1; //complex or other data types.
            }

        }
        //See if the index is in fact the closest data to the target.  We make
        //use of the fact that theData is monotonic.
        //returns -1 if it is off by one.
        private static long check_for_correct_index_long(long index, IBVDataItemReadOnly theData, long target)
        {
            // Accepts index, or one of its neighbours, when the pair formed with that neighbour
            // brackets the target, and picks the nearer of the two. Because the comparison is
            // strict, ties go to the neighbour: for [10, 20] at index 0 with target 15 both
            // distances are 5, so index 1 is returned. The right pair is tested before the left,
            // so when both bracket the target the right side wins.
            long currentValue = theData.GetItemAsLong(index);
            //check if it is perfect, first
            if (currentValue == target)
            {
                return index;
            }
            //check if index is on the left side or the
            //right side of the target.
            if (index < theData.NumElements - 1)
            {
                long rightValue = theData.GetItemAsLong(index + 1);
                if (currentValue <= target && rightValue >= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(rightValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index + 1;
                    }
                }
                else if (currentValue >= target && rightValue <= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(rightValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index + 1;
                    }
                }


            }
            if (index > 0)
            {
                long leftValue = theData.GetItemAsLong(index - 1);
                if (currentValue <= target && leftValue >= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(leftValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index - 1;
                    }
                }
                else if (currentValue >= target && leftValue <= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(leftValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index - 1;
                    }
                }
            }
            // Neither neighbour pair brackets the target, so the estimate was too far away to
            // confirm.
            return -1; // we were off by one        
        }
        //doubles only.  Check if an index is correct for the target.
        private static long check_for_correct_index_double(long index, IBVDataItemReadOnly theData, double target)
        {

            // Uses the same bracketing rules as the long version but with doubles. A NaN value
            // fails every comparison here, so it yields -1.
            double currentValue = theData.GetItemAsDouble(index);
            //check if it is perfect, first
            if (currentValue == target)
            {
                return index;
            }
            //check if index is on the left side or the
            //right side of the target.
            if (index < theData.NumElements - 1)
            {
                double rightValue = theData.GetItemAsDouble(index + 1);
                if (currentValue <= target && rightValue >= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(rightValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index + 1;
                    }
                }
                else if (currentValue >= target && rightValue <= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(rightValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index + 1;
                    }
                }


            }
            if (index > 0)
            {
                double leftValue = theData.GetItemAsDouble(index - 1);
                if (currentValue <= target && leftValue >= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(leftValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index - 1;
                    }
                }
                else if (currentValue >= target && leftValue <= target)
                {
                    if (Math.Abs(currentValue - target) < Math.Abs(leftValue - target))
                    {
                        return index;
                    }
                    else
                    {
                        return index - 1;
                    }
                }
            }
            return -1; // we were off by one      
        }

        //use a binary search to find the closest.
        internal static long binarySearchForClosestIndex(IBVDataItemReadOnly target,
                                                         IBVDataItemReadOnly theData)
        {
            if (theData.NumElements == 0)
            {
                return -1;
            }
            if (theData.NumElements == 1)
            {
                return 0;
            }
            try
            {
                // int and long data go to the exact integer search. Every other type is read as
                // doubles, and any exception from either search becomes -1.
                if (theData.TypeOfOneElement == typeof(int) || theData.TypeOfOneElement == typeof(Int64))
                {
                    return binarySearchForClosestIndexLong(target, theData);
                }
                else
                {
                    return binarySearchForClosestIndexDouble(target, theData);
                }
            }
            catch
            {
                return -1;
            }
        }
        internal static long binarySearchForClosestIndexDouble(IBVDataItemReadOnly target,
                                                               IBVDataItemReadOnly theData)
        {
            // The direction of the data is decided from its two end values alone, so the data is
            // assumed to be monotonic.
            double targetItem = target.GetItemAsDouble(0);
            long index1 = 0;
            long index2 = theData.NumElements - 1;
            double val1 = theData.GetItemAsDouble(index1);
            double val2 = theData.GetItemAsDouble(index2);
            bool decreases = val1 > val2;
            if (decreases)
            {
                // For decreasing data such as [9, 5, 1], a target of 10 or more returns index 0,
                // and a target of 1 or less returns the last index.
                if (targetItem >= val1)
                {
                    return 0;
                }
                else if (targetItem <= val2)
                {
                    return index2;
                }
            }
            else //increases. 
            {
                if (targetItem <= val1)
                {
                    return 0;
                }
                else if (targetItem >= val2)
                {
                    return index2;
                }
            }

            // From here on, index1 and index2 bracket the target and val1 and val2 hold their
            // values. The loop halves the gap until the two are adjacent, when delta becomes 0.
            // For example, [0, 10, 20, 30] with target 12 checks index 1 (value 10, so index1
            // becomes 1), then index 2 (value 20, so index2 becomes 2), then stops.
            long currIndex = 0;
            while (true)
            {
                long delta = (index2 - index1) / 2;
                if (delta == 0)
                {
                    break;
                }
                currIndex = index1 + delta;
                double currVal = theData.GetItemAsDouble(currIndex);
                if (currVal == targetItem)
                {
                    return currIndex;
                }
                else if (currVal < targetItem)
                {
                    // In decreasing data a smaller value lies further right, so the right bound
                    // moves in; in increasing data the left bound moves instead.
                    if (decreases)
                    {
                        val2 = currVal;
                        index2 = currIndex;
                        val2 = theData.GetItemAsDouble(index2);
                    }
                    else
                    {
                        val1 = currVal;
                        index1 = currIndex;
                        val1 = theData.GetItemAsDouble(index1);
                    }
                }
                else // value is greater than current val
                {
                    if (decreases)
                    {
                        val1 = currVal;
                        index1 = currIndex;
                        val1 = theData.GetItemAsDouble(index1);
                    }
                    else
                    {
                        val2 = currVal;
                        index2 = currIndex;
                        val2 = theData.GetItemAsDouble(index2);
                    }
                }
            }
            // Returns the nearer of the two bracketing ends, with ties going to index1. In the
            // example the distances are 8 to 20 and 2 to 10, so index 1 is returned.
            if (Math.Abs(val2 - targetItem) < Math.Abs(val1 - targetItem))
            {
                return index2;
            }
            return index1;
        }
        internal static long binarySearchForClosestIndexLong(IBVDataItemReadOnly target,
                                                         IBVDataItemReadOnly theData)
        {
            // This integer twin of the double search uses the same end checks, the same bracketing
            // loop and the same rule for breaking ties.
            long targetItem = target.GetItemAsLong(0);
            long index1 = 0;
            long index2 = theData.NumElements - 1;
            long val1 = theData.GetItemAsLong(index1);
            long val2 = theData.GetItemAsLong(index2);
            bool decreases = val1 > val2;
            //first see whether targetItem lies outside the bounds
            //of the minimum and maximum values of the data.
            if (decreases)
            {
                if (targetItem >= val1)
                {
                    return 0;
                }
                else if (targetItem <= val2)
                {
                    return index2;
                }
            }
            else //increases. 
            {
                if (targetItem <= val1)
                {
                    return 0;
                }
                else if (targetItem >= val2)
                {
                    return index2;
                }
            }

            //ok, now we know we are somewhere between val1 at index1, and val2 at index2.
            long currIndex = 0;
            while (true)
            {
                long delta = (index2 - index1) / 2;
                if (delta == 0)
                {
                    break;
                }
                currIndex = index1 + delta;
                long currVal = theData.GetItemAsLong(currIndex);
                if (currVal == targetItem)
                {
                    return currIndex;
                }
                else if (currVal < targetItem)
                {
                    if (decreases)
                    {
                        val2 = currVal;
                        index2 = currIndex;
                        val2 = theData.GetItemAsLong(index2);
                    }
                    else
                    {
                        val1 = currVal;
                        index1 = currIndex;
                        val1 = theData.GetItemAsLong(index1);
                    }
                }
                else // value is greater than current val
                {
                    if (decreases)
                    {
                        val1 = currVal;
                        index1 = currIndex;
                        val1 = theData.GetItemAsLong(index1);
                    }
                    else
                    {
                        val2 = currVal;
                        index2 = currIndex;
                        val2 = theData.GetItemAsLong(index2);
                    }
                }
            }
            // When both distances are equal the lower bracket, index1, is returned.
            if (Math.Abs(val2 - targetItem) < Math.Abs(val1 - targetItem))
            {
                return index2;
            }
            else
            {
                return index1;
            }
        }
    }
}
