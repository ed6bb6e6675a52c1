namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    using Keysight.BenchVue.DataManagerShared;

    using System;
    using System.Linq;
    using System.Reflection;

    [Obfuscation(ApplyToMembers=false, Exclude = true)]
    internal class getDataBeforeAndAfterAlarm : Function
    {
        /// <summary>
        /// alarm data, trace and Count are required; the starting value and alarm value are
        /// optional.
        /// </summary>
        protected override int LeastNumParameters { get => 3; }

        protected override int MostNumParameters { get => 5; }

        /// <summary>
        /// alarm windows, Nth samples and running maxima all depend on the whole input, so every
        /// result is recomputed in full.
        /// </summary>
        public override bool CanCalculateIncrementally { get => false; }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            // get the parameters
            IBVDataItemReadOnly alarmDependentData = p[0];
            IBVDataItemReadOnly trace = p[1];
            // indep[0] belongs to the alarm data and indep[1] to the trace. The trace's
            // independent data is what gets trimmed.
            IBVDataItemReadOnly independentData = indep[0];
            IBVDataItemReadOnly independentTrace = indep[1];
            long startIndexOfWindow = 0;
            // alarmValue only matters when haveAlarmValue is set; otherwise an alarm is any
            // non-zero sample.
            long alarmValue = 1;

            // the two variables that user inputs
            long addToIndex = 0;
            bool haveStartingTarget = false;
            bool haveAlarmValue = false;

            // first I must verify type since it can be different for each alarm function. Key words any data types not a BVData type is not supported so do not
            // have to check for something that has the wrong type being passed in
            if (alarmDependentData.NumElements == 0 || trace.NumElements == 0 || trace.NumElements != alarmDependentData.NumElements)
            {
                // one mask index addresses both the alarm data and the trace, so they must be
                // non-empty and of equal length.
                throw new InvalidExpressionException(
                    DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, the data points for Trace and Alarm are different");
            }

            // verufy the count
            if (p.Count() > 2)
            {
                if (p[2].NumElements > 1)
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, Count cannot be an array");
                }
                if (!(p[2].TypeOfOneElement == typeof(int) || p[2].TypeOfOneElement == typeof(long)))
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, Count can only be an int or a long");
                }

                // Count is the number of extra samples kept on each side of an alarm run. Three
                // parameters are always required, so Count is always set and is at least 1.
                if (p[2].GetItemAsLong(0) <= 0)
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, Count cannot be less then or equal to 0 ");
                }

                addToIndex = p[2].GetItemAsLong(0);
            }

            // verufy the startingValue
            if (p.Count() > 3)
            {
                haveStartingTarget = true;
                if (p[3].NumElements > 1)
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, starting Value cannot be an array");
                }
            }

            // verify the alarm value
            if (p.Count() > 4)
            {
                if (p[4].NumElements > 1)
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function,  Alarm value cannot be an array");
                }

                alarmValue = p[4].GetItemAsLong(0);
                haveAlarmValue = true;
            }

            // validity check for the independent data
            if (independentData.NumElements == 0 || independentTrace.NumElements == 0 || independentTrace.NumElements != independentData.NumElements)
            {
                // the independent data of alarm and trace is trimmed with the same mask, so it has
                // the same length rule.
                throw new InvalidExpressionException(
                    DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR,
                    "In the function, the independent data has a different number of points for Trace and Alarm or have no points.");
            }

            // if there is a startingTarget the use it
            if (haveStartingTarget)
            {
                // now I should be good to go so find the closest element in the independent data to the starting target
                if (p[3].TypeOfOneElement == typeof(int) || p[3].TypeOfOneElement == typeof(long))
                {
                    // -1 if couldn't find
                    startIndexOfWindow = binarySearchForClosestIndexLong(p[3], independentData);
                }
                else if (p[3].TypeOfOneElement == typeof(double) || p[3].TypeOfOneElement == typeof(float))
                {
                    // -1 if couldn't find
                    startIndexOfWindow = binarySearchForClosestIndexDouble(p[3], independentData);
                }
                else
                {
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, starting Value can only be an int or a long or a double");
                }

                // error if it can't find the startingTarget
                if (startIndexOfWindow == -1)
                {
                    // -1 from either search means the starting value could not be matched in the
                    // independent data, and that is treated as an error.
                    throw new InvalidExpressionException(
                        DataManagerShared.DataManagerException.ErrorNumberEnum.ARRAY_TYPE_ERROR, "In the function, starting Value not found in Independent Data");
                }
            }

            // start process. I'm making it a bool array because this how Data Manager does its mask array. And it uses trim with a mask array to then we do not have
            // to do any type of error checking. It also does not need to find intersection in independent data since it is already filtered using the alarm condition set.
            using (ISpoolableDataArray<bool> mask = SpoolableArrayFactory<bool>.CreateWithCapacity(trace.NumElements))
            {
                // bad data is defined as 0 so bad data is the opposite. this allows the haveAlarmValue to be added
                Predicate<long> alarmPredicateTrueIfAlarmValue = (index) => haveAlarmValue ?
                    alarmDependentData.GetItemAsInt(index) != alarmValue || index == alarmDependentData.NumElements - 1 :
                    alarmDependentData.GetItemAsInt(index) == 0 || index == alarmDependentData.NumElements - 1;

                // good data is any data that is not 0 or does not equal the alarmValue (if haveAlarmValue)
                Predicate<long> alarmPredicateTrueIfAlarm = (index) => haveAlarmValue ?
                    alarmDependentData.GetItemAsInt(index) == alarmValue : alarmDependentData.GetItemAsLong(index) != 0;

                // start at the configured startIndexOfWindow
                for (long i = startIndexOfWindow; i < alarmDependentData.NumElements; i++)
                {
                    // this checks for an alarm if true then we have a start of an alarm window
                    if (alarmPredicateTrueIfAlarm(i))
                    {
                        // this checks for the the end of the alarm window
                        for (long w = i; w < alarmDependentData.NumElements; w++)
                        {
                            // this checks for the the end of the alarm window. if anything besides the alarmValue then its good data or end of alarm window
                            if (alarmPredicateTrueIfAlarmValue(w))
                            {
                                // -1 is there since the function start at the gooddata after alarm. alarmDependentData[x] is the start of alarm. alarmDependentData[x-1] is good data
                                // -2 been there because it has to be end of alarm then the alarm is the d being checked. so alarmDependentData[z]-1 = alarm, alarmDependentData[z] = more alarm,
                                // alarmDependentData[z- 1] = good data
                                //
                                // for the below checks its < and > since your checking from bad data to the alarm window.
                                long alarmWindowStart = i - addToIndex < 0 ? 0 : i - addToIndex;
                                // w is the first index after i where the alarm stops, or the last
                                // index, so the window runs from Count samples before the alarm
                                // start to Count samples after the last alarm sample. For example,
                                // an alarm at indices 5..7 (w = 8) with Count 2 marks 3..9, and
                                // the end is clamped to the last index.
                                long alarmWindowEnd = w - 1 + addToIndex

                                    // this check to make sure it doesn't overflow
                                    > alarmDependentData.NumElements - 1 ? alarmDependentData.NumElements - 1 : w - 1 + addToIndex;

                                // this start filling the boolean mask array
                                for (long k = alarmWindowStart; k <= alarmWindowEnd; k++)
                                {
                                    mask[k] = true;
                                }

                                // this start looking for the next alarm window from current spot
                                i = w;

                                // the outer scan resumes at w and its i++ moves past it. w is
                                // either a non-alarm sample or the last one, so no alarm start is
                                // skipped.
                                break;
                            }
                        }

                        // this make the function a single shot
                        if (haveStartingTarget)
                        {
                            // with a starting value only the first alarm window at or after the
                            // start index is kept, and any later alarms are ignored.
                            break;
                        }
                    }
                }

                // this now trims both the trace and indepTrace
                return new VariableReference(new Variable(trace.Trim(mask), independentTrace.Trim(mask)));
            }
        }

        /// <summary>
        ///     This returns -1 if the value around can't be found within the dataItem
        /// </summary>
        /// <param name="target">
        ///     4 element array 0 have the startingValue in it
        /// </param>
        /// <param name="theData">
        ///     This is the independentData to searching for an element closest to the target
        /// </param>
        /// <returns></returns>
        internal static long binarySearchForClosestIndexLong(IBVDataItemReadOnly target, IBVDataItemReadOnly theData)
        {
            long theTarget = target.GetItemAsLong(0);

            // direction is taken only from the first and last samples, so the halving is only
            // meaningful when the independent data is monotonic, either rising or falling.
            long BInd = 0, EInd = theData.NumElements - 1, acrossPoint = theData.GetItemAsLong(BInd), thatPoint = theData.GetItemAsLong(EInd);

            // detect if its going in a different direction
            bool falsegoing = (acrossPoint > thatPoint) ? true : false;
            // if true then it means that data is false going and out of range
            // if falsegoing = true then acrosspoint should be greater than thatpoint a true going one would make it false

            // -1 because its only looking between rage and the target could be outisde of range
            if (falsegoing ? ((theTarget < thatPoint) ||
                    (theTarget > acrossPoint)) : ((theTarget < acrossPoint) ||
                    (theTarget > thatPoint)))
            {
                // a target outside the span of the two end samples cannot be bracketed, so -1 is
                // returned before searching.
                return -1;
            }

            while (true)
            {
                //starts by looking at BInd
                if (acrossPoint == theTarget)
                {
                    return BInd;
                }

                // look at EInd
                if (thatPoint == theTarget)
                {
                    return EInd;
                }

                // this is the size of the array in between the values that ar already looked at (Binda and EInd)
                long midRange = (EInd - BInd) / 2;

                // if this is true then there is nothing nothing in between two  element array ex: size 2 where BInd == 0 and EInd == 1
                if (midRange == 0)
                {
                    // the loop stops once BInd and EInd are adjacent, e.g. 0 and 1 give midRange
                    // 0. Only an exact match is returned, so a target lying between two
                    // neighbouring samples ends in -1.
                    break;
                }

                // this is to find the middle element index location
                long middleIndex = BInd + midRange;

                // prepare the middle element for the comparison
                long middlePoint = theData.GetItemAsLong(middleIndex);

                // if its found in the middleIndex return it
                if (middlePoint == theTarget)
                {
                    return middleIndex;
                }

                // this mean that the middle element is less than the target then keep its value but sets the indices to continue looking for exact value
                if (middlePoint < theTarget)
                {
                    // in falling data a middle value below the target means the target lies toward
                    // the start, so the end index moves in. In rising data the start index moves
                    // up instead.
                    if (falsegoing)    // false going direction
                    {
                        thatPoint = middlePoint;
                        EInd = middleIndex;
                        thatPoint = theData.GetItemAsLong(EInd);
                    }
                    else // true going direction
                    {
                        acrossPoint = middlePoint;
                        BInd = middleIndex;
                        acrossPoint = theData.GetItemAsLong(BInd);
                    }
                }
                else if (falsegoing)
                {
                    // this mean that the middle element is greater than the target then keep its value but sets the indices to continue looking for exact value
                    acrossPoint = middlePoint;
                    // falling data with a middle value above the target means the target lies
                    // further on, so the start moves to the middle.
                    BInd = middleIndex;
                    acrossPoint = theData.GetItemAsLong(BInd);
                }
                else
                {
                    // rising data with a middle value above the target means the target lies
                    // before the middle, so the end moves down.
                    thatPoint = middlePoint;
                    EInd = middleIndex;
                    thatPoint = theData.GetItemAsLong(EInd);
                }
            }

            return -1;
        }

        /// <summary>
        ///     This returns -1 if the value around can't be found within the dataItem
        /// </summary>
        /// <param name="target">
        ///     4 element array 0 have the startingValue in it
        /// </param>
        /// <param name="theData">
        ///     This is the independentData to searching for an element closest to the target
        /// </param>
        /// <returns></returns>
        internal static long binarySearchForClosestIndexDouble(IBVDataItemReadOnly target, IBVDataItemReadOnly theData)
        {
            double theTarget = target.GetItemAsDouble(0);

            long BInd = 0, EInd = theData.NumElements - 1;
            double acrossPoint = theData.GetItemAsDouble(BInd), thatPoint = theData.GetItemAsDouble(EInd);

            // detect if its going in a different direction
            bool falsegoing = (acrossPoint > thatPoint) ? true : false;
            // if true then it means that data is false going

            if (falsegoing)
            {
                if (theTarget >= acrossPoint)
                {
                    return 0;
                }

                if (theTarget <= thatPoint)
                {
                    return EInd;
                }
            }
            else
            {
                // for rising data a target at or beyond either end is clamped to the first or last
                // index rather than rejected as the long search does.
                if (theTarget <= acrossPoint)
                {
                    return 0;
                }

                if (theTarget >= thatPoint)
                {
                    return EInd;
                }
            }

            while (true)
            {
                // this is the size of the array in between the values that ar already looked at (Binda and EInd)
                long midRange = (EInd - BInd) / 2;

                // if this is true then there is nothing nothing in between two  element array ex: size 2 where BInd == 0 and EInd == 1
                if (midRange == 0)
                {
                    break;
                }

                // this is to find the middle element index location
                long middleIndex = BInd + midRange;

                // prepare the middle element for the comparison
                double middlePoint = theData.GetItemAsDouble(middleIndex);

                // if its found in the middleIndex return it
                if (middlePoint == theTarget)
                {
                    // matching uses exact double equality, so a target between samples, or
                    // differing by rounding, falls through to -1.
                    return middleIndex;
                }

                // this mean that the middle element is less than the target then keep its value but sets the indices to continue looking for exact value
                if (middlePoint < theTarget)
                {
                    if (falsegoing)    // false going direction
                    {
                        thatPoint = middlePoint;
                        EInd = middleIndex;
                        thatPoint = theData.GetItemAsDouble(EInd);
                    }
                    else // true going direction
                    {
                        acrossPoint = middlePoint;
                        BInd = middleIndex;
                        acrossPoint = theData.GetItemAsDouble(BInd);
                    }
                }
                else if (falsegoing)
                {
                    // this mean that the middle element is greater than the target then keep its value but sets the indices to continue looking for exact value
                    acrossPoint = middlePoint;
                    BInd = middleIndex;
                    acrossPoint = theData.GetItemAsDouble(BInd);
                }
                else
                {
                    thatPoint = middlePoint;
                    EInd = middleIndex;
                    thatPoint = theData.GetItemAsDouble(EInd);
                }
            }

            return -1;
        }
    }
}
