using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// This function will find the Standard Deviation of the WFM data.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class standardDeviation : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get { return 1; }
        }
        public override bool CanCalculateIncrementally
        {
            get
            {
                // The function reports no incremental support, yet each call still keeps a running
                // sum in _last_time_answers.
                return false;
            }
        }
        /// <summary>
        /// This function is used for calcultion of the standard deviation for the given WFM data.
        /// Algorithm followed for standard deviation in general:
        /// 
        /// x = {x1,x2,x3,...xn} where x is your data set and n is your sample
        /// sum = x1+x2+x3...+xn
        /// mean = sum/n //xbar of your data set
        /// temp = (xbar-x1)^2 + (xbar-x2)^2 + ... + (xbar-xn)^2
        /// temp2 = temp/n //mean of the squares of difference between the value and its xbar
        /// The square root of the temp2 variable is the standard deviation.
        /// </summary>
        /// <param name="p">Depedent data of the WFM </param>
        /// <param name="indep">Represents Independent data of the Waveform</param>
        /// <returns></returns>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            long lastindex = 0;

            // Cached state is read only when the dictionary holds exactly the two entries written
            // below.
            if (_last_time_answers.Count == 2)
            {
                try
                {
                    lastindex = (long)_last_time_answers["lastindex"];
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    lastindex = 0;
                }
            }

            IBVDataItemReadOnly theData = p[0];
            // We have to be careful here, since we can take the min/max values of 
            // a list since there may be some Strings in the list.  So, in the
            // special case that we have nothing in our list, we just return null.
            if (theData.NumElements == 0)
                return null;
            Atomic answer = null;
            if(theData.TypeOfOneElement == typeof(double) 
                || theData.TypeOfOneElement == typeof(MinMaxAvgDataPoint)
                || theData.TypeOfOneElement == typeof(float))
            {
                double sum = 0;
                double variance = 0.0;
                // The saved sum is reused only when an earlier call processed elements. The first
                // pass then starts at lastindex, so elements before it must be unchanged since
                // that call.
                if (lastindex > 0)
                {
                    try
                    {
                        sum = (double)_last_time_answers["lastsum"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        sum = 0;
                    }
                }

                // 1. sum up all the time values
                for (long i = lastindex; i < theData.NumElements; i++)
                {
                    sum += theData.GetItemAsDouble(i);
                }

                // 2. sum up the squared differences from the mean
                for (long i = 0; i < theData.NumElements; i++)
                {
                    // The second pass always covers every element, because it needs the final
                    // mean. For example, {2,4,4,4,5,5,7,9} has mean 5 and squared differences
                    // summing to 32.
                    variance += SquareofDifferenceFromTheMean((double)sum / theData.NumElements, theData.GetItemAsDouble(i));
                }

                // Dividing by n rather than n - 1 gives the population deviation. In the example,
                // 32 / 8 = 4, and the square root is 2.
                variance = variance / theData.NumElements;
                // 3. return the sqrt of the variance and we now have standard deviation
                answer = Atomic.CreateFromData(Math.Sqrt(variance));
                try
                {
                    // The cache is replaced only after the result is computed. On
                    // ThreadAbortException the same writes run again, and the runtime re-raises
                    // the abort when the catch ends.
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
            }
            else if (theData.TypeOfOneElement == typeof(int))
            {
                // Int values are summed into a long. The saved sum is unboxed as long, and it is
                // stored as long only by the int and long branches.
                long sum = 0;
                double variance = 0;
                if (lastindex > 0)
                {
                    try
                    {
                        sum = (long)_last_time_answers["lastsum"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        sum = 0;
                    }
                }
                // 1. sum up all the time values
                for (long i = lastindex; i < theData.NumElements; i++)
                {
                    sum += theData.GetItemAsInt(i);
                }

                // 2. sum up the squared differences from the mean
                for (long i = 0; i < theData.NumElements; i++)
                {
                    variance += SquareofDifferenceFromTheMean((double)sum / (double)theData.NumElements, theData.GetItemAsInt(i));
                }

                variance = variance / theData.NumElements;

                // 3. return the sqrt of the variance and we now have standard deviation
                answer = Atomic.CreateFromData(Math.Sqrt(variance));
                try
                {
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
            }
            else if (theData.TypeOfOneElement == typeof(long))
            {
                long sum = 0;
                double variance = 0;
                if (lastindex > 0)
                {
                    try
                    {
                        sum = (long)_last_time_answers["lastsum"];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        sum = 0;
                    }
                }
                // 1. sum up all the time values
                for (long i = lastindex; i < theData.NumElements; i++)
                {
                    sum += theData.GetItemAsLong(i);
                }

                // 2. sum up the squared differences from the mean
                for (long i = 0; i < theData.NumElements; i++)
                {
                    variance += SquareofDifferenceFromTheMean((double)sum / (double)theData.NumElements, theData.GetItemAsLong(i));
                }

                variance = variance / theData.NumElements;

                // 3. return the sqrt of the variance and we now have standard deviation
                answer = Atomic.CreateFromData(Math.Sqrt(variance));
                try
                {
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    _last_time_answers.Clear();
                    _last_time_answers["lastsum"] = sum;
                    _last_time_answers["lastindex"] = theData.NumElements;
                }
            }
            else
            {
                // Strings and complex values are rejected.
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.TYPE_OF_PARAMETER_IS_NOT_SUPPORTED, "Got an unrecognized data type in the standardDeviation() function.");
            }
            return answer;
        }
        /// <summary>
        /// It will find the square of the difference from the mean .
        /// </summary>
        /// <param name="mean"></param> Represents the mean of the data
        /// <param name="value"></param> Represents the value to compare with the mean
        /// <returns></returns>
        private double SquareofDifferenceFromTheMean(double mean, double value)
        {
            // Squaring discards the sign of the difference.
            return Math.Pow(mean - value, 2);
        }
    }
}
